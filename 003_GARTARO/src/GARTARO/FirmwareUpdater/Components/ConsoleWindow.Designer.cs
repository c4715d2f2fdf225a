namespace GARTARO.FirmwareUpdater.Components
{
    partial class ConsoleWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox m_textBoxContent;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanelLayout;
        private System.Windows.Forms.FlowLayoutPanel m_flowPanelTools;
        private System.Windows.Forms.CheckBox m_checkBoxAutoScroll;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsoleWindow));
            this.m_textBoxContent = new System.Windows.Forms.TextBox();
            this.m_tableLayoutPanelLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_flowPanelTools = new System.Windows.Forms.FlowLayoutPanel();
            this.m_checkBoxAutoScroll = new System.Windows.Forms.CheckBox();
            this.m_tableLayoutPanelLayout.SuspendLayout();
            this.m_flowPanelTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_textBoxContent
            // 
            this.m_textBoxContent.BackColor = System.Drawing.Color.White;
            this.m_textBoxContent.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_textBoxContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_textBoxContent.Location = new System.Drawing.Point(3, 3);
            this.m_textBoxContent.Multiline = true;
            this.m_textBoxContent.Name = "m_textBoxContent";
            this.m_textBoxContent.ReadOnly = true;
            this.m_textBoxContent.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_textBoxContent.Size = new System.Drawing.Size(553, 513);
            this.m_textBoxContent.TabIndex = 0;
            this.m_textBoxContent.WordWrap = false;
            // 
            // m_tableLayoutPanelLayout
            // 
            this.m_tableLayoutPanelLayout.ColumnCount = 1;
            this.m_tableLayoutPanelLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanelLayout.Controls.Add(this.m_textBoxContent, 0, 0);
            this.m_tableLayoutPanelLayout.Controls.Add(this.m_flowPanelTools, 0, 1);
            this.m_tableLayoutPanelLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tableLayoutPanelLayout.Location = new System.Drawing.Point(0, 0);
            this.m_tableLayoutPanelLayout.Name = "m_tableLayoutPanelLayout";
            this.m_tableLayoutPanelLayout.RowCount = 2;
            this.m_tableLayoutPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            this.m_tableLayoutPanelLayout.Size = new System.Drawing.Size(559, 519);
            this.m_tableLayoutPanelLayout.TabIndex = 2;
            // 
            // m_flowPanelTools
            // 
            this.m_flowPanelTools.Controls.Add(this.m_checkBoxAutoScroll);
            this.m_flowPanelTools.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_flowPanelTools.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.m_flowPanelTools.Location = new System.Drawing.Point(3, 522);
            this.m_flowPanelTools.Name = "m_flowPanelTools";
            this.m_flowPanelTools.Size = new System.Drawing.Size(553, 1);
            this.m_flowPanelTools.TabIndex = 1;
            // 
            // m_checkBoxAutoScroll
            // 
            this.m_checkBoxAutoScroll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_checkBoxAutoScroll.AutoSize = true;
            this.m_checkBoxAutoScroll.Checked = true;
            this.m_checkBoxAutoScroll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxAutoScroll.Enabled = false;
            this.m_checkBoxAutoScroll.Location = new System.Drawing.Point(433, 3);
            this.m_checkBoxAutoScroll.Name = "m_checkBoxAutoScroll";
            this.m_checkBoxAutoScroll.Size = new System.Drawing.Size(117, 17);
            this.m_checkBoxAutoScroll.TabIndex = 3;
            this.m_checkBoxAutoScroll.Text = "Auto Scroll Content";
            this.m_checkBoxAutoScroll.UseVisualStyleBackColor = true;
            // 
            // ConsoleWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(559, 519);
            this.Controls.Add(this.m_tableLayoutPanelLayout);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(512, 100);
            this.Name = "ConsoleWindow";
            this.Text = "Console: Firmware Updater ";
            this.m_tableLayoutPanelLayout.ResumeLayout(false);
            this.m_tableLayoutPanelLayout.PerformLayout();
            this.m_flowPanelTools.ResumeLayout(false);
            this.m_flowPanelTools.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
