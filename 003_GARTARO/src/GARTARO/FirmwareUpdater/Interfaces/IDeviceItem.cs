/*
 * The contract that every entry of DevicesList.Devices meets. The interface itself extends
 * IEquatable<IDeviceItem>, so EqualityComparer<IDeviceItem>.Default calls that Equals. As a
 * result, ObservableCollection.Contains on the device list uses each implementation's own idea of
 * sameness, such as reference identity for FakeDeviceItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GARTARO.CamLoad;
using GARTARO.CamLoad.Enums;

namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// A connected device as the updater shows and updates it, whichever way it is reached.
    /// </summary>
    internal interface IDeviceItem : INotifyPropertyChanged, IDisposable, IEquatable<IDeviceItem>
    {
        string ModelManufacturer { get; }

        string DeviceManufacturer { get; }

        string DeviceName { get; }

        string ModelName { get; }

        uint ModelId { get; }

        string SerialNumber { get; }

        bool HasSerialNumber { get; }

        bool IsSerialNumberUpgradeRequired { get; }

        bool IsDeviceProgrammingSupported { get; }

        EnumCamLoadDeviceType DeviceType { get; }

        EnumCamLoadDeviceType ModelType { get; }

        string MountType { get; }

        string HardwareRevision { get; }

        /// <summary>
        /// True after Dispose, as FakeDeviceItem shows. DevicesList disposes an entry before
        /// removing it, so code that still holds a reference can check this flag.
        /// </summary>
        bool IsDisposed { get; }

        int TotalUpdatesProgress { get; }

        bool IsUpdateInProgress { get; }

        string UpdateStatusMessage { get; }

        string WarningMessage { get; }

        bool IsBusy { get; }

        DateTime UpdateStartTime { get; }

        bool IsAlertSet { get; }

        string AlertText { get; }

        bool IsCalibrationFeatureSupported { get; }

        bool IsFirmwarePackageUploadSupported { get; }

        InDeviceComponent FirmwarePackageComponent { get; }

        IEnumerable<InDeviceComponent> FirmwareComponents { get; }

        UpdatingComponent UpdatingComponentData { get; }

        /// <summary>
        /// FakeDeviceItem throws InvalidOperationException here and in UpdateComponent, and it
        /// reports IsDeviceProgrammingSupported as false.
        /// </summary>
        void Update(IFirmwareSet firmware);

        void UpdateComponent(string name, string file);

        void SetAlertResponse(bool @continue);

        /// <summary>
        /// Positive when componentVersion is newer than the version in the device, negative when
        /// older, 0 when equal.
        /// </summary>
        short CompareComponent(string componentName, string componentVersion);

        short CompareFirmwarePackageVersion(string versionToCompareTo);

        string ConvertVersionToUserFriendly(string componentName, string inputVersion);

        bool IsSerialNumberValid(string serialNumber);

        void UpgradeSerialNumber(string serialNumber);

        IEnumerable<ICamLoadService> Services();
    }
}
