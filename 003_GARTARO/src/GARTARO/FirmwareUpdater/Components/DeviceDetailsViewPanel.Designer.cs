namespace GARTARO.FirmwareUpdater.Components
{
    partial class DeviceDetailsViewPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if( disposing && ( components != null ) )
            {
                   components.Dispose();
            }
            	base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_progressBarUpdate = new System.Windows.Forms.ProgressBar();
            this.m_labelStatusUpdate = new System.Windows.Forms.Label();
            this.m_groupFWSelection = new System.Windows.Forms.GroupBox();
            this.m_comBoxSelectedFirmware = new System.Windows.Forms.ComboBox();
            this.m_labelReleaseDate = new System.Windows.Forms.Label();
            this.m_buttonReleaseNotes = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_labelModelManufacturer = new System.Windows.Forms.Label();
            this.m_labelModelName = new System.Windows.Forms.Label();
            this.m_labelSerialNumber = new System.Windows.Forms.Label();
            this.m_buttonUpdate = new System.Windows.Forms.Button();
            this.m_labelUpdateTime = new System.Windows.Forms.Label();
            this.m_labelConnectedVia = new System.Windows.Forms.Label();
            this.m_pbDeviceIcon = new System.Windows.Forms.PictureBox();
            this.m_pbModelIcon = new System.Windows.Forms.PictureBox();
            this.m_labelWarning = new System.Windows.Forms.Label();
            this.m_timerUpdate = new System.Windows.Forms.Timer( this.components );
            this.m_elementHost_SerialNumberInput = new System.Windows.Forms.Integration.ElementHost();
            this.m_versionViewer = new VersionViewer();
            this.m_groupFWSelection.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.m_pbDeviceIcon ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.m_pbModelIcon ) ).BeginInit();
            this.SuspendLayout();
            // 
            // m_progressBarUpdate
            // 
            this.m_progressBarUpdate.Location = new System.Drawing.Point( 37, 431 );
            this.m_progressBarUpdate.Name = "m_progressBarUpdate";
            this.m_progressBarUpdate.Size = new System.Drawing.Size( 464, 18 );
            this.m_progressBarUpdate.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.m_progressBarUpdate.TabIndex = 0;
            this.m_progressBarUpdate.Value = 50;
            // 
            // m_labelStatusUpdate
            // 
            this.m_labelStatusUpdate.AutoEllipsis = true;
            this.m_labelStatusUpdate.Font = new System.Drawing.Font( "Microsoft Sans Serif", 7F );
            this.m_labelStatusUpdate.Location = new System.Drawing.Point( 3, 393 );
            this.m_labelStatusUpdate.Name = "m_labelStatusUpdate";
            this.m_labelStatusUpdate.Size = new System.Drawing.Size( 218, 31 );
            this.m_labelStatusUpdate.TabIndex = 1;
            this.m_labelStatusUpdate.Text = "Writing MAIN";
            this.m_labelStatusUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_groupFWSelection
            // 
            this.m_groupFWSelection.Controls.Add( this.m_comBoxSelectedFirmware );
            this.m_groupFWSelection.Controls.Add( this.m_labelReleaseDate );
            this.m_groupFWSelection.Controls.Add( this.m_buttonReleaseNotes );
            this.m_groupFWSelection.Location = new System.Drawing.Point( 3, 94 );
            this.m_groupFWSelection.Name = "m_groupFWSelection";
            this.m_groupFWSelection.Size = new System.Drawing.Size( 498, 82 );
            this.m_groupFWSelection.TabIndex = 2;
            this.m_groupFWSelection.TabStop = false;
            this.m_groupFWSelection.Text = "Select Firmware";
            // 
            // m_comBoxSelectedFirmware
            // 
            this.m_comBoxSelectedFirmware.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comBoxSelectedFirmware.FormattingEnabled = true;
            this.m_comBoxSelectedFirmware.Location = new System.Drawing.Point( 7, 20 );
            this.m_comBoxSelectedFirmware.Name = "m_comBoxSelectedFirmware";
            this.m_comBoxSelectedFirmware.Size = new System.Drawing.Size( 485, 21 );
            this.m_comBoxSelectedFirmware.TabIndex = 2;
            this.m_comBoxSelectedFirmware.TabStop = false;
            // 
            // m_labelReleaseDate
            // 
            this.m_labelReleaseDate.Location = new System.Drawing.Point( 124, 55 );
            this.m_labelReleaseDate.Name = "m_labelReleaseDate";
            this.m_labelReleaseDate.Size = new System.Drawing.Size( 168, 13 );
            this.m_labelReleaseDate.TabIndex = 1;
            this.m_labelReleaseDate.Text = "Released: 20-20-2202";
            this.m_labelReleaseDate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_buttonReleaseNotes
            // 
            this.m_buttonReleaseNotes.Location = new System.Drawing.Point( 7, 51 );
            this.m_buttonReleaseNotes.Name = "m_buttonReleaseNotes";
            this.m_buttonReleaseNotes.Size = new System.Drawing.Size( 111, 21 );
            this.m_buttonReleaseNotes.TabIndex = 0;
            this.m_buttonReleaseNotes.Text = "Release Notes";
            this.m_buttonReleaseNotes.UseVisualStyleBackColor = true;
            this.m_buttonReleaseNotes.Click += new System.EventHandler( this.m_buttonReleaseNotes_Click );
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add( this.m_labelModelManufacturer );
            this.flowLayoutPanel1.Controls.Add( this.m_labelModelName );
            this.flowLayoutPanel1.Controls.Add( this.m_labelSerialNumber );
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point( 73, 18 );
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size( 192, 54 );
            this.flowLayoutPanel1.TabIndex = 5;
            // 
            // m_labelModelManufacturer
            // 
            this.m_labelModelManufacturer.AutoSize = true;
            this.m_labelModelManufacturer.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 238 ) ) );
            this.m_labelModelManufacturer.Location = new System.Drawing.Point( 3, 0 );
            this.m_labelModelManufacturer.Name = "m_labelModelManufacturer";
            this.m_labelModelManufacturer.Size = new System.Drawing.Size( 68, 15 );
            this.m_labelModelManufacturer.TabIndex = 1;
            this.m_labelModelManufacturer.Text = "Contoso Imaging";
            // 
            // m_labelModelName
            // 
            this.m_labelModelName.AutoSize = true;
            this.m_labelModelName.Font = new System.Drawing.Font( "Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.m_labelModelName.Location = new System.Drawing.Point( 3, 15 );
            this.m_labelModelName.Name = "m_labelModelName";
            this.m_labelModelName.Size = new System.Drawing.Size( 70, 24 );
            this.m_labelModelName.TabIndex = 0;
            this.m_labelModelName.Text = "645DF";
            // 
            // m_labelSerialNumber
            // 
            this.m_labelSerialNumber.AutoSize = true;
            this.m_labelSerialNumber.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_labelSerialNumber.Location = new System.Drawing.Point( 3, 39 );
            this.m_labelSerialNumber.Name = "m_labelSerialNumber";
            this.m_labelSerialNumber.Size = new System.Drawing.Size( 87, 13 );
            this.m_labelSerialNumber.TabIndex = 2;
            this.m_labelSerialNumber.Text = "S/N: BD 000000";
            // 
            // m_buttonUpdate
            // 
            this.m_buttonUpdate.Location = new System.Drawing.Point( 227, 395 );
            this.m_buttonUpdate.Name = "m_buttonUpdate";
            this.m_buttonUpdate.Size = new System.Drawing.Size( 74, 27 );
            this.m_buttonUpdate.TabIndex = 6;
            this.m_buttonUpdate.Text = "Download";
            this.m_buttonUpdate.UseVisualStyleBackColor = true;
            this.m_buttonUpdate.Click += new System.EventHandler( this.m_buttonUpdate_Click );
            // 
            // m_labelUpdateTime
            // 
            this.m_labelUpdateTime.AutoSize = true;
            this.m_labelUpdateTime.Location = new System.Drawing.Point( 3, 433 );
            this.m_labelUpdateTime.Name = "m_labelUpdateTime";
            this.m_labelUpdateTime.Size = new System.Drawing.Size( 34, 13 );
            this.m_labelUpdateTime.TabIndex = 7;
            this.m_labelUpdateTime.Text = "00:00";
            // 
            // m_labelConnectedVia
            // 
            this.m_labelConnectedVia.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.m_labelConnectedVia.Location = new System.Drawing.Point( 73, 74 );
            this.m_labelConnectedVia.Name = "m_labelConnectedVia";
            this.m_labelConnectedVia.Size = new System.Drawing.Size( 192, 17 );
            this.m_labelConnectedVia.TabIndex = 9;
            this.m_labelConnectedVia.Text = "Connected via Contoso Imaging V-Grip Air";
            this.m_labelConnectedVia.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // m_pbDeviceIcon
            // 
            this.m_pbDeviceIcon.Image = global::GARTARO.FirmwareUpdater.Properties.Resources.DEVICEICON_CAMERA_HOUSE_GENERIC;
            this.m_pbDeviceIcon.Location = new System.Drawing.Point( 271, 58 );
            this.m_pbDeviceIcon.Name = "m_pbDeviceIcon";
            this.m_pbDeviceIcon.Size = new System.Drawing.Size( 30, 30 );
            this.m_pbDeviceIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_pbDeviceIcon.TabIndex = 8;
            this.m_pbDeviceIcon.TabStop = false;
            // 
            // m_pbModelIcon
            // 
            this.m_pbModelIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_pbModelIcon.ErrorImage = null;
            this.m_pbModelIcon.Image = global::GARTARO.FirmwareUpdater.Properties.Resources.DEVICEICON_645DF;
            this.m_pbModelIcon.InitialImage = null;
            this.m_pbModelIcon.Location = new System.Drawing.Point( 3, 18 );
            this.m_pbModelIcon.Name = "m_pbModelIcon";
            this.m_pbModelIcon.Size = new System.Drawing.Size( 64, 64 );
            this.m_pbModelIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_pbModelIcon.TabIndex = 4;
            this.m_pbModelIcon.TabStop = false;
            // 
            // m_labelWarning
            // 
            this.m_labelWarning.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8F );
            this.m_labelWarning.ForeColor = System.Drawing.Color.Red;
            this.m_labelWarning.Location = new System.Drawing.Point( 0, 370 );
            this.m_labelWarning.Name = "m_labelWarning";
            this.m_labelWarning.Size = new System.Drawing.Size( 301, 23 );
            this.m_labelWarning.TabIndex = 11;
            this.m_labelWarning.Text = "Warning: Remove CF card from the back before update";
            this.m_labelWarning.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_timerUpdate
            // 
            this.m_timerUpdate.Interval = 500;
            this.m_timerUpdate.Tick += new System.EventHandler( this.m_timerUpdate_Tick );
            // 
            // m_elementHost_SerialNumberInput
            // 
            this.m_elementHost_SerialNumberInput.Location = new System.Drawing.Point( 3, 94 );
            this.m_elementHost_SerialNumberInput.Name = "m_elementHost_SerialNumberInput";
            this.m_elementHost_SerialNumberInput.Size = new System.Drawing.Size( 498, 357 );
            this.m_elementHost_SerialNumberInput.TabIndex = 12;
            this.m_elementHost_SerialNumberInput.Text = "elementHost1";
            this.m_elementHost_SerialNumberInput.Visible = false;
            this.m_elementHost_SerialNumberInput.Child = null;
            // 
            // m_versionViewer
            // 
            this.m_versionViewer.AutoScroll = true;
            this.m_versionViewer.AutoSize = true;
            this.m_versionViewer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_versionViewer.Location = new System.Drawing.Point( 10, 182 );
            this.m_versionViewer.Name = "m_versionViewer";
            this.m_versionViewer.Size = new System.Drawing.Size( 503, 182 );
            this.m_versionViewer.TabIndex = 10;
            // 
            // DeviceDetailsViewPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.m_labelWarning );
            this.Controls.Add( this.m_versionViewer );
            this.Controls.Add( this.m_labelConnectedVia );
            this.Controls.Add( this.m_labelUpdateTime );
            this.Controls.Add( this.m_buttonUpdate );
            this.Controls.Add( this.flowLayoutPanel1 );
            this.Controls.Add( this.m_pbDeviceIcon );
            this.Controls.Add( this.m_pbModelIcon );
            this.Controls.Add( this.m_groupFWSelection );
            this.Controls.Add( this.m_labelStatusUpdate );
            this.Controls.Add( this.m_progressBarUpdate );
            this.Controls.Add( this.m_elementHost_SerialNumberInput );
            this.Name = "DeviceDetailsViewPanel";
            this.Size = new System.Drawing.Size( 520, 454 );
            this.m_groupFWSelection.ResumeLayout( false );
            this.flowLayoutPanel1.ResumeLayout( false );
            this.flowLayoutPanel1.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.m_pbDeviceIcon ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.m_pbModelIcon ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar m_progressBarUpdate;
        private System.Windows.Forms.Label m_labelStatusUpdate;
        private System.Windows.Forms.GroupBox m_groupFWSelection;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label m_labelModelName;
        private System.Windows.Forms.Label m_labelModelManufacturer;
        private System.Windows.Forms.Label m_labelSerialNumber;
        private System.Windows.Forms.PictureBox m_pbModelIcon;
        private System.Windows.Forms.Button m_buttonUpdate;
        private System.Windows.Forms.Label m_labelUpdateTime;
        private System.Windows.Forms.ComboBox m_comBoxSelectedFirmware;
        private System.Windows.Forms.Label m_labelReleaseDate;
        private System.Windows.Forms.Button m_buttonReleaseNotes;
        private System.Windows.Forms.PictureBox m_pbDeviceIcon;
        private System.Windows.Forms.Label m_labelConnectedVia;
        private VersionViewer m_versionViewer;
        private System.Windows.Forms.Label m_labelWarning;
        private System.Windows.Forms.Timer m_timerUpdate;
        private System.Windows.Forms.Integration.ElementHost m_elementHost_SerialNumberInput;
    }
}
