/*
 * Lets the user assign a dropped binary to one firmware component of a device. The constructor
 * lists the component names, selecting one enables Upload, and Upload runs StartUpload.
 * StartUpload passes the chosen name and the path on, then closes with DialogResult.OK unless the
 * device reports it is busy. Cancel, and Escape through CancelButton, close with
 * DialogResult.Cancel.
 */
using System;
using System.IO;
using System.Windows.Forms;

using GARTARO.FirmwareUpdater.Interfaces;

namespace GARTARO.FirmwareUpdater
{
    /// <summary>
    /// Shown for a binary dropped on the main window. The user picks which of the device's
    /// firmware components the binary is for, and Upload hands both to IDeviceItem.UpdateComponent,
    /// which starts the update; its progress then shows in the device panel.
    /// </summary>
    internal class BinaryFirmwareTypeSelection : Form
    {
        private readonly IDeviceItem m_device;
        private readonly string m_binary;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_labelInfo;
        internal System.Windows.Forms.ListBox m_listBoxComponents;
        internal System.Windows.Forms.Button m_buttonUpload;
        private System.Windows.Forms.Button m_buttonCancel;

        public BinaryFirmwareTypeSelection(IDeviceItem device, string binary)
        {
            m_device = device;
            m_binary = binary;

            InitializeComponent();

            // Only the file name is shown, e.g. "dir\cam.bin" appears as "cam.bin".
            m_labelInfo.Text = "Which component of " + device.ModelName + " is " + Path.GetFileName(binary) + " for?";
            foreach (InDeviceComponent fComponent in device.FirmwareComponents)
            {
                // Items are stored as plain strings in the device's component order, which is why
                // StartUpload can cast SelectedItem to string.
                m_listBoxComponents.Items.Add(fComponent.ComponentName);
            }
        }

        private void m_listBoxComponents_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Upload is enabled only while a component is selected, so it turns off again if the
            // selection is cleared.
            m_buttonUpload.Enabled = m_listBoxComponents.SelectedItem != null;
        }

        private void m_buttonUpload_Click(object sender, EventArgs e)
        {
            StartUpload();
        }

        /// <summary>
        /// Starts the upload of the binary to the selected component and closes the dialog. A
        /// device that became busy meanwhile is reported and the dialog stays open.
        /// </summary>
        internal void StartUpload()
        {
            try
            {
                // Only a busy device is handled here; any other exception from UpdateComponent
                // propagates to the caller.
                m_device.UpdateComponent((string)m_listBoxComponents.SelectedItem, m_binary);
            }
            catch (IDeviceItemBusyException ex)
            {
                MessageBox.Show(this, ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning keeps the dialog open so the user can retry once the device is free,
                // or cancel.
                return;
            }
            this.DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_labelInfo = new System.Windows.Forms.Label();
            this.m_listBoxComponents = new System.Windows.Forms.ListBox();
            this.m_buttonUpload = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_labelInfo
            // 
            this.m_labelInfo.Location = new System.Drawing.Point(12, 9);
            this.m_labelInfo.Name = "m_labelInfo";
            this.m_labelInfo.Size = new System.Drawing.Size(300, 32);
            this.m_labelInfo.TabIndex = 0;
            // 
            // m_listBoxComponents
            // 
            this.m_listBoxComponents.Location = new System.Drawing.Point(12, 44);
            this.m_listBoxComponents.Name = "m_listBoxComponents";
            this.m_listBoxComponents.Size = new System.Drawing.Size(300, 108);
            this.m_listBoxComponents.TabIndex = 1;
            this.m_listBoxComponents.SelectedIndexChanged += new System.EventHandler(this.m_listBoxComponents_SelectedIndexChanged);
            // 
            // m_buttonUpload
            // 
            this.m_buttonUpload.Enabled = false;
            this.m_buttonUpload.Location = new System.Drawing.Point(156, 162);
            this.m_buttonUpload.Name = "m_buttonUpload";
            this.m_buttonUpload.Size = new System.Drawing.Size(75, 23);
            this.m_buttonUpload.TabIndex = 2;
            this.m_buttonUpload.Text = "Upload";
            this.m_buttonUpload.UseVisualStyleBackColor = true;
            this.m_buttonUpload.Click += new System.EventHandler(this.m_buttonUpload_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(237, 162);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 3;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // BinaryFirmwareTypeSelection
            // 
            this.AcceptButton = this.m_buttonUpload;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(324, 197);
            this.Controls.Add(this.m_labelInfo);
            this.Controls.Add(this.m_listBoxComponents);
            this.Controls.Add(this.m_buttonUpload);
            this.Controls.Add(this.m_buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BinaryFirmwareTypeSelection";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Upload Binary";
            this.ResumeLayout(false);
        }
    }
}
