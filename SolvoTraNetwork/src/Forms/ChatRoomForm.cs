/*
 * A Windows Forms window for one chat room: a coloured chat log, a list of users, and an input box
 * whose finished lines are raised through the form's own OnMessage event. The constructor
 * subscribes eight handlers to a shared CommunicationManager. Each handler uses Invoke to run a
 * matching Safe_ method on the form's thread. That method drops events whose RoomID is not this
 * room's, then updates the stored messages, the log or the user tree. Stored messages let the log
 * be redrawn on Load and after a font change. Closing unsubscribes and, unless this user was
 * kicked, parts the room.
 */
namespace SolvoTra.Network.Forms {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using LorriVio;
	using SolvoTra.Settings;
	using SolvoTra.SignalGenerator;
	using SolvoTra.Protocol;
	using SolvoTra.Network.Modules;
	using SolvoTra.DisplayControls;
	using SolvoTra.Network;


	public class ChatRoomForm :
		System.Windows.Forms.Form
	{
		#region ChatRoomModule Event Handlers

		/// <summary>
		/// Invoke blocks the calling thread until the Safe_ handler has run on the form's thread;
		/// the array is passed as that delegate's arguments, in its parameter order.
		/// </summary>
		private void m_ChatModule_OnMessage(CommunicationManager sender, ulong Identifier, long RoomID, ChatMessage Msg)
		{
			object[] Params = { sender, Identifier, RoomID, Msg };
			this.Invoke(new CommunicationManager.ChatRoomModuleMessageAction(this.Safe_m_ChatModule_OnMessage), Params);
		}

		private void m_ChatModule_OnNotification(CommunicationManager sender, ulong Identifier, long RoomID, ChatMessage Msg)
		{
			object[] Params = { sender, Identifier, RoomID, Msg };
			this.Invoke(new CommunicationManager.ChatRoomModuleMessageAction(this.Safe_m_ChatModule_OnNotification), Params);
		}

		private void m_ChatModule_OnAnotherUserJoined(CommunicationManager sender, ulong Identifier, long RoomID, UserInfo User)
		{
			object[] Params = { sender, Identifier, RoomID, User };
			this.Invoke(new CommunicationManager.ChatRoomModuleUserInfoAction(this.Safe_m_ChatModule_OnAnotherUserJoined), Params);
		}

		private void m_ChatModule_OnAnotherUserKicked(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID)
		{
			object[] Params = { sender, Identifier, RoomID, OnlineUserID };
			this.Invoke(new CommunicationManager.ChatRoomModuleUserAction(this.Safe_m_ChatModule_OnAnotherUserKicked), Params);
		}

		private void m_ChatModule_OnAnotherUserParted(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID)
		{
			object[] Params = { sender, Identifier, RoomID, OnlineUserID };
			this.Invoke(new CommunicationManager.ChatRoomModuleUserAction(this.Safe_m_ChatModule_OnAnotherUserParted), Params);
		}

		private void m_ChatModule_OnAnotherUserAttributeAdded(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val)
		{
			object[] Params = { sender, Identifier, RoomID, OnlineUserID, attr, val };
			this.Invoke(new CommunicationManager.ChatRoomModuleAttributeAction(this.Safe_m_ChatModule_OnAnotherUserAttributeAdded), Params);
		}

		private void m_ChatModule_OnAnotherUserAttributeRemoved(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val)
		{
			object[] Params = { sender, Identifier, RoomID, OnlineUserID, attr, val };
			this.Invoke(new CommunicationManager.ChatRoomModuleAttributeAction(this.Safe_m_ChatModule_OnAnotherUserAttributeRemoved), Params);
		}

		private void m_ChatModule_OnKicked(CommunicationManager sender, ulong Identifier, long RoomID)
		{
			object[] Params = { sender, Identifier, RoomID };
			this.Invoke(new CommunicationManager.ChatRoomModuleRoomAction(this.Safe_m_ChatModule_OnKicked), Params);
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised once per finished line typed in the input box; the form does not hand that
		/// message to the manager, so only subscribers receive it.
		/// </summary>
		public event MessageAction OnMessage = null;

		/// <summary>
		/// With no subscriber the message is dropped.
		/// </summary>
		protected void Message(ChatMessage Msg)
		{
			if (OnMessage != null) {
				OnMessage(this, Msg);
			}
		}

		#endregion


		/// <summary>
		/// Lets AddNode queue SafeAddNode on the form's thread through BeginInvoke.
		/// </summary>
		private delegate void SafeAddNodeDlg(UserInfo User);

		/// <summary>
		/// ChatlogRTB only exists after InitializeComponent, so its font is set after that call.
		/// The initial users are added at once, while the initial messages are only stored and are
		/// drawn by the Load handler.
		/// </summary>
		public ChatRoomForm(ChatRoomData p_AssociatedRoom, CommunicationManager p_ChatModule, Font p_Font, Color p_TextColor, ArrayList p_Users, ChatMessage[] p_Msgs)
		{
			m_linked = false;
			m_Font = p_Font;
			m_ChatModule = p_ChatModule;
			m_SentColor = p_TextColor;
			m_AssociatedRoom = p_AssociatedRoom;

			InitializeComponent();
			ChatlogRTB.Font = p_Font;

			LinkEvents();

			this.Text = "Chatroom - " + m_AssociatedRoom.Name;

			foreach (UserInfo e in p_Users) {
				SafeAddNode(e);
			}

			m_Messages.AddRange(p_Msgs);
		}

		/// <summary>
		/// m_linked records that the handlers are attached, so Dispose only detaches them if
		/// Closing has not already done so.
		/// </summary>
		private void LinkEvents()
		{
			m_linked = true;

			m_ChatModule.OnMessage += this.m_ChatModule_OnMessage;
			m_ChatModule.OnNotification += this.m_ChatModule_OnNotification;
			m_ChatModule.OnAnotherUserJoined += this.m_ChatModule_OnAnotherUserJoined;
			m_ChatModule.OnAnotherUserKicked += this.m_ChatModule_OnAnotherUserKicked;
			m_ChatModule.OnAnotherUserParted += this.m_ChatModule_OnAnotherUserParted;
			m_ChatModule.OnAnotherUserAttributeAdded += this.m_ChatModule_OnAnotherUserAttributeAdded;
			m_ChatModule.OnAnotherUserAttributeRemoved += this.m_ChatModule_OnAnotherUserAttributeRemoved;
			m_ChatModule.OnKicked += this.m_ChatModule_OnKicked;
		}

		private void UnlinkEvents()
		{
			m_linked = false;

			m_ChatModule.OnMessage -= this.m_ChatModule_OnMessage;
			m_ChatModule.OnNotification -= this.m_ChatModule_OnNotification;
			m_ChatModule.OnAnotherUserJoined -= this.m_ChatModule_OnAnotherUserJoined;
			m_ChatModule.OnAnotherUserKicked -= this.m_ChatModule_OnAnotherUserKicked;
			m_ChatModule.OnAnotherUserParted -= this.m_ChatModule_OnAnotherUserParted;
			m_ChatModule.OnAnotherUserAttributeAdded -= this.m_ChatModule_OnAnotherUserAttributeAdded;
			m_ChatModule.OnAnotherUserAttributeRemoved -= this.m_ChatModule_OnAnotherUserAttributeRemoved;
			m_ChatModule.OnKicked -= this.m_ChatModule_OnKicked;
		}

		/// <summary>
		/// Detaches from the manager when the window is disposed without having gone through
		/// Closing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (m_linked) {
					UnlinkEvents();
				}
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		public string RoomName {
			get { return m_AssociatedRoom.Name; }
		}

		/// <summary>
		/// The image list keys are set at positions 0 to 3, and the numeric ImageIndex values used
		/// for user nodes refer to those positions. UsersTV is sorted, so nodes show in name order
		/// rather than join order.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChatRoomForm));
			this.roundedPanel1 = new SolvoTra.DisplayControls.RoundedPanel();
			this.SetColorBtn = new System.Windows.Forms.Button();
			this.SetFontBtn = new System.Windows.Forms.Button();
			this.UsersTV = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.ChatlogRTB = new System.Windows.Forms.RichTextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.roundedPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// roundedPanel1
			// 
			this.roundedPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.roundedPanel1.Controls.Add(this.SetColorBtn);
			this.roundedPanel1.Controls.Add(this.SetFontBtn);
			this.roundedPanel1.Controls.Add(this.UsersTV);
			this.roundedPanel1.Controls.Add(this.textBox1);
			this.roundedPanel1.Controls.Add(this.ChatlogRTB);
			this.roundedPanel1.Controls.Add(this.label1);
			this.roundedPanel1.Controls.Add(this.label2);
			this.roundedPanel1.Location = new System.Drawing.Point(2, 2);
			this.roundedPanel1.Name = "roundedPanel1";
			this.roundedPanel1.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel1.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel1.Radius = 15;
			this.roundedPanel1.Size = new System.Drawing.Size(588, 362);
			this.roundedPanel1.TabIndex = 0;
			// 
			// SetColorBtn
			// 
			this.SetColorBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.SetColorBtn.Location = new System.Drawing.Point(495, 330);
			this.SetColorBtn.Name = "SetColorBtn";
			this.SetColorBtn.Size = new System.Drawing.Size(84, 24);
			this.SetColorBtn.TabIndex = 7;
			this.SetColorBtn.Text = "Set Color";
			this.SetColorBtn.UseVisualStyleBackColor = true;
			this.SetColorBtn.Click += new System.EventHandler(this.SetColorBtn_Click);
			// 
			// SetFontBtn
			// 
			this.SetFontBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.SetFontBtn.Location = new System.Drawing.Point(403, 330);
			this.SetFontBtn.Name = "SetFontBtn";
			this.SetFontBtn.Size = new System.Drawing.Size(84, 24);
			this.SetFontBtn.TabIndex = 6;
			this.SetFontBtn.Text = "Set Font";
			this.SetFontBtn.UseVisualStyleBackColor = true;
			this.SetFontBtn.Click += new System.EventHandler(this.SetFontBtn_Click);
			// 
			// UsersTV
			// 
			this.UsersTV.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.UsersTV.ImageIndex = 0;
			this.UsersTV.ImageList = this.imageList;
			this.UsersTV.Location = new System.Drawing.Point(403, 24);
			this.UsersTV.Name = "UsersTV";
			this.UsersTV.SelectedImageIndex = 0;
			this.UsersTV.ShowRootLines = false;
			this.UsersTV.Size = new System.Drawing.Size(176, 299);
			this.UsersTV.Sorted = true;
			this.UsersTV.TabIndex = 5;
			this.UsersTV.DoubleClick += new System.EventHandler(this.UsersTV_DoubleClick);
			this.UsersTV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UsersTV_MouseDown);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "User.ico");
			this.imageList.Images.SetKeyName(1, "StimUser.ico");
			this.imageList.Images.SetKeyName(2, "StimServer.ico");
			this.imageList.Images.SetKeyName(3, "Unknown.ico");
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Location = new System.Drawing.Point(7, 330);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(392, 24);
			this.textBox1.TabIndex = 2;
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// ChatlogRTB
			// 
			this.ChatlogRTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.ChatlogRTB.Location = new System.Drawing.Point(7, 24);
			this.ChatlogRTB.Name = "ChatlogRTB";
			this.ChatlogRTB.ReadOnly = true;
			this.ChatlogRTB.Size = new System.Drawing.Size(392, 299);
			this.ChatlogRTB.TabIndex = 0;
			this.ChatlogRTB.Text = "";
			this.ChatlogRTB.TextChanged += new System.EventHandler(this.ChatlogRTB_TextChanged);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(7, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "Chat Log:";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(405, 4);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "Users:";
			// 
			// ChatRoomForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 366);
			this.Controls.Add(this.roundedPanel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(600, 400);
			this.Name = "ChatRoomForm";
			this.Text = "ChatRoomForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ChatRoomForm_Closing);
			this.Load += new System.EventHandler(this.ChatRoomForm_Load);
			this.roundedPanel1.ResumeLayout(false);
			this.roundedPanel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#region Event_Handlers

		/// <summary>
		/// Example: typing "hi" and pressing Enter leaves "hi" plus the new line in the box.
		/// IndexOf returns 2, "hi" is raised as a message, and the box is cleared.
		/// </summary>
		private void textBox1_TextChanged(Object sender, EventArgs e)
		{
			TextBox tb = (TextBox)sender;
			// Enter in the multiline box inserts a new line (CR LF on Windows, LF under Mono), so its
			// appearance marks a finished line; everything before and after it is sent as one message.
			int i = tb.Text.IndexOf(Environment.NewLine);
			if (i == -1) {
				return;
			}
			string text = tb.Text.Remove(i, Environment.NewLine.Length);
			// Neither a sender nor a recipient is set here, and the message is not added to
			// m_Messages.
			ChatMessage Msg = new ChatMessage(null, null);
			Msg.AddPart(new ChatMessagePart(text, m_SentColor));
			Message(Msg);
			// Clearing the box raises TextChanged again; that call finds no new line and returns
			// at once.
			tb.Text = "";
			tb.Focus();
		}

		/// <summary>
		/// Linear search over the top-level nodes only; the first node whose UserInfo has this
		/// OnlineUserID wins, and null means no such user is listed.
		/// </summary>
		private TreeNode GetUserNode(ulong OnlineUserID)
		{
			foreach (TreeNode tn in UsersTV.Nodes) {
				if ((tn.Tag is UserInfo) && (((UserInfo)tn.Tag).OnlineUserID == OnlineUserID)) {
					return tn;
				}
			}
			return null;
		}

		/// <summary>
		/// An empty string adds nothing, so a message part with empty text leaves no trace in the
		/// log.
		/// </summary>
		private void AddText(string Text, Color TextColor)
		{
			if (Text == "") {
				return;
			}
			// Appended, then coloured: under Mono, SelectedText at the end throws when the line wraps
			// while the log holds the focus.
			int start = ChatlogRTB.TextLength;
			ChatlogRTB.AppendText(Text);
			ChatlogRTB.Select(start, ChatlogRTB.TextLength - start);
			ChatlogRTB.SelectionColor = TextColor;
			// Collapses the selection at the end, so the caret sits after the new text and the
			// next colouring starts from an empty selection.
			ChatlogRTB.Select(ChatlogRTB.TextLength, 0);
		}

		/// <summary>
		/// BeginInvoke returns without waiting; when called from a Safe_ handler, the node appears
		/// only after that handler has returned.
		/// </summary>
		private void AddNode(UserInfo User)
		{
			object[] Params = { User };
			this.BeginInvoke(new SafeAddNodeDlg(this.SafeAddNode), Params);
		}

		/// <summary>
		/// The icon follows the role, with admin taking precedence: admin gives 1, else operator
		/// gives 2, else 0. The selected image matches it so the icon does not change when the node
		/// is selected.
		/// </summary>
		private void SafeAddNode(UserInfo User)
		{
			TreeNode tn = new TreeNode();
			tn.Tag = User;
			tn.Text = User.Username;
			if (User.IsAttributeSet(UserData.UserAttribute.IsAdmin)) {
				tn.ImageIndex = 1;
			} else if (User.IsAttributeSet(UserData.UserAttribute.IsOperator)) {
				tn.ImageIndex = 2;
			} else {
				tn.ImageIndex = 0;
			}
			tn.SelectedImageIndex = tn.ImageIndex;
			UsersTV.Nodes.Add(tn);
		}

		private void RemoveNode(ulong OnlineUserID)
		{
			TreeNode tn = GetUserNode(OnlineUserID);
			// A user not listed (a part told twice, or a part for a user whose join came before
			// this window was made) leaves the list as it is.
			if (tn != null) {
				UsersTV.Nodes.Remove(tn);
			}
		}

		/// <summary>
		/// Handlers are detached before parting, so no room events reach a closing window; this
		/// also clears m_linked, so Dispose skips a second detach.
		/// </summary>
		private void ChatRoomForm_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
		{
			UnlinkEvents();
			if (!m_Kicked) {
				m_ChatModule.Part(0, m_AssociatedRoom.Name);
			}
		}

		/// <summary>
		/// Keeps the newest text in view. The control focused under the parent is recorded, the log
		/// takes focus, then focus is handed back. If nothing under the parent held focus, the log
		/// keeps it.
		/// </summary>
		private void ChatlogRTB_TextChanged(System.Object sender, System.EventArgs e)
		{
			RichTextBox rtb = (RichTextBox)sender;
			rtb.ScrollToCaret();
			Control f = GetFocused(this.Parent);
			rtb.Focus();
			if (f != null) {
				f.Focus();
			}
		}

		/// <summary>
		/// Walks down through whichever child ContainsFocus until one is Focused. Example: form →
		/// roundedPanel1 (contains focus) → textBox1 (focused) returns textBox1. It returns null
		/// when root holds no focus or when root itself is the focused control.
		/// </summary>
		private Control GetFocused(Control root)
		{
			if (!root.ContainsFocus) {
				return null;
			}
			foreach (Control ctl in root.Controls) {
				if (ctl.ContainsFocus) {
					if (ctl.Focused) {
						return ctl;
					} else {
						return GetFocused(ctl);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Any mouse button selects the node under the pointer, so the double-click handler acts on
		/// that node; clicking empty space sets SelectedNode to null.
		/// </summary>
		private void UsersTV_MouseDown(object sender, MouseEventArgs e)
		{
			TreeNode clickedNode;
			TreeView tv = (TreeView)sender;

			clickedNode = tv.GetNodeAt(e.X, e.Y);
			tv.SelectedNode = clickedNode;
		}

		#endregion

		#region Thread safe methods

		/// <summary>
		/// The message is stored before drawing so a later font change redraws it. The same lock on
		/// ChatlogRTB guards each full rebuild of the log.
		/// </summary>
		private void Safe_m_ChatModule_OnMessage(CommunicationManager sender, ulong Identifier, long RoomID, ChatMessage Msg)
		{
			if (RoomID == m_AssociatedRoom.RoomID) {
				m_Messages.Add(Msg);
				lock (ChatlogRTB) {
					Unsafe_AddMessage(Msg);
				}
			}
		}

		private void Safe_m_ChatModule_OnNotification(CommunicationManager sender, ulong Identifier, long RoomID, ChatMessage Msg)
		{
			if (RoomID == m_AssociatedRoom.RoomID) {
				m_Messages.Add(Msg);
				lock (ChatlogRTB) {
					Unsafe_AddNotification(Msg);
				}
			}
		}

		/// <summary>
		/// Joins are queued through AddNode rather than added within this call.
		/// </summary>
		private void Safe_m_ChatModule_OnAnotherUserJoined(CommunicationManager sender, ulong Identifier, long RoomID, UserInfo User)
		{
			if (RoomID == m_AssociatedRoom.RoomID) {
				AddNode(User);
			}
		}

		/// <summary>
		/// Kicks and parts of other users are handled alike: the user's node is removed.
		/// </summary>
		private void Safe_m_ChatModule_OnAnotherUserKicked(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID)
		{
			if (RoomID == m_AssociatedRoom.RoomID) {
				RemoveNode(OnlineUserID);
			}
		}

		private void Safe_m_ChatModule_OnAnotherUserParted(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID)
		{
			if (RoomID == m_AssociatedRoom.RoomID) {
				RemoveNode(OnlineUserID);
			}
		}

		private void Safe_m_ChatModule_OnKicked(CommunicationManager sender, ulong Identifier, long RoomID)
		{
			// Only a kick from this room closes it, and the flag must be set before Close so the
			// Closing handler does not send a part.
			if (RoomID == m_AssociatedRoom.RoomID) {
				m_Kicked = true;
				this.Close();
			}
		}

		/// <summary>
		/// The attribute is added to the UserInfo held in the node's tag, so the icon can later be
		/// recomputed from that object.
		/// </summary>
		private void Safe_m_ChatModule_OnAnotherUserAttributeAdded(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val)
		{
			if (RoomID == m_AssociatedRoom.RoomID) {
				TreeNode tn = GetUserNode(OnlineUserID);
				((UserInfo)tn.Tag).AddAttribute(attr, val);

				switch (attr) {
					case UserData.UserAttribute.IsAdmin:
						// Image indices follow the image list: 0 plain user, 1 admin, 2 operator;
						// any other attribute leaves the icon as it is.
						tn.ImageIndex = 1;
						break;
					case UserData.UserAttribute.IsOperator:
						tn.ImageIndex = 2;
						break;
					default:
						break;
				}
				tn.SelectedImageIndex = tn.ImageIndex;
			}
		}

		private void Safe_m_ChatModule_OnAnotherUserAttributeRemoved(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val)
		{
			if (RoomID == m_AssociatedRoom.RoomID) {
				// Works on the same UserInfo object that GetUserNode matched by OnlineUserID.
				TreeNode tn = GetUserNode(OnlineUserID);
				((UserInfo)tn.Tag).RemoveAttribute(attr);

				// The icon shows the role the user still holds, admin before operator, as when the
				// node is made.
				tn.ImageIndex = ((UserInfo)tn.Tag).IsAttributeSet(UserData.UserAttribute.IsAdmin) ? 1 : ((UserInfo)tn.Tag).IsAttributeSet(UserData.UserAttribute.IsOperator) ? 2 : 0;
				tn.SelectedImageIndex = tn.ImageIndex;
			}
		}

		#endregion

		/// <summary>
		/// Called with the log lock held. The line reads as time, sender name in black, an optional
		/// red "[PM To &lt;user&gt;]", then " &gt; " and each part in its own colour. Without a
		/// sender or recipient it is "&lt;time&gt;  &gt; &lt;text&gt;". Each entry ends with CR LF.
		/// </summary>
		private void Unsafe_AddMessage(ChatMessage Msg)
		{
			ChatMessagePart[] Parts = Msg.Parts;

			AddText(Msg.CreationTime.ToString() + " ", Color.Blue);
			if (Msg.CreatingUser != null) {
				AddText(Msg.CreatingUser.Username, Color.Black);
			}
			if (Msg.DestinationUser != null) {
				AddText(" [PM To ", Color.Red);
				AddText(Msg.DestinationUser.Username, Color.Red);
				AddText("] ", Color.Red);
			}
			AddText(" > ", Color.Black);

			foreach (ChatMessagePart Part in Parts) {
				AddText(Part.Text, Part.Clr);
			}
			AddText("\r\n", Color.Black);
		}

		/// <summary>
		/// Like a message but without the sender, the recipient and the " &gt; " marker.
		/// </summary>
		private void Unsafe_AddNotification(ChatMessage Msg)
		{
			ChatMessagePart[] Parts = Msg.Parts;

			AddText(Msg.CreationTime.ToString() + " ", Color.Blue);

			foreach (ChatMessagePart Part in Parts) {
				AddText(Part.Text, Part.Clr);
			}
			AddText("\r\n", Color.Black);
		}

		/// <summary>
		/// The log is cleared and every stored entry is redrawn in the new font. The format is
		/// chosen by CreatingUser, not by which event delivered the entry: any entry with a null
		/// CreatingUser is redrawn as a notification.
		/// </summary>
		private void SetFontBtn_Click(object sender, EventArgs e)
		{
			FontDialog fd = new FontDialog();
			fd.Font = m_Font;
			if (fd.ShowDialog() == DialogResult.OK) {
				m_Font = fd.Font;
				ChatlogRTB.Font = fd.Font;

				lock (ChatlogRTB) {
					ChatlogRTB.Clear();
					foreach (ChatMessage Msg in m_Messages) {
						if (Msg.CreatingUser == null) {
							Unsafe_AddNotification(Msg);
						} else {
							Unsafe_AddMessage(Msg);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only messages composed afterwards use the new colour; text already in the log keeps its
		/// colours.
		/// </summary>
		private void SetColorBtn_Click(object sender, EventArgs e)
		{
			ColorDialog cd = new ColorDialog();
			cd.Color = m_SentColor;
			if (cd.ShowDialog() == DialogResult.OK) {
				m_SentColor = cd.Color;
			}
		}

		/// <summary>
		/// The dialog is prefilled with whatever is in the input box, which is left unchanged. The
		/// private message names the selected user as recipient and goes straight to the manager,
		/// not through OnMessage.
		/// </summary>
		private void UsersTV_DoubleClick(object sender, EventArgs e)
		{
			if (UsersTV.SelectedNode == null) {
				return;
			}
			if (UsersTV.SelectedNode.Tag is UserInfo) {
				using (QueryForm qf = new QueryForm("Private message to " + ((UserInfo)UsersTV.SelectedNode.Tag).Username, textBox1.Text)) {
					if (qf.ShowDialog() == DialogResult.OK) {
						ChatMessage Msg = new ChatMessage(null, (UserInfo)UsersTV.SelectedNode.Tag);
						Msg.AddPart(new ChatMessagePart(qf.Answer, m_SentColor));
						m_ChatModule.SendMessage(0, m_AssociatedRoom.Name, Msg);
					}
				}
			}
		}
		/// <summary>
		/// Draws the history passed to the constructor, choosing message or notification format by
		/// the same rule as the font rebuild.
		/// </summary>
		private void ChatRoomForm_Load(object sender, EventArgs e)
		{
			lock (ChatlogRTB) {
				foreach (ChatMessage Msg in m_Messages) {
					if (Msg.CreatingUser == null) {
						Unsafe_AddNotification(Msg);
					} else {
						Unsafe_AddMessage(Msg);
					}
				}
			}
		}

		#region Dataelements

		/// <summary>
		/// True between LinkEvents and UnlinkEvents.
		/// </summary>
		private bool m_linked;

		public delegate void MessageAction(ChatRoomForm sender, ChatMessage Msg);
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		private ChatRoomData m_AssociatedRoom;
		private CommunicationManager m_ChatModule;
		private System.Windows.Forms.RichTextBox ChatlogRTB;
		private System.Windows.Forms.ImageList imageList;

		/// <summary>
		/// Set only when this room kicks the user; it stops Closing from sending a part.
		/// </summary>
		private bool m_Kicked = false;
		private System.Windows.Forms.TreeView UsersTV;
		private System.Windows.Forms.Button SetColorBtn;
		private System.Windows.Forms.Button SetFontBtn;

		/// <summary>
		/// Colour given to each part composed in this window.
		/// </summary>
		private Color m_SentColor;
		private Font m_Font;

		/// <summary>
		/// Holds the initial history plus each message and notification for this room, in arrival
		/// order; lines typed here are not added directly.
		/// </summary>
		private System.Collections.ArrayList m_Messages = new System.Collections.ArrayList();

		#endregion

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;

		#endregion
	}
}
