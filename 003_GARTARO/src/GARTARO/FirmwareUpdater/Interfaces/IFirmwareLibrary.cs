using System;
using System.Collections.Generic;

namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// Called when a firmware set is added to or removed from a source or the library.
    /// </summary>
    internal delegate void IFirmwareLibraryChangedHandler(IFirmwareSet set);

    /// <summary>
    /// Gathers the firmware sets of all sources and gives each source its folders.
    /// </summary>
    internal interface IFirmwareLibrary
    {
        ICollection<IFirmwareSet> FirmwareFiles { get; }

        bool IsBatchOperationInProgress { get; }

        event IFirmwareLibraryChangedHandler ItemAdded;

        event IFirmwareLibraryChangedHandler ItemRemoved;

        /// <summary>
        /// Event is fired after batch operation was started.
        /// </summary>
        event EventHandler ModificationsStarted;

        /// <summary>
        /// Event is fired after batch operation was finished.
        /// </summary>
        event EventHandler ModificationsFinished;

        ICollection<IFirmwareSet> GetCompatibleFirmware(IDeviceItem device);

        bool IsFileSupported(string fileName);

        void AddFirmwareFile(string fileName);

        void StartBatchOperation();

        void FinishBatchOperation();

        string GetCacheFolder(IFirmwareSource source);

        string GetTempFolder(IFirmwareSource source);

        string GetBinaryFolder(IFirmwareSource source);
    }
}
