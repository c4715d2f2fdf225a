/*
 * Adapts one model of a device, reached through an ICamLoad object, to IDeviceItem so the updater
 * can show it and update its firmware. Model data is copied into change-notifying properties, and
 * the model's firmware components are cached as InDeviceComponent values. An update starts in
 * Update or UpdateComponent, which fill UpdateEngine's list and call ProcessNextUpdateItem to
 * start one CamLoad call. CamLoad events, filtered by device id and model index, then report
 * status, progress and results, and UpdateStopped starts the next item until the queue is empty,
 * ended or paused by an alert that SetAlertResponse answers. m_modelDataLock guards the
 * m_camLoadModel reference, which OnCamLoadEvent replaces and Dispose clears, and Dispose undoes
 * the event subscriptions the constructor makes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GARTARO.CamLoad;
using GARTARO.CamLoad.Enums;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.UpdateProcess;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater
{
    internal class CamLoadDeviceItem : IDeviceItem
    {
        #region Variables
        /// <summary>
        /// ProcessNextUpdateItem ends the queue once the chosen item's UpdateAttempts is greater
        /// than this, so counts 0 through 3 still start a CamLoad call.
        /// </summary>
        private const int MAX_RETRY_COUNT = 3;
        /// <summary>
        /// Assigned to FirmwarePackageComponent when no model is available;
        /// CompareFirmwarePackageVersion branches on its IsValid.
        /// </summary>
        private static readonly InDeviceComponent s_invalidComponent = new InDeviceComponent();
        /// <summary>
        /// Shown through UpdatingComponentData whenever CurrentlyUpdatedComponent is set to null.
        /// </summary>
        private static readonly UpdatingComponent s_idleComponent = new UpdatingComponent(string.Empty,
                                                                                          UpdatingComponentType.None);

        /// <summary>
        /// The device id and model index below are fixed at construction; they filter every CamLoad
        /// event and are the identity used by Equals and GetHashCode.
        /// </summary>
        private readonly ICamLoad m_camLoad;
        private readonly uint m_camLoadDeviceId;
        private readonly uint m_camLoadModelIndex;
        /// <summary>
        /// Rebuilt by SetUpComponentsCache; FirmwareComponents hands out copies of it.
        /// </summary>
        private readonly List<InDeviceComponent> m_firmwareComponents;

        /// <summary>
        /// Held for the whole of SetModelData, so two refreshes cannot interleave their property
        /// writes.
        /// </summary>
        private readonly object m_lockModelRelatedProperties = new object();
        /// <summary>
        /// Guards reads and replacement of m_camLoadModel, which OnCamLoadEvent may set to null
        /// after a failed re-read and Dispose sets to null.
        /// </summary>
        private readonly object m_modelDataLock = new object();
        /// <summary>
        /// Can become null, so the methods that read it under m_modelDataLock test for null first.
        /// </summary>
        private ICamLoadModel m_camLoadModel;
        private EnumCamLoadDeviceType m_deviceType;
        /// <summary>
        /// These placeholder strings stay until SetModelData reads a model.
        /// </summary>
        private string m_deviceManufacturer = "[Unknown Manufacturer]";
        private string m_deviceName = "[Unknown Device]";
        private bool m_isDeviceProprammingSupported;
        private bool m_isSerialNumberUpgradeRequired;
        private uint m_modelId;
        private string m_modelManufacturer = "[Unknown Manufacturer]";
        private string m_modelName = "[Unknown Device]";
        private EnumCamLoadDeviceType m_modelType;
        private string m_serialNumber;
        private string m_warningMessage;
        private string m_AlertText;
        /// <summary>
        /// Written only through CurrentlyUpdatedComponent so UpdatingComponentData stays in step
        /// with it.
        /// </summary>
        private UpdateListItem m_currentlyUpdatedComponent;
        private bool m_isAlertSet;
        private bool m_isBusy;
        private string m_lastStatusMessage;
        /// <summary>
        /// Set by CamLoadUpdateReconnectRequiredHandler and read by ProcessNextUpdateItem, which
        /// clears it and ends the queue.
        /// </summary>
        private bool m_reconnectionRequired;
        private int m_totalUpdateProgress;
        /// <summary>
        /// Created on first use by the UpdateEngine property.
        /// </summary>
        private UpdateEngine m_updateEngine;
        private UpdatingComponent m_updatingComponentData;
        private string m_hardwareRevision;
        private bool m_isFirmwarePackageUploadSupported;
        private InDeviceComponent m_firmwarePackageComponent;
        private bool m_disconnectsAfterPackageUploaded;

        #endregion

        #region Constructor

        /// <summary>
        /// Sets only IsDisposed; the readonly fields keep their defaults and no CamLoad events are
        /// subscribed.
        /// </summary>
        private CamLoadDeviceItem()
        {
            IsDisposed = false;
        }

        /// <summary>
        /// The device id and model index are read from the model before anything else because every
        /// handler subscribed below compares against them.
        /// </summary>
        public CamLoadDeviceItem(ICamLoadModel model)
        {
            IsDisposed = false;
            m_camLoadModelIndex = model.Index;
            m_camLoadDeviceId = model.ParentDevice.Id;
            m_camLoadModel = model;
            m_camLoad = m_camLoadModel.ParentCamLoad;

            // The CamLoad object raises these events for all its devices, so each handler filters
            // on this item's device id and model index; Dispose removes all eight subscriptions.
            m_camLoad.UpdateStarted += CamLoadUpdateStartedHandler;
            m_camLoad.UpdateStopped += CamLoadUpdateStoppedHandler;
            m_camLoad.UpdateProgressChanged += CamLoadUpdateProgressChangedHandler;
            m_camLoad.UpdateNewStatusMessage += CamLoadUpdateStatusChangedHandler;
            m_camLoad.UpdateSuccess += CamLoadUpdateSuccededHandler;
            m_camLoad.UpdateFailure += CamLoadUpdateFailedHandler;
            m_camLoad.UpdateReconnectRequired += CamLoadUpdateReconnectRequiredHandler;
            m_camLoad.CamLoadEvent += OnCamLoadEvent;

            m_totalUpdateProgress = 0;
            m_reconnectionRequired = false;
            m_isBusy = false;
            m_firmwareComponents = new List<InDeviceComponent>();
            // Nothing can have subscribed to PropertyChanged yet, so the notifications raised by
            // these two calls reach no one.
            SetModelData(m_camLoadModel);
            SetUpComponentsCache();
        }

        /// <summary>
        /// Runs Dispose(false), which still removes the CamLoad event subscriptions.
        /// </summary>
        ~CamLoadDeviceItem()
        {
            Dispose(false);
        }

        #endregion

        #region CamLoadDeviceItem Properties

        /// <summary>
        /// Like most properties here, the private setter returns early on an equal value, so
        /// PropertyChanged fires only on a real change.
        /// </summary>
        public string ModelManufacturer
        {
            get { return m_modelManufacturer; }
            private set
            {
                if (value == m_modelManufacturer)
                {
                    return;
                }
                m_modelManufacturer = value;
                OnPropertyChanged("ModelManufacturer");
            }
        }

        public string DeviceManufacturer
        {
            get { return m_deviceManufacturer; }
            private set
            {
                if (value == m_deviceManufacturer)
                {
                    return;
                }
                m_deviceManufacturer = value;
                OnPropertyChanged("DeviceManufacturer");
            }
        }

        public string DeviceName
        {
            get { return m_deviceName; }
            private set
            {
                if (value == m_deviceName)
                {
                    return;
                }
                m_deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        public string ModelName
        {
            get { return m_modelName; }
            private set
            {
                if (value == m_modelName)
                {
                    return;
                }
                m_modelName = value;
                OnPropertyChanged("ModelName");
            }
        }

        public uint ModelId
        {
            get { return m_modelId; }
            private set
            {
                if (value == m_modelId)
                {
                    return;
                }
                m_modelId = value;
                OnPropertyChanged("ModelId");
            }
        }

        public string SerialNumber
        {
            get { return m_serialNumber; }
            private set
            {
                if (value == m_serialNumber)
                {
                    return;
                }
                m_serialNumber = value;
                OnPropertyChanged("SerialNumber");
                // HasSerialNumber is computed from SerialNumber, so its notification is raised
                // here.
                OnPropertyChanged("HasSerialNumber");
            }
        }

        public bool HasSerialNumber
        {
            get { return !string.IsNullOrEmpty(SerialNumber); }
        }

        public bool IsSerialNumberUpgradeRequired
        {
            get { return m_isSerialNumberUpgradeRequired; }
            private set
            {
                if (value.Equals(m_isSerialNumberUpgradeRequired))
                {
                    return;
                }
                m_isSerialNumberUpgradeRequired = value;
                OnPropertyChanged("IsSerialNumberUpgradeRequired");
            }
        }

        public bool IsDeviceProgrammingSupported
        {
            get { return m_isDeviceProprammingSupported; }
            private set
            {
                if (value.Equals(m_isDeviceProprammingSupported))
                {
                    return;
                }
                m_isDeviceProprammingSupported = value;
                OnPropertyChanged("IsDeviceProgrammingSupported");
            }
        }

        public EnumCamLoadDeviceType DeviceType
        {
            get { return m_deviceType; }
            private set
            {
                if (value == m_deviceType)
                {
                    return;
                }
                m_deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        public EnumCamLoadDeviceType ModelType
        {
            get { return m_modelType; }
            private set
            {
                if (value == m_modelType)
                {
                    return;
                }
                m_modelType = value;
                OnPropertyChanged("ModelType");
                // IsCalibrationFeatureSupported is computed from ModelType, so its notification is
                // raised here.
                OnPropertyChanged("IsCalibrationFeatureSupported");
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Refreshed from UpdateEngine.TotalUpdateProgress after each progress event and after each
        /// new item is chosen.
        /// </summary>
        public int TotalUpdatesProgress
        {
            get { return m_totalUpdateProgress; }
            private set
            {
                if (m_totalUpdateProgress == value)
                {
                    return;
                }
                m_totalUpdateProgress = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("TotalUpdatesProgress"));
                }
            }
        }

        /// <summary>
        /// True while UpdateEngine's list is non-null and non-empty; the setter ignores its value
        /// and only raises the notification, so SetUpdateEnded must clear the list for this to read
        /// false. In Update, SetUpdateStarted raises the notification before SetUpdateList runs, so
        /// a listener reading it at that moment sees false.
        /// </summary>
        public bool IsUpdateInProgress
        {
            // Reading this creates UpdateEngine if it does not exist yet.
            get { return UpdateEngine.UpdateList != null && UpdateEngine.UpdateList.Count > 0; }
            private set
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsUpdateInProgress"));
                }
            }
        }

        public string UpdateStatusMessage
        {
            get { return m_lastStatusMessage; }
            private set
            {
                // Compared ignoring case, so a message that differs only in case neither replaces
                // the stored text nor notifies.
                if (string.Compare(m_lastStatusMessage, value, true) == 0)
                {
                    return;
                }
                m_lastStatusMessage = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UpdateStatusMessage"));
                }
            }
        }

        public bool ReconnectionRequired
        {
            get { return m_reconnectionRequired; }
            private set
            {
                if (m_reconnectionRequired == value)
                {
                    return;
                }
                m_reconnectionRequired = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ReconnectionRequired"));
                }
            }
        }

        /// <summary>
        /// The only public setter among these; compared ordinally ignoring case.
        /// </summary>
        public string WarningMessage
        {
            get { return m_warningMessage; }
            set
            {
                if (string.Compare(m_warningMessage, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
                m_warningMessage = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("WarningMessage"));
                }
            }
        }

        /// <summary>
        /// OR-ed with IsUpdateInProgress, so setting the field false leaves this true while the
        /// update list still has items. The field follows UpdateStarted and UpdateStopped for any
        /// model of the same device.
        /// </summary>
        public bool IsBusy
        {
            get { return (m_isBusy || IsUpdateInProgress); }
            private set
            {
                if (m_isBusy == value)
                {
                    return;
                }
                m_isBusy = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsBusy"));
                }
            }
        }

        public bool IsCalibrationFeatureSupported
        {
            // True only for the Monitor device type.
            get { return ModelType == EnumCamLoadDeviceType.Monitor; }
        }

        public bool IsFirmwarePackageUploadSupported
        {
            get { return m_isFirmwarePackageUploadSupported; }
            private set
            {
                if (value.Equals(m_isFirmwarePackageUploadSupported))
                {
                    return;
                }
                m_isFirmwarePackageUploadSupported = value;
                OnPropertyChanged("IsFirmwarePackageUploadSupported");
            }
        }

        /// <summary>
        /// SetModelData replaces this with a component named Firmware when package upload is
        /// supported and with the placeholder when the model is missing.
        /// </summary>
        public InDeviceComponent FirmwarePackageComponent
        {
            get { return m_firmwarePackageComponent; }
            private set
            {
                if (value.Equals(m_firmwarePackageComponent))
                {
                    return;
                }
                m_firmwarePackageComponent = value;
                OnPropertyChanged("FirmwarePackageComponent");
            }
        }

        public bool DisconnectsAfterPackageUploaded
        {
            get { return m_disconnectsAfterPackageUploaded; }
            private set
            {
                if (value.Equals(m_disconnectsAfterPackageUploaded))
                {
                    return;
                }
                m_disconnectsAfterPackageUploaded = value;
                OnPropertyChanged("DisconnectsAfterPackageUploaded");
            }
        }

        /// <summary>
        /// Notified by the HardwareRevision setter.
        /// </summary>
        public bool IsHardwareRevisionKnown
        {
            get { return !string.IsNullOrEmpty(HardwareRevision); }
        }

        public string HardwareRevision
        {
            get { return m_hardwareRevision; }
            private set
            {
                if (value == m_hardwareRevision)
                {
                    return;
                }
                m_hardwareRevision = value;
                OnPropertyChanged("HardwareRevision");
                OnPropertyChanged("IsHardwareRevisionKnown");
            }
        }

        public bool SupportsLanguagePacks
        {
            // Fixed at false for every item of this class.
            get { return false; }
        }

        /// <summary>
        /// CamLoad reports no mount, so firmware files limited to mounts never match a CamLoad
        /// model.
        /// </summary>
        public string MountType
        {
            get { return string.Empty; }
        }

        #endregion

        #region Update Events

        /// <summary>
        /// Acts only on a model-data-changed event for this device and model, then reads the model
        /// again from CamLoad and refreshes the properties. The component cache is not rebuilt
        /// here; SetUpComponentsCache runs again at the next ProcessNextUpdateItem.
        /// </summary>
        private void OnCamLoadEvent(object sender, CamLoadEventArgs args)
        {
            if ((DeviceId != args.DeviceID) || (ModelIndex != args.ModelIndex))
            {
                return;
            }
            if (args.Type != EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_MODEL_DATA_CHANGED)
            {
                return;
            }
            // Update model information
            ICamLoadModel model = null;
            lock (m_modelDataLock)
            {
                if (m_camLoad != null)
                {
                    try
                    {
                        model = m_camLoad.GetModel(m_camLoadDeviceId, m_camLoadModelIndex);
                    }
                    catch (CamLoadException)
                    {
                    }
                }
                // Stored even when null, so a failed re-read leaves the item without a model until
                // a later event succeeds.
                m_camLoadModel = model;
            }
            // Called outside m_modelDataLock; SetModelData takes its own lock.
            SetModelData(model);
        }

        /// <summary>
        /// Both manufacturer properties take ParentDevice.Manufacturer. With a null model only two
        /// properties change: programming support turns off and the package component becomes the
        /// placeholder, while names, serial number and the rest keep their last values.
        /// </summary>
        private void SetModelData(ICamLoadModel model)
        {
            lock (m_lockModelRelatedProperties)
            {
                if (model != null)
                {
                    ModelName = model.Name;
                    DeviceName = model.ParentDevice.Name;
                    DeviceManufacturer = model.ParentDevice.Manufacturer;
                    ModelManufacturer = model.ParentDevice.Manufacturer;
                    DeviceType = model.ParentDevice.Type;
                    ModelType = model.Type;
                    ModelId = model.ModelId;
                    IsDeviceProgrammingSupported = model.IsDeviceProgrammingSupported;
                    HardwareRevision = model.HardwareRevision;
                    DisconnectsAfterPackageUploaded = model.DisconnectsAfterPackageUpload;

                    SerialNumber = model.SerialNumber;
                    IsSerialNumberUpgradeRequired = model.IsSerialUpgradeRequired;
                    IsFirmwarePackageUploadSupported = model.SupportsPackageUpload;
                    // When package upload is not supported the previous FirmwarePackageComponent
                    // is kept, not reset.
                    if (IsFirmwarePackageUploadSupported)
                    {
                        // The package version fills both the version and the user-friendly
                        // version, the two values that SetUpComponentsCache takes from each
                        // component.
                        FirmwarePackageComponent = new InDeviceComponent("Firmware",
                                                                         model.FirmwarePackageVersion,
                                                                         model.FirmwarePackageVersion);
                    }
                }
                else
                {
                    IsDeviceProgrammingSupported = false;
                    FirmwarePackageComponent = s_invalidComponent;
                }
            }
        }

        /// <summary>
        /// Replaces the status text with whatever message CamLoad sends for this model.
        /// </summary>
        private void CamLoadUpdateStatusChangedHandler(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
        {
            if (args.DeviceID != DeviceId || args.ModelIndex != ModelIndex)
            {
                return;
            }
            UpdateStatusMessage = args.Message;
        }

        private void CamLoadUpdateReconnectRequiredHandler(object sender,
                                                           CamLoadFirmwareUpdateStateChangedEventArgs args)
        {
            if (args.DeviceID != DeviceId || args.ModelIndex != ModelIndex)
            {
                return;
            }
            // Writes the backing field; ProcessNextUpdateItem reads it after choosing the next
            // item.
            m_reconnectionRequired = true;
        }

        /// <summary>
        /// IsBusy is set for any model of the same device, so an update on one model makes the
        /// others report busy, and Update and UpdateComponent throw for them.
        /// </summary>
        private void CamLoadUpdateStartedHandler(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
        {
            if (args.DeviceID != DeviceId)
            {
                return;
            }
            IsBusy = true;
            if (args.ModelIndex != ModelIndex)
            {
                return;
            }
            // Only re-raises the notification; the value comes from the update list.
            IsUpdateInProgress = true;
        }

        /// <summary>
        /// After the first item, which Update or UpdateComponent starts, the queue moves on when
        /// CamLoad raises UpdateStopped for this model, or when SetAlertResponse continues.
        /// </summary>
        private void CamLoadUpdateStoppedHandler(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
        {
            if (args.DeviceID != DeviceId)
            {
                return;
            }
            IsBusy = false;
            if (args.ModelIndex != ModelIndex)
            {
                return;
            }
            ProcessNextUpdateItem();
        }

        /// <summary>
        /// Reports the current item's result to UpdateEngine; an empty message keeps the previous
        /// status text.
        /// </summary>
        private void CamLoadUpdateSuccededHandler(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
        {
            if (args.DeviceID != DeviceId || args.ModelIndex != ModelIndex)
            {
                return;
            }
            if (!string.IsNullOrEmpty(args.Message))
            {
                UpdateStatusMessage = args.Message;
            }
            UpdateEngine.ItemUpdated(CurrentlyUpdatedComponent,
                                     true);
        }

        /// <summary>
        /// Same as the success handler but reports false for the current item.
        /// </summary>
        private void CamLoadUpdateFailedHandler(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
        {
            if (args.DeviceID != DeviceId || args.ModelIndex != ModelIndex)
            {
                return;
            }
            if (!string.IsNullOrEmpty(args.Message))
            {
                UpdateStatusMessage = args.Message;
            }
            UpdateEngine.ItemUpdated(CurrentlyUpdatedComponent,
                                     false);
        }

        /// <summary>
        /// Ignored when no update list is active; the item's progress is written before the total
        /// is read back from UpdateEngine.
        /// </summary>
        private void CamLoadUpdateProgressChangedHandler(object sender,
                                                         CamLoadFirmwareUpdateProgressChangedEventArgs args)
        {
            if (args.DeviceID != DeviceId || args.ModelIndex != ModelIndex)
            {
                return;
            }
            if (!IsUpdateInProgress)
            {
                return;
            }
            CurrentlyUpdatedComponent.Progress = (int)args.Progress;
            TotalUpdatesProgress = UpdateEngine.TotalUpdateProgress;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Records the start time and raises the busy notifications before any list exists.
        /// </summary>
        private void SetUpdateStarted()
        {
            UpdateStartTime = DateTime.Now;
            IsUpdateInProgress = true;
            IsBusy = true;
        }

        /// <summary>
        /// Clearing UpdateList is what turns IsUpdateInProgress false, and the null item switches
        /// UpdatingComponentData to the idle placeholder.
        /// </summary>
        private void SetUpdateEnded(string statusMessage = "Update finished")
        {
            UpdateEngine.UpdateList = null;
            CurrentlyUpdatedComponent = null;
            IsUpdateInProgress = false;
            IsBusy = false;
            UpdateStatusMessage = statusMessage;
        }

        /// <summary>
        /// Checks run in a fixed order: a successful item with an alert pauses the queue, and a
        /// successful package upload to a device that disconnects ends it. Otherwise the cache is
        /// rebuilt, the next item is chosen, and the queue ends when none is left, attempts run out
        /// or a reconnect was requested. Only then is the CamLoad call started. A CamLoadException
        /// from any step ends the queue with "Update failed".
        /// </summary>
        private void ProcessNextUpdateItem()
        {
            try
            {
                if ((CurrentlyUpdatedComponent != null) && (CurrentlyUpdatedComponent.LastUpdateResult) &&
                    (CurrentlyUpdatedComponent.HasAlert))
                {
                    AlertText = CurrentlyUpdatedComponent.Alert;
                    // Clearing the item makes the first two checks fail when
                    // SetAlertResponse(true) calls back in, so that call goes on to fetch the next
                    // item.
                    CurrentlyUpdatedComponent = null;
                    IsAlertSet = true;
                    return;
                }
                if ((CurrentlyUpdatedComponent != null) && (CurrentlyUpdatedComponent.LastUpdateResult) &&
                    (CurrentlyUpdatedComponent.IsFirmwarePackageUpload) && (DisconnectsAfterPackageUploaded))
                {
                    // AlertText is set before SetUpdateEnded clears the list, so a later
                    // SetAlertResponse only clears the alert and returns because no update is in
                    // progress.
                    AlertText =
                        "Please follow the update progress on the display or LEDs of the device. The device may disconnect while updating.";
                    CurrentlyUpdatedComponent = null;
                    SetUpdateEnded("Firmware uploaded, progress displayed on the device.");
                    // A model name containing IXM in any case gets the text but no alert prompt.
                    if (ModelName.IndexOf("IXM", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        IsAlertSet = true;
                    }
                    return;
                }
                // FirmwareComponents is refreshed from the model before the next item is chosen.
                SetUpComponentsCache();
                CurrentlyUpdatedComponent = UpdateEngine.GetNextUpdateItem(null);
                TotalUpdatesProgress = UpdateEngine.TotalUpdateProgress;

                if (CurrentlyUpdatedComponent == null)
                {
                    SetUpdateEnded("Update finished");
                    return;
                }
	            // An item that has already been tried once and retried MAX_RETRY_COUNT times ends
	            // the whole queue, not just that item.
	            if (CurrentlyUpdatedComponent.UpdateAttempts > MAX_RETRY_COUNT)
                {
                    SetUpdateEnded("Update of " + CurrentlyUpdatedComponent.ComponentName + " Failed");
                    return;
                }
                // Checked after an item is chosen, so a reconnect request ends the queue even
                // while items remain.
                if (ReconnectionRequired)
                {
                    ReconnectionRequired = false;
                    SetUpdateEnded("Update failed.Please reconnect device");
                    return;
                }

                // A package upload goes by model index, while a component update goes by model
                // name and component name.
                if (CurrentlyUpdatedComponent.IsFirmwarePackageUpload)
                {
                    m_camLoad.UpdateFirmwarePackage(CurrentlyUpdatedComponent.Binary,
                                                    m_camLoadDeviceId,
                                                    m_camLoadModelIndex);
                }
                else
                {
                    // The model name is read under the lock because the model can be swapped or
                    // cleared at the same time; without a model an empty name is sent.
                    lock (m_modelDataLock)
                    {
                        m_camLoad.UpdateFirmware(CurrentlyUpdatedComponent.Binary,
                                                 m_camLoadDeviceId,
                                                 m_camLoadModel == null ? string.Empty : m_camLoadModel.Name,
                                                 CurrentlyUpdatedComponent.ComponentName);
                    }
                }
            }
            catch (CamLoadException ex)
            {
                // The queue is reset before logging, and the exception is not rethrown to the
                // caller.
                SetUpdateEnded("Update failed");
                Program.Log.LogLine(string.Format("{0} ({1}): Failed to update {2}", ModelName, SerialNumber,
                                                   CurrentlyUpdatedComponent == null
                                                       ? "[None]"
                                                       : CurrentlyUpdatedComponent.ComponentName), LogMsgType.LogMsgError);
                Program.Log.LogLine(ex);
            }
        }

        /// <summary>
        /// The list is cleared before reading, so a CamLoadException during enumeration leaves it
        /// holding only the components read so far. FirmwareComponents is notified in every case.
        /// </summary>
        private void SetUpComponentsCache()
        {
            m_firmwareComponents.Clear();
            try
            {
                lock (m_modelDataLock)
                {
                    if (m_camLoadModel != null)
                    {
                        foreach (ICamLoadFirmwareComponent comp in m_camLoadModel.FirmwareComponents)
                        {
                            m_firmwareComponents.Add(new InDeviceComponent(comp.Name,
                                                                           comp.Version,
                                                                           comp.VersionUserFriendly));
                        }
                    }
                }
            }
            catch (CamLoadException)
            {
                // do nothing;
            }
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("FirmwareComponents"));
            }
        }

        /// <summary>
        /// Copies the handler into a local so it cannot become null between the check and the call.
        /// </summary>
        private void OnPropertyChanged(string propertyname)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        #endregion

        private UpdateEngine UpdateEngine
        {
            // Created once and passed this item.
            get { return m_updateEngine ?? (m_updateEngine = new UpdateEngine(this)); }
        }

        private UpdateListItem CurrentlyUpdatedComponent
        {
            get { return m_currentlyUpdatedComponent; }
            set
            {
                m_currentlyUpdatedComponent = value;
                // A package upload maps to FirmwarePackage and any other item to
                // FirmwareComponent.
                UpdatingComponentData = value == null
                                            ? s_idleComponent
                                            : new UpdatingComponent(value.ComponentName,
                                                                    value.IsFirmwarePackageUpload
                                                                        ? UpdatingComponentType.FirmwarePackage
                                                                        : UpdatingComponentType.FirmwareComponent);
            }
        }

        public UpdatingComponent UpdatingComponentData
        {
            get { return m_updatingComponentData; }
            private set
            {
                // Names are compared ignoring case with null treated as empty, so a change from
                // "Main" to "MAIN" with the same type raises no notification.
                if (string.Equals(m_updatingComponentData.Name ?? string.Empty, value.Name ?? string.Empty,
                                  StringComparison.InvariantCultureIgnoreCase)
                    &&
                    m_updatingComponentData.Type == value.Type)
                {
                    return;
                }
                m_updatingComponentData = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UpdatingComponentData"));
                }
            }
        }

        #region IDeviceItem Members

        /// <summary>
        /// Throws IDeviceItemBusyException while busy; otherwise queues a one-item list built from
        /// the given name and file and starts it at once.
        /// </summary>
        public void UpdateComponent(string name, string file)
        {
            if (IsBusy || IsUpdateInProgress)
            {
                throw new IDeviceItemBusyException("Device is busy");
            }
            SetUpdateStarted();
            var components = new List<UpdateListItem>
                                 {
                                     new UpdateListItem(name, file, "", false, false)
                                 };
            UpdateEngine.UpdateList = components;
            ProcessNextUpdateItem();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private uint DeviceId
        {
            get { return m_camLoadDeviceId; }
        }

        private uint ModelIndex
        {
            get { return m_camLoadModelIndex; }
        }


        public IEnumerable<ICamLoadService> Services()
        {
            // The lock covers only reading the reference; the caller enumerates the result after
            // the lock is released.
            lock (m_modelDataLock)
            {
                // After disposal, or when the model could not be read again, there is none.
                return m_camLoadModel == null ? new List<ICamLoadService>() : m_camLoadModel.Services;
            }
        }

        public IEnumerable<InDeviceComponent> FirmwareComponents
        {
            // A copy, so callers cannot change the cache and a later Clear does not affect what
            // they hold.
            get { return new List<InDeviceComponent>(m_firmwareComponents); }
        }

        /// <summary>
        /// Returns 0 both when CamLoad reports 0 and when there is no model or CamLoad throws.
        /// </summary>
        public short CompareComponent(string componentName, string componentVersion)
        {
            short result = 0;
            try
            {
                lock (m_modelDataLock)
                {
                    if (m_camLoadModel != null)
                    {
                        result =
                            m_camLoadModel.ParentCamLoad.CompareFWComponentVersion(m_camLoadDeviceId,
                                                                                   m_camLoadModel.Name,
                                                                                   componentName,
                                                                                   componentVersion);
                    }
                }
            }
            catch (CamLoadException ex)
            {
                Program.Log.LogLine(ex);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Returns 1 when the given version is newer, -1 when the device's is newer and 0 when they
        /// match. Without a valid package component the result is 0 for an empty version and 1
        /// otherwise; with one, an empty version gives -1. Example: device "1.2.0" and update
        /// "1.10" give 1, because Version compares minor 2 with 10 as numbers.
        /// </summary>
        public short CompareFirmwarePackageVersion(string versionToCompareTo)
        {
            InDeviceComponent component = FirmwarePackageComponent;
            if (!component.IsValid)
            {
                if (string.IsNullOrEmpty(versionToCompareTo))
                {
                    return 0;
                }
                return 1;
            }
            if (string.IsNullOrEmpty(versionToCompareTo))
            {
                return -1;
            }
            // new Version throws on a malformed string, and nothing here catches it.
            var shipped = new Version(component.ComponentVersion);
            var update = new Version(versionToCompareTo);
            if (shipped > update)
            {
                return -1;
            }
            if (shipped < update)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Null becomes empty and the serial is upper-cased; a CamLoad rejection reaches the caller
        /// as an ArgumentException with the CamLoad error as its inner exception.
        /// </summary>
        public void UpgradeSerialNumber(string serialNumber)
        {
            string serial = (serialNumber ?? string.Empty).ToUpperInvariant();
            try
            {
                m_camLoad.UpgradeSerialNumber(m_camLoadDeviceId, m_camLoadModelIndex, serial);
            }
            catch (CamLoadException ex)
            {
                throw new ArgumentException("Given serial number is not valid.", ex);
            }
        }

        /// <summary>
        /// Upper-cased like UpgradeSerialNumber; any exception from CamLoad yields false.
        /// </summary>
        public bool IsSerialNumberValid(string serialNumber)
        {
            string serial = (serialNumber ?? string.Empty).ToUpperInvariant();
            try
            {
                return m_camLoad.IsSerialNumberValid(m_camLoadDeviceId, m_camLoadModelIndex, serial);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// When CamLoad throws, the input version is returned unchanged and the error is logged.
        /// </summary>
        public string ConvertVersionToUserFriendly(string componentName, string inputVersion)
        {
            try
            {
                return m_camLoad.FormatToUserFriendlyFWComponentVersion(DeviceId,
                                                                        ModelName,
                                                                        componentName,
                                                                        inputVersion);
            }
            catch (CamLoadException ex)
            {
                Program.Log.LogLine(ex);
                return inputVersion;
            }
        }

        public DateTime UpdateStartTime { get; private set; }

        /// <summary>
        /// Throws IDeviceItemBusyException while busy. An ArgumentException from building the list
        /// or starting the first item resets the state to finished and is rethrown;
        /// CamLoadExceptions are handled inside ProcessNextUpdateItem.
        /// </summary>
        public void Update(IFirmwareSet firmware)
        {
            if (IsBusy || IsUpdateInProgress)
            {
                throw new IDeviceItemBusyException("Device is busy");
            }
            SetUpdateStarted();
            try
            {
                UpdateEngine.SetUpdateList(firmware);
                ProcessNextUpdateItem();
            }
            catch (ArgumentException)
            {
                SetUpdateEnded("Update finished");
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Set by ProcessNextUpdateItem to pause or finish with a prompt; cleared only by
        /// SetAlertResponse.
        /// </summary>
        public bool IsAlertSet
        {
            get { return m_isAlertSet; }
            private set
            {
                if (value == m_isAlertSet)
                {
                    return;
                }
                m_isAlertSet = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsAlertSet"));
                }
            }
        }

        public string AlertText
        {
            // Never returns null, even before any alert has been set.
            get { return m_AlertText ?? string.Empty; }
            private set
            {
                if (value == m_AlertText)
                {
                    return;
                }
                m_AlertText = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AlertText"));
                }
            }
        }

        /// <summary>
        /// Does nothing without an alert. After clearing it, continue moves on to the next item and
        /// cancel ends the queue, after which "Update canceled" replaces the "Update finished"
        /// text.
        /// </summary>
        public void SetAlertResponse(bool @continue)
        {
            if (!IsAlertSet)
            {
                return;
            }
            IsAlertSet = false;
            AlertText = "";
            if (!IsUpdateInProgress)
            {
                return;
            }
            if (@continue)
            {
                ProcessNextUpdateItem();
            }
            else
            {
                SetUpdateEnded("Update finished");
                UpdateStatusMessage = "Update canceled";
            }
        }

        /// <summary>
        /// A uint matches on device id only, so it equals every model of that device. Another item
        /// must be alive, still have a model and share device id and model index. A string matches
        /// the serial number ordinally and case-sensitively, never when this item has none, and
        /// null falls through to base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Always support the comparision with SerialNumber
            if (obj == null)
            {
                return base.Equals(obj);
            }
            if (obj is uint)
            {
                return ((uint) obj) == m_camLoadDeviceId;
            }
            if (obj is CamLoadDeviceItem)
            {
                var item = (CamLoadDeviceItem) obj;
                lock (item.m_modelDataLock)
                {
                    if (item.IsDisposed || (item.m_camLoadModel == null))
                    {
                        return false;
                    }
                }
                if ((item.m_camLoadDeviceId == m_camLoadDeviceId) && (item.m_camLoadModelIndex == m_camLoadModelIndex))
                {
                    return true;
                }
                return false;
            }
            if (obj is string)
            {
                if (string.IsNullOrEmpty(SerialNumber))
                {
                    return false;
                }
                return (string.CompareOrdinal((string) obj, SerialNumber) == 0);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Built from device id and model index, so two items that Equals treats as the same
            // always hash alike.
            return ("DevID:" + m_camLoadDeviceId + "ModId:" + m_camLoadModelIndex).GetHashCode();
        }

        #region IEquatable<IDeviceItem> Members

        /// <summary>
        /// Returns false, logging a warning, when either item is disposed; unlike Equals(object) it
        /// does not test whether the other item still has a model.
        /// </summary>
        public bool Equals(IDeviceItem other)
        {
            if (other == null)
            {
                return false;
            }
            if (IsDisposed)
            {
                Program.Log.LogLine("Access to disposed device", LogMsgType.LogMsgWarning, false);
                return false;
            }
            if (other is CamLoadDeviceItem)
            {
                var item = (other as CamLoadDeviceItem);
                if (item.IsDisposed)
                {
                    Program.Log.LogLine("Using disposed device for comparison", LogMsgType.LogMsgWarning, false);
                    return false;
                }
                if ((item.m_camLoadDeviceId == m_camLoadDeviceId) && (item.m_camLoadModelIndex == m_camLoadModelIndex))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the subscriptions have already been removed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so finalizer and Dispose take the same path.
        /// IsDisposed is set first, so the Equals overloads return false from then on for a
        /// disposed item. The model is dropped and PropertyChanged subscribers are cleared.
        /// </summary>
        private void Dispose(bool disposing)
        {
            IsDisposed = true;
            if (m_camLoad != null)
            {
                m_camLoad.UpdateStarted -= CamLoadUpdateStartedHandler;
                m_camLoad.UpdateStopped -= CamLoadUpdateStoppedHandler;
                m_camLoad.UpdateProgressChanged -= CamLoadUpdateProgressChangedHandler;
                m_camLoad.UpdateNewStatusMessage -= CamLoadUpdateStatusChangedHandler;
                m_camLoad.UpdateSuccess -= CamLoadUpdateSuccededHandler;
                m_camLoad.UpdateFailure -= CamLoadUpdateFailedHandler;
                m_camLoad.UpdateReconnectRequired -= CamLoadUpdateReconnectRequiredHandler;
                m_camLoad.CamLoadEvent -= OnCamLoadEvent;
            }
            lock (m_modelDataLock)
            {
                m_camLoadModel = null;
            }
            PropertyChanged = null;
        }

        #endregion
    }
}
