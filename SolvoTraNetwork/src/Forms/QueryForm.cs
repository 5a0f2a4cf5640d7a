/*
 * Prompts for one line of text: the window caption shows the question, the text box holds the
 * answer, and Submit or Cancel closes the form with DialogResult OK or Cancel. The caller builds
 * it with a question and a default answer, shows it, then reads Answer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolvoTra
{
	namespace Network
	{
		namespace Forms
		{
			public class QueryForm : System.Windows.Forms.Form
			{
				private DisplayControls.RoundedPanel roundedPanel1;
				private System.Windows.Forms.Button SubmitBtn;
				private System.Windows.Forms.Button CancelBtn;
				private System.Windows.Forms.TextBox textBox;
				/// <summary>
				/// Required designer variable.
				/// </summary>
				private System.ComponentModel.Container components = null;

				/// <summary>
				/// InitializeComponent must run first, because Answer writes to textBox, which is
				/// null until that method creates it.
				/// </summary>
				public QueryForm(String query, String answer)
				{
					//
					// Required for Windows Form Designer support
					//
					InitializeComponent();
					Query = query;
					Answer = answer;
				}

				public String Query
				{
					get {return this.Text;}
					set {this.Text = value;}
				}
			
				public String Answer
				{
					get {return this.textBox.Text;}
					set {this.textBox.Text = value;}
				}

				/// <summary>
				/// Clean up any resources being used.
				/// </summary>
				protected override void Dispose( bool disposing )
				{
					if( disposing )
					{
						if (components != null) 
						{
							components.Dispose();
						}
					}
					base.Dispose( disposing );
				}

				#region Windows Form Designer generated code
				/// <summary>
				/// Required method for Designer support - do not modify
				/// the contents of this method with the code editor.
				/// </summary>
				private void InitializeComponent()
				{
					ComponentResourceManager resources = new ComponentResourceManager(typeof(QueryForm));
					this.roundedPanel1 = new DisplayControls.RoundedPanel();
					this.textBox = new System.Windows.Forms.TextBox();
					this.CancelBtn = new System.Windows.Forms.Button();
					this.SubmitBtn = new System.Windows.Forms.Button();
					this.roundedPanel1.SuspendLayout();
					this.SuspendLayout();
					// 
					// roundedPanel1
					// 
					this.roundedPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
					this.roundedPanel1.BackColor = System.Drawing.SystemColors.Control;
					this.roundedPanel1.Controls.Add(this.textBox);
					this.roundedPanel1.Controls.Add(this.CancelBtn);
					this.roundedPanel1.Controls.Add(this.SubmitBtn);
					this.roundedPanel1.Location = new System.Drawing.Point(2, 2);
					this.roundedPanel1.Name = "roundedPanel1";
					this.roundedPanel1.PanelColor1 = System.Drawing.Color.DodgerBlue;
					this.roundedPanel1.PanelColor2 = System.Drawing.Color.SkyBlue;
					this.roundedPanel1.Radius = 15;
					this.roundedPanel1.Size = new System.Drawing.Size(403, 37);
					this.roundedPanel1.TabIndex = 1;
					// 
					// textBox
					// 
					this.textBox.Location = new System.Drawing.Point(7, 8);
					this.textBox.Name = "textBox";
					this.textBox.Size = new System.Drawing.Size(264, 20);
					this.textBox.TabIndex = 0;
					// 
					// CancelBtn
					// 
					this.CancelBtn.BackColor = System.Drawing.Color.Transparent;
					this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
					this.CancelBtn.Location = new System.Drawing.Point(339, 7);
					this.CancelBtn.Name = "CancelBtn";
					this.CancelBtn.Size = new System.Drawing.Size(56, 23);
					this.CancelBtn.TabIndex = 2;
					this.CancelBtn.Text = "Cancel";
					this.CancelBtn.UseVisualStyleBackColor = false;
					this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
					// 
					// SubmitBtn
					// 
					this.SubmitBtn.BackColor = System.Drawing.Color.Transparent;
					this.SubmitBtn.Location = new System.Drawing.Point(277, 7);
					this.SubmitBtn.Name = "SubmitBtn";
					this.SubmitBtn.Size = new System.Drawing.Size(56, 23);
					this.SubmitBtn.TabIndex = 1;
					this.SubmitBtn.Text = "Submit";
					this.SubmitBtn.UseVisualStyleBackColor = false;
					this.SubmitBtn.Click += new System.EventHandler(this.SubmitBtn_Click);
					// 
					// QueryForm
					// 
					this.AcceptButton = this.SubmitBtn;
					this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
					this.BackColor = System.Drawing.SystemColors.Control;
					this.CancelButton = this.CancelBtn;
					this.ClientSize = new System.Drawing.Size(408, 40);
					this.ControlBox = false;
					this.Controls.Add(this.roundedPanel1);
					this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
					this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
					this.MaximizeBox = false;
					this.MinimizeBox = false;
					this.Name = "QueryForm";
					this.ShowInTaskbar = false;
					this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
					this.Text = "QueryForm";
					this.TopMost = true;
					this.Load += new System.EventHandler(this.QueryForm_Load);
					this.roundedPanel1.ResumeLayout(false);
					this.roundedPanel1.PerformLayout();
					this.ResumeLayout(false);

				}
				#endregion

				/// <summary>
				/// Enter also reaches this handler through AcceptButton, and DialogResult is set
				/// before Close so the code that showed the form sees OK.
				/// </summary>
				private void SubmitBtn_Click(object sender, System.EventArgs e)
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}

				private void CancelBtn_Click(object sender, System.EventArgs e)
				{
					this.DialogResult = DialogResult.Cancel;
					this.Close();
				}

				/// <summary>
				/// The text box takes focus once the form loads, so typing goes straight into the
				/// answer.
				/// </summary>
				private void QueryForm_Load(object sender, System.EventArgs e)
				{
					textBox.Focus();
				}
			}
		}
	}
}
