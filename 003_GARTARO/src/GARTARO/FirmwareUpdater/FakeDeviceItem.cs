/*
 * An IDeviceItem whose members are constants or do nothing. Reads return fixed text, false, zero
 * or empty collections, the version comparisons report equal, and the calls that would change a
 * device throw InvalidOperationException. The only state is the serial number and start time set
 * in the constructor, plus the IsDisposed flag. PropertyChanged is never raised, so a bound view
 * shows the same values until Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using GARTARO.CamLoad;
using GARTARO.CamLoad.Enums;
using GARTARO.FirmwareUpdater.Interfaces;

namespace GARTARO.FirmwareUpdater
{
    /// <summary>
    /// A device that exists only in the list, added from the debug menu to try the screens. It
    /// has no components and cannot be programmed; each one gets its own serial number.
    /// </summary>
    internal class FakeDeviceItem : IDeviceItem
    {
        /// <summary>
        /// Shared by all instances and only ever incremented, so a serial number is not handed out
        /// again after its fake is disposed.
        /// </summary>
        private static int s_count;
        private readonly string m_serialNumber;

        public FakeDeviceItem()
        {
            // Interlocked keeps fakes built on different threads from drawing the same number. The
            // first fake gets FAKE0001; from the 10000th on, the format pads nothing and the
            // number grows to five digits, as in FAKE10000.
            m_serialNumber = "FAKE" + Interlocked.Increment(ref s_count).ToString("0000");
            // Set once, so this is the time the fake was created, not the time of any update.
            UpdateStartTime = DateTime.Now;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ModelManufacturer { get { return "Fake Manufacturer"; } }
        public string DeviceManufacturer { get { return ModelManufacturer; } }
        public string DeviceName { get { return "Fake Device"; } }
        public string ModelName { get { return DeviceName; } }
        public uint ModelId { get { return 0; } }
        public string SerialNumber { get { return m_serialNumber; } }
        public bool HasSerialNumber { get { return true; } }
        public bool IsSerialNumberUpgradeRequired { get { return false; } }
        public bool IsDeviceProgrammingSupported { get { return false; } }
        public EnumCamLoadDeviceType DeviceType { get { return EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_CAMBODY_GENERIC; } }
        public EnumCamLoadDeviceType ModelType { get { return DeviceType; } }
        public string MountType { get { return string.Empty; } }
        public string HardwareRevision { get { return string.Empty; } }
        public bool IsDisposed { get; private set; }
        public int TotalUpdatesProgress { get { return 0; } }
        public bool IsUpdateInProgress { get { return false; } }
        public string UpdateStatusMessage { get { return string.Empty; } }
        public string WarningMessage { get { return "This device is not real"; } }
        public bool IsBusy { get { return false; } }
        public DateTime UpdateStartTime { get; private set; }
        public bool IsAlertSet { get { return false; } }
        public string AlertText { get { return string.Empty; } }
        public bool IsCalibrationFeatureSupported { get { return false; } }
        public bool IsFirmwarePackageUploadSupported { get { return false; } }
        /// <summary>
        /// Each of these three getters constructs a fresh value on every read rather than returning
        /// a stored one.
        /// </summary>
        public InDeviceComponent FirmwarePackageComponent { get { return new InDeviceComponent(); } }
        public IEnumerable<InDeviceComponent> FirmwareComponents { get { return new List<InDeviceComponent>(); } }
        public UpdatingComponent UpdatingComponentData { get { return new UpdatingComponent(string.Empty, UpdatingComponentType.None); } }

        public void Update(IFirmwareSet firmware)
        {
            throw new InvalidOperationException("A fake device cannot be updated");
        }

        public void UpdateComponent(string name, string file)
        {
            throw new InvalidOperationException("A fake device cannot be updated");
        }

        public void SetAlertResponse(bool @continue)
        {
        }

        /// <summary>
        /// Returning 0 means equal under IDeviceItem's convention, so no offered firmware version
        /// ever counts as newer than the fake's.
        /// </summary>
        public short CompareComponent(string componentName, string componentVersion)
        {
            return 0;
        }

        public short CompareFirmwarePackageVersion(string versionToCompareTo)
        {
            return 0;
        }

        public string ConvertVersionToUserFriendly(string componentName, string inputVersion)
        {
            return inputVersion;
        }

        public bool IsSerialNumberValid(string serialNumber)
        {
            return false;
        }

        public void UpgradeSerialNumber(string serialNumber)
        {
            throw new InvalidOperationException();
        }

        public IEnumerable<ICamLoadService> Services()
        {
            return new List<ICamLoadService>();
        }

        /// <summary>
        /// Reference equality: two fakes are never equal, so a collection's Contains finds a fake
        /// only as the very same instance.
        /// </summary>
        public bool Equals(IDeviceItem other)
        {
            return ReferenceEquals(this, other);
        }

        public void Dispose()
        {
            IsDisposed = true;
            // Dropping every handler here means a disposed fake keeps no subscriber reachable
            // through its event.
            PropertyChanged = null;
        }
    }
}
