/*
 * Builds a fixed-size modal About dialog with a logo, the product name and the version. The
 * constructor reads the texts from this assembly's AssemblyProductAttribute and version, then
 * titles the window after the product. OK is both the accept and the cancel button, so Enter and
 * Escape both close it with DialogResult.OK.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace GARTARO.FirmwareUpdater
{
    /// <summary>
    /// Help > About. Shows the program's product name and version, both read from this assembly.
    /// </summary>
    public class AboutBox : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox m_pictureBoxLogo;
        internal System.Windows.Forms.Label m_labelProductName;
        internal System.Windows.Forms.Label m_labelVersion;
        private System.Windows.Forms.Button m_buttonOk;

        public AboutBox()
        {
            InitializeComponent();

            Assembly assembly = typeof(AboutBox).Assembly;
            m_labelProductName.Text = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product;
            m_labelVersion.Text = "Version " + assembly.GetName().Version.ToString();
            this.Text = "About " + m_labelProductName.Text;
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
            this.m_pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.m_labelProductName = new System.Windows.Forms.Label();
            this.m_labelVersion = new System.Windows.Forms.Label();
            this.m_buttonOk = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // m_pictureBoxLogo
            // 
            this.m_pictureBoxLogo.Image = global::GARTARO.FirmwareUpdater.Properties.Resources.IXDEVIK_LOGO;
            this.m_pictureBoxLogo.Location = new System.Drawing.Point(12, 12);
            this.m_pictureBoxLogo.Name = "m_pictureBoxLogo";
            this.m_pictureBoxLogo.Size = new System.Drawing.Size(64, 64);
            this.m_pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_pictureBoxLogo.TabIndex = 0;
            this.m_pictureBoxLogo.TabStop = false;
            // 
            // m_labelProductName
            // 
            this.m_labelProductName.Location = new System.Drawing.Point(88, 16);
            this.m_labelProductName.Name = "m_labelProductName";
            this.m_labelProductName.Size = new System.Drawing.Size(230, 20);
            this.m_labelProductName.TabIndex = 1;
            // 
            // m_labelVersion
            // 
            this.m_labelVersion.Location = new System.Drawing.Point(88, 42);
            this.m_labelVersion.Name = "m_labelVersion";
            this.m_labelVersion.Size = new System.Drawing.Size(230, 20);
            this.m_labelVersion.TabIndex = 2;
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonOk.Location = new System.Drawing.Point(243, 88);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOk.TabIndex = 3;
            this.m_buttonOk.Text = "OK";
            this.m_buttonOk.UseVisualStyleBackColor = true;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.m_buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonOk;
            this.ClientSize = new System.Drawing.Size(330, 123);
            this.Controls.Add(this.m_pictureBoxLogo);
            this.Controls.Add(this.m_labelProductName);
            this.Controls.Add(this.m_labelVersion);
            this.Controls.Add(this.m_buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxLogo)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
