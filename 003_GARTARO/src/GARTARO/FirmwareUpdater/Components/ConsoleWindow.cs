/*
 * Shows the shared log's console text in a read-only box and keeps it current. The constructor
 * subscribes to Program.Log.PropertyChanged, and each "ConsoleContent" change replaces every line
 * through ReloadContent, which then calls ScrollToBottom. Showing the form reloads the text,
 * resizing re-scrolls, and Dispose drops the subscription.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace GARTARO.FirmwareUpdater.Components
{
    public partial class ConsoleWindow : Form
    {
        public ConsoleWindow()
        {
            InitializeComponent();

            Program.Log.PropertyChanged += Log_PropertyChanged;
        }

        void Log_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConsoleContent")
            {
                this.ReloadContent();
            }
        }

        private void ReloadContent()
        {
            m_textBoxContent.Lines = Program.Log.ConsoleContent;

            ScrollToBottom();
        }

        private void ScrollToBottom()
        {
            // The designer leaves this box checked and disabled, so the user cannot switch
            // scrolling off.
            if (m_checkBoxAutoScroll.Checked)
            {
                m_textBoxContent.SelectionStart = m_textBoxContent.Text.Length;
                m_textBoxContent.ScrollToCaret();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (this.Visible)
            {
                this.BeginInvoke(new Action(() => this.ReloadContent()));
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // BeginInvoke needs a window handle, and SizeChanged can fire during
            // InitializeComponent, before one exists.
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(() => this.ScrollToBottom()));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Without this, Program.Log keeps a reference to the form and would call into it after
            // disposal.
            Program.Log.PropertyChanged -= Log_PropertyChanged;

            base.Dispose(disposing);
        }
    }
}
