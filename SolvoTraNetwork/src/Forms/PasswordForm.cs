using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.DisplayControls;

namespace SolvoTra.Network.Forms
{
	/// <summary>
	/// Asks for a new password. OK closes with DialogResult.OK.
	/// </summary>
	public class PasswordForm : System.Windows.Forms.Form
	{
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel;
		private System.Windows.Forms.Label PasswordLbl;
		private System.Windows.Forms.TextBox PasswordBox;
		private System.Windows.Forms.Button OkBtn;
		private System.Windows.Forms.Button CancelBtn;

		public PasswordForm()
		{
			InitializeComponent();
		}

		public string Password
		{
			get { return PasswordBox.Text; }
		}

		private void InitializeComponent()
		{
			this.roundedPanel = new SolvoTra.DisplayControls.RoundedPanel();
			this.PasswordLbl = new System.Windows.Forms.Label();
			this.PasswordBox = new System.Windows.Forms.TextBox();
			this.OkBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.roundedPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// roundedPanel
			// 
			this.roundedPanel.Controls.Add(this.PasswordLbl);
			this.roundedPanel.Controls.Add(this.PasswordBox);
			this.roundedPanel.Controls.Add(this.OkBtn);
			this.roundedPanel.Controls.Add(this.CancelBtn);
			this.roundedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.roundedPanel.Name = "roundedPanel";
			this.roundedPanel.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel.Radius = 15;
			// 
			// PasswordLbl
			// 
			this.PasswordLbl.BackColor = System.Drawing.Color.Transparent;
			this.PasswordLbl.Location = new System.Drawing.Point(10, 13);
			this.PasswordLbl.Name = "PasswordLbl";
			this.PasswordLbl.Size = new System.Drawing.Size(70, 16);
			this.PasswordLbl.Text = "Password";
			// 
			// PasswordBox
			// 
			this.PasswordBox.Location = new System.Drawing.Point(85, 10);
			this.PasswordBox.Name = "PasswordBox";
			this.PasswordBox.PasswordChar = '*';
			this.PasswordBox.Size = new System.Drawing.Size(200, 20);
			this.PasswordBox.TabIndex = 0;
			// 
			// OkBtn
			// 
			this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkBtn.Location = new System.Drawing.Point(149, 40);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(65, 23);
			this.OkBtn.TabIndex = 1;
			this.OkBtn.Text = "OK";
			// 
			// CancelBtn
			// 
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(220, 40);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(65, 23);
			this.CancelBtn.TabIndex = 2;
			this.CancelBtn.Text = "Cancel";
			// 
			// PasswordForm
			// 
			this.AcceptButton = this.OkBtn;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(297, 73);
			this.Controls.Add(this.roundedPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Password";
			this.roundedPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
