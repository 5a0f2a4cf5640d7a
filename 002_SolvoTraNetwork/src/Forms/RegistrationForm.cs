using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.DisplayControls;

namespace SolvoTra.Network.Forms
{
	/// <summary>
	/// Asks for a user name and an e-mail address (registration, and password reset with another
	/// title). OK closes with DialogResult.OK.
	/// </summary>
	public class RegistrationForm : System.Windows.Forms.Form
	{
		private RoundedPanel roundedPanel;
		private TextBox UsernameBox;
		private TextBox EMailBox;
		private Button OkBtn;
		private Button CancelBtn;

		public RegistrationForm()
		{
			InitializeComponent();
		}

		public string Username
		{
			get { return UsernameBox.Text; }
		}

		public string EMail
		{
			get { return EMailBox.Text; }
		}

		private void InitializeComponent()
		{
			roundedPanel = new RoundedPanel();
			UsernameBox = new TextBox();
			EMailBox = new TextBox();
			OkBtn = new Button();
			CancelBtn = new Button();
			Label UsernameLbl = new Label();
			Label EMailLbl = new Label();
			roundedPanel.SuspendLayout();
			SuspendLayout();

			roundedPanel.Dock = DockStyle.Fill;
			roundedPanel.PanelColor1 = Color.DodgerBlue;
			roundedPanel.PanelColor2 = Color.SkyBlue;
			roundedPanel.Radius = 15;
			roundedPanel.Controls.Add(UsernameLbl);
			roundedPanel.Controls.Add(UsernameBox);
			roundedPanel.Controls.Add(EMailLbl);
			roundedPanel.Controls.Add(EMailBox);
			roundedPanel.Controls.Add(OkBtn);
			roundedPanel.Controls.Add(CancelBtn);

			UsernameLbl.BackColor = Color.Transparent;
			UsernameLbl.Location = new Point(10, 13);
			UsernameLbl.Size = new Size(70, 16);
			UsernameLbl.Text = "Username";
			UsernameBox.Location = new Point(85, 10);
			UsernameBox.Size = new Size(200, 20);
			UsernameBox.TabIndex = 0;

			EMailLbl.BackColor = Color.Transparent;
			EMailLbl.Location = new Point(10, 41);
			EMailLbl.Size = new Size(70, 16);
			EMailLbl.Text = "E-Mail";
			EMailBox.Location = new Point(85, 38);
			EMailBox.Size = new Size(200, 20);
			EMailBox.TabIndex = 1;

			OkBtn.DialogResult = DialogResult.OK;
			OkBtn.Location = new Point(149, 68);
			OkBtn.Size = new Size(65, 23);
			OkBtn.TabIndex = 2;
			OkBtn.Text = "OK";

			CancelBtn.DialogResult = DialogResult.Cancel;
			CancelBtn.Location = new Point(220, 68);
			CancelBtn.Size = new Size(65, 23);
			CancelBtn.TabIndex = 3;
			CancelBtn.Text = "Cancel";

			AcceptButton = OkBtn;
			CancelButton = CancelBtn;
			ClientSize = new Size(297, 101);
			Controls.Add(roundedPanel);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Register";
			roundedPanel.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
