/*
 * Appends log lines to a file from a dedicated lowest-priority thread. Callers format nothing:
 * LogLine captures the message, time, type and calling thread id, queues the item and signals
 * m_eventNewLine. The thread drains the queue, writes each line with a timestamp and thread id,
 * and in debug mode adds the exception chain. Lines marked for the console also go into a bounded
 * in-memory buffer, and ConsoleContent changes are announced on the dispatcher captured in the
 * constructor. Dispose signals the stop event, waits for the thread and closes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;

namespace GARTARO.FirmwareUpdater.Utilities
{
	class Log : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Captures the time and thread id at the call, so they describe the caller rather than the
		/// writer thread.
		/// </summary>
		private struct LogLineItem
		{
			public System.Exception Exception;
			public string Message;
			public DateTime Received;
			public LogMsgType Type;
			public bool ShowInConsole;
			public int ThreadId;

			public LogLineItem(string Message, DateTime Time, LogMsgType Type, bool ShowInConsole, int ThreadId)
				: this()
			{
				this.Message = Message;
				this.Received = Time;
				this.Type = Type;
				this.ShowInConsole = ShowInConsole;
				this.ThreadId = ThreadId;
			}
		};
        		
		Queue<LogLineItem> m_logQueue = new Queue<LogLineItem>(100);
		Queue<string> m_consoleContent = new Queue<string>(500);
		StreamWriter m_streamWriter;
		Thread m_logThread = null;
		ManualResetEvent m_eventStop = new ManualResetEvent(false);
		ManualResetEvent m_eventNewLine = new ManualResetEvent(false);
		Dispatcher m_logDispatcher;

		bool m_logDebugEnabled;
		int m_maxConsoleLines = 500;

		private Log() { }
	
		public Log(string fileName)
		{
			if (!File.Exists(fileName))
				Helpers.CreateSharedFile(fileName);

			m_streamWriter = new StreamWriter(fileName, true);

			// The dispatcher of the constructing thread. ConsoleContent notifications are posted
			// to it, so handlers run on that thread.
			m_logDispatcher = Dispatcher.CurrentDispatcher;

			m_logThread = new Thread(LogThreadFunction);
			// A foreground thread keeps the process alive until Dispose sets the stop event.
			m_logThread.IsBackground = false;
			m_logThread.Name = "Application Log";
			m_logThread.Priority = ThreadPriority.Lowest;
			m_logThread.Start();
		}

		~Log()
		{
			Dispose(false);
		}

		void LogThreadFunction()
		{
			WaitHandle[] waitHandles = new WaitHandle[] { m_eventNewLine, m_eventStop };

			bool run = true;
			do
			{
				// Index 1 is m_eventStop. The queue is still drained once more before the loop
				// exits, so lines queued before Dispose are written.
				if (1 == WaitHandle.WaitAny(waitHandles))
					run = false;
				// Reset before the queue is drained, so a line queued while draining sets it again.
				m_eventNewLine.Reset();

				while (m_logQueue.Count > 0)
				{
					StringBuilder line = new StringBuilder();
					LogLineItem item;
					StringBuilder innerLine;

					lock (m_logQueue)
					{
						item = m_logQueue.Dequeue();
					}

					// Checked again here because EnableDebugLog may have been turned off after the
					// line was queued.
					if (item.Type == LogMsgType.LogMsgDebug && EnableDebugLog == false)
						continue;

					// Prefix is "day/month/year hours:minutes:seconds.milliseconds (thread id) |
					// ", followed by an optional "Error: " or "Warning: " and the message.
					line.Append(item.Received.ToString("dd/MM/yyyy HH:mm:ss.fff"));
					line.Append(" (");
					line.Append(item.ThreadId);
					line.Append(") | ");

					innerLine = new StringBuilder();
					if (item.Type == LogMsgType.LogMsgError)
						innerLine.Append("Error: ");
					else if (item.Type == LogMsgType.LogMsgWarning)
						innerLine.Append("Warning: ");

					innerLine.Append(item.Message);
					
					m_streamWriter.WriteLine(line.ToString() + innerLine.ToString());

					// Exception type, message and stack trace are written only in debug mode. Each
					// inner exception follows a "Caused by:" line.
					if (EnableDebugLog && item.Exception != null)
					{
						m_streamWriter.WriteLine(line.ToString() + item.Exception.GetType().ToString());
						m_streamWriter.WriteLine(item.Exception.Message);
						m_streamWriter.WriteLine(item.Exception.StackTrace);
						for (Exception ex = item.Exception.InnerException; ex != null; ex = ex.InnerException)
						{
							m_streamWriter.WriteLine("Caused by:");
							m_streamWriter.WriteLine(line.ToString() + ex.GetType().ToString());
							m_streamWriter.WriteLine(ex.Message);
							m_streamWriter.WriteLine(ex.StackTrace);
						}
					}

					m_streamWriter.Flush();

					if (item.ShowInConsole)
					{
						lock (m_consoleContent)
						{
							// Trimming happens before the enqueue, so the buffer holds at most
							// MaxConsoleLines + 1 entries.
							while (m_consoleContent.Count > MaxConsoleLines)
							{
								m_consoleContent.Dequeue();
							}

							m_consoleContent.Enqueue(item.Received.ToString("HH:mm:ss.fff") + " | " + innerLine.ToString());
						}
						
						// BeginInvoke posts asynchronously, so the writer thread never waits on
						// the UI.
						if (PropertyChanged != null)
							m_logDispatcher.BeginInvoke(PropertyChanged, new object[] { this, new PropertyChangedEventArgs("ConsoleContent") });
					}
				
				}
			} while (run);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public bool EnableDebugLog { get { return m_logDebugEnabled; } set { m_logDebugEnabled = value; } }
		public int MaxConsoleLines { get { return m_maxConsoleLines; } }
		/// <summary>
		/// Returns a snapshot copy taken under the lock, safe to enumerate while the writer keeps
		/// adding lines.
		/// </summary>
		public string[] ConsoleContent { get { lock (m_consoleContent) { return m_consoleContent.ToArray(); } } }	
		
		public void LogLine(string Line)
		{
			LogLine(Line, LogMsgType.LogMsgInfo, true, null);
		}

		/// <summary>
		/// Debug lines default to staying out of the console.
		/// </summary>
		public void LogLine(string Line, LogMsgType Type)
		{
			LogLine(Line, Type, Type != LogMsgType.LogMsgDebug ? true : false, null);
		}

		public void LogLine(string Line, LogMsgType Type, bool ShowInConsole)
		{
			LogLine(Line, Type, ShowInConsole, null);
		}

		/// <summary>
		/// Logged as an error, kept out of the console, with the exception attached for the
		/// debug-mode details.
		/// </summary>
		public void LogLine(System.Exception ex)
		{
			LogLine(ex.Message, LogMsgType.LogMsgError, false, ex);
		}

		/// <summary>
		/// Debug lines are dropped here when debug logging is off, so they are never queued.
		/// </summary>
		void LogLine(string Line, LogMsgType Type, bool ShowInConsole, Exception ex)
		{
			if (Type == LogMsgType.LogMsgDebug && EnableDebugLog == false)
				return;

			LogLineItem itm = new LogLineItem(Line, DateTime.Now, Type, ShowInConsole, Thread.CurrentThread.ManagedThreadId);
			itm.Exception = ex;

			lock (m_logQueue)
			{
				m_logQueue.Enqueue(itm);
				m_eventNewLine.Set();
			}
		}

		#region IDisposable Members
		public void  Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose and the finalizer run the same steps whatever the flag is.
		/// </summary>
		private void  Dispose(bool disposing)
		{
			m_eventStop.Set();
			if (m_logThread != null)
				m_logThread.Join();
			m_streamWriter.Close();
			m_streamWriter.Dispose();
		}
		#endregion
	}
}
