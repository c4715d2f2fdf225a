using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// A firmware release offered by a source: its download and extraction state, its components
    /// and the devices it fits.
    /// </summary>
    internal interface IFirmwareSet : INotifyPropertyChanged
    {
        string Name { get; }

        IFirmwareSource Source { get; }

        DateTime ReleaseDate { get; }

        bool NeedsDownload { get; }

        bool IsDownloading { get; }

        bool NeedsExtraction { get; }

        string ReleaseNotes { get; }

        bool HasReleaseNotes { get; }

        string PackageVersion { get; }

        ICollection<IFirmwareComponent> Components { get; }

        bool IsSuperPack { get; }

        string DisplayName(IDeviceItem device);

        string Version(IDeviceItem device);

        bool IsCompatible(IDeviceItem device);

        string GetPackagePath();

        IEnumerable<IFirmwareComponent> CompatibleComponents(IDeviceItem device);

        void Download(IDownloadManager manager);

        bool Extract();
    }
}
