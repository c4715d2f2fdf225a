using System.Collections.Generic;

namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// Called when a firmware source has finished loading its list.
    /// </summary>
    internal delegate void IFirmwareSourceReadyHandler(IFirmwareSource source);

    /// <summary>
    /// A place firmware sets come from, such as an update server or files the user added.
    /// </summary>
    internal interface IFirmwareSource
    {
        string Name { get; }

        string DisplayName { get; }

        string Path { get; }

        ICollection<IFirmwareSet> FirmwareSets { get; }

        event IFirmwareLibraryChangedHandler FirmwareSetAdded;

        event IFirmwareLibraryChangedHandler FirmwareSetRemoved;

        string GetCacheFolder(IFirmwareSet set);

        string GetTempFolder(IFirmwareSet set);

        string GetBinaryFolder(IFirmwareSet set);

        bool CanAddFile(string fileName);

        void AddFile(string fileName);
    }
}
