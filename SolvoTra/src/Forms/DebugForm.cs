using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SolvoTra.Settings;
using SolvoTra.Protocol;

namespace SolvoTra.Forms
{
	public class DebugForm : System.Windows.Forms.Form
	{
		DebugViewer DV;
		private System.Windows.Forms.RichTextBox DebugBox;
		private System.ComponentModel.Container components = null;

		public DebugForm()
		{
			InitializeComponent();
			DV = new DebugViewer();
			DV.OnDebugWrite += new DebugViewer.DebugMessageDlg(DV_OnDebug);
			DV.OnDebugWriteLine += new DebugViewer.DebugMessageDlg(DV_OnDebug);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(DV!=null)
				{
					// Disposing DV releases the trace listener.
					DV.Dispose();
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.DebugBox = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// DebugBox
			// 
			this.DebugBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DebugBox.Location = new System.Drawing.Point(0, 0);
			this.DebugBox.Name = "DebugBox";
			this.DebugBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedBoth;
			this.DebugBox.Size = new System.Drawing.Size(832, 462);
			this.DebugBox.TabIndex = 2;
			this.DebugBox.Text = "";
			// 
			// DebugForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(832, 462);
			this.Controls.Add(this.DebugBox);
			this.Name = "DebugForm";
			this.Text = "DebugForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DebugForm_Closing);
			this.ResumeLayout(false);
		}

		private void DV_OnDebug(string text)
		{
			// Trace events can arrive on any thread, so the append is marshalled to the UI thread.
			// BeginInvoke does not wait for it: the writer holds the trace lock, which the UI thread
			// may be waiting for to write trace of its own.
			this.BeginInvoke(new DebugViewer.DebugMessageDlg(DV_OnDebug_Unsafe), new object[]{text});
		}


		private void DV_OnDebug_Unsafe(string text)
		{
			DebugBox.AppendText(text);
		}

		private void DebugForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Removing a new delegate of the same target and method detaches the handler added in
			// the constructor, so no message reaches the box once closing begins.
			DV.OnDebugWrite -= new DebugViewer.DebugMessageDlg(DV_OnDebug);
			DV.OnDebugWriteLine -= new DebugViewer.DebugMessageDlg(DV_OnDebug);
		}
	}
}
