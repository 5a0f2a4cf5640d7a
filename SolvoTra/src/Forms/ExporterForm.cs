using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.SignalGenerator.Exporters;

namespace SolvoTra.Forms
{
	/// <summary>
	/// Shows the progress of one export. The exporter raises its events on the export thread, so
	/// each one is posted to the window's thread.
	/// </summary>
	public class ExporterForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label MessageLabel;
		private System.Windows.Forms.ProgressBar ExportProgressBar;
		private System.Windows.Forms.Button CloseBtn;
		private Exporter m_Exporter = null;

		private delegate void PercentDlg(byte CompletionPercent, string Message);

		public ExporterForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.MessageLabel = new System.Windows.Forms.Label();
			this.ExportProgressBar = new System.Windows.Forms.ProgressBar();
			this.CloseBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// MessageLabel
			// 
			this.MessageLabel.Location = new System.Drawing.Point(12, 9);
			this.MessageLabel.Name = "MessageLabel";
			this.MessageLabel.Size = new System.Drawing.Size(368, 20);
			this.MessageLabel.Text = "Waiting for the export to start.";
			// 
			// ExportProgressBar
			// 
			this.ExportProgressBar.Location = new System.Drawing.Point(12, 34);
			this.ExportProgressBar.Name = "ExportProgressBar";
			this.ExportProgressBar.Size = new System.Drawing.Size(368, 23);
			// 
			// CloseBtn
			// 
			this.CloseBtn.Location = new System.Drawing.Point(305, 66);
			this.CloseBtn.Name = "CloseBtn";
			this.CloseBtn.Size = new System.Drawing.Size(75, 23);
			this.CloseBtn.Text = "Close";
			this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
			// 
			// ExporterForm
			// 
			this.ClientSize = new System.Drawing.Size(392, 101);
			this.Controls.Add(this.MessageLabel);
			this.Controls.Add(this.ExportProgressBar);
			this.Controls.Add(this.CloseBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ExporterForm";
			this.Text = "Export";
			this.Closed += new System.EventHandler(this.ExporterForm_Closed);
			this.ResumeLayout(false);
		}

		public void AssociateWithExporter(Exporter exporter)
		{
			m_Exporter = exporter;
			m_Exporter.OnExporting += new Exporter.ExporterActionDlg(Exporter_OnExporting);
			m_Exporter.OnExportCompletion += new Exporter.ExporterPercentDlg(Exporter_OnExportCompletion);
			m_Exporter.OnExportComplete += new Exporter.ExporterActionDlg(Exporter_OnExportComplete);
		}

		private void Exporter_OnExporting(Exporter sender)
		{
			Post(0, "Exporting...");
		}

		private void Exporter_OnExportCompletion(Exporter sender, byte CompletionPercent, string Message)
		{
			Post(CompletionPercent, Message);
		}

		private void Exporter_OnExportComplete(Exporter sender)
		{
			Post(100, "Export complete.");
		}

		private void Post(byte CompletionPercent, string Message)
		{
			if (IsHandleCreated)
				BeginInvoke(new PercentDlg(ShowProgress), new object[] { CompletionPercent, Message });
		}

		private void ShowProgress(byte CompletionPercent, string Message)
		{
			ExportProgressBar.Value = CompletionPercent;
			MessageLabel.Text = Message;
		}

		private void CloseBtn_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void ExporterForm_Closed(object sender, System.EventArgs e)
		{
			// The export goes on without the window; its later events are no longer shown.
			if (m_Exporter != null)
			{
				m_Exporter.OnExporting -= new Exporter.ExporterActionDlg(Exporter_OnExporting);
				m_Exporter.OnExportCompletion -= new Exporter.ExporterPercentDlg(Exporter_OnExportCompletion);
				m_Exporter.OnExportComplete -= new Exporter.ExporterActionDlg(Exporter_OnExportComplete);
			}
		}
	}
}
