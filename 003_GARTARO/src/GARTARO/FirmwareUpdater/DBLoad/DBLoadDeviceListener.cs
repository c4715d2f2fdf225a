/*
 * Polls DBLoad once a second on a background thread and publishes the connected device to a UI
 * through PropertyChanged. The worker writes LastScanResult, whose setter posts a
 * "ConnectedDevice" change to the dispatcher of the thread that built the listener whenever the
 * result changes. ConnectedDevice then wraps the latest result in a cached DBLoadDeviceItem on
 * demand.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using System.Management;
using System.Threading;
using GARTARO.FirmwareUpdater.DBLoad.OldFWUpdaterCode;
using System.Diagnostics;


namespace GARTARO.FirmwareUpdater.DBLoad
{
  internal class DBLoadDeviceListener : INotifyPropertyChanged
  {
    private DBLoadDeviceItem m_connectedBack = null;
    private Dispatcher m_eventDispatcher;
    private Thread m_workerThread;
    private bool m_threadRun;

    private DBLoadResult m_lastScanResult = null;
    private DBLoadWrapper m_dbloadWrapper;
    public DBLoadDeviceListener()
    {
      // Captured here so change events reach the constructing thread, although the scans run on
      // the worker thread.
      m_eventDispatcher = Dispatcher.CurrentDispatcher;
      m_dbloadWrapper = new DBLoadWrapper();
      m_dbloadWrapper.LogOutput = false;

      this.Start();
    }
    ~DBLoadDeviceListener()
    {
      Stop();
    }


    private void Stop()
    {
      // The loop checks the flag only between polls, so Join can wait for one DBLoad run plus the
      // one-second sleep.
      m_threadRun = false;
      m_workerThread.Join();
    }

    private void Start()
    {
      if ((m_workerThread == null) || m_workerThread.ThreadState == System.Threading.ThreadState.Stopped)
      {
        // The thread holds the listener only through a weak reference, so a listener that nobody
        // uses any more is finalized, which stops the thread.
        m_workerThread = new Thread(DoScanning);
        m_workerThread.IsBackground = true;
        m_workerThread.Name = "DB Listener thread";
        m_threadRun = true;
        m_workerThread.Start(new WeakReference(this));
      }
    }


    private DBLoadResult LastScanResult
    {
      get
      {
        return m_lastScanResult;
      }
      set
      {
        DBLoadResult previousResult = LastScanResult;
        m_lastScanResult = value;
        if (null == m_lastScanResult && null == previousResult)
          return;

        // A switch between null and a result always counts as a change; otherwise Equals decides.
        // BeginInvoke is asynchronous, so a handler may read ConnectedDevice after a newer scan
        // has landed.
        if (!((null == m_lastScanResult) ? (null == previousResult) :
          m_lastScanResult.Equals(previousResult)) && PropertyChanged != null)
          m_eventDispatcher.BeginInvoke(PropertyChanged, this, new PropertyChangedEventArgs("ConnectedDevice"));
      }
    }
    public DBLoadDeviceItem ConnectedDevice
    {
      get
      {
        // The cached item is replaced only when its Equals reports a difference from the latest
        // result, so repeated reads return the same object. Any exception is swallowed and the
        // previously cached item is returned.
        try
        {
          if (null != LastScanResult)
          {
            if ((null != m_connectedBack) && (!m_connectedBack.Equals(LastScanResult)))
            {
              m_connectedBack = new DBLoadDeviceItem(LastScanResult);
            }
            else if (null == m_connectedBack)
            {
              m_connectedBack = new DBLoadDeviceItem(LastScanResult);
            }
          }
          else if ((null == LastScanResult) && (null != m_connectedBack))
          {
            m_connectedBack = null;
          }
        }
        catch
        {
        }
        return m_connectedBack;
      }
      private set
      {
        m_connectedBack = value;
      }
    }

    private static void DoScanning(object listener)
    {
      DBLoadDeviceListener self;
      while ((self = ((WeakReference)listener).Target as DBLoadDeviceListener) != null && self.m_threadRun)
      {
        DBLoadResult Result = self.m_dbloadWrapper.GetInfo();

        // A disconnected scan is stored as null, which makes ConnectedDevice null on its next
        // read.
        if (!Result.Connected)
        {
          self.LastScanResult = null;
        }
        else
        {
          self.LastScanResult = Result;
        }
        // Drops the strong reference before sleeping so the listener can be collected during the
        // pause, letting the next Target check end the loop.
        self = null;
        Thread.Sleep(1000);
      }
    }

    #region PropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
  }
}
