/*
 * Wraps one connected device, described by a DBLoadResult, as an IDeviceItem that a UI can bind
 * to, and runs firmware uploads to it on a BackgroundWorker. Update or UpdateComponent fills the
 * UpdateEngine's list and starts the worker. RequestDBLoadUpdate then uploads each item through
 * DBLoadWrapper while holding its lock. It pauses on a pair of AutoResetEvents whenever an alert
 * needs a user answer, which SetAlertResponse supplies, and re-checks the device's identity
 * between items. The outcome comes back as an exception object or a string in the worker result,
 * and UpdateProcessCompleted turns it into a status message before resetting state through
 * EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using GARTARO.FirmwareUpdater.DBLoad.OldFWUpdaterCode;
using GARTARO.FirmwareUpdater;
using GARTARO.CamLoad.Enums;
using GARTARO.CamLoad;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.UpdateProcess;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater.DBLoad
{
    /// <summary>
    /// Property change events are raised on the dispatcher thread that constructed the item.
    /// Dispose unhooks the worker and wrapper handlers and disposes the worker. The finalizer does
    /// the same through Dispose(false).
    /// </summary>
    class DBLoadDeviceItem : IDeviceItem, INotifyPropertyChanged, IEquatable<IDeviceItem>, IDisposable
    {
        /// <summary>
        /// Thrown by GetNextUpdateItem when the device fails all five identity checks.
        /// RequestDBLoadUpdate catches it and stores it in the worker result, so RunWorkerCompleted
        /// sees it as a result, not as Error.
        /// </summary>
        private class DeviceDisconnectedException : Exception
        {
            public DeviceDisconnectedException() { }
            public DeviceDisconnectedException(string Message) : base(Message) { }
            public DeviceDisconnectedException(string Message, Exception Inner) : base(Message, Inner) { }
        }
        /// <summary>
        /// Raised for an item past its attempt limit, a missing alert answer or an unexpected wait
        /// result. UpdateProcessCompleted shows its Message directly as the status text.
        /// </summary>
        private class UpdateFailedException : Exception
        {
            public UpdateFailedException() { }
            public UpdateFailedException(string Message) : base(Message) { }
            public UpdateFailedException(string Message, Exception Inner) : base(Message, Inner) { }
        }
        /// <summary>
        /// Raised only when the user answers a normal alert with cancel. In the package-upload
        /// alert, cancel is not fatal.
        /// </summary>
        private class UpdateCanceledException : Exception
        {
            public UpdateCanceledException() { }
            public UpdateCanceledException(string Message) : base(Message) { }
            public UpdateCanceledException(string Message, Exception Inner) : base(Message, Inner) { }
        }

        /// <summary>
        /// WaitHandle.WaitAny treats -1 as no timeout, so the worker blocks until one of the two
        /// alert events is set.
        /// </summary>
        private const int ALERT_RESPONSE_TIMEOUT_MS = -1; // infinite wait

        private string m_model = null;
        private uint m_model_id = 0;
        private string m_serial = null;
        /// <summary>
        /// MountType reads the first character of this value, so the mount taken from the
        /// constructor's result needs at least one character.
        /// </summary>
        private string m_mount = string.Empty;
        private string m_manufacturer = null;
        private DBLoadWrapper m_dbLoadWrapper = new DBLoadWrapper();
        /// <summary>
        /// Set in the constructor, so the LatestResult setter can read its Config without a null
        /// check.
        /// </summary>
        private DBLoadResult m_latestResult = null;
        private BackgroundWorker m_backgroundWorker = new BackgroundWorker();
        private string m_alertText = "";
        /// <summary>
        /// Index 0 signals continue and index 1 signals cancel. WaitAny returns the index of the
        /// event that fired. Being auto-reset, each Set releases one wait and then clears itself.
        /// </summary>
        private AutoResetEvent[] m_alertResponse = new AutoResetEvent[] { new AutoResetEvent(false), new AutoResetEvent(false) };
        /// <summary>
        /// Captured in the constructor. NotifyPropertyChanged compares the calling thread with this
        /// dispatcher's thread to decide whether to marshal.
        /// </summary>
        private Dispatcher m_eventDispatcher = null;
        private bool m_isAlertSet = false;
        private bool m_isBusy = false;
        private bool m_isUpdateInProgress = false;
        private int m_totalUpdateProgress = 0;
        private string m_updateStatusMessage = "";
        private DateTime m_updateStartTime = DateTime.Now;
        /// <summary>
        /// Static fields are initialized before instance field initializers run, so s_idleComponent
        /// is already set here even though it is declared below.
        /// </summary>
        private UpdatingComponent m_updatingComponentData = s_idleComponent;
        /// <summary>
        /// Shared sentinel with an empty name and type None. CurrentlyUpdatedComponent switches
        /// back to it whenever no item is being uploaded.
        /// </summary>
        private static readonly UpdatingComponent s_idleComponent = new UpdatingComponent(string.Empty, UpdatingComponentType.None);
        private UpdateListItem m_currentlyUpdatedComponent = null;
        private UpdateEngine m_updateEngine = null;

        /// <summary>
        /// Keys are upper case because ConvertDeviceType upper-cases the model name before the
        /// lookup. A name must match a key exactly to get its type here. Otherwise only the IQ and
        /// CREDO prefix checks apply.
        /// </summary>
        private static readonly Dictionary<string, EnumCamLoadDeviceType> s_dbLUT = new Dictionary<string, EnumCamLoadDeviceType>()
        {
            { "P65+", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P40+", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "M18", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "M22", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "M31", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P20+", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P21+", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P25+", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P30+", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P45+", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P45+ BW", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "ACHROMATIC", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P21", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P30", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "P45", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK },
            { "H5", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY },
            { "H10", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY },
            { "H101", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY },
            { "H20", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY },
            { "H25", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY },
            { "P20", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY },
            { "P25", EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY }
        };

        /// <summary>
        /// Resolves the type in three steps: null or empty gives CAMLOAD_DEVICE_TYPE_NONE, then an
        /// exact table match, then prefix checks. For example, "iq180" becomes "IQ180", misses the
        /// table and returns CAMLOAD_MODEL_TYPE_DB_IQBACK.
        /// </summary>
        private static EnumCamLoadDeviceType ConvertDeviceType(string dbloadModelName)
        {
            EnumCamLoadDeviceType deviceType = EnumCamLoadDeviceType.CAMLOAD_DEVICE_TYPE_NONE;

            if (String.IsNullOrEmpty(dbloadModelName))
                return deviceType;

            var dbModel = dbloadModelName.ToUpperInvariant();

            // TryGetValue writes deviceType even on a miss, replacing the NONE assigned above with
            // the enum's default value.
            if (s_dbLUT.TryGetValue(dbModel, out deviceType)) return deviceType;

            // General Check for IQ models -> all others are returning IQ ***
            if (dbModel.StartsWith("IQ"))
            {
                return EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_IQBACK;
            }

            // General Check for Credo models -> All others are returning Credo ***
            if (dbModel.StartsWith("CREDO"))
            {
                return EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_CREDO;
            }

            // On this path deviceType holds what the failed TryGetValue left in it.
            return deviceType;
        }

        /// <summary>
        /// Created on first use with this item as its owner. The same instance is then reused for
        /// every update and passed to the worker as its argument.
        /// </summary>
        private  UpdateEngine UpdateEngine
        {
            get
            {
                if (m_updateEngine == null)
                {
                    m_updateEngine = new UpdateEngine(this);
                }
                return m_updateEngine;
            }
        }

        private DBLoadResult LatestResult
        {
            get { return m_latestResult; }
            // Ignores disconnected results and results whose config matches the current one. Only
            // a real config change replaces the stored result and raises FirmwareComponents, which
            // is rebuilt from it.
            set
            {
                if (!value.Connected) return;
                if (m_latestResult.Config.Matches(value.Config)) return;
                m_latestResult = value;
                NotifyPropertyChanged("FirmwareComponents");
            }
        }

        private UpdateListItem CurrentlyUpdatedComponent
        {
            get { return m_currentlyUpdatedComponent; }
            // Every change also rebuilds UpdatingComponentData: null maps to the idle sentinel,
            // and a package upload maps to type FirmwarePackage.
            set
            {
                if (m_currentlyUpdatedComponent == value) return;
                m_currentlyUpdatedComponent = value;
                UpdatingComponentData = value == null ? s_idleComponent : new UpdatingComponent(value.ComponentName, value.IsFirmwarePackageUpload ? UpdatingComponentType.FirmwarePackage : UpdatingComponentType.FirmwareComponent);
            }
        }
        public UpdatingComponent UpdatingComponentData
        {
            get { return m_updatingComponentData; }
            // Names are compared ignoring case, with null treated as empty. A new object with the
            // same name and type therefore raises no event.
            private set
            {
                if (string.Equals(m_updatingComponentData.Name ?? string.Empty, value.Name ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)
                 && m_updatingComponentData.Type == value.Type) return;
                m_updatingComponentData = value;
                NotifyPropertyChanged("UpdatingComponentData");
            }
        }

        /// <summary>
        /// The initializer value is always replaced in the constructor by
        /// ConvertDeviceType(m_model).
        /// </summary>
        private readonly EnumCamLoadDeviceType m_deviceType = EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_GENERIC;

        // Initialize device item structure using DBLoad
        public DBLoadDeviceItem(DBLoadResult r)
        {
            IsDisposed = false;
            // The dispatcher is taken from the constructing thread before the connected check,
            // which throws ArgumentException for a result that is not connected.
            m_eventDispatcher = Dispatcher.CurrentDispatcher;
            if (!r.Connected) throw new ArgumentException("Cannot create list item from not connected dbResult");
            m_latestResult = r;
            m_model = r.Model;
            m_model_id = r.ModelId;
            m_mount = r.Mount;
            m_manufacturer = r.Manufacturer;
            m_serial = r.SerialNumber;

            m_deviceType = ConvertDeviceType(m_model);

            // The worker reports neither progress nor cancellation. Progress and messages come
            // instead from the wrapper events hooked below, which fire during Upload on the worker
            // thread.
            m_backgroundWorker.DoWork += new DoWorkEventHandler(RequestDBLoadUpdate);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpdateProcessCompleted);
            m_backgroundWorker.WorkerReportsProgress = false;
            m_backgroundWorker.WorkerSupportsCancellation = false;
            m_dbLoadWrapper.OperationProgressChanged += new OperationProgressChangedHandler(DBLoad_OperationProgressChanged);
            m_dbLoadWrapper.OperationMessageChanged += new OperationMessageChangedHandler(DBLoad_OperationMessageChanged);
        }

        // Cleanup
        ~DBLoadDeviceItem()
        {
            Dispose(false);
        }


        // starts update process
        private void StartUpdate()
        {
            // Setting IsBusy before the worker starts makes the busy check in Update and
            // UpdateComponent reject a second request right away.
            IsUpdateInProgress = true;
            IsBusy = true;
            TotalUpdatesProgress = 0;
            UpdateStartTime = DateTime.Now;
        }

        // ends active update process
        private void EndUpdate()
        {
            // Clears the engine's list and sets the current item to null, which also resets
            // UpdatingComponentData to the idle sentinel.
            UpdateEngine.UpdateList = null;
            CurrentlyUpdatedComponent = null;
            TotalUpdatesProgress = 0;
            IsUpdateInProgress = false;
            IsBusy = false;
        }

        /// <summary>
        /// Runs on the worker thread. Exceptions of the three private types end up in e.Result. Any
        /// other exception, including the ArgumentException below, escapes and reaches
        /// UpdateProcessCompleted as e.Error.
        /// </summary>
        private void RequestDBLoadUpdate(object sender, DoWorkEventArgs e)
        {
            // NOTE: this should be executed within background thread because it doesn't return until update is complete
            try
            {
                UpdateEngine engine = e.Argument as UpdateEngine;
                if (engine == null) throw new System.ArgumentException("Invalid update engine");

                // The wrapper's lock monitor is held for the whole sequence of uploads and alert
                // waits. Other code locking LockMonitor waits until the run finishes.
                lock (m_dbLoadWrapper.LockMonitor)
                {
                    // The current item is null at this point, so GetNextUpdateItem skips the
                    // device check for the first item.
                    CurrentlyUpdatedComponent = GetNextUpdateItem(m_dbLoadWrapper, engine);
                    TotalUpdatesProgress = engine.TotalUpdateProgress;

                    while (CurrentlyUpdatedComponent != null)
                    {
                        // Once an item's UpdateAttempts exceeds 3, the whole run stops. Here the
                        // counter changes only through the restart decrement below.
                        if (CurrentlyUpdatedComponent.UpdateAttempts > 3) throw new UpdateFailedException("Failed to update component: " + CurrentlyUpdatedComponent.ComponentName);

                        // Upload returns only when the transfer ends. Meanwhile
                        // DBLoad_OperationProgressChanged updates the item's progress and the
                        // total.
                        DBLoadResult r = m_dbLoadWrapper.Upload(CurrentlyUpdatedComponent.ComponentName, CurrentlyUpdatedComponent.Binary);
                        // return means alert completion good or bad

                        // v6.0 if restart is requested we don't report the component as updated at the moment
                        if (r.RestartRequested) CurrentlyUpdatedComponent.UpdateAttempts--;
                        // A restart request lowers the attempt count before the item is reported
                        // as not updated, so the engine can hand the same item out again.
                        engine.ItemUpdated(CurrentlyUpdatedComponent, r.Success && !r.RestartRequested);

                        bool waitForResponse = false;
                        bool disconnectResponse = false;
                        // Alerts are shown only after a successful upload. A restart request
                        // overrides the component's own alert text.
                        if (r.Success && (CurrentlyUpdatedComponent.HasAlert || r.RestartRequested))  // alert only valid if operation successful
                        {
                            if (r.RestartRequested)
                            {
                                AlertText = "Please physically restart the Digital Back to continue";
                            }
                            else
                            {
                                AlertText = CurrentlyUpdatedComponent.Alert;
                            }
                            IsAlertSet = true;
                            waitForResponse = true;
                        }
                        // special case for disconnecting devices after loading package?
                        else if (r.Success && CurrentlyUpdatedComponent.IsFirmwarePackageUpload && DisconnectsAfterPackageUploaded)
                        {
                            // DisconnectsAfterPackageUploaded is always true, so every successful
                            // package upload without an alert shows this notice. With
                            // disconnectResponse set, cancel or timeout does not abort the run.
                            AlertText = "Please follow the update progress on the display or LEDs of the device. The device may disconnect while updating.";
                            IsAlertSet = true;
                            disconnectResponse = true;
                            waitForResponse = true;
                        }

                        if (waitForResponse)
                        {
                            // Blocks the worker thread, still holding the wrapper lock, until
                            // SetAlertResponse sets one of the two events.
                            switch (WaitHandle.WaitAny(m_alertResponse, ALERT_RESPONSE_TIMEOUT_MS))
                            {
                                case 0:
                                    // 0 equals response with continue signal, ignoring
                                    break;
                                case 1:
                                    // 1 equals cancel response
                                    if (!disconnectResponse) throw new UpdateCanceledException("Update canceled by the user");
                                    break;
                                // With the infinite timeout above, WaitAny never returns this
                                // value.
                                case WaitHandle.WaitTimeout:
                                    // 258 equals alert response wait timeout
                                    if (!disconnectResponse) throw new UpdateFailedException("Update no proper user response");
                                    break;
                                default:
                                    // basically a fail
                                    throw new UpdateFailedException("Internal error");
                            }
                        }

                        // Asking for the next item after a non-package upload first re-verifies
                        // the device, and may throw DeviceDisconnectedException.
                        CurrentlyUpdatedComponent = GetNextUpdateItem(m_dbLoadWrapper, engine);
                        TotalUpdatesProgress = engine.TotalUpdateProgress;
                    }
                }
                // A plain string matches none of the exception checks in UpdateProcessCompleted,
                // so it falls through to "Update finished".
                e.Result = "Update finished";
            }
            catch (DeviceDisconnectedException x)
            {
                e.Result = x;
            }
            catch (UpdateFailedException x)
            {
                e.Result = x;
            }
            catch (UpdateCanceledException x)
            {
                e.Result = x;
            }
        }

        /// <summary>
        /// After a non-package item, polls GetInfo up to five times, 500 ms apart. Each poll must
        /// report connected, success, and the same model and serial as at construction. If all five
        /// fail, about 2.5 s in total, it throws. The check is skipped after a package upload
        /// because the device may be disconnecting.
        /// </summary>
        private UpdateListItem GetNextUpdateItem(DBLoadWrapper dbLoad, UpdateEngine engine)
        {
            // v5.4 Hack -> if device disconnects update never ends. 
            // We try to verify current device existance here.
            if (CurrentlyUpdatedComponent != null && !CurrentlyUpdatedComponent.IsFirmwarePackageUpload)
            {
                DBLoadResult r = null;
                int retryCount = 0;
                bool connected = false;
                // The post-increment runs the body for retryCount 0 through 4, which is exactly
                // five polls.
                while (retryCount++ < 5)
                {
                    r = dbLoad.GetInfo();
                    if (!r.Connected || !r.Success || r.Model != m_model || r.SerialNumber != m_serial)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    connected = true;
                    break;
                }

                if (!connected) throw new DeviceDisconnectedException();
                // Passes the fresh result to LatestResult, which raises FirmwareComponents only if
                // the config changed.
                LatestResult = r;
            }

            // The engine receives the current item only when it was a package upload; otherwise it
            // receives null.
            return engine.GetNextUpdateItem(CurrentlyUpdatedComponent != null && CurrentlyUpdatedComponent.IsFirmwarePackageUpload ? CurrentlyUpdatedComponent : null);
        }

        /// <summary>
        /// Error is checked first, then Cancelled, which stays false because cancellation is not
        /// supported. After that the result type is checked. Every path ends in EndUpdate.
        /// </summary>
        private void UpdateProcessCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UpdateStatusMessage = "Update failed - unknown error";
                Program.Log.LogLine(e.Error);
            }
            else if (e.Cancelled)
            {
                UpdateStatusMessage = "Update canceled";
            }
            else if (e.Result is UpdateCanceledException)
            {
                UpdateStatusMessage = "Update canceled";
            }
            else if (e.Result is UpdateFailedException)
            {
                UpdateStatusMessage = ((UpdateFailedException)e.Result).Message;
            }
            else if (e.Result is DeviceDisconnectedException)
            {
                UpdateStatusMessage = "Update failed - connection lost";
            }
            else
            {
                UpdateStatusMessage = "Update finished";
            }
            EndUpdate();
        }

        /// <summary>
        /// Ignored when no item is being uploaded. Otherwise it writes the item's progress, then
        /// asks the engine for the recomputed total.
        /// </summary>
        void DBLoad_OperationProgressChanged(int newProgress)
        {
            if (m_currentlyUpdatedComponent != null)
            {
                m_currentlyUpdatedComponent.Progress = newProgress;
                TotalUpdatesProgress = UpdateEngine.TotalUpdateProgress;
            }
        }

        void DBLoad_OperationMessageChanged(string NewMessage)
        {
            // A null message from the wrapper becomes an empty status, never null.
            UpdateStatusMessage = NewMessage ?? "";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// On the dispatcher thread the event is raised synchronously. From any other thread it is
        /// queued with BeginInvoke, so handlers may run later and read newer property values than
        /// those at the time of the change.
        /// </summary>
        private void NotifyPropertyChanged(String PropertyName)
        {
            if (PropertyChanged == null) return;
            if (Thread.CurrentThread.ManagedThreadId == m_eventDispatcher.Thread.ManagedThreadId)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
                return;
            }
            m_eventDispatcher.BeginInvoke(PropertyChanged, this, new PropertyChangedEventArgs(PropertyName));
        }

        #region IDeviceItem members
        /// <summary>
        /// The manufacturer, model, serial and mount members return values captured in the
        /// constructor. They do not follow later LatestResult refreshes.
        /// </summary>
        public string ModelManufacturer
        {
            get { return m_manufacturer; }
        }

        public string DeviceManufacturer
        {
            get { return ModelManufacturer; }
        }

        public bool IsModelManufacturerDifferent
        {
            get { return false; }
        }

        public string DeviceName
        {
            get { return ModelName; }
        }

        public string ModelName
        {
            get { return m_model; }
        }

        public uint ModelId
        {
            get { return m_model_id; }
        }

        public bool IsModelNameDifferent
        {
            get { return false; }
        }
        public string SerialNumber
        {
            get { return m_serial; }
        }
        public bool HasSerialNumber
        {
            get { return !string.IsNullOrEmpty(m_serial); }
        }

        public bool IsSerialNumberUpgradeRequired
        {
            get { return false; }
        }

        public bool IsDeviceProgrammingSupported
        {
            get { return true; }
        }

        public EnumCamLoadDeviceType DeviceType
        {
            get { return ModelType; }
        }

        public EnumCamLoadDeviceType ModelType
        {
            get { return m_deviceType; }
        }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The setter is public yet raises the event only on a real change. RequestDBLoadUpdate and
        /// the progress handler copy the engine's total into it.
        /// </summary>
        public int TotalUpdatesProgress
        {
            get { return m_totalUpdateProgress; }
            set
            {
                if (m_totalUpdateProgress == value) return;
                m_totalUpdateProgress = value;
                NotifyPropertyChanged("TotalUpdatesProgress");
            }
        }
        public bool IsUpdateInProgress
        {
            get { return m_isUpdateInProgress; }
            private set
            {
                if (value == m_isUpdateInProgress) return;
                m_isUpdateInProgress = value;
                NotifyPropertyChanged("IsUpdateInProgress");
            }
        }
        public string UpdateStatusMessage
        {
            get { return m_updateStatusMessage; }
            set
            {
                if (m_updateStatusMessage == value) return;
                m_updateStatusMessage = value;
                NotifyPropertyChanged("UpdateStatusMessage");
            }
        }

        /// <summary>
        /// Reading always gives false. Assigning throws NotSupportedException.
        /// </summary>
        public bool ReconnectionRequired
        {
            get { return false; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Only Credo and IQ types get the detach warning; every other type, including NONE, gets
        /// the card warning. Assignments are ignored.
        /// </summary>
        public string WarningMessage
        {
            get { 
                switch(m_deviceType)
                {
                    case  EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_CREDO:
                    case EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_IQBACK:
                        return "Detach the Digital Back from the camera before updating";
                    default:
                        return "Remove CF Card before updating";
                }
            }
            set { }
        }

        /// <summary>
        /// Builds a new list on every read from LatestResult's full config. Entries whose version
        /// parses to DBUpVersion.Zero are skipped. The same version string is passed as both
        /// version arguments.
        /// </summary>
        public IEnumerable<InDeviceComponent> FirmwareComponents
        {
            get
            {
                List<InDeviceComponent> components = new List<InDeviceComponent>();
                foreach (DBLoadResult.ResultConfig.FirmwareInfo fw in LatestResult.Config.FullConfig)
                {
                    DBUpVersion deviceVersion = new DBUpVersion(fw.Version);
                    if (deviceVersion == DBUpVersion.Zero) continue;
                    InDeviceComponent cmp = new InDeviceComponent(fw.Type, fw.Version, fw.Version);
                    components.Add(cmp);
                }
                return components;
            }
        }

        /// <summary>
        /// Returns only the first character of the mount string.
        /// </summary>
        public string MountType
        {
            get { return m_mount.Substring(0,1); }
        }

        public bool IsCalibrationFeatureSupported
        {
            get { return true; }
        }

        public bool IsBusy
        {
            get { return m_isBusy; }
            private set
            {
                if (m_isBusy == value) return;
                m_isBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        public DateTime UpdateStartTime
        {
            get
            {
                return m_updateStartTime;
            }
            private set
            {
                if (value == m_updateStartTime) return;
                m_updateStartTime = value;
                NotifyPropertyChanged("UpdateStartTime");
            }
        }

        public bool IsAlertSet
        {
            get { return m_isAlertSet; }
            private set
            {
                if (m_isAlertSet == value) return;
                m_isAlertSet = value;
                NotifyPropertyChanged("IsAlertSet");
            }
        }

        public string AlertText
        {
            get { return m_alertText; }
            private set
            {
                if (m_alertText == value) return;
                m_alertText = value;
                NotifyPropertyChanged("AlertText");
            }
        }
        public bool IsFirmwarePackageUploadSupported
        {
            get
            {
                // False until a result reports package support. A null result also gives false.
                return LatestResult != null && LatestResult.IsFirmwarePackageSupported;
            }
        }

        public InDeviceComponent FirmwarePackageComponent
        {
            get
            {
                // An empty default component is returned whenever package upload is unsupported.
                if (LatestResult == null || !LatestResult.IsFirmwarePackageSupported) return new InDeviceComponent();
                return new InDeviceComponent(LatestResult.FirmwarePackageComponentName, LatestResult.FirmwarePackageVersion, LatestResult.FirmwarePackageVersion);
            }
        }

        /// <summary>
        /// Constant true, so RequestDBLoadUpdate always shows the disconnect notice after a
        /// successful package upload that has no alert.
        /// </summary>
        public bool DisconnectsAfterPackageUploaded
        {
            get { return true; }
        }

        public bool IsHardwareRevisionKnown
        {
            get { return false; }
        }

        public string HardwareRevision
        {
            get
            {
                return string.Empty;
            }
        }

        public bool SupportsLanguagePacks
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a one-item list with an empty alert and both flags false, so that item never
        /// triggers an alert. The IsBusy check rejects the call while a run is active.
        /// </summary>
        public void UpdateComponent(string name, string file)
        {
            if (IsBusy || m_backgroundWorker.IsBusy) throw new IDeviceItemBusyException("Device is busy");

            StartUpdate();
            UpdateEngine.UpdateList = new List<UpdateListItem>();
            UpdateEngine.UpdateList.Add(new UpdateListItem(name, file, string.Empty, false, false));
            m_backgroundWorker.RunWorkerAsync(UpdateEngine);
        }
        /// <summary>
        /// If SetUpdateList throws ArgumentException, state is reset, the error is logged and then
        /// rethrown. An InvalidOperationException, such as RunWorkerAsync finding the worker
        /// already running, is rethrown as a busy exception.
        /// </summary>
        public void Update(IFirmwareSet firmware)
        {
            if (IsBusy || m_backgroundWorker.IsBusy) throw new IDeviceItemBusyException("Device is busy");

            StartUpdate();
            try
            {
                UpdateEngine.SetUpdateList(firmware);
                m_backgroundWorker.RunWorkerAsync(UpdateEngine);
            }
            catch (ArgumentException x)
            {
                EndUpdate();
                Program.Log.LogLine("Update start failed for " + ModelName, LogMsgType.LogMsgError, true);
                Program.Log.LogLine(x);
                throw;
            }
            catch (InvalidOperationException x)
            {
                throw new IDeviceItemBusyException("Device is busy", x);
            }
        }



        /// <summary>
        /// Returns -1 when the device's version is newer, 1 when the given version is newer and 0
        /// when they are equal. For example, device 2.1 against file 2.3 returns 1.
        /// </summary>
        public short CompareComponent(string componentName, string componentVersion)
        {
            DBUpVersion v = LatestResult.Config.GetVersion(componentName);
            DBUpVersion f = new DBUpVersion(componentVersion);
            if (v > f) return -1;
            if (v < f) return 1;
            return 0;
        }

        /// <summary>
        /// Versions are returned unchanged for every component.
        /// </summary>
        public string ConvertVersionToUserFriendly(string componentName, string inputVersion)
        {
            return inputVersion;
        }

        /// <summary>
        /// Ignored when no alert is pending, so a second click cannot queue an extra signal. The
        /// alert is cleared before the worker is released; true sets event 0 and false sets event
        /// 1.
        /// </summary>
        public void SetAlertResponse(bool Continue)
        {
            if (!IsAlertSet) return;
            IsAlertSet = false;
            AlertText = "";
            if (Continue)
            {
                m_alertResponse[0].Set();
                return;
            }
            m_alertResponse[1].Set();
        }

        /// <summary>
        /// Same sign rule as CompareComponent, applied to the package version of the latest result.
        /// </summary>
        public short CompareFirmwarePackageVersion(string versionToCompareTo)
        {
            DBUpVersion v = new DBUpVersion(LatestResult.FirmwarePackageVersion);
            DBUpVersion f = new DBUpVersion(versionToCompareTo);
            if (v > f) return -1;
            if (v < f) return 1;
            return 0;
        }
        public void UpgradeSerialNumber(string serialNumber)
        {
            throw new InvalidOperationException();
        }
        public bool IsSerialNumberValid(string serialNumber)
        {
            return false;
        }
        public IEnumerable<ICamLoadService> Services()
        {
            return new List<ICamLoadService>();
        }
        #endregion
        #region IEquatable members
        /// <summary>
        /// Only another DBLoadDeviceItem can be equal. The cast picks the custom operator, whose
        /// ReferenceEquals test returns true when other_obj is null. Serial, manufacturer and model
        /// name are compared ignoring case.
        /// </summary>
        public bool Equals(IDeviceItem other)
        {
            DBLoadDeviceItem other_obj = other as DBLoadDeviceItem;
            if (other_obj == (DBLoadResult)null) return false;
            if (string.Compare(SerialNumber, other_obj.SerialNumber, true) != 0) return false;
            if (ModelType != other_obj.ModelType) return false;
            if (string.Compare(ModelManufacturer, other_obj.ModelManufacturer, true) != 0) return false;
            if (string.Compare(ModelName, other_obj.ModelName, true) != 0) return false;
            return true;
        }

        /// <summary>
        /// Matches an item against a raw result: only a connected, successful result can match, and
        /// serial, model and mount must agree ignoring case. Unlike Equals, this compares mount and
        /// ignores manufacturer.
        /// </summary>
        public static bool operator ==(DBLoadDeviceItem a, DBLoadResult b)
        {
            if (System.Object.ReferenceEquals(a, b)) return true;
            if ((object)a == null || (object)b == null) return false;
            if (!b.Connected || !b.Success) return false;
            return
                string.Compare(a.m_serial, b.SerialNumber, true) == 0 &&
                string.Compare(a.m_model, b.Model, true) == 0 &&
                string.Compare(a.m_mount, b.Mount, true) == 0;
        }

        public static bool operator !=(DBLoadDeviceItem a, DBLoadResult b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // Built from fields that Equals compares, ignoring case as it does; no serial counts as empty.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(SerialNumber ?? string.Empty) ^ ModelType.GetHashCode();
        }

        /// <summary>
        /// Accepts either another item, compared by the same fields as Equals(IDeviceItem), or a
        /// DBLoadResult, which goes to the == operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            DBLoadDeviceItem a = obj as DBLoadDeviceItem;
            DBLoadResult b = obj as DBLoadResult;
            if (a == (DBLoadResult)null && b == null) return false;
            if (a != (DBLoadResult)null)
            {
                if (string.Compare(SerialNumber, a.SerialNumber, true) != 0) return false;
                if (ModelType != a.ModelType) return false;
                if (string.Compare(ModelManufacturer, a.ModelManufacturer, true) != 0) return false;
                if (string.Compare(ModelName, a.ModelName, true) != 0) return false;
                return true;
            }
            return b != null ? (this == b) : false;
        }
        #endregion
        #region IDisposable members
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the Dispose and finalizer paths do the same work. Removing newly created delegates
        /// works because delegate equality compares target and method, so the handlers added in the
        /// constructor are the ones unhooked.
        /// </summary>
        private void Dispose(bool disposing)
        {
            IsDisposed = true;
            m_backgroundWorker.DoWork -= new DoWorkEventHandler(RequestDBLoadUpdate);
            m_backgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(UpdateProcessCompleted);
            m_dbLoadWrapper.OperationProgressChanged -= new OperationProgressChangedHandler(DBLoad_OperationProgressChanged);
            m_dbLoadWrapper.OperationMessageChanged -= new OperationMessageChangedHandler(DBLoad_OperationMessageChanged);
            m_backgroundWorker.Dispose();
        }
        #endregion
    }
}
