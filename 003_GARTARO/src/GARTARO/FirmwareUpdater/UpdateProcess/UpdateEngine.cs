using GARTARO.CamLoad.Enums;
using GARTARO.FirmwareUpdater.FWRHanders;
using GARTARO.FirmwareUpdater.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace GARTARO.FirmwareUpdater.UpdateProcess
{
    /// <summary>
    /// Hands out update items one at a time. All public members lock on m_lockMonitor, so the list
    /// scan, result recording and progress total never interleave with each other.
    /// </summary>
    internal class UpdateEngine
    {
        private readonly IDeviceItem m_parentDevice;
        private List<UpdateListItem> m_updateList = null;
        private readonly object m_lockMonitor = new Object();

        /// <summary>
        /// Defaut constructor
        /// </summary>
        private UpdateEngine() { }

        /// <summary>
        /// Constructor given the owner of the engine
        /// </summary>
        /// <param name="Owner">The device owner of the engine</param>
        public UpdateEngine(IDeviceItem Owner)
        {
            m_parentDevice = Owner;            
        }

        /// <summary>
        /// List of components to update
        /// </summary>
        public List<UpdateListItem> UpdateList
        {
            get
            {
                lock (m_lockMonitor)
                {
                    // Created lazily, so callers never get null. If the setter assigned null, the
                    // next read replaces it with a new empty list.
                    return m_updateList ?? (m_updateList = new List<UpdateListItem>());
                }
            }
            set
            {
                lock (m_lockMonitor)
                {
                    m_updateList = value;
                }
            }
        }

        /// <summary>
        /// Returns the next update item that needs to be updated in the device
        /// </summary>
        /// <param name="itemToIgnore">An item to skip, if item is found update progress of such item is updated to 100%</param>
        /// <returns>The update list item to update, null if no item needs to be updated</returns>
        public UpdateListItem GetNextUpdateItem(UpdateListItem itemToIgnore)
        {
            lock (m_lockMonitor)
            {
                return GetNextUpdateItemPriv(itemToIgnore);
            }
        }

        /// <summary>
        /// Called when a component or update has been completed
        /// </summary>
        /// <param name="item">Item that has been updated</param>
        /// <param name="success">True if component was updated correctly, false otherwise</param>
        public void ItemUpdated(UpdateListItem item, bool success)
        {
            lock (m_lockMonitor)
            {
                //If update was done but version is empy, it means component was not available in device
                //Thus we have to mark it as skip so we know later we attempted to update it but could not,
                //otherwise we will keep attempting to update it.
                if (success && String.IsNullOrEmpty(item.ComponentTargetVersion))
                {
                    item.Skip = true;
                }
                // Progress goes to 100 on failure as well. Whether the item is offered again is
                // decided by GetNextUpdateItemPriv, which sets Progress back to 0 when it returns
                // an item.
                item.Progress = 100;
                item.UpdateAttempts++;
                // Read by the TC35xx rule in GetNextUpdateItemPriv. It starts false, so an item
                // never attempted counts as failed there.
                item.LastUpdateResult = success;
            }
        }

        /// <summary>
        /// Returns the current total update progress based in the progress of all components
        /// that need to be updated
        /// </summary>
        public int TotalUpdateProgress
        {
            get
            {
                lock (m_lockMonitor)
                {
                    return CalculateTotalUpdateProgress();
                }
            }            
        }

        /// <summary>
        /// Sets the update set of components given a firmware file
        /// </summary>
        /// <param name="firmware">The firmware file that contains components to be updated</param>
        public void SetUpdateList(IFirmwareSet firmware)
        {
            //E.g. user cancels in the warning dialog that says device version is higher that selected firmware file version
            if (!firmware.IsCompatible(m_parentDevice))
            {
                // Thrown before anything is added, so the list is left as it was.
                throw new InvalidOperationException("Firmware file is not compatible with the device.");
            }

            // Items are appended to the current list and never replace it, so a second call adds
            // to whatever is already there.
            try
            {
                // Package upload builds a single item for the whole package. Its
                // IsFirmwarePackageUpload flag makes the version check use
                // CompareFirmwarePackageVersion instead of a per-component comparison.
                if (m_parentDevice.IsFirmwarePackageUploadSupported)
                {
                    if (firmware.NeedsDownload)
                    {
                        throw new ArgumentException("Firmware file needs to be downloaded first");
                    }

                    var fwrSet = firmware as FWRFirmwareSet;
                    if (fwrSet != null && !fwrSet.IsValidPackageForDirectUpload(m_parentDevice))
                    {
                        throw new ArgumentException("Selected firmware is not valid for direct package upload.");
                    }

                    string firmwarePackagePath = firmware.GetPackagePath();
                    // NeedsDownload being false does not prove the package is on disk, so the file
                    // is checked as well.
                    if (!File.Exists(firmwarePackagePath))
                    {
                        throw new ArgumentException("Firmware file needs to be downloaded first");
                    }

                    InDeviceComponent firmwarePackageComponent = m_parentDevice.FirmwarePackageComponent;
                    // A default InDeviceComponent has IsValid false, so this rejects devices that
                    // report no package component.
                    if (!firmwarePackageComponent.IsValid)
                    {
                        throw new InvalidOperationException("ERROR : Device does not support package upload correctly.");
                    }

                    if (String.IsNullOrEmpty(firmwarePackageComponent.ComponentName))
                    {
                        throw new InvalidOperationException("ERROR : Package component name is empty - could not update firmware");
                    }

                    UpdateList.Add(new UpdateListItem(firmwarePackageComponent.ComponentName, firmwarePackagePath, firmware.PackageVersion, true, firmware.IsSuperPack));
                }
                else
                {
                    // Extract runs only when NeedsExtraction is true. A false result becomes the
                    // same ArgumentException as an extraction-required exception.
                    if (firmware.NeedsExtraction && !firmware.Extract() )
                    {
                        throw new ArgumentException("Firmware file could not be extracted");
                    }

                    var fwrSet = firmware as FWRFirmwareSet;
                    if (fwrSet != null && fwrSet.CompatibleVersion > Program.MaxCompatibleFWRSetVersion)
                    {
                        throw new ArgumentException("Selected firmware is incompatible with current version of Firmware Updater. \r\nPlease ensure that you have the latest available application version.");
                    }

                    foreach (IFirmwareComponent component in firmware.CompatibleComponents(m_parentDevice))
                    {
                        UpdateList.Add( new UpdateListItem(component, m_parentDevice));
                    }

                    // Counts the whole list, including items that were present before this call.
                    if (UpdateList.Count == 0)
                    {
                        throw new ArgumentException("Given firmware doesn't contain compatible binaries");
                    }
                }
            }
            catch (IFirmwareSetExtractionRequiredExcepiton ex)
            {
                // Both typed exceptions are rethrown as ArgumentException, with the original kept
                // as InnerException, so callers catch one type. Exceptions thrown inside the try
                // pass through unchanged.
                throw new ArgumentException("Firmware file could not be extracted", ex);
            }
            catch (IFirmwareSetDownloadRequiredExcepiton ex)
            {
                throw new ArgumentException("Firmware file needs to be downloaded first", ex);
            }
        }

        /// <summary>
        /// Returns the next item that needs to be updated in the given engine
        /// After this method returns the next item, it MUST be assumed the item will be updated,
        /// otherwise next time this method is called, the item won't be returned again.
        /// 
        /// The reason for this is because this method checks the current version of each component
        /// defined in the update list and compares it with the information availble in the device
        /// 
        /// returns null if there are no more items to update
        /// </summary>
        /// <param name="itemToIgnore">Item to ignore, if found in the list it progress is updated to 100%</param>
        private UpdateListItem GetNextUpdateItemPriv(UpdateListItem itemToIgnore)
        {
            // Stays null only if the setter assigned null. This scan does not create the list.
            if (m_updateList == null)
            {
                return null;
            }

            // Checks run in a fixed order: the ignored item, then a version match, then the TC35xx
            // rule, then Skip. An item that passes all of them is returned with Progress 0, so
            // each call returns the first item that still needs work.
            foreach (UpdateListItem item in m_updateList)
            {
                //Last updated item did not succeed thus should not try to update again
                if (itemToIgnore == item)
                {
                    // This marks the item done for the current scan only. A later call with a
                    // different itemToIgnore can return it again.
                    item.Progress = 100;
                    continue;
                }

                //Only update those components that are not in the same version
                //Otherwise we must skip it
                //E.g. hist bins in 15x don't have version, we must skip them but update anyways
                if ( (item.IsFirmwarePackageUpload ?
                      m_parentDevice.CompareFirmwarePackageVersion(item.ComponentTargetVersion) :
                      m_parentDevice.CompareComponent(item.ComponentName, item.ComponentTargetVersion) ) == 0 
                    && !String.IsNullOrEmpty( item.ComponentTargetVersion) )
                {
                    //Must not try to update again, of success then item is not part of the queue anymore
                    item.Progress = 100;
                    // A matching version counts only when the target version is non-empty. Items
                    // with an empty target fall through even when the comparison returns 0.
                    continue;
                }

                //special case for TC35xx. We must not skip "last" failed attempt, update always fails with comm error
                if (m_parentDevice.ModelType >= EnumCamLoadDeviceType.TCam35xxLW && m_parentDevice.ModelType <= EnumCamLoadDeviceType.TCam35xxLW3_EX)
                {
                    // The model range is inclusive and relies on the enum's ordering. For these
                    // models the Skip check below is never reached: items whose last attempt
                    // succeeded are done, and every other item is returned.
                    if (item.LastUpdateResult)
                    {
                        item.Progress = 100;
                        continue;
                    }
                    //If in this previous update attempt the update failed,
                    //we must not skip it to see what happened with device
                    else
                    {
                        item.Progress = 0;
                        return item;
                    }
                }

                //If it has been attempted before and result of such attempt did not fail,
                //and resulted in success CamLoad will return... 
                //2 possible results:
                //String.Empty - This means the component was not available in the device
                //Non empty string - This means the component was available in device 
                //and it was updated - item.ComponentTargetVersion == m_parentDevice.GetComponentVersion( item.ComponentName )
                //Empty must skip, it will keep failing all the time
                //If non empty that means it was updated and component will be skipped
                if (item.Skip)
                {
                    // Either way the item is done, so it is not returned again.
                    item.Progress = 100;
                    continue;
                }

                item.Progress = 0;
                return item; 
            }

            return null;
        }

        /// <summary>
        /// Returns the version in the device for the given component
        /// </summary>
        /// <param name="componentName">The name of the component</param>
        /// <returns>The version of the component in the device</returns>
        private string GetVersionInDevice(string componentName)
        {
            foreach (InDeviceComponent firmwareComponent in m_parentDevice.FirmwareComponents)
            {
                // The name match is ordinal and ignores case; the first match wins. Null is
                // returned when no component has that name.
                if (string.Compare(firmwareComponent.ComponentName, componentName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return firmwareComponent.ComponentVersion;
                }
            }
            return null;
        }

        /// <summary>
        /// Calculates the total current progress of all components current progress
        /// NOTE THIS IS NOT THREAD SAFE!!, So use it with care
        /// </summary>
        /// <returns>The current progress</returns>
        private int CalculateTotalUpdateProgress()
        {
            // The result is an integer average, truncated. Example: items at 100, 100 and 0 give
            // 200 / 3 = 66. It is called only under the lock from TotalUpdateProgress.
            int totalProgress = 0;
            foreach (UpdateListItem item in UpdateList)
            {
                totalProgress += item.Progress;
            }

            if (UpdateList.Count > 0)
            {
                // The UpdateList reads above create the list if needed, so m_updateList is
                // non-null here.
                return totalProgress / m_updateList.Count;
            }
            else
            {
                return 0;
            }
        }
    }
}
