namespace GARTARO.FirmwareUpdater
{
    partial class MainWindow
    {
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.m_menuStrip = new System.Windows.Forms.MenuStrip();
            this.m_menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemToggleConsole = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemSelectCalibrationFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemFirmwareCache = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadAllFiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemDownloadForSelected = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemDownloadForConnected = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemDownloadAll = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemMaintenance = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemUploadShutterParams = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemContactSupport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemAddFakeDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFakeDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemRemoveFirstFakeDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemRemoveLastFakeDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuitemRemoveSelectedFakeDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemShowUpdateUsingBinaryDialog = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuItemToggleDebugLog = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleSupportBinariesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.button3 = new System.Windows.Forms.Button();
            this.m_progressBarDownloads = new System.Windows.Forms.ProgressBar();
            this.m_labelDownloadStatus = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_labelDownloadsTime = new System.Windows.Forms.Label();
            this.m_labelConnectedDevicesCount = new System.Windows.Forms.Label();
            this.m_timerDownloads = new System.Windows.Forms.Timer(this.components);
            this.m_elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.m_connectedDevicesList = new GARTARO.FirmwareUpdater.Components__WPF_.ConnectedDevicesList();
            this.m_deviceDetailsViewPanel = new GARTARO.FirmwareUpdater.Components.DeviceDetailsViewPanel();
            this.m_menuStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_menuStrip
            // 
            this.m_menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuItemFile,
            this.m_menuItemFirmwareCache,
            this.m_menuItemMaintenance,
            this.m_menuItemHelp,
            this.m_menuItemDebug});
            this.m_menuStrip.Location = new System.Drawing.Point(0, 0);
            this.m_menuStrip.Name = "m_menuStrip";
            this.m_menuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.m_menuStrip.Size = new System.Drawing.Size(625, 24);
            this.m_menuStrip.TabIndex = 4;
            this.m_menuStrip.Text = "menuStrip1";
            // 
            // m_menuItemFile
            // 
            this.m_menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuItemToggleConsole,
            this.m_menuItemSelectCalibrationFile,
            this.toolStripSeparator2,
            this.m_menuItemExit});
            this.m_menuItemFile.Name = "m_menuItemFile";
            this.m_menuItemFile.Size = new System.Drawing.Size(37, 20);
            this.m_menuItemFile.Text = "File";
            // 
            // m_menuItemToggleConsole
            // 
            this.m_menuItemToggleConsole.Name = "m_menuItemToggleConsole";
            this.m_menuItemToggleConsole.Size = new System.Drawing.Size(192, 22);
            this.m_menuItemToggleConsole.Text = "Toggle console";
            this.m_menuItemToggleConsole.Click += new System.EventHandler(this.m_menuItemToggleConsole_Click);
            // 
            // m_menuItemSelectCalibrationFile
            // 
            this.m_menuItemSelectCalibrationFile.Name = "m_menuItemSelectCalibrationFile";
            this.m_menuItemSelectCalibrationFile.Size = new System.Drawing.Size(192, 22);
            this.m_menuItemSelectCalibrationFile.Text = "Select calibration file...";
            this.m_menuItemSelectCalibrationFile.Click += new System.EventHandler(this.m_menuItemSelectCalibrationFile_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(189, 6);
            // 
            // m_menuItemExit
            // 
            this.m_menuItemExit.Name = "m_menuItemExit";
            this.m_menuItemExit.Size = new System.Drawing.Size(192, 22);
            this.m_menuItemExit.Text = "Exit";
            this.m_menuItemExit.Click += new System.EventHandler(this.m_menuItemExit_Click);
            // 
            // m_menuItemFirmwareCache
            // 
            this.m_menuItemFirmwareCache.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.downloadAllFiToolStripMenuItem});
            this.m_menuItemFirmwareCache.Name = "m_menuItemFirmwareCache";
            this.m_menuItemFirmwareCache.Size = new System.Drawing.Size(104, 20);
            this.m_menuItemFirmwareCache.Text = "Firmware Cache";
            // 
            // downloadAllFiToolStripMenuItem
            // 
            this.downloadAllFiToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuItemDownloadForSelected,
            this.m_menuItemDownloadForConnected,
            this.m_menuItemDownloadAll});
            this.downloadAllFiToolStripMenuItem.Name = "downloadAllFiToolStripMenuItem";
            this.downloadAllFiToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            this.downloadAllFiToolStripMenuItem.Text = "Download";
            // 
            // m_menuItemDownloadForSelected
            // 
            this.m_menuItemDownloadForSelected.Name = "m_menuItemDownloadForSelected";
            this.m_menuItemDownloadForSelected.Size = new System.Drawing.Size(207, 22);
            this.m_menuItemDownloadForSelected.Text = "All for selected device";
            this.m_menuItemDownloadForSelected.Click += new System.EventHandler(this.m_menuItemDownloadForSelected_Click);
            // 
            // m_menuItemDownloadForConnected
            // 
            this.m_menuItemDownloadForConnected.Name = "m_menuItemDownloadForConnected";
            this.m_menuItemDownloadForConnected.Size = new System.Drawing.Size(207, 22);
            this.m_menuItemDownloadForConnected.Text = "All for connected devices";
            this.m_menuItemDownloadForConnected.Click += new System.EventHandler(this.m_menuItemDownloadForConnected_Click);
            // 
            // m_menuItemDownloadAll
            // 
            this.m_menuItemDownloadAll.Name = "m_menuItemDownloadAll";
            this.m_menuItemDownloadAll.Size = new System.Drawing.Size(207, 22);
            this.m_menuItemDownloadAll.Text = "All available firmware";
            this.m_menuItemDownloadAll.Click += new System.EventHandler(this.m_menuItemDownloadAll_Click);
            // 
            // m_menuItemMaintenance
            // 
            this.m_menuItemMaintenance.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuItemUploadShutterParams});
            this.m_menuItemMaintenance.Name = "m_menuItemMaintenance";
            this.m_menuItemMaintenance.Size = new System.Drawing.Size(88, 20);
            this.m_menuItemMaintenance.Text = "Maintenance";
            // 
            // m_menuItemUploadShutterParams
            // 
            this.m_menuItemUploadShutterParams.Name = "m_menuItemUploadShutterParams";
            this.m_menuItemUploadShutterParams.Size = new System.Drawing.Size(224, 22);
            this.m_menuItemUploadShutterParams.Text = "Update Shutter Parameters...";
            this.m_menuItemUploadShutterParams.Click += new System.EventHandler(this.updateShutterParametersToolStripMenuItem_Click);
            // 
            // m_menuItemHelp
            // 
            this.m_menuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuItemContactSupport,
            this.toolStripSeparator1,
            this.m_menuItemAbout});
            this.m_menuItemHelp.Name = "m_menuItemHelp";
            this.m_menuItemHelp.Size = new System.Drawing.Size(44, 20);
            this.m_menuItemHelp.Text = "Help";
            // 
            // m_menuItemContactSupport
            // 
            this.m_menuItemContactSupport.Name = "m_menuItemContactSupport";
            this.m_menuItemContactSupport.Size = new System.Drawing.Size(160, 22);
            this.m_menuItemContactSupport.Text = "Contact support";
            this.m_menuItemContactSupport.Click += new System.EventHandler(this.m_menuItemContactSupport_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(157, 6);
            // 
            // m_menuItemAbout
            // 
            this.m_menuItemAbout.Name = "m_menuItemAbout";
            this.m_menuItemAbout.Size = new System.Drawing.Size(160, 22);
            this.m_menuItemAbout.Text = "About";
            this.m_menuItemAbout.Click += new System.EventHandler(this.m_menuItemAbout_Click);
            // 
            // m_menuItemDebug
            // 
            this.m_menuItemDebug.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuItemAddFakeDevice,
            this.removeFakeDeviceToolStripMenuItem,
            this.m_menuItemShowUpdateUsingBinaryDialog,
            this.m_menuItemToggleDebugLog,
            this.toggleSupportBinariesToolStripMenuItem});
            this.m_menuItemDebug.Name = "m_menuItemDebug";
            this.m_menuItemDebug.Size = new System.Drawing.Size(54, 20);
            this.m_menuItemDebug.Text = "Debug";
            // 
            // m_menuItemAddFakeDevice
            // 
            this.m_menuItemAddFakeDevice.Name = "m_menuItemAddFakeDevice";
            this.m_menuItemAddFakeDevice.Size = new System.Drawing.Size(247, 22);
            this.m_menuItemAddFakeDevice.Text = "Add Fake Device";
            this.m_menuItemAddFakeDevice.Click += new System.EventHandler(this.m_menuItemAddFakeDevice_Click);
            // 
            // removeFakeDeviceToolStripMenuItem
            // 
            this.removeFakeDeviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuItemRemoveFirstFakeDevice,
            this.m_menuItemRemoveLastFakeDevice,
            this.m_menuitemRemoveSelectedFakeDevice});
            this.removeFakeDeviceToolStripMenuItem.Name = "removeFakeDeviceToolStripMenuItem";
            this.removeFakeDeviceToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
            this.removeFakeDeviceToolStripMenuItem.Text = "Remove Fake Device";
            // 
            // m_menuItemRemoveFirstFakeDevice
            // 
            this.m_menuItemRemoveFirstFakeDevice.Name = "m_menuItemRemoveFirstFakeDevice";
            this.m_menuItemRemoveFirstFakeDevice.Size = new System.Drawing.Size(118, 22);
            this.m_menuItemRemoveFirstFakeDevice.Text = "First";
            this.m_menuItemRemoveFirstFakeDevice.Click += new System.EventHandler(this.m_menuItemRemoveFirstFakeDevice_Click);
            // 
            // m_menuItemRemoveLastFakeDevice
            // 
            this.m_menuItemRemoveLastFakeDevice.Name = "m_menuItemRemoveLastFakeDevice";
            this.m_menuItemRemoveLastFakeDevice.Size = new System.Drawing.Size(118, 22);
            this.m_menuItemRemoveLastFakeDevice.Text = "Last";
            this.m_menuItemRemoveLastFakeDevice.Click += new System.EventHandler(this.m_menuItemRemoveLastFakeDevice_Click);
            // 
            // m_menuitemRemoveSelectedFakeDevice
            // 
            this.m_menuitemRemoveSelectedFakeDevice.Name = "m_menuitemRemoveSelectedFakeDevice";
            this.m_menuitemRemoveSelectedFakeDevice.Size = new System.Drawing.Size(118, 22);
            this.m_menuitemRemoveSelectedFakeDevice.Text = "Selected";
            this.m_menuitemRemoveSelectedFakeDevice.Click += new System.EventHandler(this.m_menuitemRemoveSelectedFakeDevice_Click);
            // 
            // m_menuItemShowUpdateUsingBinaryDialog
            // 
            this.m_menuItemShowUpdateUsingBinaryDialog.Name = "m_menuItemShowUpdateUsingBinaryDialog";
            this.m_menuItemShowUpdateUsingBinaryDialog.Size = new System.Drawing.Size(247, 22);
            this.m_menuItemShowUpdateUsingBinaryDialog.Text = "Show update using binary dialog";
            this.m_menuItemShowUpdateUsingBinaryDialog.Click += new System.EventHandler(this.m_menuItemShowUpdateUsingBinaryDialog_Click);
            // 
            // m_menuItemToggleDebugLog
            // 
            this.m_menuItemToggleDebugLog.Name = "m_menuItemToggleDebugLog";
            this.m_menuItemToggleDebugLog.Size = new System.Drawing.Size(247, 22);
            this.m_menuItemToggleDebugLog.Text = "Toggle debug log";
            // 
            // toggleSupportBinariesToolStripMenuItem
            // 
            this.toggleSupportBinariesToolStripMenuItem.Name = "toggleSupportBinariesToolStripMenuItem";
            this.toggleSupportBinariesToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
            this.toggleSupportBinariesToolStripMenuItem.Text = "Toggle support binaries";
            // 
            // button3
            // 
            this.button3.Image = global::GARTARO.FirmwareUpdater.Properties.Resources.REFRESH_ICON;
            this.button3.Location = new System.Drawing.Point(7, 36);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(26, 28);
            this.button3.TabIndex = 5;
            this.button3.UseVisualStyleBackColor = true;
            // 
            // m_progressBarDownloads
            // 
            this.m_progressBarDownloads.Location = new System.Drawing.Point(41, 5);
            this.m_progressBarDownloads.Name = "m_progressBarDownloads";
            this.m_progressBarDownloads.Size = new System.Drawing.Size(122, 12);
            this.m_progressBarDownloads.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.m_progressBarDownloads.TabIndex = 6;
            // 
            // m_labelDownloadStatus
            // 
            this.m_labelDownloadStatus.AutoEllipsis = true;
            this.m_labelDownloadStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.m_labelDownloadStatus.Location = new System.Drawing.Point(160, 4);
            this.m_labelDownloadStatus.Name = "m_labelDownloadStatus";
            this.m_labelDownloadStatus.Size = new System.Drawing.Size(264, 16);
            this.m_labelDownloadStatus.TabIndex = 7;
            this.m_labelDownloadStatus.Text = "Downloading file: p65_542.fwr";
            this.m_labelDownloadStatus.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel1.Controls.Add(this.m_labelDownloadsTime);
            this.panel1.Controls.Add(this.m_progressBarDownloads);
            this.panel1.Controls.Add(this.m_labelDownloadStatus);
            this.panel1.Location = new System.Drawing.Point(1, 492);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(424, 20);
            this.panel1.TabIndex = 8;
            // 
            // m_labelDownloadsTime
            // 
            this.m_labelDownloadsTime.AutoSize = true;
            this.m_labelDownloadsTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.m_labelDownloadsTime.Location = new System.Drawing.Point(4, 4);
            this.m_labelDownloadsTime.Name = "m_labelDownloadsTime";
            this.m_labelDownloadsTime.Size = new System.Drawing.Size(34, 13);
            this.m_labelDownloadsTime.TabIndex = 8;
            this.m_labelDownloadsTime.Text = "00:00";
            // 
            // m_labelConnectedDevicesCount
            // 
            this.m_labelConnectedDevicesCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
            this.m_labelConnectedDevicesCount.Location = new System.Drawing.Point(39, 36);
            this.m_labelConnectedDevicesCount.Name = "m_labelConnectedDevicesCount";
            this.m_labelConnectedDevicesCount.Size = new System.Drawing.Size(73, 28);
            this.m_labelConnectedDevicesCount.TabIndex = 9;
            this.m_labelConnectedDevicesCount.Text = "Connected devices (100)";
            // 
            // m_timerDownloads
            // 
            this.m_timerDownloads.Interval = 500;
            // 
            // m_elementHost
            // 
            this.m_elementHost.Location = new System.Drawing.Point(7, 67);
            this.m_elementHost.Name = "m_elementHost";
            this.m_elementHost.Size = new System.Drawing.Size(105, 410);
            this.m_elementHost.TabIndex = 0;
            this.m_elementHost.Text = "elementHost1";
            this.m_elementHost.Child = this.m_connectedDevicesList;
            // 
            // m_deviceDetailsViewPanel
            // 
            this.m_deviceDetailsViewPanel.Location = new System.Drawing.Point(112, 31);
            this.m_deviceDetailsViewPanel.Name = "m_deviceDetailsViewPanel";
            this.m_deviceDetailsViewPanel.Size = new System.Drawing.Size(512, 458);
            this.m_deviceDetailsViewPanel.TabIndex = 3;
            // 
            // MainWindow
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(625, 512);
            this.Controls.Add(this.m_labelConnectedDevicesCount);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.m_elementHost);
            this.Controls.Add(this.m_menuStrip);
            this.Controls.Add(this.m_deviceDetailsViewPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.m_menuStrip;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainWindow";
            this.Text = "Northwind Firmware Updater";
            this.m_menuStrip.ResumeLayout(false);
            this.m_menuStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost m_elementHost;
        private GARTARO.FirmwareUpdater.Components.DeviceDetailsViewPanel m_deviceDetailsViewPanel;
        private System.Windows.Forms.MenuStrip m_menuStrip;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemFile;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemSelectCalibrationFile;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemExit;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemHelp;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemContactSupport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemAbout;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.ProgressBar m_progressBarDownloads;
        private System.Windows.Forms.Label m_labelDownloadStatus;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label m_labelDownloadsTime;
        private System.Windows.Forms.Label m_labelConnectedDevicesCount;
        private GARTARO.FirmwareUpdater.Components__WPF_.ConnectedDevicesList m_connectedDevicesList;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemFirmwareCache;
        private System.Windows.Forms.ToolStripMenuItem downloadAllFiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemDownloadForSelected;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemDownloadForConnected;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemDownloadAll;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemDebug;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemAddFakeDevice;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemShowUpdateUsingBinaryDialog;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemToggleDebugLog;
        private System.Windows.Forms.ToolStripMenuItem toggleSupportBinariesToolStripMenuItem;
        private System.Windows.Forms.Timer m_timerDownloads;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemToggleConsole;
        private System.Windows.Forms.ToolStripMenuItem removeFakeDeviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemRemoveFirstFakeDevice;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemRemoveLastFakeDevice;
        private System.Windows.Forms.ToolStripMenuItem m_menuitemRemoveSelectedFakeDevice;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemMaintenance;
        private System.Windows.Forms.ToolStripMenuItem m_menuItemUploadShutterParams;
    }
}
