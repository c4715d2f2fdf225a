/*
 * Main form of the firmware updater: it links the shared device list, firmware library and
 * download manager held by Program to the WinForms controls and the hosted WPF device list.
 * Selecting a device drives the details panel and the enabled state of every menu, and dropping
 * files routes them to config saving, calibration, binary update or a batched library import.
 * Download manager property changes feed the status strip, and a 500 ms timer shows elapsed time
 * while the queue is non-empty. Every handler subscribed in the constructor is removed again in
 * OnClosed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Specialized;

using GARTARO.FirmwareUpdater.Components;

using GARTARO.FirmwareUpdater.Utilities;
using GARTARO.FirmwareUpdater.Properties;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.CamLoad;
using Console = System.Console;
using GARTARO.CamLoad.Enums;

namespace GARTARO.FirmwareUpdater
{
    public partial class MainWindow : Form
    {
        #region PrivateMembers

        /// <summary>
        /// Short names of remote files whose download failed, gathered by
        /// DownloadManager_DownloadOperationCompleted and shown, then emptied, by
        /// SetUpDownloadStopped once the queue size drops to zero.
        /// </summary>
        private List<string> m_failedDownloads = new List<string>();
        private ConsoleWindow m_consoleWindow;

        /// <summary>
        /// Set when the form is created and reset by SetUpDownloadStarted each time a new run of
        /// downloads begins; the elapsed-time label counts from this value.
        /// </summary>
        private DateTime m_downloadStartTime = DateTime.Now;

        /// <summary>
        /// Firmware sets added while the library reports a batch operation in progress; they are
        /// reported together in FirmwareLibrary_ModificationsFinished and then cleared.
        /// </summary>
        private List<IFirmwareSet> m_addedFirmwares = new List<IFirmwareSet>();
        
        /// <summary>
        /// Holds the shutter parameters dialog only while it is shown modally, so
        /// UpdateMaintenanceMenu can close it when the list selection drops to no device.
        /// </summary>
        private Form m_ActiveDialog;
        
        #endregion

        #region Properties

        private List<IFirmwareSet> AddedFirmwares
        {
          get
          {
            // Lazy re-creation keeps the handlers from ever seeing null, even after the setter is
            // given null.
            if (m_addedFirmwares == null)
            {
              m_addedFirmwares = new List<IFirmwareSet>();
            }

            return m_addedFirmwares;
          }
          set { m_addedFirmwares = value; }
        }

        private List<string> FailedDownloads
        {
          get
          {
            // Same lazy re-creation as AddedFirmwares, so the Add in the download completed
            // handler never meets a null list.
            if (m_failedDownloads == null)
            {
              m_failedDownloads = new List<string>();
            }
            return m_failedDownloads;
          }
          set { m_failedDownloads = value; }
        }

        private IDeviceItem SelectedDevice
        {
          // The "as" cast yields null both when nothing is selected and when the selected list
          // item is not a device, so callers only need a null check.
          get { return m_connectedDevicesList.List.SelectedItem as IDeviceItem; }
        }

        #endregion

        #region Construction

        public MainWindow()
        {
            // Must run first, because every following line uses controls that InitializeComponent
            // creates.
            InitializeComponent();

            m_deviceDetailsViewPanel.DownloadManager = Program.DownloadManager;
            m_deviceDetailsViewPanel.FirmwareLibrary = Program.FirmwareLibrary;

            // The WPF list binds to the shared device collection, so adding or removing devices
            // anywhere updates the list without code here.
            m_connectedDevicesList.DataContext = Program.DevicesList.Devices;

            // Sets the initial count; after this Devices_CollectionChanged keeps it current.
            m_labelConnectedDevicesCount.Text = "Connected Devices (" + Program.DevicesList.Devices.Count.ToString() + ")";
            Program.DevicesList.Devices.CollectionChanged += Devices_CollectionChanged; 

            Program.DownloadManager.PropertyChanged += DownloadManager_PropertyChanged;
            Program.DownloadManager.DownloadOperationCompleted += DownloadManager_DownloadOperationCompleted;

            Program.FirmwareLibrary.ModificationsFinished += FirmwareLibrary_ModificationsFinished;
            Program.FirmwareLibrary.ModificationsStarted += FirmwareLibrary_ModificationsStarted;

            Program.FirmwareLibrary.ItemAdded += FirmwareLibrary_ItemAdded;
            
            m_connectedDevicesList.List.SelectionChanged += m_connectedDevicesList_SelectionChanged;

            m_timerDownloads.Tick += m_timerDownloads_Tick;

            // No PropertyChanged event has arrived yet, so these three calls seed the status strip
            // from the download manager's current state; the timer starts disabled, so the
            // elapsed-time label starts hidden.
            SetUpDownloadProgressBar(m_progressBarDownloads);
            SetUpDownloadStatusMessage(m_labelDownloadStatus);
            SetUpDownloadTimer(m_labelDownloadsTime, m_timerDownloads);

       }

        ~MainWindow()
        {
        }

        #endregion

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Menus are first set for whatever is selected, often nothing; if UpdateListSelection
            // then selects the first device, the SelectionChanged it raises updates the menus
            // again for that device.
            UpdateMenuItems(m_connectedDevicesList.List.SelectedItem as IDeviceItem);
            UpdateListSelection();
        }

        #endregion

        #region GUI update

        /// <summary>
        /// Refreshes all menus for the given device; the device is passed on only to the
        /// maintenance menu, while the others read SelectedDevice or Program settings.
        /// </summary>
        private void UpdateMenuItems(IDeviceItem newDevice)
        {
          UpdateFileMenu();
          UpdateFWCacheMenu();
          UpdateHelpMenu();
          UpdateDebugMenu();
          UpdateMaintenanceMenu(newDevice);
        }

        private void UpdateDebugMenu()
        {
          // The whole Debug menu is hidden and disabled unless debug features are enabled in
          // Program.
          m_menuItemDebug.Visible = Program.EnableDebugFeatures;
          m_menuItemDebug.Enabled = Program.EnableDebugFeatures;
        }

        private void UpdateHelpMenu()
        {
        }

        private void UpdateFWCacheMenu()
        {
          // Download for connected needs at least one item in the list; download for selected
          // needs a selected device.
          m_menuItemDownloadForConnected.Enabled = m_connectedDevicesList.List.Items.Count > 0;
          m_menuItemDownloadForSelected.Enabled = SelectedDevice != null;
        }

        private void UpdateFileMenu()
        {
          m_menuItemSelectCalibrationFile.Enabled = CanShowCalibrationDialog();
        }

        private void UpdateMaintenanceMenu(IDeviceItem device)
        {
          // The shutter item starts hidden each time and is shown again only if the device offers
          // a shutter service.
          m_menuItemUploadShutterParams.Visible = false;
          IEnumerable<ICamLoadService> services = null;
          if (device != null)
          {
            services = device.Services();
          }
          else
          {
            // Losing the selection closes an open shutter parameters dialog, since it was opened
            // for a device that is no longer selected.
            if (m_ActiveDialog != null)
            {
              m_ActiveDialog.Close();
            }
          }

          if (services != null)
          {
            foreach (ICamLoadService fService in services)
            {
              // If several services match the shutter type, the last one wins, because each match
              // overwrites the item's text and Tag.
              if (fService.Type == EnumDeviceServiceType.iX_DEVICE_SERVICE_FP_SHUTTER)
              {
                m_menuItemUploadShutterParams.Visible = true;
                m_menuItemUploadShutterParams.Text    = fService.Name;
                // The service is kept in Tag so updateShutterParametersToolStripMenuItem_Click can
                // pass it to the dialog without another lookup.
                m_menuItemUploadShutterParams.Tag     = fService;
              }
            }
          }

          // The Maintenance menu is enabled when the device has any services, shutter or not, and
          // disabled when there is no device or the list is empty.
          m_menuItemMaintenance.Enabled = services != null && services.Count() > 0;
        }

        private void SetUpDownloadProgressBar(ProgressBar bar)
        {
          bar.Value = Program.DownloadManager.TotalDownloadProgress;
          // The progress bar shows only while files are queued; Value is refreshed even while it
          // is hidden.
          bar.Visible = Program.DownloadManager.TotalDownloadQueueSize > 0;
        }

        private void SetUpDownloadTimer(Label timerLabel, Timer downloadTimer)
        {
          // The label is visible exactly while the timer runs, so stopping the timer before
          // calling this hides the elapsed time.
          timerLabel.Visible = downloadTimer.Enabled;
          TimeSpan ts = DateTime.Now - m_downloadStartTime;
          // Shows the minutes and seconds parts of the elapsed time, for example 75 seconds after
          // the start gives 01:15.
          timerLabel.Text = String.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }

        private void SetUpDownloadStatusMessage(Label messageLabel)
        {
          // One queued file shows "status : file"; several show a position, and an empty queue
          // shows only the status.
          if (Program.DownloadManager.TotalDownloadQueueSize == 1)
          {
            messageLabel.Text = String.Format("{0} : {1}", Program.DownloadManager.StatusMessage, Program.DownloadManager.CurrentDownloadFileName);
          }
          else if (Program.DownloadManager.TotalDownloadQueueSize > 1)
          {
            // Position is total minus remaining plus one, for example a queue of 5 with 3 jobs
            // remaining gives "(3 of 5)".
            messageLabel.Text = String.Format("{0} ({1} of {2}) : {3}", Program.DownloadManager.StatusMessage,
                                                          Program.DownloadManager.TotalDownloadQueueSize - Program.DownloadManager.RemainingDownloadJobs + 1,
                                                          Program.DownloadManager.TotalDownloadQueueSize,
                                                          Program.DownloadManager.CurrentDownloadFileName);
          }
          else
          {
            messageLabel.Text = Program.DownloadManager.StatusMessage;
          }
        }

        private void m_timerDownloads_Tick(object sender, EventArgs e)
        {
          // Fires every 500 ms while downloads run, only to refresh the elapsed-time label.
          SetUpDownloadTimer(m_labelDownloadsTime, m_timerDownloads);
        }

        private void m_menuItemSelectCalibrationFile_Click(object sender, EventArgs e)
        {
          // The check is repeated here because the device state can change after the menu was last
          // enabled.
          if (CanShowCalibrationDialog())
          {
            ShowCalibrationDialog();
          }
          else
          {
            MessageBox.Show(this,
                                    "Operation not allowed for selected device",
                                    "Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
          }
        }

        private void m_menuItemExit_Click(object sender, EventArgs e)
        {
          Close();
        }

        private void m_menuItemDownloadForSelected_Click(object sender, EventArgs e)
        {
          if (SelectedDevice != null)
          {
            foreach (IFirmwareSet fFirmwareSet in Program.FirmwareLibrary.GetCompatibleFirmware(SelectedDevice))
            {
              // Sets that are up to date or already downloading are skipped, so repeated clicks do
              // not queue the same files twice.
              if (fFirmwareSet.NeedsDownload && !fFirmwareSet.IsDownloading)
              {
                fFirmwareSet.Download(Program.DownloadManager);
              }
            }
          }
        }

        private void m_menuItemDownloadForConnected_Click(object sender, EventArgs e)
        {
          // Walks every connected device, not only those shown as selectable, and queues each
          // compatible set that still needs downloading.
          foreach (IDeviceItem fDeviceItem in Program.DevicesList.Devices)
          {
            foreach (IFirmwareSet fFirmwareSet in Program.FirmwareLibrary.GetCompatibleFirmware(fDeviceItem))
            {
              if (fFirmwareSet.NeedsDownload && !fFirmwareSet.IsDownloading)
              {
                fFirmwareSet.Download(Program.DownloadManager);
              }
            }
          }
        }

        private void m_menuItemDownloadAll_Click(object sender, EventArgs e)
        {
          // Goes over the whole library regardless of which devices are connected.
          foreach (IFirmwareSet fFirmwareSet in Program.FirmwareLibrary.FirmwareFiles)
          {
            if (fFirmwareSet.NeedsDownload && !fFirmwareSet.IsDownloading)
            {
              fFirmwareSet.Download(Program.DownloadManager);
            }
          }
        }

        void m_menuItemContactSupport_Click(object sender, EventArgs e)
        {
          try
          {
            // Opens the support address with the shell's default handler; any failure falls back
            // to showing the address in a message box.
            System.Diagnostics.Process.Start(Resources.CONTACT_SUPPORT_ADDRESS);
          }
          catch (Exception)
          {
            MessageBox.Show(this,
                                    "Failed to open support web page. " + Environment.NewLine + "Please visit the " + Environment.NewLine +
                                    Resources.CONTACT_SUPPORT_ADDRESS,
                                    "Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
          }
        }

        void m_menuItemAbout_Click(object sender, EventArgs e)
        {
          // The using block disposes the modal About box once it closes.
          using (AboutBox fAboutBox = new AboutBox())
          {
            fAboutBox.ShowDialog(this);
          }
        }
        
        private void m_menuItemShowUpdateUsingBinaryDialog_Click(object sender, EventArgs e)
        {
          // Writes a log line plus the positions of the main form and, if one exists, the console
          // window.
          Program.Log.LogLine("Bla bla bla");
          Console.WriteLine("Form: " + Location.ToString());
          if (m_consoleWindow != null)
          {
            Console.WriteLine("Console: " + m_consoleWindow.Location.ToString());
          }
        }

        private void m_menuItemToggleConsole_Click(object sender, EventArgs e)
        {
          Program.Log.LogLine("Console toggle invoked", LogMsgType.LogMsgInfo, false);
          // A console window that was closed by the user is disposed, so a new one is created in
          // that case as well as on first use.
          if (m_consoleWindow == null || m_consoleWindow.IsDisposed)
          {
            ConsoleWindow fPrevious = m_consoleWindow;
            m_consoleWindow = new ConsoleWindow();
            m_consoleWindow.Show(this);
            if (fPrevious != null)
            {
              // A re-created console takes the previous window's location and size, so it
              // reappears where it was.
              m_consoleWindow.Location = fPrevious.Location;
              m_consoleWindow.Size = fPrevious.Size;
            }
            else
            {
              // The first console is placed 10 px to the right of the main window, aligned with
              // its top edge.
              m_consoleWindow.Location = new Point(Location.X + this.Width + 10, Location.Y);
            }
          }
          else
          {
            // An existing, undisposed console is only shown or hidden.
            m_consoleWindow.Visible = !m_consoleWindow.Visible;
          }
        }

        private void m_menuItemRemoveFirstFakeDevice_Click(object sender, EventArgs e)
        {
          for (int fIndex = 0; fIndex < Program.DevicesList.Devices.Count; fIndex++)
          {
            IDeviceItem fItem = Program.DevicesList.Devices[fIndex];
            // Only fake devices are removed here; real devices in the list are stepped over.
            if (fItem is FakeDeviceItem)
            {
              // The item is disposed before it is removed from the shared collection, and the loop
              // stops after one removal so the index never runs past the shortened list.
              Program.DevicesList.Devices[fIndex].Dispose();
              Program.DevicesList.Devices.RemoveAt(fIndex);
              break;
            }
          }
        }

        private void m_menuitemRemoveSelectedFakeDevice_Click(object sender, EventArgs e)
        {
          // Does nothing when the selection is a real device or there is no selection.
          if (SelectedDevice != null && SelectedDevice is FakeDeviceItem)
          {
            SelectedDevice.Dispose();
            Program.DevicesList.Devices.Remove(SelectedDevice);
          }
        }

        private void m_menuItemRemoveLastFakeDevice_Click(object sender, EventArgs e)
        {
          // Mirrors the remove-first handler but scans from the end, so the most recently added
          // fake device is the one removed.
          for (int fIndex = Program.DevicesList.Devices.Count - 1; fIndex >= 0; fIndex--)
          {
            IDeviceItem fItem = Program.DevicesList.Devices[fIndex];
            if (fItem is FakeDeviceItem)
            {
              Program.DevicesList.Devices[fIndex].Dispose();
              Program.DevicesList.Devices.RemoveAt(fIndex);
              break;
            }
          }
        }
         
        private void m_menuItemAddFakeDevice_Click(object sender, EventArgs e)
        {
          // Adding to the shared collection triggers Devices_CollectionChanged, which updates the
          // count and may select the new device.
          Program.DevicesList.Devices.Add(new FakeDeviceItem());
        }
        #endregion

        #region Event Handling

        void FirmwareLibrary_ModificationsStarted(object sender, EventArgs e)
        {

        }

        void FirmwareLibrary_ModificationsFinished(object sender, EventArgs e)
        {
          // With a device selected, compatible sets are dropped so only incompatible ones are
          // reported; with no device selected every added set is reported.
          if (SelectedDevice != null)
          {
            int fSkipIndex = 0;
            while (fSkipIndex < AddedFirmwares.Count)
            {
              // The index advances only when nothing is removed, so removal never skips an
              // element: for [A compatible, B not], A is removed at 0, B moves to 0, fails the
              // test, and the list ends as [B].
              if (AddedFirmwares[fSkipIndex].IsCompatible(SelectedDevice))
              {
                AddedFirmwares.RemoveAt(fSkipIndex);
              }
              else
              {
                fSkipIndex++;
              }
            }
          }
          ShowIncompatibleFirmwares(AddedFirmwares);
          // Cleared so the next batch starts empty; ShowIncompatibleFirmwares only reads the list.
          AddedFirmwares.Clear();
        }

        void FirmwareLibrary_ItemAdded(IFirmwareSet set)
        {
          if (set == null)
          {
            return;
          }

          // During a batch the set is only collected, so one message covers the whole drop instead
          // of one box per file.
          if (Program.FirmwareLibrary.IsBatchOperationInProgress)
          {
            AddedFirmwares.Add(set);
          }
          else
          {
            // Outside a batch a single set is reported at once if no device is selected or it does
            // not fit the selected one.
            if (SelectedDevice == null || !set.IsCompatible(SelectedDevice))
            {
              ShowIncompatibleFirmwares(new List<IFirmwareSet>(new[] { set }));
            }
          }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Only the drop types are decided here; the matching actions run in OnDragDrop.
            string[] fFileNames = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            // The extension checks use a case-sensitive EndsWith, so a name ending in ".CFG" is
            // not caught here and falls through to the later branches.
            if (fFileNames.Length == 1 && fFileNames[0].EndsWith(".cfg"))
            {
                // Link is used for config files, Move for the other accepted drops, and None
                // refuses the drop.
                e.Effect = DragDropEffects.Link;
            }
            else if (fFileNames.Length == 1 && fFileNames[0].EndsWith(".calib"))
            {
                if (CanShowCalibrationDialog())
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else if (Program.Config.EnableBinaries && fFileNames.Length == 1)
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
              // Several files, or one file with binaries disabled, are accepted only if the
              // library supports every one of them.
              foreach (string fFilename in fFileNames)
              {
                if (!Program.FirmwareLibrary.IsFileSupported(fFilename))
                {
                  e.Effect = DragDropEffects.None;
                  return;
                }
              }
              e.Effect = DragDropEffects.Move;
            }
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            string[] fFileNames = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            if (fFileNames.Length == 1 && fFileNames[0].EndsWith(".cfg"))
            {
                // The config is only stored; the message tells the user that a restart is needed
                // before it takes effect.
                if (Program.SaveConfig(fFileNames[0]))
                {
                  MessageBox.Show(this,
                              String.Format("Config successfully saved from {0}. \r\nPlease restart application to use it", fFileNames[0]),
                              "Information",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Information);
                }
                else
                {
                  MessageBox.Show(this,
                            String.Format("Failed to save config from {0}.\r\nSee application log for more details", fFileNames[0]),
                            "Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                }
                
            }
            else if (fFileNames.Length == 1 && fFileNames[0].EndsWith(".calib"))
            {
                // The condition is checked again, because the device can become busy between
                // DragEnter and the drop.
                if (CanShowCalibrationDialog())
                {
                    ShowCalibrationDialog(fFileNames[0]);
                }
            }
            else if (fFileNames.Length == 1 && !Program.FirmwareLibrary.IsFileSupported(fFileNames[0]) && Program.Config.EnableBinaries)
            {
              ShowBinaryBasedUpdateDialog(fFileNames[0]);
            }
            else
            { 
                // The batch flag makes FirmwareLibrary_ItemAdded collect each added set, and
                // FirmwareLibrary_ModificationsFinished then shows one combined report.
                Program.FirmwareLibrary.StartBatchOperation();
              
                foreach (string fFileName in fFileNames)
                {
                    try
                    {
                        Program.FirmwareLibrary.AddFirmwareFile(fFileName);
                    }
                    catch (Exception fEx)
                    {
                      // A file that cannot be read is logged and skipped, so the other files in
                      // the drop are still added.
                      Program.Log.LogLine(String.Format("Unable read file {0}. Error: {1}", fFileName, fEx.Message),
                                          LogMsgType.LogMsgWarning, true);
                    }
                }

                Program.FirmwareLibrary.FinishBatchOperation();
            }
        }

        void m_connectedDevicesList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
          // A null selection is handled below; a non-null item is cast directly to a device.
          IDeviceItem fSelectedDevice = (IDeviceItem) m_connectedDevicesList.List.SelectedItem;
          if (fSelectedDevice == null)
          {
            // If a device could be selected, setting it raises this handler again with that
            // device, so this call returns to avoid handling the null state as well.
            if (UpdateListSelection())
            {
              return;
            }
          }

          // Reached with null only when the list holds no devices, which clears the details panel
          // and disables the device menus.
          m_deviceDetailsViewPanel.DisplayedDevice = fSelectedDevice;
          UpdateMenuItems(fSelectedDevice);
        }

        void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
          m_labelConnectedDevicesCount.Text = "Connected Devices (" + Program.DevicesList.Devices.Count.ToString() + ")";
          // Reselects a device when the removed item was the selected one, or when the first
          // device arrives in an empty list.
          UpdateListSelection();
        }
        
        void DownloadManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
          switch (e.PropertyName)
          {
            case "TotalDownloadProgress":
              SetUpDownloadProgressBar(m_progressBarDownloads);
              break;
            case "StatusMessage":
              SetUpDownloadStatusMessage(m_labelDownloadStatus);
              break;
            case "TotalDownloadQueueSize":
              {
                // The queue size marks the run's boundaries: zero ends the run, and any nonzero
                // value starts or continues it.
                if (Program.DownloadManager.TotalDownloadQueueSize == 0)
                {
                  SetUpDownloadStopped();
                }
                else
                {
                  SetUpDownloadStarted();
                }
              }
              break;
            case "RemainingDownloadJobs":
              SetUpDownloadStatusMessage(m_labelDownloadStatus);
              break;
            case "IsNetworkAvailable":
              break;
          }
        }

        private void SetUpDownloadStopped()
        {
          // Stopping the timer first makes the SetUpDownloadTimer call below hide the elapsed-time
          // label.
          m_timerDownloads.Stop();
          SetUpDownloadStatusMessage(m_labelDownloadStatus);
          SetUpDownloadProgressBar(m_progressBarDownloads);
          SetUpDownloadTimer(m_labelDownloadsTime, m_timerDownloads);
          // Last step, because the failure message box is modal and the status strip should
          // already show the final state behind it.
          ShowFailedDownloads(FailedDownloads);
        }

        /// <summary>
        /// Runs on every change to a nonzero queue size; the start time is set only when the timer
        /// is not running yet, so it counts from the first queued file. The timer is started
        /// before the label is refreshed so that the label becomes visible.
        /// </summary>
        private void SetUpDownloadStarted()
        {
          if (!m_timerDownloads.Enabled)
          {
            m_downloadStartTime = DateTime.Now;
          }
          m_timerDownloads.Start();
          SetUpDownloadStatusMessage(m_labelDownloadStatus);
          SetUpDownloadProgressBar(m_progressBarDownloads);
          SetUpDownloadTimer(m_labelDownloadsTime, m_timerDownloads);
        }

        void DownloadManager_DownloadOperationCompleted(bool success, string message, string remoteFileName, string targetFileName)
        {
          if (success)
          {
            return;
          }
          // Failures without a remote name are not listed.
          if (string.IsNullOrEmpty(remoteFileName))
          {
            return;
          }

          // Keeps only the last path segment, for example "fw/cam/a.fwr" is listed as "a.fwr"; a
          // name without '/' is kept whole.
          string[] fPathParts = remoteFileName.Split('/');
          FailedDownloads.Add(fPathParts[fPathParts.Length - 1]);
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// Returns true only when it changes the selection, selecting the first device item; with a
        /// device already selected or no device in the list it returns false.
        /// </summary>
        private bool UpdateListSelection()
        {
          if (!(m_connectedDevicesList.List.SelectedItem is IDeviceItem))
          {
            foreach (object fPossibleItem in m_connectedDevicesList.List.Items)
            {
              if (fPossibleItem is IDeviceItem)
              {
                m_connectedDevicesList.List.SelectedItem = fPossibleItem;
                return true;
              }
            }
          }
          return false;
        }

        /// <summary>
        /// Requires a selected device that supports calibration and is neither updating nor busy;
        /// the File menu, its click handler and both drag handlers share this test.
        /// </summary>
        private bool CanShowCalibrationDialog()
        {
          if (SelectedDevice == null)
          {
            return false;
          }
          return SelectedDevice.IsCalibrationFeatureSupported && !SelectedDevice.IsUpdateInProgress && !SelectedDevice.IsBusy;
        }

        /// <summary>
        /// A null path opens the dialog with no file preloaded, as the File menu does; a dropped
        /// .calib file passes its path.
        /// </summary>
        private void ShowCalibrationDialog(string calibFilePath = null)
        {
          using (CalibrationDialog fDialog = new CalibrationDialog(Program.ApplicationFolder, calibFilePath))
          {
            fDialog.ShowDialog(this);
          }
        }

        private void ShowBinaryBasedUpdateDialog(string binaryName)
        {
          if (SelectedDevice == null)
          {
            MessageBox.Show(this,
                                    "You must select device for which the binary will be uploaded",
                                    "Warning",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
            return;
          }

          // Refuses while the device is busy or updating, so two uploads are never started on one
          // device from here.
          if (SelectedDevice.IsBusy || SelectedDevice.IsUpdateInProgress)
          {
            MessageBox.Show(this,
                                    "Device is busy right now, try again when there is no update in progress",
                                    "Warning",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
            return;
          }

          try
          {
            using (BinaryFirmwareTypeSelection fDialog = new BinaryFirmwareTypeSelection(SelectedDevice, binaryName))
            {
              fDialog.ShowDialog(this);
            }
          }
          catch 
          {
            MessageBox.Show(this,
                                    "Failed to start update process using selected binary",
                                    "Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Stop);
          }
        }
        
        private void ShowFailedDownloads(List<string> failedDownloadsList)
        {
          if (failedDownloadsList.Count == 0)
          {
            return;
          }
          // The list is shown as a header, a blank line, one file per line, then the connection
          // hint.
          StringBuilder fListBuilder = new StringBuilder("Failed to download file: " + Environment.NewLine);
          fListBuilder.AppendLine("");
          foreach (string fItem in failedDownloadsList)
          {
            fListBuilder.AppendLine(fItem);
          }

          fListBuilder.AppendLine(Environment.NewLine + "Please make sure that your internet connection works and try again.");

          MessageBox.Show(this, fListBuilder.ToString(),
                          "Download failed",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning);

          // Emptied after showing, so each download run reports only its own failures.
          failedDownloadsList.Clear();
        }

        private void ShowIncompatibleFirmwares(List<IFirmwareSet> incompatibleFiles)
        {
          if (incompatibleFiles.Count == 0)
          {
            return;
          }
          StringBuilder fMessage =
              new StringBuilder("These files are not compatible with selected device:" + Environment.NewLine);

          fMessage.AppendLine("");
          foreach (IFirmwareSet fFirmware in incompatibleFiles)
          {
            fMessage.AppendLine(fFirmware.Name);
          }

          fMessage.AppendLine(Environment.NewLine + "They will become available when compatible device is selected");

          // The extra note is added only when the selected device has an empty hardware revision
          // string.
          if (SelectedDevice != null && SelectedDevice.HardwareRevision == String.Empty)
          {
            fMessage.AppendLine(Environment.NewLine +
                                "NOTE : Firmware for specific hardware revisions cannot be uploaded via FireWire. Please use USB instead (if available).");
          }

          MessageBox.Show(this,
                          fMessage.ToString(),
                          "Information",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information);
        }
        #endregion

        #region WindowEvents

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // The question is asked for the first device found with an update in progress; OK lets
            // the close go ahead without checking the rest, Cancel sets e.Cancel and keeps the
            // form open.
            foreach (IDeviceItem fDevice in Program.DevicesList.Devices)
            {
                if (fDevice.IsUpdateInProgress)
                {
                    if (MessageBox.Show(this,
                                        "Firmware update is in progress. Do you really want to exit? " + Environment.NewLine +
                                        "(This can damage your device)",
                                        "Warning",
                                        MessageBoxButtons.OKCancel,
                                        MessageBoxIcon.Warning) != DialogResult.Cancel)
                    {
                        break;
                    }
                    e.Cancel = true;
                    return;
                }

            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clearing the binding and removing every handler added in the constructor stops the
            // long-lived shared objects from calling into this closed form.
            m_connectedDevicesList.DataContext = null;
            Program.DevicesList.Devices.CollectionChanged -= Devices_CollectionChanged;

            Program.DownloadManager.PropertyChanged -= DownloadManager_PropertyChanged;
            Program.DownloadManager.DownloadOperationCompleted -= DownloadManager_DownloadOperationCompleted;

            Program.FirmwareLibrary.ModificationsFinished -= FirmwareLibrary_ModificationsFinished;
            Program.FirmwareLibrary.ModificationsStarted -= FirmwareLibrary_ModificationsStarted;

            Program.FirmwareLibrary.ItemAdded -= FirmwareLibrary_ItemAdded;
            
            m_connectedDevicesList.List.SelectionChanged -= m_connectedDevicesList_SelectionChanged;
        }
        #endregion

        private void ShowShutterParametersDialog(ICamLoadService service, string calibFilePath)
        {
          using (ShutterParamsDialog fDialog = new ShutterParamsDialog(service, calibFilePath))
          {
            // Recorded only for the modal call, so UpdateMaintenanceMenu can close it from a
            // selection change while it is shown.
            m_ActiveDialog = fDialog;
            fDialog?.ShowDialog(this);

            m_ActiveDialog = null;
          }
        }

      private void updateShutterParametersToolStripMenuItem_Click(object sender, EventArgs e)
      {
        // Tag holds the shutter service stored by UpdateMaintenanceMenu when it made this item
        // visible.
        ICamLoadService fService = (ICamLoadService) ((ToolStripMenuItem)sender).Tag;
        ShowShutterParametersDialog(fService, null);
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing && (components != null))
        {
          components.Dispose();
        }
        // The console window is not in components, so it is disposed here separately.
        if (m_consoleWindow != null)
        {
          m_consoleWindow.Dispose();
        }
        base.Dispose(disposing);
      }
   }
}
