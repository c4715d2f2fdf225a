/*
 * Downloads files one at a time through a single WebClient and reports status and overall progress
 * through property change notifications. DownloadFileAsync adds a job to a FIFO queue and starts
 * it if nothing was queued before. The job at the head of the queue is the one being downloaded.
 * When it finishes, the completion handler removes it, counts it as completed, raises
 * DownloadOperationCompleted and the job's own callback, and then starts the next job. Progress
 * events store a per-job percentage that RecalculateProgress averages. m_downloadsQueue also
 * serves as the lock for the queue and the completed count. DownloadFile is a separate blocking
 * download that does not touch the queue.
 */
using System;
using System.Collections.Generic;
using GARTARO.FirmwareUpdater.Interfaces;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace GARTARO.FirmwareUpdater.Utilities
{
	class DownloadManager : IDownloadManager, INotifyPropertyChanged
	{		
		/// <summary>
		/// One queued job. It is passed to WebClient as the user token, so progress and completion
		/// events can find the job again through UserState.
		/// </summary>
		class DownloadItem
		{
			public string RemoteFile;
			public string TargetFile;
			public IDownloadManagerDownloadCompleteHandler Callback;
			/// <summary>
			/// Last percentage (0-100) reported for this job, read by RecalculateProgress.
			/// </summary>
			public int Progress;

			public DownloadItem(string file, string targetFile, IDownloadManagerDownloadCompleteHandler callback)
			{
				RemoteFile = file;
				TargetFile = targetFile;
				Callback = callback;
				Progress = 0;
			}
		}

		string m_lastStatusMessage;
		int m_totalProgress;
		Queue<DownloadItem> m_downloadsQueue;
		/// <summary>
		/// Jobs finished since the queue last ran empty. StartNextDownload resets it to 0 when it
		/// finds nothing left to peek.
		/// </summary>
		int m_completedDownloads;
		WebClient m_webClient;
		
		public string StatusMessage { get { return m_lastStatusMessage; } private set { m_lastStatusMessage = value; NotifyPropertyChanged("StatusMessage"); } }
		/// <summary>
		/// Returns early on an unchanged value, so frequent progress events only notify on real
		/// changes.
		/// </summary>
		public int TotalDownloadProgress { get { return m_totalProgress; } set { if (value == m_totalProgress) return; m_totalProgress = value; NotifyPropertyChanged("TotalDownloadProgress"); } }
		/// <summary>
		/// Waiting jobs plus jobs completed since the queue last emptied: 2 queued and 3 done gives
		/// 5.
		/// </summary>
		public int TotalDownloadQueueSize { get { lock (m_downloadsQueue) { return m_downloadsQueue.Count + m_completedDownloads; } } }
		public int RemainingDownloadJobs { get { return m_downloadsQueue.Count; } }
		/// <summary>
		/// Last '/'-separated segment of the head job's remote path, so "fw/v2/image.bin" gives
		/// "image.bin". Returns an empty string when the queue is empty, because Peek then throws
		/// InvalidOperationException.
		/// </summary>
		public string CurrentDownloadFileName
		{
			get
			{
				lock (m_downloadsQueue)
				{
					try
					{
						string[] tokens = m_downloadsQueue.Peek().RemoteFile.Split('/');

						if (tokens.Length != 0)
							return tokens[tokens.Length - 1];
						else
							return "";
					}
					catch (InvalidOperationException)
					{
						return "";
					}
				}
			}
		}

		public DownloadManager()
		{
			m_webClient = new WebClient();
			m_webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(m_webClient_DownloadFileCompleted);
			m_webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(m_webClient_DownloadProgressChanged);
			m_downloadsQueue = new Queue<DownloadItem>();
			m_lastStatusMessage = "";
			m_completedDownloads = 0;
		}

		/// <summary>
		/// Ignores events whose UserState is not a DownloadItem, then stores the job's percentage
		/// and recomputes the total.
		/// </summary>
		void m_webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			DownloadItem item = e.UserState as DownloadItem;

			if (item == null)
			{
				Program.Log.LogLine("Download Manager: Unknown event received", LogMsgType.LogMsgDebug, false);
				return;
			}

			item.Progress = e.ProgressPercentage;

			RecalculateProgress();
		}

		/// <summary>
		/// Dequeues the head without checking it against item. This relies on only the head ever
		/// being started.
		/// </summary>
		void m_webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			DownloadItem item = e.UserState as DownloadItem;

			if (item == null)
			{
				Program.Log.LogLine("Download Manager: Unknown event received", LogMsgType.LogMsgDebug, false);
				return;
			}

			lock (m_downloadsQueue)
			{
				m_downloadsQueue.Dequeue();
				m_completedDownloads++;
			}

			bool isOk;
			string msg;

			if (e.Cancelled)
			{
				StatusMessage = "Download Canceled";
				msg = "Download Canceled";
				isOk = false;
			}
			else if (e.Error != null)
			{
				StatusMessage = "File download failed";
				Program.Log.LogLine("Download manager: file download failed");
				Program.Log.LogLine(e.Error);
				isOk = false;
				msg = e.Error.Message;
			}
			else
			{
				StatusMessage = "File download finished";
				isOk = true;
				msg = "";
			}

			// The class-wide event fires before the job's own callback, and both get the remote
			// and target names.
			if (DownloadOperationCompleted != null)
				DownloadOperationCompleted(isOk, msg, item.RemoteFile, item.TargetFile);

			if (item.Callback != null)
				item.Callback(isOk, msg, item.RemoteFile, item.TargetFile);

			StartNextDownload();
		}

		/// <summary>
		/// Starts the head job unless WebClient is already busy. An empty queue makes Peek throw
		/// InvalidOperationException, which resets the completed count so the total progress drops
		/// to 0. Any other exception, such as a malformed remote URI, is reported as a failure. The
		/// job is then dropped and counted as completed, and the method calls itself for the next
		/// job.
		/// </summary>
		void StartNextDownload()
		{
			lock (m_downloadsQueue)
			{
				DownloadItem item = null;
				try
				{
					item = m_downloadsQueue.Peek();
					// A file queued from a completion callback may already have started the head.
					if (!m_webClient.IsBusy)
					{
						// item goes in as the user token, which is how both handlers get it back.
						m_webClient.DownloadFileAsync(new Uri(item.RemoteFile), item.TargetFile, item);
						StatusMessage = "Downloading file";
					}
				}
				catch (InvalidOperationException)
				{
					m_completedDownloads = 0;
					RecalculateProgress();
					NotifyPropertyChanged("TotalDownloadQueueSize");
				}
				catch (Exception ex)
				{
					StatusMessage = "File download failed";
					if (DownloadOperationCompleted != null)
						DownloadOperationCompleted(false, ex.Message, item.RemoteFile, item.TargetFile);
					if (item != null && item.Callback != null)
						item.Callback(false, ex.Message, item.RemoteFile, item.TargetFile);
					m_downloadsQueue.Dequeue();
					m_completedDownloads++;
					RecalculateProgress();

					NotifyPropertyChanged("RemainingDownloadJobs");
					NotifyPropertyChanged("CurrentDownloadFileName");

					StartNextDownload();
				}

				NotifyPropertyChanged("RemainingDownloadJobs");
				NotifyPropertyChanged("CurrentDownloadFileName");
			}
		}

		/// <summary>
		/// Averages the queued jobs' percentages with 100 for each completed job. For example, 2
		/// done, the head at 40 and one waiting at 0 gives (200+40+0)/4 = 60, and integer division
		/// truncates.
		/// </summary>
		void RecalculateProgress()
		{
			int progress = 0;
			int jobcount;
			
			lock (m_downloadsQueue)
			{
				// Counted under the lock, with the items summed below.
				jobcount = m_downloadsQueue.Count;
				foreach (DownloadItem item in m_downloadsQueue)
				{
					progress += item.Progress;
				}

				progress += (100 * m_completedDownloads);
				jobcount += m_completedDownloads;
			}

			// Guards against division by zero when nothing has been queued or completed.
			if (jobcount == 0)
				TotalDownloadProgress = 0;
			else
				TotalDownloadProgress = progress / jobcount;
		}


		private void NotifyPropertyChanged(String propertyName)
		{
			if (propertyName == null)
				return;

			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public event IDownloadManagerDownloadCompleteHandler DownloadOperationCompleted;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Creates the target directory if needed, then queues the job. C# locks are reentrant, so
		/// StartNextDownload can take the same lock from here.
		/// </summary>
		public void DownloadFileAsync(string RemoteFileName, string TargetFileName, IDownloadManagerDownloadCompleteHandler FinishedCallback)
		{
			lock (m_downloadsQueue)
			{
				FileInfo fileinfo = new FileInfo(TargetFileName); 
				if (!Directory.Exists(fileinfo.DirectoryName))
				{
					Helpers.CreateSharedDirectory(fileinfo.DirectoryName);
				}
				m_downloadsQueue.Enqueue(new DownloadItem(RemoteFileName, TargetFileName, FinishedCallback));
				
				// A count of 1 means the queue was empty and no download is running. Otherwise the
				// completion handler will reach this job.
				if (m_downloadsQueue.Count == 1)
				{
					StartNextDownload();
				}

				NotifyPropertyChanged("TotalDownloadQueueSize");
				NotifyPropertyChanged("RemainingDownloadJobs");
			}	
		}

		/// <summary>
		/// Blocking download with its own WebClient, so it does not interfere with the queue. It
		/// returns true on success and wraps any failure in IDownloadManagerException.
		/// </summary>
		public bool DownloadFile(string RemoteFileName, string TargetFileName)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					client.DownloadFile(RemoteFileName, TargetFileName);
				}
				return true;
			}
			catch (Exception ex)
			{
				throw new IDownloadManagerException("File download failed", ex);
			}
		}	
	}

}
