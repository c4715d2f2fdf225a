/*
 * Shows a crash-report dialog that gathers system information in the background, lets the user add
 * a name, email and description, then either posts an XML report to the configured crash-report
 * URL or saves it to a temp file and opens it in Notepad. The constructor starts systemInfoWorker,
 * whose completion handler stores the text in systemInfoResult and calls EndWork to enable the
 * Submit and View buttons. BeginWork and EndWork switch those two buttons off and on together,
 * because both call WriteXmlReport, which reads systemInfoResult. Submit runs SubmitReport on
 * submitWorker. On success the dialog closes; on failure it shows the error and enables the
 * buttons again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace GARTARO.FirmwareUpdater.CrashHandlers
{
	[Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
	public class CrashReportDialog : Form
	{
		/// <summary>
		/// The crash being reported. It is set once in the constructor and read by WriteXmlReport
		/// and by the fallback text in systemInfoWorker_DoWork.
		/// </summary>
		Exception exception;
		/// <summary>
		/// Null until systemInfoWorker_RunWorkerCompleted runs, which is why the buttons that write
		/// the report stay disabled until then.
		/// </summary>
		string systemInfoResult;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox errorIcon;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Button buttonSubmit;
		private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.TextBox textBoxEmail;
        private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Button buttonViewReport;
        private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.PictureBox iconStatus;
        private System.ComponentModel.BackgroundWorker systemInfoWorker;
        private System.ComponentModel.BackgroundWorker submitWorker;

		public CrashReportDialog(Exception ex)
		{
			exception = ex;
			InitializeComponent();
			Icon = Properties.Resources.IconApplicationOrange;
            errorIcon.Image = SystemIcons.Error.ToBitmap();
            // BeginWork runs before the worker starts, so neither button can write a report while
            // systemInfoResult is still unset.
            BeginWork(Properties.Resources.GATHERING_CRASH_INFO);
			systemInfoWorker.RunWorkerAsync();
		}

		private void BeginWork(string message)
		{
			labelInfo.Text = message;
			buttonSubmit.Enabled = buttonViewReport.Enabled = false;
			iconStatus.Image = GARTARO.FirmwareUpdater.Properties.Resources.CRASH_REPORTER_SPINNER;
		}

		private void EndWork(bool ok, string message)
		{
			iconStatus.Image = (ok ? SystemIcons.Information : SystemIcons.Warning).ToBitmap();
			labelInfo.Text = message;
			buttonSubmit.Enabled = buttonViewReport.Enabled = true;
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Runs on submitWorker's thread. Any exception thrown here, including the one for a non-OK
		/// status, reaches submitWorker_RunWorkerCompleted as e.Error.
		/// </summary>
		void SubmitReport()
		{
			HttpWebRequest r = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.CrashReportUrl);
			r.Method = "POST";
			r.ContentType = "application/x-www-form-urlencoded";

			// Disposing the writer flushes and closes the request stream, and GetResponse sends
			// the request only after that.
			using (var stream = new StreamWriter(r.GetRequestStream(), new UTF8Encoding()))
			{
				WriteXmlReport(stream);
			}
			using (HttpWebResponse response = (HttpWebResponse)r.GetResponse())
			{
				if (response.StatusCode != HttpStatusCode.OK)
				{
					throw new Exception(String.Format(
						"Error. The feedback server returned: {0} - {1}",
						response.StatusCode, response.StatusDescription));
				}
			}
		}

		private void buttonSubmit_Click(object sender, EventArgs e)
		{
			BeginWork(Properties.Resources.SUBMITTING_CRASH_REPORT);
            submitWorker.RunWorkerAsync();
		}

		private void buttonViewReport_Click(object sender, EventArgs e)
		{
			// The file name is fixed, so each view overwrites the file written by the previous
			// one.
			string filename = Path.Combine(Path.GetTempPath(), "FirmwareUpdaterCrash.xml");
			using(var stream = File.CreateText(filename))
			{
				WriteXmlReport(stream);
			}
			Process.Start("notepad.exe", filename);
		}
		
		protected void WriteXmlReport(TextWriter writer)
		{
			// The catch ignores any failure, and the version attribute is then left empty instead
			// of blocking the report.
			string appVersion = "";
			try
			{
				AssemblyName ass = Assembly.GetExecutingAssembly().GetName();
				appVersion += ass.Version.ToString();
			}
			catch
			{}
			var xw = new XmlTextWriter(writer);
			xw.Formatting = Formatting.Indented;
			xw.WriteStartDocument();
			xw.WriteStartElement("crashreport");
			xw.WriteAttributeString("version", "1.1");   //Add format version here so there isn't an issue with the MVC - it doesn't like unknown tags with HttpRequestValidationException
			xw.WriteAttributeString("time", DateTime.UtcNow.ToString("u"));
			// Inner exceptions are written nested inside this exception element.
			WriteException(xw, exception);

			xw.WriteStartElement("application");
			xw.WriteAttributeString("version", appVersion);
			xw.WriteAttributeString("variant", "Firmware Updater");
			// A process started 90 seconds ago gives a value beginning "00:01:30", followed by
			// fractional seconds.
			TimeSpan uptime = (DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime);
			xw.WriteAttributeString("uptime", uptime.ToString());
			xw.WriteEndElement();

			xw.WriteStartElement("user");
			xw.WriteElementString("name", textBoxName.Text);
			xw.WriteElementString("email", textBoxEmail.Text);
			xw.WriteElementString("description", textBoxDescription.Text);
			xw.WriteEndElement();

			// The leading newline puts the multi-line system text on its own line after the
			// opening tag.
			xw.WriteElementString("system", Environment.NewLine + systemInfoResult);

			xw.WriteEndElement();
			xw.WriteEndDocument();
			xw.Close();
		}

		/// <summary>
		/// Each inner exception becomes a child exception element inside its outer one, so a chain
		/// of three exceptions nests three levels deep. An empty message or stack trace leaves out
		/// its element.
		/// </summary>
		private void WriteException(XmlTextWriter xw, Exception ex)
		{
			xw.WriteStartElement("exception");
			xw.WriteAttributeString("type", ex.GetType().ToString());
			if(!String.IsNullOrEmpty(ex.Message))
				xw.WriteElementString("message", ex.Message);
			if(!String.IsNullOrEmpty(ex.StackTrace))
				xw.WriteElementString("stacktrace", Environment.NewLine + ex.StackTrace);
			if(ex.InnerException != null)
				WriteException(xw, ex.InnerException);
			xw.WriteEndElement();
		}

		/// <summary>
		/// If collection throws, the catch builds fallback text instead of failing the worker, so
		/// e.Error is set only if that fallback itself throws.
		/// </summary>
		private void systemInfoWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				e.Result = new SysInfo.SystemInformation().GetSysInfo();
			}
			catch (Exception ex)
			{
				// For a crash "A" with inner "B" and a collection error "C", the result reads
				// "Original exception: A", "Cause: B", "Error collecting system information.",
				// "Cause: C", one per line.
				string value = "Original exception: " + exception.Message;
				for (Exception cause = exception.InnerException; cause != null; cause = cause.InnerException)
				{
					value += "\nCause: " + cause.Message;
				}
				value += "\nError collecting system information.";
				while (ex != null)
				{
					value += "\nCause: " + ex.Message;
					ex = ex.InnerException;
				}
				e.Result = value;
			}
		}

		private void systemInfoWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				systemInfoResult = e.Result.ToString();
				EndWork(true, Properties.Resources.CRASH_REPORT_CONFIDENTIALITY);
			}
			else
			{
				// Gives the report some system text even when the worker failed, and EndWork still
				// enables the buttons.
				systemInfoResult = "Couldn't gather information:\nSysInfo failed with: " + e.Error.Message;
				EndWork(false, Properties.Resources.COULD_NOT_GATHER_CRASH_INFO);
			}
		}

        private void submitWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SubmitReport();
        }

		/// <summary>
		/// Success closes the dialog. Failure shows the message and enables the buttons again, so
		/// the user can retry or view the report.
		/// </summary>
		private void submitWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				this.Close();
			}
			else
			{
				EndWork(false, e.Error.Message);
			}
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
		/// Control text, positions and sizes come from the form's resources through ApplyResources.
		/// AcceptButton makes Enter trigger Submit, and CancelButton makes Esc trigger Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrashReportDialog));
			this.errorIcon = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.labelName = new System.Windows.Forms.Label();
			this.buttonSubmit = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelEmail = new System.Windows.Forms.Label();
			this.textBoxEmail = new System.Windows.Forms.TextBox();
			this.labelDescription = new System.Windows.Forms.Label();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this.buttonViewReport = new System.Windows.Forms.Button();
			this.labelInfo = new System.Windows.Forms.Label();
			this.systemInfoWorker = new System.ComponentModel.BackgroundWorker();
			this.submitWorker = new System.ComponentModel.BackgroundWorker();
			this.iconStatus = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.errorIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.iconStatus)).BeginInit();
			this.SuspendLayout();

			this.errorIcon.InitialImage = null;
			resources.ApplyResources(this.errorIcon, "errorIcon");
			this.errorIcon.Name = "errorIcon";
			this.errorIcon.TabStop = false;

			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";

			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";

			resources.ApplyResources(this.labelName, "labelName");
			this.labelName.Name = "labelName";

			resources.ApplyResources(this.buttonSubmit, "buttonSubmit");
			this.buttonSubmit.Name = "buttonSubmit";
			this.buttonSubmit.UseVisualStyleBackColor = true;
			this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);

			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);

			resources.ApplyResources(this.textBoxName, "textBoxName");
			this.textBoxName.Name = "textBoxName";

			resources.ApplyResources(this.labelEmail, "labelEmail");
			this.labelEmail.Name = "labelEmail";

			resources.ApplyResources(this.textBoxEmail, "textBoxEmail");
			this.textBoxEmail.Name = "textBoxEmail";

			resources.ApplyResources(this.labelDescription, "labelDescription");
			this.labelDescription.Name = "labelDescription";

			this.textBoxDescription.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxDescription, "textBoxDescription");
			this.textBoxDescription.Name = "textBoxDescription";

			resources.ApplyResources(this.buttonViewReport, "buttonViewReport");
			this.buttonViewReport.Name = "buttonViewReport";
			this.buttonViewReport.UseVisualStyleBackColor = true;
			this.buttonViewReport.Click += new System.EventHandler(this.buttonViewReport_Click);

			resources.ApplyResources(this.labelInfo, "labelInfo");
			this.labelInfo.Name = "labelInfo";

			this.systemInfoWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.systemInfoWorker_DoWork);
			this.systemInfoWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.systemInfoWorker_RunWorkerCompleted);

			this.submitWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.submitWorker_DoWork);
			this.submitWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.submitWorker_RunWorkerCompleted);

			resources.ApplyResources(this.iconStatus, "iconStatus");
			this.iconStatus.Image = GARTARO.FirmwareUpdater.Properties.Resources.CRASH_REPORTER_SPINNER;
			this.iconStatus.Name = "iconStatus";
			this.iconStatus.TabStop = false;

			this.AcceptButton = this.buttonSubmit;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.iconStatus);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.buttonViewReport);
			this.Controls.Add(this.textBoxDescription);
			this.Controls.Add(this.textBoxEmail);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelEmail);
			this.Controls.Add(this.buttonSubmit);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.errorIcon);
			this.Name = "CrashReportDialog";
			((System.ComponentModel.ISupportInitialize)(this.errorIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.iconStatus)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
