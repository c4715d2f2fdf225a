/*
 * The form's state is the service, the chosen file and the controls. SelectFile records the path
 * and tries the serial read, and only that read decides whether Upload is enabled; Upload later
 * sends whatever path SelectFile last recorded. Both actions create a launcher, add its arguments,
 * call Perform and dispose it. A CamLoadException becomes status text; any other exception
 * propagates.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using GARTARO.CamLoad;
using GARTARO.CamLoad.Enums;

namespace GARTARO.FirmwareUpdater
{
    /// <summary>
    /// Maintenance > shutter parameters. Runs the two actions of the shutter service through
    /// ServiceActionLauncher: GET_FILE_SERIAL shows the serial number held in the parameter file
    /// (the one given, or one the user browses to), and UPLOAD_PARAMS uploads that file to the
    /// device. Failures, such as a missing or unreadable file, are shown in the status line.
    /// </summary>
    public class ShutterParamsDialog : Form
    {
        private readonly ICamLoadService m_service;
        /// <summary>
        /// Written by every SelectFile call, even one whose read fails; Upload sends this path.
        /// </summary>
        private string m_file;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_labelFileCaption;
        internal System.Windows.Forms.TextBox m_textBoxFile;
        private System.Windows.Forms.Button m_buttonBrowse;
        private System.Windows.Forms.Label m_labelSerialCaption;
        internal System.Windows.Forms.Label m_labelSerialNumber;
        internal System.Windows.Forms.Label m_labelStatus;
        internal System.Windows.Forms.Button m_buttonUpload;
        private System.Windows.Forms.Button m_buttonClose;

        public ShutterParamsDialog(ICamLoadService service, string file)
        {
            m_service = service;

            // Must come before SelectFile, which writes to controls that InitializeComponent
            // creates.
            InitializeComponent();

            this.Text = service.Name;
            // With no file, the designer's "Select a parameter file." prompt stays and Upload
            // stays disabled.
            if (file != null)
            {
                SelectFile(file);
            }
        }

        /// <summary>
        /// Shows the file and the serial number it holds. Upload is enabled only when the serial
        /// number could be read; a missing or unreadable file makes the action fail.
        /// </summary>
        internal void SelectFile(string file)
        {
            m_file = file;
            m_textBoxFile.Text = file;
            m_labelSerialNumber.Text = "";
            // Cleared before the read, so a failed read leaves no serial number from an earlier
            // file and no way to upload it.
            m_buttonUpload.Enabled = false;
            try
            {
                StringBuilder fSerial = new StringBuilder();
                ServiceActionLauncher fLauncher = m_service.CreateActionLauncher(EnumDeviceServiceAction.iX_DEVICE_SERVICE_FP_SHUTTER_ACTION_GET_FILE_SERIAL);
                // The cast yields null when the launcher is not IDisposable, and using accepts
                // null, so the launcher is disposed only when it supports it.
                using (fLauncher as IDisposable)
                {
                    fLauncher.AddString(file);
                    // The action writes the serial number into this buffer, which is read once
                    // Perform has returned.
                    fLauncher.AddMutableString(fSerial);
                    fLauncher.Perform();
                }
                m_labelSerialNumber.Text = fSerial.ToString();
                m_labelStatus.Text = "Ready to upload.";
                m_buttonUpload.Enabled = true;
            }
            catch (CamLoadException ex)
            {
                // For C:\p\shutter.dat the status reads "Cannot read shutter.dat: " followed by
                // the exception message.
                m_labelStatus.Text = "Cannot read " + Path.GetFileName(file) + ": " + ex.Message;
            }
        }

        /// <summary>
        /// Uploads the selected file to the device and reports the result.
        /// </summary>
        internal void Upload()
        {
            try
            {
                ServiceActionLauncher fLauncher = m_service.CreateActionLauncher(EnumDeviceServiceAction.iX_DEVICE_SERVICE_FP_SHUTTER_ACTION_UPLOAD_PARAMS);
                using (fLauncher as IDisposable)
                {
                    fLauncher.AddString(m_file);
                    fLauncher.Perform();
                }
                // The Upload button stays enabled, so the same file can be sent again.
                m_labelStatus.Text = "Shutter parameters uploaded.";
            }
            catch (CamLoadException ex)
            {
                m_labelStatus.Text = "Upload failed: " + ex.Message;
            }
        }

        private void m_buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fDialog = new OpenFileDialog())
            {
                fDialog.Title = "Select shutter parameter file";
                if (fDialog.ShowDialog(this) == DialogResult.OK)
                {
                    SelectFile(fDialog.FileName);
                }
            }
        }

        private void m_buttonUpload_Click(object sender, EventArgs e)
        {
            Upload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Upload starts disabled and the file box is read-only, so a file gets in only through
        /// SelectFile. Close carries DialogResult.Cancel and is the CancelButton, so clicking it or
        /// pressing Esc closes the dialog when it is shown with ShowDialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelFileCaption = new System.Windows.Forms.Label();
            this.m_textBoxFile = new System.Windows.Forms.TextBox();
            this.m_buttonBrowse = new System.Windows.Forms.Button();
            this.m_labelSerialCaption = new System.Windows.Forms.Label();
            this.m_labelSerialNumber = new System.Windows.Forms.Label();
            this.m_labelStatus = new System.Windows.Forms.Label();
            this.m_buttonUpload = new System.Windows.Forms.Button();
            this.m_buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_labelFileCaption
            // 
            this.m_labelFileCaption.Location = new System.Drawing.Point(12, 15);
            this.m_labelFileCaption.Name = "m_labelFileCaption";
            this.m_labelFileCaption.Size = new System.Drawing.Size(90, 20);
            this.m_labelFileCaption.TabIndex = 0;
            this.m_labelFileCaption.Text = "Parameter file:";
            // 
            // m_textBoxFile
            // 
            this.m_textBoxFile.Location = new System.Drawing.Point(108, 12);
            this.m_textBoxFile.Name = "m_textBoxFile";
            this.m_textBoxFile.ReadOnly = true;
            this.m_textBoxFile.Size = new System.Drawing.Size(230, 20);
            this.m_textBoxFile.TabIndex = 1;
            // 
            // m_buttonBrowse
            // 
            this.m_buttonBrowse.Location = new System.Drawing.Point(344, 10);
            this.m_buttonBrowse.Name = "m_buttonBrowse";
            this.m_buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.m_buttonBrowse.TabIndex = 2;
            this.m_buttonBrowse.Text = "Browse...";
            this.m_buttonBrowse.UseVisualStyleBackColor = true;
            this.m_buttonBrowse.Click += new System.EventHandler(this.m_buttonBrowse_Click);
            // 
            // m_labelSerialCaption
            // 
            this.m_labelSerialCaption.Location = new System.Drawing.Point(12, 44);
            this.m_labelSerialCaption.Name = "m_labelSerialCaption";
            this.m_labelSerialCaption.Size = new System.Drawing.Size(90, 20);
            this.m_labelSerialCaption.TabIndex = 3;
            this.m_labelSerialCaption.Text = "Serial number:";
            // 
            // m_labelSerialNumber
            // 
            this.m_labelSerialNumber.Location = new System.Drawing.Point(108, 44);
            this.m_labelSerialNumber.Name = "m_labelSerialNumber";
            this.m_labelSerialNumber.Size = new System.Drawing.Size(230, 20);
            this.m_labelSerialNumber.TabIndex = 4;
            // 
            // m_labelStatus
            // 
            this.m_labelStatus.Location = new System.Drawing.Point(12, 72);
            this.m_labelStatus.Name = "m_labelStatus";
            this.m_labelStatus.Size = new System.Drawing.Size(407, 40);
            this.m_labelStatus.TabIndex = 5;
            this.m_labelStatus.Text = "Select a parameter file.";
            // 
            // m_buttonUpload
            // 
            this.m_buttonUpload.Enabled = false;
            this.m_buttonUpload.Location = new System.Drawing.Point(263, 120);
            this.m_buttonUpload.Name = "m_buttonUpload";
            this.m_buttonUpload.Size = new System.Drawing.Size(75, 23);
            this.m_buttonUpload.TabIndex = 6;
            this.m_buttonUpload.Text = "Upload";
            this.m_buttonUpload.UseVisualStyleBackColor = true;
            this.m_buttonUpload.Click += new System.EventHandler(this.m_buttonUpload_Click);
            // 
            // m_buttonClose
            // 
            this.m_buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonClose.Location = new System.Drawing.Point(344, 120);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
            this.m_buttonClose.TabIndex = 7;
            this.m_buttonClose.Text = "Close";
            this.m_buttonClose.UseVisualStyleBackColor = true;
            // 
            // ShutterParamsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonClose;
            this.ClientSize = new System.Drawing.Size(431, 155);
            this.Controls.Add(this.m_labelFileCaption);
            this.Controls.Add(this.m_textBoxFile);
            this.Controls.Add(this.m_buttonBrowse);
            this.Controls.Add(this.m_labelSerialCaption);
            this.Controls.Add(this.m_labelSerialNumber);
            this.Controls.Add(this.m_labelStatus);
            this.Controls.Add(this.m_buttonUpload);
            this.Controls.Add(this.m_buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ShutterParamsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
