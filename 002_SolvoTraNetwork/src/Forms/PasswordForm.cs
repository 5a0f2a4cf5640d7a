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
		private RoundedPanel roundedPanel;
		private TextBox PasswordBox;
		private Button OkBtn;
		private Button CancelBtn;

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
			roundedPanel = new RoundedPanel();
			PasswordBox = new TextBox();
			OkBtn = new Button();
			CancelBtn = new Button();
			Label PasswordLbl = new Label();
			roundedPanel.SuspendLayout();
			SuspendLayout();

			roundedPanel.Dock = DockStyle.Fill;
			roundedPanel.PanelColor1 = Color.DodgerBlue;
			roundedPanel.PanelColor2 = Color.SkyBlue;
			roundedPanel.Radius = 15;
			roundedPanel.Controls.Add(PasswordLbl);
			roundedPanel.Controls.Add(PasswordBox);
			roundedPanel.Controls.Add(OkBtn);
			roundedPanel.Controls.Add(CancelBtn);

			PasswordLbl.BackColor = Color.Transparent;
			PasswordLbl.Location = new Point(10, 13);
			PasswordLbl.Size = new Size(70, 16);
			PasswordLbl.Text = "Password";
			PasswordBox.Location = new Point(85, 10);
			PasswordBox.Size = new Size(200, 20);
			PasswordBox.PasswordChar = '*';
			PasswordBox.TabIndex = 0;

			OkBtn.DialogResult = DialogResult.OK;
			OkBtn.Location = new Point(149, 40);
			OkBtn.Size = new Size(65, 23);
			OkBtn.TabIndex = 1;
			OkBtn.Text = "OK";

			CancelBtn.DialogResult = DialogResult.Cancel;
			CancelBtn.Location = new Point(220, 40);
			CancelBtn.Size = new Size(65, 23);
			CancelBtn.TabIndex = 2;
			CancelBtn.Text = "Cancel";

			AcceptButton = OkBtn;
			CancelButton = CancelBtn;
			ClientSize = new Size(297, 73);
			Controls.Add(roundedPanel);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Password";
			roundedPanel.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
