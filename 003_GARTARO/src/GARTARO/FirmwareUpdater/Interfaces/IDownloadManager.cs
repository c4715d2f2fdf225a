using System.ComponentModel;

namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// Called when a queued download ends, successfully or not.
    /// </summary>
    internal delegate void IDownloadManagerDownloadCompleteHandler(bool success, string message, string remoteFileName, string targetFileName);

    /// <summary>
    /// Queues file downloads and reports their state through PropertyChanged.
    /// </summary>
    internal interface IDownloadManager : INotifyPropertyChanged
    {
        string StatusMessage { get; }

        int TotalDownloadProgress { get; }

        int TotalDownloadQueueSize { get; }

        int RemainingDownloadJobs { get; }

        string CurrentDownloadFileName { get; }

        event IDownloadManagerDownloadCompleteHandler DownloadOperationCompleted;

        void DownloadFileAsync(string RemoteFileName, string TargetFileName, IDownloadManagerDownloadCompleteHandler FinishedCallback);
    }
}
