/*
 * A Windows Forms dialog that lets the user pick a calibration file, checks it against the
 * connected Digital Back through DBLoadWrapper, backs up the back's current calibration and then
 * uploads the new file. On load it either prompts for a file or, when the constructor was given
 * one, starts a background worker that reads the file's info. The completion handler enables
 * Upload only when that read succeeded and the two serial numbers in the result are equal. Upload
 * starts a second worker that writes a timestamped backup under BackupPath before uploading, and
 * reports a failed backup as an exception object in its result. CalFileInfo, set by the info step,
 * is later read for the backup file name and the displayed dates, and worker-thread UI work is
 * marshalled through Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GARTARO.FirmwareUpdater.DBLoad.OldFWUpdaterCode;
using GARTARO.FirmwareUpdater.Utilities;


namespace GARTARO.FirmwareUpdater
{
    public class CalibrationDialog : Form
    {
        /// <summary>
        /// Shared by both workers; its progress and message events are hooked in the constructor,
        /// so its progress drives progressBar1 and its messages go to the log.
        /// </summary>
        DBLoadWrapper m_dbLoadWrapper = new DBLoadWrapper();
        BackgroundWorker m_backgroundWorkerUploadCalib = new BackgroundWorker();
        BackgroundWorker m_backgroundWorkerFileInfo = new BackgroundWorker();
        /// <summary>
        /// Last file-info result; ReceiveCalibInfo always replaces it with a non-null value, and
        /// GenerateFileName reads its SerialNumber.
        /// </summary>
        DBLoadResult CalFileInfo;
        DBLoadResult BackupInfo;
        DBLoadResult UploadInfo;
        /// <summary>
        /// Calibration file to check and upload; an empty value makes the Load handler prompt for
        /// one.
        /// </summary>
        string NewCalibFilePath;

        string backupPath;
        /// <summary>
        /// The backup path given at construction; it is the open-file dialog's starting folder and
        /// the fallback when a backup cannot be written.
        /// </summary>
        string m_defaultBackupPath;

        private IContainer components = null;
        private GroupBox CalInfoGroup;
        private Label CalFileCreatedMsg;
        private Label BackCalDateMsg;
        private GroupBox BackupGroup;
        private Label BackupWarning;
        private LinkLabel BackupLink;
        private Button BrowseBackup;
        private Button CancelBtn;
        private Label CalFileCreated;
        private Label BackCalDate;
        private Button UploadBtn;
        private ProgressBar progressBar1;

        public CalibrationDialog(string backupPath)
        {
            CalFileInfo = null;
            // The wrapper's events and the workers' handlers are wired before InitializeComponent,
            // so the form is ready before Load can start a worker.
            m_dbLoadWrapper.OperationProgressChanged += new OperationProgressChangedHandler(Progress);
            m_dbLoadWrapper.OperationMessageChanged += new OperationMessageChangedHandler(m_dbLoadWrapper_OperationMessageChanged);

            BackgroundWorkerFileInfo.DoWork += new DoWorkEventHandler(GetCalibFileInfo);
            BackgroundWorkerFileInfo.WorkerReportsProgress = false;
            BackgroundWorkerFileInfo.WorkerSupportsCancellation = false;
            BackgroundWorkerFileInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReceiveCalibInfo);
            
            BackgroundWorkerUploadCalib.DoWork += new DoWorkEventHandler(UploadCalibFile);
            BackgroundWorkerUploadCalib.WorkerReportsProgress = false;
            BackgroundWorkerUploadCalib.WorkerSupportsCancellation = false;
            BackgroundWorkerUploadCalib.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReceiveUploadInfo);

            // Must come before the BackupPath assignment, because that setter writes
            // BackupLink.Text and BackupLink is created here.
            InitializeComponent();
            DefaultBackupPath = backupPath;
            CalInfoGroup.DoubleClick += new EventHandler(CalInfoGroup_DoubleClick);
            BackupPath = backupPath;
            NewCalibFilePath = "";
        }

        /// <summary>
        /// Unhooks the handlers added in the constructor and disposes both workers.
        /// </summary>
        ~CalibrationDialog()
        {
            m_dbLoadWrapper.OperationProgressChanged -= new OperationProgressChangedHandler(Progress);
            m_dbLoadWrapper.OperationMessageChanged -= new OperationMessageChangedHandler(m_dbLoadWrapper_OperationMessageChanged);

            BackgroundWorkerFileInfo.DoWork -= new DoWorkEventHandler(GetCalibFileInfo);
            BackgroundWorkerFileInfo.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(ReceiveCalibInfo);
            
            BackgroundWorkerUploadCalib.DoWork -= new DoWorkEventHandler(UploadCalibFile);
            BackgroundWorkerUploadCalib.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(ReceiveUploadInfo);

            BackgroundWorkerFileInfo.Dispose();
            BackgroundWorkerUploadCalib.Dispose();
        }

        void m_dbLoadWrapper_OperationMessageChanged(string NewMessage)
        {
            Program.Log.LogLine("DBLoad: " + NewMessage, LogMsgType.LogMsgInfo);
        }

        #region BackgroundWorkerFunctions
        /// <summary>
        /// Runs on the worker thread; the argument is the file path, and the returned DBLoadResult
        /// reaches ReceiveCalibInfo as e.Result.
        /// </summary>
        void GetCalibFileInfo(object sender, DoWorkEventArgs e)
        {
            string filename = (string)e.Argument;
            e.Result = m_dbLoadWrapper.GetFileInfo(filename);
        }

        /// <summary>
        /// Backup comes first: on failure ReceiveBackupInfo throws, UploadCalib is skipped, and the
        /// exception object is stored in e.Result instead of e.Error so ReceiveUploadInfo can read
        /// its DBLoadResult. Any other exception ends up in e.Error.
        /// </summary>
        void UploadCalibFile(object sender, DoWorkEventArgs e)
        {
            try
            {
                string backupFile = (string)e.Argument;
                ReceiveBackupInfo(m_dbLoadWrapper.BackupCalib(backupFile));
                e.Result = m_dbLoadWrapper.UploadCalib(NewCalibFilePath);
            }
            catch (CalibBackupException exData)
            {
                e.Result = exData;
            }
            
        }
        #endregion


        #region properties
        private BackgroundWorker BackgroundWorkerUploadCalib
        {
            get { return m_backgroundWorkerUploadCalib; }
        }

        private BackgroundWorker BackgroundWorkerFileInfo
        {
            get { return m_backgroundWorkerFileInfo; }
        }
        #endregion

        #region publicInterface
        /// <summary>
        /// Runs the main constructor, then presets the file so the Load handler checks it without
        /// prompting.
        /// </summary>
        public CalibrationDialog(string BackupPath, string CalibFile)
            :this(BackupPath)
        {
            NewCalibFilePath = CalibFile;
        }

        private CalibrationDialog()
        {}

        private string DefaultBackupPath
        {
            get { return m_defaultBackupPath; }
            set {m_defaultBackupPath = value; }
        }
        
        /// <summary>
        /// Null is stored as an empty string. Paths longer than 27 characters are shown as the
        /// first 6, " ... " and the last 20; a 40-character path shows as 31 characters. The full
        /// value is kept for use.
        /// </summary>
        public string BackupPath
        {
            get { return backupPath; }
            set
            {
                if (value == null)
                    value = "";
                backupPath = value;
                if (value.Length > 27)
                {
                    string shortenedPath = backupPath.Substring(0, 6);
                    shortenedPath += " ... " + backupPath.Substring(backupPath.Length - 20, 20);
                    BackupLink.Text = shortenedPath;
                }
                else
                {
                    BackupLink.Text = backupPath;
                }
            }
        }

        /// <summary>
        /// Starts the upload worker with the backup file's full path, built from BackupPath and
        /// GenerateFileName.
        /// </summary>
        void UploadBtnClicked(object sender, MouseEventArgs e)
        {
            BackgroundWorkerUploadCalib.RunWorkerAsync(Path.Combine(BackupPath, GenerateFileName()));
        }
        #endregion

        #region helperFunctions
        /// <summary>
        /// Produces SERIAL_yyyyMMdd-HHmmss.bak.calib from the serial number of the last info read
        /// and the local time, so backups made in different seconds get different names.
        /// </summary>
        private string GenerateFileName()
        {
            return CalFileInfo.SerialNumber + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".bak.calib"; 
        }

        /// <summary>
        /// Double-clicking the calibration info group lets the user pick another file.
        /// </summary>
        void CalInfoGroup_DoubleClick(object sender, EventArgs e)
        {
            // No other file is picked while one is being checked or uploaded.
            if (BackgroundWorkerFileInfo.IsBusy || BackgroundWorkerUploadCalib.IsBusy)
                return;
            AcquireCalibFileName();
        }

        /// <summary>
        /// Called from Load, from the double-click and from Retry in ShowFileMisMatch. Cancelling
        /// the file dialog closes the whole form; otherwise the info worker checks the chosen file.
        /// </summary>
        void AcquireCalibFileName()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(AcquireCalibFileName));
                return;
            }
            NewCalibFilePath = GetCalibFileName();
            if (string.IsNullOrEmpty(NewCalibFilePath))
            {
                CalInfoGroup.Text = "No file selected";
                this.Close();
                return;
            }
            BackgroundWorkerFileInfo.RunWorkerAsync(NewCalibFilePath);
        }
        #endregion

        #region Event functions
        /// <summary>
        /// An error, a cancellation or a result that is not a DBLoadResult are all turned into a
        /// failed result, so the branch below always has a non-null result and CalFileInfo is
        /// always set.
        /// </summary>
        void ReceiveCalibInfo(object sender, RunWorkerCompletedEventArgs e)
        {
            DBLoadResult result;
            if (e.Error != null)
            {
                result = new DBLoadResult();
                result.Success = false;
            }
            else if (e.Cancelled)
            {
                result = new DBLoadResult();
                result.Success = false;
            }
            else
            {
                result = e.Result as DBLoadResult;
                if (result == null)
                {
                    result = new DBLoadResult();
                    result.Success = false;
                }
            } 
            
            CalFileInfo = result;
            // Upload is enabled only when the read succeeded and the serial number matches the
            // file's calibration serial; anything else goes to the mismatch prompt.
            if (result.Success && result.SerialNumber.Equals(result.FileCalSerial))
            {
                EnableUpload();
                ShowCalFileInfo();
            }
            else
            {
                DisableUpload();
                ShowFileMisMatch (result);
            }
        }

        /// <summary>
        /// Runs on the upload worker thread; records the backup result and throws on failure so
        /// UploadCalibFile stops before uploading.
        /// </summary>
        void ReceiveBackupInfo(DBLoadResult Result)
        {
            BackupInfo = Result;
            if (!Result.Success)
            {
                throw new CalibBackupException(Result);
            }
        }

        /// <summary>
        /// Progress and busy state are reset before any check, so the buttons come back whatever
        /// the outcome.
        /// </summary>
        void ReceiveUploadInfo(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<object, RunWorkerCompletedEventArgs>(ReceiveUploadInfo), sender, e);
                return;
            }
            progressBar1.Value = 0;
            Busy = false;
            if (e.Error != null)
            {
                MessageBox.Show(this, "Unknown error occured during upload process", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (e.Cancelled)
            {
                MessageBox.Show(this, "Upload process got cancelled", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            DBLoadResult result;
            // A failed backup with Connected true is treated as an unwritable backup folder;
            // otherwise it is reported as an upload problem.
            if (e.Result is CalibBackupException)
            {
                result = ((CalibBackupException)e.Result).Result;
                if (result.Connected == true)
                {
                    ShowBackupError(result);
                }
                else
                {
                    ShowUploadError(result);
                }
                return;
            }

            // Success closes the dialog; failure shows an error and leaves it open so the user can
            // click Upload again.
            result = e.Result as DBLoadResult;
            UploadInfo = result;
            if (result.Success)
            {
                ShowUploadSuccess();
                this.Close();
            }
            else
            {
                ShowUploadError(result);
            }
        }
        #endregion

        #region runInMainThread
        delegate void CalibErrorHandler(DBLoadResult Result);
        /// <summary>
        /// A failed read and a serial mismatch get different messages. Retry opens the file picker
        /// again; Cancel closes the dialog.
        /// </summary>
        void ShowFileMisMatch(DBLoadResult Result)
        {
            if (this.InvokeRequired)
            {
                CalibErrorHandler ceh = new CalibErrorHandler(ShowFileMisMatch);               
                this.Invoke(ceh, Result);
                return;
            }

            CalFileCreated.Text = "File not read.";
            UploadBtn.Enabled = false;
            DialogResult result;
            if (!Result.Success)     
            {
                result = MessageBox.Show(this,
                            "Make sure your Digital Back is powered, and you chose the correct file.",
                            "Unable to verify Calibration file",
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
            }
            else
            {
                result = MessageBox.Show(this,
                                "The chosen Calibration file does not match the connected Digital Back.\r\n" +
                                "Please make sure you have the correct Digital Back connected, \r\n" +
                                "and you have chosen the correct Calibration file.",
                                "Digital Back/Calibration file mismatch",
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
            }

            if (DialogResult.Retry == result)
            {
                AcquireCalibFileName();
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Yes opens the folder browser and No restores the default path; the upload is not
        /// restarted, so the user must click Upload again.
        /// </summary>
        void ShowBackupError(DBLoadResult Result)
        {
            if (this.InvokeRequired)
            {
                CalibErrorHandler ceh = new CalibErrorHandler(ShowBackupError);
                this.Invoke(ceh, Result);
                return;
            }

            DialogResult result = MessageBox.Show(this,
                    "The current backup path appears to be read-only.\r\n" +
                    "Would you like to select different folder?\r\n (Selecting No will set up default one)",
                    "Unable to write to backup Path",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (DialogResult.Yes == result)
            {
                BrowseBackup_Click(null, null);
            }
            else
            {
                BackupPath = DefaultBackupPath;
            }
        }

        void ShowUploadError(DBLoadResult Result)
        {
            if (this.InvokeRequired)
            {
                CalibErrorHandler ceh = new CalibErrorHandler(ShowUploadError);
                this.Invoke(ceh, Result);
                return;
            }
            MessageBox.Show(this,
                    "There was a problem whilst uploading the calibration file.\r\n" +
                    "Please make sure your Digital back is connected and try again.",
                    "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the file name as the group title and both calibration dates as yyyy/MM/dd HH:mm.
        /// </summary>
        void ShowCalFileInfo()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(ShowCalFileInfo));
                return;
            }
            CalInfoGroup.Text = Path.GetFileName(NewCalibFilePath);
            BackCalDate.Text = CalFileInfo.CalDate.ToString("yyyy/MM/dd HH:mm");
            CalFileCreated.Text = CalFileInfo.FileCalDate.ToString("yyyy/MM/dd HH:mm");
        }

        void ShowUploadSuccess()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(ShowUploadSuccess));
                return;
            }
            MessageBox.Show(this,
                    "The Calibration file was successfully uploaded",
                    "Success",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        #endregion

        #region runatmain_GUIfunctions
        public delegate string StringVoidHandler();

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is not confirmed; only
        /// existing .calib files can be picked, starting in the default backup folder.
        /// </summary>
        string GetCalibFileName()
        {
            if (this.InvokeRequired)
            {
                StringVoidHandler handler = new StringVoidHandler(GetCalibFileName);
                return (string)this.Invoke(handler);
            }

            OpenFileDialog CalibrationDlg = new OpenFileDialog();
            CalibrationDlg.InitialDirectory = DefaultBackupPath;
            CalibrationDlg.Multiselect = false;
            CalibrationDlg.CheckFileExists = true;
            CalibrationDlg.CheckPathExists = true;
            CalibrationDlg.Filter = "Calibration files (*.calib)|*.calib";
            if (CalibrationDlg.ShowDialog(this) != DialogResult.OK)
            {
                return "";
            }
            return CalibrationDlg.FileName;
        }


        /// <summary>
        /// Opens the backup folder in the shell only when it exists.
        /// </summary>
        private void BackupLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (Directory.Exists(BackupPath))
                System.Diagnostics.Process.Start(BackupPath);
        }

        void EnableUpload()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(EnableUpload));
            }
            else
            {
                UploadBtn.Enabled = true;
            }
        }

        void DisableUpload()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(DisableUpload));
            }
            else
            {
                UploadBtn.Enabled = false;
            }
        }
        #endregion

        #region backuppath
        private void BrowseBackup_Click(object sender, EventArgs e)
        {
            AcquireBackupPath();
        }

        /// <summary>
        /// Starts at the current backup path and takes the selection only when it is confirmed and
        /// the folder exists; otherwise BackupPath is unchanged.
        /// </summary>
        void AcquireBackupPath()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(AcquireBackupPath));
                return;
            }
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = BackupPath;
            fbd.ShowNewFolderButton = true;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                if (Directory.Exists(fbd.SelectedPath))
                {
                    BackupPath = fbd.SelectedPath;
                }
            }
        }
        #endregion

        #region progressbar function
        delegate void voidBoolHandler(bool x);
        /// <summary>
        /// Write-only: true hides Upload and Cancel and shows the progress bar, which sits at the
        /// same place; false reverses this.
        /// </summary>
        bool Busy
        {
            set { SetBusy(value); }
        }

        void SetBusy(bool value)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new voidBoolHandler(SetBusy), value);
                return;
            }

            UploadBtn.Visible = !value;
            CancelBtn.Visible = !value;
            progressBar1.Visible = value;
        }

        /// <summary>
        /// Busy is set before the worker starts so the buttons are hidden and cannot start a second
        /// upload.
        /// </summary>
        private void UploadBtn_Click(object sender, EventArgs e)
        {
            Busy = true;
            BackgroundWorkerUploadCalib.RunWorkerAsync(Path.Combine(BackupPath, GenerateFileName()));
        }

        /// <summary>
        /// Called from the wrapper's progress event; the value is assigned directly, so it must lie
        /// within the bar's range, which InitializeComponent leaves at the default 0 to 100, or
        /// ProgressBar throws.
        /// </summary>
        void Progress(int amount)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<int>(Progress), amount);
                return;
            }
            progressBar1.Value = amount;
        }
        #endregion

        #region ExceptionClass
        /// <summary>
        /// Carries a failed backup's DBLoadResult from the upload worker to its completion handler.
        /// </summary>
        class CalibBackupException : Exception
        {
            DBLoadResult m_result;
            public CalibBackupException(DBLoadResult result)
            {
                m_result = result;
            }

            public DBLoadResult Result
            {
                get { return m_result; }
            }
        }
        #endregion

        /// <summary>
        /// A file passed to the constructor is checked directly; otherwise the user is asked for
        /// one first.
        /// </summary>
        private void CalibrationDialog_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(NewCalibFilePath))
            {
                AcquireCalibFileName();
            }
            else
            {
                BackgroundWorkerFileInfo.RunWorkerAsync(NewCalibFilePath);
            }
        }

        /// <summary>
        /// CancelBtn is also the form's CancelButton, so Escape acts the same way.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Disposes the designer container, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Upload starts disabled until a file checks out, and the progress bar starts hidden in
        /// the row of the two buttons, which SetBusy swaps with it.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CalibrationDialog));
            this.CalInfoGroup = new GroupBox();
            this.CalFileCreated = new Label();
            this.BackCalDate = new Label();
            this.BackCalDateMsg = new Label();
            this.CalFileCreatedMsg = new Label();
            this.BackupGroup = new GroupBox();
            this.BackupLink = new LinkLabel();
            this.BrowseBackup = new Button();
            this.BackupWarning = new Label();
            this.CancelBtn = new Button();
            this.UploadBtn = new Button();
            this.progressBar1 = new ProgressBar();
            this.CalInfoGroup.SuspendLayout();
            this.BackupGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // CalInfoGroup
            // 
            this.CalInfoGroup.Controls.Add(this.CalFileCreated);
            this.CalInfoGroup.Controls.Add(this.BackCalDate);
            this.CalInfoGroup.Controls.Add(this.BackCalDateMsg);
            this.CalInfoGroup.Controls.Add(this.CalFileCreatedMsg);
            this.CalInfoGroup.Location = new Point(14, 10);
            this.CalInfoGroup.Name = "CalInfoGroup";
            this.CalInfoGroup.Size = new Size(266, 68);
            this.CalInfoGroup.TabIndex = 0;
            this.CalInfoGroup.TabStop = false;
            this.CalInfoGroup.Text = "Calibration info not read";
            // 
            // CalFileCreated
            // 
            this.CalFileCreated.Location = new Point(115, 16);
            this.CalFileCreated.Name = "CalFileCreated";
            this.CalFileCreated.Size = new Size(145, 23);
            this.CalFileCreated.TabIndex = 3;
            this.CalFileCreated.Text = "File not read";
            this.CalFileCreated.TextAlign = ContentAlignment.MiddleRight;
            // 
            // BackCalDate
            // 
            this.BackCalDate.Location = new Point(115, 39);
            this.BackCalDate.Name = "BackCalDate";
            this.BackCalDate.Size = new Size(145, 23);
            this.BackCalDate.TabIndex = 2;
            this.BackCalDate.Text = "DB not read";
            this.BackCalDate.TextAlign = ContentAlignment.MiddleRight;
            // 
            // BackCalDateMsg
            // 
            this.BackCalDateMsg.Location = new Point(6, 39);
            this.BackCalDateMsg.Name = "BackCalDateMsg";
            this.BackCalDateMsg.Size = new Size(103, 23);
            this.BackCalDateMsg.TabIndex = 1;
            this.BackCalDateMsg.Text = "Back last calibrated:";
            this.BackCalDateMsg.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // CalFileCreatedMsg
            // 
            this.CalFileCreatedMsg.Location = new Point(6, 16);
            this.CalFileCreatedMsg.Name = "CalFileCreatedMsg";
            this.CalFileCreatedMsg.Size = new Size(103, 23);
            this.CalFileCreatedMsg.TabIndex = 0;
            this.CalFileCreatedMsg.Text = "Calibration created:";
            this.CalFileCreatedMsg.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // BackupGroup
            // 
            this.BackupGroup.Controls.Add(this.BackupLink);
            this.BackupGroup.Controls.Add(this.BrowseBackup);
            this.BackupGroup.Controls.Add(this.BackupWarning);
            this.BackupGroup.Location = new Point(12, 84);
            this.BackupGroup.Name = "BackupGroup";
            this.BackupGroup.Size = new Size(268, 138);
            this.BackupGroup.TabIndex = 1;
            this.BackupGroup.TabStop = false;
            this.BackupGroup.Text = "Backup";
            // 
            // BackupLink
            // 
            this.BackupLink.Location = new Point(8, 108);
            this.BackupLink.Name = "BackupLink";
            this.BackupLink.Size = new Size(187, 23);
            this.BackupLink.TabIndex = 2;
            this.BackupLink.TabStop = true;
            this.BackupLink.Text = "This folder will be set immediatly";
            this.BackupLink.TextAlign = ContentAlignment.MiddleLeft;
            this.BackupLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.BackupLink_LinkClicked);
            // 
            // BrowseBackup
            // 
            this.BrowseBackup.Location = new Point(201, 108);
            this.BrowseBackup.Name = "BrowseBackup";
            this.BrowseBackup.Size = new Size(61, 23);
            this.BrowseBackup.TabIndex = 1;
            this.BrowseBackup.Text = "Browse...";
            this.BrowseBackup.UseVisualStyleBackColor = true;
            this.BrowseBackup.Click += new EventHandler(this.BrowseBackup_Click);
            // 
            // BackupWarning
            // 
            this.BackupWarning.Location = new Point(8, 16);
            this.BackupWarning.Name = "BackupWarning";
            this.BackupWarning.Size = new Size(254, 92);
            this.BackupWarning.TabIndex = 0;
            this.BackupWarning.Text = resources.GetString("BackupWarning.Text");
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = DialogResult.Cancel;
            this.CancelBtn.Location = new Point(23, 231);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new Size(75, 23);
            this.CancelBtn.TabIndex = 3;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new EventHandler(this.CancelBtn_Click);
            // 
            // UploadBtn
            // 
            this.UploadBtn.Enabled = false;
            this.UploadBtn.Location = new Point(199, 231);
            this.UploadBtn.Name = "UploadBtn";
            this.UploadBtn.Size = new Size(75, 23);
            this.UploadBtn.TabIndex = 4;
            this.UploadBtn.Text = "Upload";
            this.UploadBtn.UseVisualStyleBackColor = true;
            this.UploadBtn.Click += new EventHandler(this.UploadBtn_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(23, 230);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(251, 23);
            this.progressBar1.TabIndex = 5;
            this.progressBar1.Visible = false;
            // 
            // CalibrationDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new Size(292, 266);
            this.Controls.Add(this.UploadBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.BackupGroup);
            this.Controls.Add(this.CalInfoGroup);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CalibrationDialog";
            this.Text = "Calibration";
            this.Load += new EventHandler(this.CalibrationDialog_Load);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.CalInfoGroup.ResumeLayout(false);
            this.BackupGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
