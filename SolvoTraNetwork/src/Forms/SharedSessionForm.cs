/*
 * Shows one shared session as a window: a chat log, a sorted tree of the session's users with
 * their attributes as child nodes, and a panel of the local user's own status controls. Traffic
 * from the SharedSessionsManager arrives through the handlers wired in LinkEvents. Each handler
 * marshals to the UI thread with Invoke, drops events for other session IDs, and then updates the
 * tree, the subject box or the log. Local actions go the other way as this form's own events,
 * raised through protected helpers that m_ConveyEvents can mute while incoming attributes are
 * mirrored onto the controls. Every chat line is kept in m_Messages so the log can be redrawn, and
 * closing unlinks the manager and parts the session unless a kick caused the close.
 */
#pragma warning disable 0108
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.DisplayControls;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;

using System.Collections;

#endregion

namespace SolvoTra.Network.Forms
{
	public class SharedSessionForm : System.Windows.Forms.Form
	{

		#region Delegates

		/// <summary>
		/// Backing delegate for OnEmergencyStop. Like every backing field in this region, it is
		/// changed only inside accessors marked Synchronized, so adds and removes lock on this form
		/// instance, the same monitor AddAttribute takes with lock (this).
		/// </summary>
		private SharedSessionFormAction SharedSessionFormAction_Hnd;
		/// <summary>
		/// Raised by EmergencyStop, which ignores m_ConveyEvents, so the stop button always reaches
		/// subscribers.
		/// </summary>
		public event SharedSessionFormAction OnEmergencyStop
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				SharedSessionFormAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				SharedSessionFormAction_Hnd -= value;
			}
		}

		/// <summary>
		/// Backing delegate for OnTakeControls. TakeControls raises it without checking
		/// m_ConveyEvents.
		/// </summary>
		private SharedSessionFormAction TakeControlsAction_Hnd;
		public event SharedSessionFormAction OnTakeControls
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				TakeControlsAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				TakeControlsAction_Hnd -= value;
			}
		}

		/// <summary>
		/// Backing delegate for OnStateChanged, which carries the 0 to 100 value of StatusTrackBar
		/// cast to a byte.
		/// </summary>
		private StateAction StateAction_Hnd;
		public event StateAction OnStateChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				StateAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				StateAction_Hnd -= value;
			}
		}

		/// <summary>
		/// The TagAction events (edging, peaked, wired, cam) each pass a single bool telling
		/// whether the flag is now set or cleared.
		/// </summary>
		private TagAction EdgingAction_Hnd;
		public event TagAction OnEdging
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				EdgingAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				EdgingAction_Hnd -= value;
			}
		}

		private TagAction PeakedAction_Hnd;
		public event TagAction OnPeaked
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				PeakedAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				PeakedAction_Hnd -= value;
			}
		}

		private TagAction WiredAction_Hnd;
		public event TagAction OnWired
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				WiredAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				WiredAction_Hnd -= value;
			}
		}

		private TagAction CamAction_Hnd;
		public event TagAction OnCam
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				CamAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				CamAction_Hnd -= value;
			}
		}

		/// <summary>
		/// Backing delegate for OnHandOverControl. It receives the UserInfo stored in the Tag of
		/// the selected tree node.
		/// </summary>
		private UserInfoAction OnHandOverControlAction_Hnd;
		public event UserInfoAction OnHandOverControl
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				OnHandOverControlAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				OnHandOverControlAction_Hnd -= value;
			}
		}

		/// <summary>
		/// Backing delegate for OnKick. Like hand-over, it is reached only through the context menu
		/// that UserTreeCM_Opening builds while serving.
		/// </summary>
		private UserInfoAction OnKickAction_Hnd;
		public event UserInfoAction OnKick
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				OnKickAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				OnKickAction_Hnd -= value;
			}
		}

		/// <summary>
		/// Backing delegate for OnMessage. MessageTB_TextChanged raises it for public chat, while
		/// private messages go straight to the manager and bypass it.
		/// </summary>
		private MessageAction MessageAction_Hnd;
		public event MessageAction OnMessage
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				MessageAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				MessageAction_Hnd -= value;
			}
		}

		private RateAction RateAction_Hnd;
		public event RateAction OnRate
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				RateAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				RateAction_Hnd -= value;
			}
		}

		private SubjectAction SubjectAction_Hnd;
		public event SubjectAction OnSubject
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				SubjectAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				SubjectAction_Hnd -= value;
			}
		}

		/// <summary>
		/// Backing delegate for OnDeviceChanged. Device_CheckedChanged raises it once per switch,
		/// for the newly checked radio button.
		/// </summary>
		private StimDevicesAction StimDevicesAction_Hnd;
		public event StimDevicesAction OnDeviceChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				StimDevicesAction_Hnd += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				StimDevicesAction_Hnd -= value;
			}
		}

		/// <summary>
		/// HandOverControl, Kick, EmergencyStop and TakeControls do not test m_ConveyEvents. Each
		/// of them answers a direct user click and never runs while attributes are being mirrored.
		/// </summary>
		protected void HandOverControl(UserInfo User)
		{
			if (OnHandOverControlAction_Hnd != null) OnHandOverControlAction_Hnd(
			   this,
			  User
			 );
		}

		protected void Kick(UserInfo User)
		{
			if (OnKickAction_Hnd != null) OnKickAction_Hnd(
			   this,
			   User
			);
		}
		/// <summary>
		/// Set to false only for the span in AddAttribute where the local user's checkboxes and
		/// radio buttons are set from incoming attributes. Their CheckedChanged handlers then call
		/// the helpers below, which return early, so an attribute received from the network is not
		/// raised back out as a fresh local change.
		/// </summary>
		bool m_ConveyEvents = true;

		protected void Peaked(bool IsSet)
		{

			if (!m_ConveyEvents) return;

			if (PeakedAction_Hnd != null) PeakedAction_Hnd(this, IsSet);
		}


		protected void EmergencyStop()
		{
			if (SharedSessionFormAction_Hnd != null) SharedSessionFormAction_Hnd(this);
		}

		/// <summary>
		/// Status is the StatusTrackBar value, 0 to 100, or 0 from ClearStatusBtn_Click.
		/// </summary>
		protected void StateChanged(byte Status)
		{
			if (!m_ConveyEvents) return;

			if (StateAction_Hnd != null) StateAction_Hnd(this, Status);
		}

		protected void Edging(bool state)
		{
			if (!m_ConveyEvents) return;

			if (EdgingAction_Hnd != null) EdgingAction_Hnd(this, state);
		}

		protected void Wired(bool state)
		{
			if (!m_ConveyEvents) return;

			if (WiredAction_Hnd != null) WiredAction_Hnd(this, state);
		}

		protected void Cam(bool state)
		{
			if (!m_ConveyEvents) return;

			if (CamAction_Hnd != null) CamAction_Hnd(this, state);
		}

		protected void DeviceChanged(StimDevices Dev)
		{
			if (!m_ConveyEvents) return;

			if (StimDevicesAction_Hnd != null) StimDevicesAction_Hnd(this, Dev);
		}

		/// <summary>
		/// TrackRate comes from RateTB, whose range is -10 (its Minimum) to 10 (the TrackBar
		/// default Maximum).
		/// </summary>
		protected void Rate(int TrackRate)
		{
			if (!m_ConveyEvents) return;

			if (RateAction_Hnd != null) RateAction_Hnd(this, TrackRate);
		}


		protected void Message(ChatMessage Msg)
		{
			if (!m_ConveyEvents) return;

			if (MessageAction_Hnd != null) MessageAction_Hnd(this, Msg);
		}

		/// <summary>
		/// Raised both from the subject context menu and from a double-click on the subject box.
		/// Only the double-click path skips an unchanged answer.
		/// </summary>
		protected void Subject(string Subject)
		{
			if (!m_ConveyEvents) return;

			if (SubjectAction_Hnd != null) SubjectAction_Hnd(this, Subject);
		}

		protected void TakeControls()
		{
			if (TakeControlsAction_Hnd != null) TakeControlsAction_Hnd(this);
		}



		/// <summary>
		/// Every delegate passes the form as sender, so a listener that serves several sessions can
		/// tell them apart through SharedSessionID.
		/// </summary>
		public delegate void SharedSessionFormAction(SharedSessionForm sender);
		public delegate void TagAction(SharedSessionForm sender, bool IsSet);
		public delegate void MessageAction(SharedSessionForm sender, ChatMessage Msg);
		public delegate void StateAction(SharedSessionForm sender, byte State);
		public delegate void UserInfoAction(SharedSessionForm sender, UserInfo User);
		public delegate void RateAction(SharedSessionForm sender, int TrackRate);
		public delegate void SubjectAction(SharedSessionForm sender, string Subject);
		/// <summary>
		/// Maps one to one onto the three radio buttons in the Device group box. See
		/// Device_CheckedChanged.
		/// </summary>
		public enum StimDevices
		{
			ET312,
			StereoStim,
			Other
		}
		public delegate void StimDevicesAction(SharedSessionForm sender, StimDevices Dev);

		#endregion

		/// <summary>
		/// Both properties read through m_AssociatedSession. Its Subject is overwritten when the
		/// manager reports a subject change.
		/// </summary>
		public long SharedSessionID => m_AssociatedSession.SharedSessionID;

		public SharedSessionData AssociatedSession => m_AssociatedSession;


		/// <summary>
		/// True between LinkEvents and UnlinkEvents. Dispose reads it so that a form already
		/// unlinked in Closing does not unsubscribe a second time.
		/// </summary>
		private bool m_linked;

		private SolvoTra.DisplayControls.RoundedPanel roundedPanel1;
		private System.Windows.Forms.TreeView UsersTV;
		private System.Windows.Forms.TextBox MessageTB;
		private System.Windows.Forms.RichTextBox ChatlogRTB;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private SolvoTra.Protocol.SharedSessionData m_AssociatedSession;
		private SolvoTra.Network.Modules.SharedSessionsManager m_SharedSessionModule;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TrackBar StatusTrackBar;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox EdgingCB;
		private System.Windows.Forms.Button PeakedBtn;

		/// <summary>
		/// Set only by a kick from this session, just before Close. SharedSessionForm_Closing then
		/// skips Part.
		/// </summary>
		private bool m_Kicked = false;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Button ClearStatusBtn;
		private System.Windows.Forms.Button EmergencyStopBtn;
		private System.Windows.Forms.Button SetColorBtn;
		private System.Windows.Forms.Button SetFontBtn;
		/// <summary>
		/// Colour given to the text the local user sends, both public and private. The Set Color
		/// button changes it.
		/// </summary>
		private Color m_SentColor = Color.Black;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Font of the chat log. The constructor takes it as given, and SetFontBtn_Click replaces
		/// it.
		/// </summary>
		private System.Drawing.Font m_Font;
		private System.Windows.Forms.Button RateTrackBtn;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TrackBar RateTB;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox SubjectTB;
		private System.Windows.Forms.CheckBox WiredCB;
		/// <summary>
		/// Every message and notification shown in the log, in arrival order: first the snapshot
		/// handed to the constructor, then whatever OnMessage and OnNotification add. Load and a
		/// font change redraw the log from it, and GetChatLog returns it.
		/// </summary>
		System.Collections.ArrayList m_Messages = new System.Collections.ArrayList();
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton OtherRB;
		private System.Windows.Forms.RadioButton StereoStimRB;
		private System.Windows.Forms.RadioButton ET312RB;
		private System.Windows.Forms.CheckBox CamCB;
		private System.Windows.Forms.ContextMenuStrip SubjectCM;
		private System.Windows.Forms.ContextMenuStrip UserTreeCM;

		/// <summary>
		/// p_Users and p_Msgs are the session's state at the moment the window opens. Nodes are
		/// added directly, with no Invoke, because this runs on the creating thread before the
		/// handle exists. Live manager events are linked only after that snapshot is in place.
		/// </summary>
		public SharedSessionForm(SharedSessionData p_AssociatedSession, SharedSessionsManager p_SharedSessionModule, System.Drawing.Font p_Font, System.Drawing.Color p_TextColor, System.Collections.ArrayList p_Users, ChatMessage[] p_Msgs)
		{
			m_linked = false;
			m_Font = p_Font;
			m_SentColor = p_TextColor;
			m_SharedSessionModule = p_SharedSessionModule;
			m_AssociatedSession = p_AssociatedSession;

			InitializeComponent();

			ChatlogRTB.Font = p_Font;
			SubjectTB.Text = p_AssociatedSession.Subject;

			// Clears whatever the designer left before the snapshot is loaded. UnsafeAddNode also
			// moves StatusTrackBar to the local user's state when that user appears in p_Users.
			UsersTV.Nodes.Clear();
			foreach (UserInfo User in p_Users)
			{
				UnsafeAddNode(User);
			}

			// The messages are only stored here. They are drawn into ChatlogRTB in
			// SharedSessionForm_Load.
			m_Messages.AddRange(p_Msgs);

			LinkEvents();
			Text = "Session - " + m_AssociatedSession.Name;
		}

		/// <summary>
		/// Each subscription names an instance method, so UnlinkEvents can detach it by building an
		/// equal delegate.
		/// </summary>
		private void LinkEvents()
		{
			m_linked = true;

			m_SharedSessionModule.OnAnotherUserJoined += new SharedSessionsManager.SharedSessionModuleUserInfoAction(m_SharedSessionModule_OnAnotherUserJoined);
			m_SharedSessionModule.OnAnotherUserKicked += new SharedSessionsManager.SharedSessionModuleUserAction(m_SharedSessionModule_OnAnotherUserKicked);
			m_SharedSessionModule.OnAnotherUserParted += new SharedSessionsManager.SharedSessionModuleUserAction(m_SharedSessionModule_OnAnotherUserParted);
			m_SharedSessionModule.OnMessage += new SharedSessionsManager.SharedSessionModuleMessageAction(m_SharedSessionModule_OnMessage);
			m_SharedSessionModule.OnNotification += new SharedSessionsManager.SharedSessionModuleNotificationAction(m_SharedSessionModule_OnNotification);
			m_SharedSessionModule.OnKicked += new SharedSessionsManager.SharedSessionModuleSessionAction(m_SharedSessionModule_OnKicked);
			m_SharedSessionModule.OnAnotherUserAttributeAdded += new SharedSessionsManager.SharedSessionModuleAttributeAction(m_SharedSessionModule_OnAnotherUserAttributeAdded);
			m_SharedSessionModule.OnAnotherUserAttributeRemoved += new SharedSessionsManager.SharedSessionModuleAttributeAction(m_SharedSessionModule_OnAnotherUserAttributeRemoved);
			m_SharedSessionModule.OnAnotherUserStateChanged += new SharedSessionsManager.SharedSessionModuleStateAction(m_SharedSessionModule_OnAnotherUserStateChanged);
			m_SharedSessionModule.OnSubjectChanged += new SharedSessionsManager.SharedSessionModuleSubjectAction(m_SharedSessionModule_OnSubjectChanged);
		}

		/// <summary>
		/// Called from Closing and, if still linked, from Dispose. The flag is cleared first, which
		/// keeps Dispose from running the removals again.
		/// </summary>
		private void UnlinkEvents()
		{
			m_linked = false;

			m_SharedSessionModule.OnAnotherUserJoined -= new SharedSessionsManager.SharedSessionModuleUserInfoAction(m_SharedSessionModule_OnAnotherUserJoined);
			m_SharedSessionModule.OnAnotherUserKicked -= new SharedSessionsManager.SharedSessionModuleUserAction(m_SharedSessionModule_OnAnotherUserKicked);
			m_SharedSessionModule.OnAnotherUserParted -= new SharedSessionsManager.SharedSessionModuleUserAction(m_SharedSessionModule_OnAnotherUserParted);
			m_SharedSessionModule.OnMessage -= new SharedSessionsManager.SharedSessionModuleMessageAction(m_SharedSessionModule_OnMessage);
			m_SharedSessionModule.OnNotification -= new SharedSessionsManager.SharedSessionModuleNotificationAction(m_SharedSessionModule_OnNotification);
			m_SharedSessionModule.OnKicked -= new SharedSessionsManager.SharedSessionModuleSessionAction(m_SharedSessionModule_OnKicked);
			m_SharedSessionModule.OnAnotherUserAttributeAdded -= new SharedSessionsManager.SharedSessionModuleAttributeAction(m_SharedSessionModule_OnAnotherUserAttributeAdded);
			m_SharedSessionModule.OnAnotherUserAttributeRemoved -= new SharedSessionsManager.SharedSessionModuleAttributeAction(m_SharedSessionModule_OnAnotherUserAttributeRemoved);
			m_SharedSessionModule.OnAnotherUserStateChanged -= new SharedSessionsManager.SharedSessionModuleStateAction(m_SharedSessionModule_OnAnotherUserStateChanged);
			m_SharedSessionModule.OnSubjectChanged -= new SharedSessionsManager.SharedSessionModuleSubjectAction(m_SharedSessionModule_OnSubjectChanged);
		}

		/// <summary>
		/// Appends text to the end of the log in its own colour: appended, then coloured (under Mono,
		/// SelectedText at the end throws when the line wraps while the log holds the focus). An
		/// empty string is ignored.
		/// </summary>
		private void AddText(string Text, System.Drawing.Color TextColor)
		{
			if (Text == "") return;
			// Worked case: if the log holds 10 characters and Text is "abc", the append makes it
			// 13, characters 10 to 13 are selected and coloured, and the caret is left at 13 with
			// nothing selected.
			int start = ChatlogRTB.TextLength;
			ChatlogRTB.AppendText(Text);
			ChatlogRTB.Select(start, ChatlogRTB.TextLength - start);
			ChatlogRTB.SelectionColor = TextColor;
			ChatlogRTB.Select(ChatlogRTB.TextLength, 0);
		}

		/// <summary>
		/// Searches only the top-level nodes, which are the users. Attribute children carry a
		/// UserInfo.UserAttribute tag and never match. It returns null when the ID is absent.
		/// </summary>
		private TreeNode GetSessionUserNode(ulong OnlineUserID)
		{
			foreach (TreeNode Node in UsersTV.Nodes)
			{
				if (Node.Tag is UserInfo && ((UserInfo)Node.Tag).OnlineUserID == OnlineUserID)
				{
					return Node;
				}
			}

			return null;
		}

		/// <summary>
		/// Walks down from root along the child whose ContainsFocus is true until it reaches the
		/// control that itself has focus. It returns null when root is null or holds no focus.
		/// </summary>
		private System.Windows.Forms.Control GetFocused(System.Windows.Forms.Control root)
		{
			if (root == null || (!root.ContainsFocus)) return null;

			foreach (System.Windows.Forms.Control ctrl in root.Controls)
			{
				if (ctrl.ContainsFocus)
				{
					if (ctrl.Focused)
					{
						return ctrl;
					}
					else
					{
						// Only the first child containing focus is followed, since at most one
						// branch can hold it.
						return GetFocused(ctrl);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// AddNode marshals UnsafeAddNode onto the UI thread with a blocking Invoke, so the node
		/// exists by the time AddNode returns.
		/// </summary>
		private delegate void SafeAddNodeDlg(UserInfo User);
		private void AddNode(UserInfo User)
		{
			Invoke(new SafeAddNodeDlg(UnsafeAddNode), User);
		}

		/// <summary>
		/// The node's label is "name(state)". For a user u1 at state 40 it reads "u1(40)", the same
		/// form that the state-changed handler rebuilds.
		/// </summary>
		private void UnsafeAddNode(UserInfo User)
		{
			System.Windows.Forms.TreeNode newNode = new System.Windows.Forms.TreeNode();
			newNode.Tag = User;
			newNode.Text = User.Username + "(" + User.State + ")";

			// For the local user this moves StatusTrackBar to the stored state. The value must lie
			// within the bar's 0 to 100 range, or TrackBar rejects it with
			// ArgumentOutOfRangeException.
			if (m_SharedSessionModule.IsMe(User.OnlineUserID))
			{
				StatusTrackBar.Value = User.State;
			}

			// StimServer takes precedence over StimClient for the icon. Image 0 is the plain
			// user icon.
			if (User.IsAttributeSet(UserData.UserAttribute.StimServer))
			{
				newNode.ImageIndex = 1;
			}
			else if (User.IsAttributeSet(UserData.UserAttribute.StimClient))
			{
				newNode.ImageIndex = 2;
			}
			else
			{
				newNode.ImageIndex = 0;
			}
			// Kept equal to ImageIndex so the icon does not change when the node is selected.
			newNode.SelectedImageIndex = newNode.ImageIndex;

			// The node is added before its attributes, because AddAttribute reads node.Tag and
			// adds children to it.
			UsersTV.Nodes.Add(newNode);

			foreach (UserInfo.UserAttribute Attr in User.Attributes)
			{
				AddAttribute(newNode, Attr);
			}
		}

		/// <summary>
		/// A user not listed (a kick told after the part, or a part for a user whose join came
		/// before this window was made) leaves the list as it is.
		/// </summary>
		private void RemoveNode(ulong OnlineUserID)
		{
			TreeNode NodeToRemove = GetSessionUserNode(OnlineUserID);
			if (NodeToRemove != null)
			{
				UsersTV.Nodes.Remove(NodeToRemove);
			}
		}

		/// <summary>
		/// Same top-level search as GetSessionUserNode. The attribute and state handlers look users
		/// up through this one.
		/// </summary>
		private TreeNode GetUserNode(ulong OnlineUserID)
		{
			foreach (TreeNode Node in UsersTV.Nodes)
			{
				if (Node.Tag is UserInfo && ((UserInfo)Node.Tag).OnlineUserID == OnlineUserID)
				{
					return Node;
				}
			}

			return null;
		}

		private bool AttributeExists(TreeNode node, UserInfo.UserAttribute attr)
		{
			return (GetAttributeNode(node, attr) != null);
		}

		/// <summary>
		/// Matches only children whose Tag is a UserInfo.UserAttribute equal to attr. It returns
		/// null when the user has no such child.
		/// </summary>
		private TreeNode GetAttributeNode(TreeNode node, UserInfo.UserAttribute attr)
		{
			foreach (TreeNode ChildNode in node.Nodes)
			{
				if (ChildNode.Tag is UserInfo.UserAttribute && ((UserInfo.UserAttribute)ChildNode.Tag) == attr)
				{
					return ChildNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Adds at most one child per attribute, since a duplicate returns at the top. When the
		/// node belongs to the local user, it also checks the matching checkbox or radio button.
		/// </summary>
		private void AddAttribute(TreeNode node, UserInfo.UserAttribute attr)
		{
			if (AttributeExists(node, attr))
			{
				return;
			}

			// Shares the monitor that the Synchronized event accessors use.
			lock (this)
			{
				// Muted before any control is checked, so the CheckedChanged handlers fired by the
				// assignments below return without raising OnEdging, OnWired, OnCam or
				// OnDeviceChanged.
				m_ConveyEvents = false;
				System.Windows.Forms.TreeNode newChild = new System.Windows.Forms.TreeNode();
				newChild.Tag = attr;

				switch (attr)
				{
					case UserInfo.UserAttribute.OtherDevice:
						newChild.Text = "Other Device";
						if (m_SharedSessionModule.IsMe(((UserInfo)node.Tag).OnlineUserID))
						{
							OtherRB.Checked = true;
						}
						break;
					case UserInfo.UserAttribute.ET312Device:
						newChild.Text = "ET312";
						if (m_SharedSessionModule.IsMe(((UserInfo)node.Tag).OnlineUserID))
						{
							ET312RB.Checked = true;
						}
						break;
					case UserInfo.UserAttribute.StereoStimDevice:
						newChild.Text = "StereoStim";
						if (m_SharedSessionModule.IsMe(((UserInfo)node.Tag).OnlineUserID))
						{
							StereoStimRB.Checked = true;
						}
						break;
					case UserInfo.UserAttribute.Cam:
						newChild.Text = "On Cam";
						if (m_SharedSessionModule.IsMe(((UserInfo)node.Tag).OnlineUserID))
						{
							CamCB.Checked = true;
						}
						break;
					case UserInfo.UserAttribute.Edging:
						newChild.Text = attr.ToString();
						if (m_SharedSessionModule.IsMe(((UserInfo)node.Tag).OnlineUserID))
						{
							EdgingCB.Checked = true;
						}
						break;
					case UserInfo.UserAttribute.Wired:
						newChild.Text = attr.ToString();
						if (m_SharedSessionModule.IsMe(((UserInfo)node.Tag).OnlineUserID))
						{
							WiredCB.Checked = true;
						}
						break;
					// Peaked has a child node but no local control to mirror; the Peaked button is
					// a one-shot action.
					case UserInfo.UserAttribute.Peaked:
						newChild.Text = attr.ToString();
						break;
					// Attributes with no label here, StimServer and StimClient among them, add no
					// child. m_ConveyEvents is restored before the early return so the form keeps
					// raising events.
					default:
						m_ConveyEvents = true;
						return;
				}
				m_ConveyEvents = true;

				// ImageIndex and SelectedImageIndex are set to the same image for every attribute
				// child.
				newChild.SelectedImageIndex = newChild.ImageIndex = 4;
				node.Nodes.Add(newChild);
				// Expands every user so that new attribute children are seen at once.
				UsersTV.ExpandAll();
			}
		}

		/// <summary>
		/// Removes only the tree child. The local user's checkboxes and radio buttons keep their
		/// current state.
		/// </summary>
		private void RemoveAttribute(TreeNode node, UserInfo.UserAttribute attr)
		{
			TreeNode NodeToRemove = GetAttributeNode(node, attr);
			if (NodeToRemove != null)
			{
				NodeToRemove.Remove();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// After a normal close, Closing has already unlinked and m_linked is false. This
				// branch covers a form disposed without passing through Closing.
				if (m_linked)
				{
					UnlinkEvents();
				}

				// The handle is gone once the window has closed, so Created is not asked here.
				if (components != null)
				{
					components.Dispose();
				}

			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The image list keys fix the icon indexes the code uses: 0 plain user, 1
		/// StimServer, 2 StimUser, 3 Unknown. StatusTrackBar runs 0 to 100 and RateTB -10 to 10.
		/// UsersTV is Sorted, so users appear alphabetically by label, and both context menus are
		/// rebuilt in their Opening handlers.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedSessionForm));
			imageList = new System.Windows.Forms.ImageList(components);
			roundedPanel1 = new SolvoTra.DisplayControls.RoundedPanel();
			label7 = new System.Windows.Forms.Label();
			SubjectTB = new System.Windows.Forms.TextBox();
			SetColorBtn = new System.Windows.Forms.Button();
			SetFontBtn = new System.Windows.Forms.Button();
			groupBox1 = new System.Windows.Forms.GroupBox();
			WiredCB = new System.Windows.Forms.CheckBox();
			groupBox2 = new System.Windows.Forms.GroupBox();
			OtherRB = new System.Windows.Forms.RadioButton();
			StereoStimRB = new System.Windows.Forms.RadioButton();
			ET312RB = new System.Windows.Forms.RadioButton();
			label6 = new System.Windows.Forms.Label();
			label5 = new System.Windows.Forms.Label();
			RateTrackBtn = new System.Windows.Forms.Button();
			label4 = new System.Windows.Forms.Label();
			RateTB = new System.Windows.Forms.TrackBar();
			ClearStatusBtn = new System.Windows.Forms.Button();
			PeakedBtn = new System.Windows.Forms.Button();
			label3 = new System.Windows.Forms.Label();
			EmergencyStopBtn = new System.Windows.Forms.Button();
			CamCB = new System.Windows.Forms.CheckBox();
			EdgingCB = new System.Windows.Forms.CheckBox();
			StatusTrackBar = new System.Windows.Forms.TrackBar();
			UsersTV = new System.Windows.Forms.TreeView();
			MessageTB = new System.Windows.Forms.TextBox();
			ChatlogRTB = new System.Windows.Forms.RichTextBox();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			UserTreeCM = new System.Windows.Forms.ContextMenuStrip(components);
			SubjectCM = new System.Windows.Forms.ContextMenuStrip(components);
			roundedPanel1.SuspendLayout();
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(RateTB)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(StatusTrackBar)).BeginInit();
			SuspendLayout();
			// 
			// imageList
			// 
			imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			imageList.TransparentColor = System.Drawing.Color.Transparent;
			imageList.Images.SetKeyName(0, "User.ico");
			imageList.Images.SetKeyName(1, "StimServer.ico");
			imageList.Images.SetKeyName(2, "StimUser.ico");
			imageList.Images.SetKeyName(3, "Unknown.ico");
			// 
			// roundedPanel1
			// 
			roundedPanel1.Controls.Add(label7);
			roundedPanel1.Controls.Add(SubjectTB);
			roundedPanel1.Controls.Add(SetColorBtn);
			roundedPanel1.Controls.Add(SetFontBtn);
			roundedPanel1.Controls.Add(groupBox1);
			roundedPanel1.Controls.Add(UsersTV);
			roundedPanel1.Controls.Add(MessageTB);
			roundedPanel1.Controls.Add(ChatlogRTB);
			roundedPanel1.Controls.Add(label1);
			roundedPanel1.Controls.Add(label2);
			roundedPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			roundedPanel1.Location = new System.Drawing.Point(1, 1);
			roundedPanel1.Name = "roundedPanel1";
			roundedPanel1.PanelColor1 = System.Drawing.Color.DodgerBlue;
			roundedPanel1.PanelColor2 = System.Drawing.Color.SkyBlue;
			roundedPanel1.Radius = 15;
			roundedPanel1.Size = new System.Drawing.Size(740, 404);
			roundedPanel1.TabIndex = 1;
			// 
			// label7
			// 
			label7.BackColor = System.Drawing.Color.Transparent;
			label7.Location = new System.Drawing.Point(4, 4);
			label7.Name = "label7";
			label7.Size = new System.Drawing.Size(100, 12);
			label7.TabIndex = 11;
			label7.Text = "Subject:";
			// 
			// SubjectTB
			// 
			SubjectTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			SubjectTB.ContextMenuStrip = SubjectCM;
			SubjectTB.Location = new System.Drawing.Point(7, 19);
			SubjectTB.Multiline = true;
			SubjectTB.Name = "SubjectTB";
			SubjectTB.ReadOnly = true;
			SubjectTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			SubjectTB.Size = new System.Drawing.Size(492, 43);
			SubjectTB.TabIndex = 10;
			SubjectTB.DoubleClick += new System.EventHandler(SubjectTB_DoubleClick);
			// 
			// SetColorBtn
			// 
			SetColorBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			SetColorBtn.Location = new System.Drawing.Point(415, 372);
			SetColorBtn.Name = "SetColorBtn";
			SetColorBtn.Size = new System.Drawing.Size(84, 24);
			SetColorBtn.TabIndex = 9;
			SetColorBtn.Text = "Set Color";
			SetColorBtn.UseVisualStyleBackColor = true;
			SetColorBtn.Click += new System.EventHandler(SetColorBtn_Click);
			// 
			// SetFontBtn
			// 
			SetFontBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			SetFontBtn.Location = new System.Drawing.Point(323, 372);
			SetFontBtn.Name = "SetFontBtn";
			SetFontBtn.Size = new System.Drawing.Size(84, 24);
			SetFontBtn.TabIndex = 8;
			SetFontBtn.Text = "Set Font";
			SetFontBtn.UseVisualStyleBackColor = true;
			SetFontBtn.Click += new System.EventHandler(SetFontBtn_Click);
			// 
			// groupBox1
			// 
			groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Right)));
			groupBox1.BackColor = System.Drawing.Color.Transparent;
			groupBox1.Controls.Add(WiredCB);
			groupBox1.Controls.Add(groupBox2);
			groupBox1.Controls.Add(label6);
			groupBox1.Controls.Add(label5);
			groupBox1.Controls.Add(RateTrackBtn);
			groupBox1.Controls.Add(label4);
			groupBox1.Controls.Add(RateTB);
			groupBox1.Controls.Add(ClearStatusBtn);
			groupBox1.Controls.Add(PeakedBtn);
			groupBox1.Controls.Add(label3);
			groupBox1.Controls.Add(EmergencyStopBtn);
			groupBox1.Controls.Add(CamCB);
			groupBox1.Controls.Add(EdgingCB);
			groupBox1.Controls.Add(StatusTrackBar);
			groupBox1.Location = new System.Drawing.Point(505, 8);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(231, 388);
			groupBox1.TabIndex = 6;
			groupBox1.TabStop = false;
			groupBox1.Text = "My Status";
			// 
			// WiredCB
			// 
			WiredCB.AutoSize = true;
			WiredCB.Location = new System.Drawing.Point(8, 32);
			WiredCB.Name = "WiredCB";
			WiredCB.Size = new System.Drawing.Size(54, 17);
			WiredCB.TabIndex = 13;
			WiredCB.Text = "Wired";
			WiredCB.UseVisualStyleBackColor = true;
			WiredCB.CheckedChanged += new System.EventHandler(WiredCB_CheckedChanged);
			// 
			// groupBox2
			// 
			groupBox2.Controls.Add(OtherRB);
			groupBox2.Controls.Add(StereoStimRB);
			groupBox2.Controls.Add(ET312RB);
			groupBox2.Location = new System.Drawing.Point(123, 11);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new System.Drawing.Size(102, 92);
			groupBox2.TabIndex = 14;
			groupBox2.TabStop = false;
			groupBox2.Text = "Device";
			// 
			// OtherRB
			// 
			OtherRB.AutoSize = true;
			OtherRB.Location = new System.Drawing.Point(11, 66);
			OtherRB.Name = "OtherRB";
			OtherRB.Size = new System.Drawing.Size(51, 17);
			OtherRB.TabIndex = 1;
			OtherRB.Text = "Other";
			OtherRB.UseVisualStyleBackColor = true;
			OtherRB.CheckedChanged += new System.EventHandler(Device_CheckedChanged);
			// 
			// StereoStimRB
			// 
			StereoStimRB.AutoSize = true;
			StereoStimRB.Location = new System.Drawing.Point(11, 43);
			StereoStimRB.Name = "StereoStimRB";
			StereoStimRB.Size = new System.Drawing.Size(79, 17);
			StereoStimRB.TabIndex = 1;
			StereoStimRB.Text = "Stereo Stim";
			StereoStimRB.UseVisualStyleBackColor = true;
			StereoStimRB.CheckedChanged += new System.EventHandler(Device_CheckedChanged);
			// 
			// ET312RB
			// 
			ET312RB.AutoSize = true;
			ET312RB.Location = new System.Drawing.Point(11, 20);
			ET312RB.Name = "ET312RB";
			ET312RB.Size = new System.Drawing.Size(57, 17);
			ET312RB.TabIndex = 0;
			ET312RB.Text = "ET312";
			ET312RB.UseVisualStyleBackColor = true;
			ET312RB.CheckedChanged += new System.EventHandler(Device_CheckedChanged);
			// 
			// label6
			// 
			label6.AutoSize = true;
			label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			label6.ForeColor = System.Drawing.Color.Tomato;
			label6.Location = new System.Drawing.Point(190, 305);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(37, 13);
			label6.TabIndex = 12;
			label6.Text = "Good";
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			label5.ForeColor = System.Drawing.Color.Tomato;
			label5.Location = new System.Drawing.Point(8, 305);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(29, 13);
			label5.TabIndex = 11;
			label5.Text = "Bad";
			// 
			// RateTrackBtn
			// 
			RateTrackBtn.Location = new System.Drawing.Point(78, 305);
			RateTrackBtn.Name = "RateTrackBtn";
			RateTrackBtn.Size = new System.Drawing.Size(75, 23);
			RateTrackBtn.TabIndex = 10;
			RateTrackBtn.Text = "Rate Track";
			RateTrackBtn.UseVisualStyleBackColor = true;
			RateTrackBtn.Click += new System.EventHandler(RateTrackBtn_Click);
			// 
			// label4
			// 
			label4.BackColor = System.Drawing.Color.Transparent;
			label4.Location = new System.Drawing.Point(8, 235);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(100, 16);
			label4.TabIndex = 9;
			label4.Text = "Track Rating:";
			// 
			// RateTB
			// 
			RateTB.Location = new System.Drawing.Point(8, 254);
			RateTB.Minimum = -10;
			RateTB.Name = "RateTB";
			RateTB.Size = new System.Drawing.Size(216, 45);
			RateTB.TabIndex = 8;
			// 
			// ClearStatusBtn
			// 
			ClearStatusBtn.Location = new System.Drawing.Point(175, 109);
			ClearStatusBtn.Name = "ClearStatusBtn";
			ClearStatusBtn.Size = new System.Drawing.Size(48, 32);
			ClearStatusBtn.TabIndex = 7;
			ClearStatusBtn.Text = "Clear status";
			ClearStatusBtn.Click += new System.EventHandler(ClearStatusBtn_Click);
			// 
			// PeakedBtn
			// 
			PeakedBtn.Location = new System.Drawing.Point(8, 109);
			PeakedBtn.Name = "PeakedBtn";
			PeakedBtn.Size = new System.Drawing.Size(162, 32);
			PeakedBtn.TabIndex = 6;
			PeakedBtn.Text = "Peaked";
			PeakedBtn.Click += new System.EventHandler(PeakedBtn_Click);
			// 
			// label3
			// 
			label3.BackColor = System.Drawing.Color.Transparent;
			label3.Location = new System.Drawing.Point(8, 147);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(100, 16);
			label3.TabIndex = 5;
			label3.Text = "Arouse O Metter:";
			// 
			// EmergencyStopBtn
			// 
			EmergencyStopBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			EmergencyStopBtn.Location = new System.Drawing.Point(8, 340);
			EmergencyStopBtn.Name = "EmergencyStopBtn";
			EmergencyStopBtn.Size = new System.Drawing.Size(215, 40);
			EmergencyStopBtn.TabIndex = 2;
			EmergencyStopBtn.Text = "Emergency Stop";
			EmergencyStopBtn.Click += new System.EventHandler(EmergencyStopBtn_Click);
			// 
			// CamCB
			// 
			CamCB.Location = new System.Drawing.Point(8, 55);
			CamCB.Name = "CamCB";
			CamCB.Size = new System.Drawing.Size(66, 16);
			CamCB.TabIndex = 1;
			CamCB.Text = "On Cam";
			CamCB.CheckedChanged += new System.EventHandler(CamCB_CheckedChanged);
			// 
			// EdgingCB
			// 
			EdgingCB.Location = new System.Drawing.Point(9, 78);
			EdgingCB.Name = "EdgingCB";
			EdgingCB.Size = new System.Drawing.Size(66, 16);
			EdgingCB.TabIndex = 1;
			EdgingCB.Text = "Edging ";
			EdgingCB.CheckedChanged += new System.EventHandler(EdgingCB_CheckedChanged);
			// 
			// StatusTrackBar
			// 
			StatusTrackBar.Location = new System.Drawing.Point(8, 171);
			StatusTrackBar.Maximum = 100;
			StatusTrackBar.Name = "StatusTrackBar";
			StatusTrackBar.Size = new System.Drawing.Size(216, 45);
			StatusTrackBar.TabIndex = 0;
			StatusTrackBar.MouseUp += new System.Windows.Forms.MouseEventHandler(StatusTrackBar_MouseUp);
			// 
			// UsersTV
			// 
			UsersTV.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Right)));
			UsersTV.ContextMenuStrip = UserTreeCM;
			UsersTV.ImageIndex = 0;
			UsersTV.ImageList = imageList;
			UsersTV.Location = new System.Drawing.Point(323, 82);
			UsersTV.Name = "UsersTV";
			UsersTV.SelectedImageIndex = 0;
			UsersTV.ShowRootLines = false;
			UsersTV.Size = new System.Drawing.Size(176, 284);
			UsersTV.Sorted = true;
			UsersTV.TabIndex = 5;
			UsersTV.DoubleClick += new System.EventHandler(UsersTV_DoubleClick);
			UsersTV.MouseDown += new System.Windows.Forms.MouseEventHandler(UsersTV_MouseDown);
			// 
			// MessageTB
			// 
			MessageTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			MessageTB.Location = new System.Drawing.Point(7, 372);
			MessageTB.Multiline = true;
			MessageTB.Name = "MessageTB";
			MessageTB.Size = new System.Drawing.Size(307, 24);
			MessageTB.TabIndex = 2;
			MessageTB.TextChanged += new System.EventHandler(MessageTB_TextChanged);
			// 
			// ChatlogRTB
			// 
			ChatlogRTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			ChatlogRTB.Location = new System.Drawing.Point(7, 82);
			ChatlogRTB.Name = "ChatlogRTB";
			ChatlogRTB.ReadOnly = true;
			ChatlogRTB.Size = new System.Drawing.Size(307, 284);
			ChatlogRTB.TabIndex = 0;
			ChatlogRTB.Text = "";
			ChatlogRTB.TextChanged += new System.EventHandler(ChatlogRTB_TextChanged);
			// 
			// label1
			// 
			label1.BackColor = System.Drawing.Color.Transparent;
			label1.Location = new System.Drawing.Point(3, 65);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(100, 12);
			label1.TabIndex = 3;
			label1.Text = "Chat Log:";
			// 
			// label2
			// 
			label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			label2.BackColor = System.Drawing.Color.Transparent;
			label2.Location = new System.Drawing.Point(320, 65);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(100, 12);
			label2.TabIndex = 4;
			label2.Text = "Users:";
			// 
			// UserTreeCM
			// 
			UserTreeCM.Name = "UserTreeCM";
			UserTreeCM.Size = new System.Drawing.Size(153, 26);
			UserTreeCM.Opening += new System.ComponentModel.CancelEventHandler(UserTreeCM_Opening);
			// 
			// SubjectCM
			// 
			SubjectCM.Name = "SubjectCM";
			SubjectCM.Size = new System.Drawing.Size(61, 4);
			SubjectCM.Opening += new System.ComponentModel.CancelEventHandler(SubjectCM_Opening);
			// 
			// SharedSessionForm
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(742, 406);
			this.Controls.Add(roundedPanel1);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			MinimumSize = new System.Drawing.Size(750, 440);
			this.Name = "SharedSessionForm";
			Padding = new System.Windows.Forms.Padding(1);
			Text = "SharedSessionForm";
			Closing += new System.ComponentModel.CancelEventHandler(SharedSessionForm_Closing);
			Load += new System.EventHandler(SharedSessionForm_Load);
			roundedPanel1.ResumeLayout(false);
			roundedPanel1.PerformLayout();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(RateTB)).EndInit();
			((System.ComponentModel.ISupportInitialize)(StatusTrackBar)).EndInit();
			ResumeLayout(false);

		}

		/// <summary>
		/// Manager events can fire on a thread other than the UI thread. Each raw handler below
		/// forwards its arguments unchanged through a blocking Invoke to a matching _Unsafe method,
		/// which performs the checks.
		/// </summary>
		private void m_SharedSessionModule_OnAnotherUserJoined(SharedSessionsManager sender, ulong Identifier, long SessionID, UserInfo User)
		{
			Invoke(new SharedSessionsManager.SharedSessionModuleUserInfoAction(m_SharedSessionModule_OnAnotherUserJoined_Unsafe),
				 sender,
				 Identifier,
				 SessionID,
				 User
			);
		}

		private void m_SharedSessionModule_OnAnotherUserJoined_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, UserInfo User)
		{
			// A form that was never shown or has already been destroyed ignores the event.
			if (!Created)
			{
				return;
			}

			// The manager raises events for every session the user belongs to. Only those for this
			// window's session ID are handled here.
			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			// This already runs on the UI thread. AddNode's Invoke then calls UnsafeAddNode at
			// once, on the same thread.
			AddNode(User);
		}

		/// <summary>
		/// Kicks and parts of other users both end in RemoveNode. A user missing from the tree is
		/// ignored.
		/// </summary>
		private void m_SharedSessionModule_OnAnotherUserKicked(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID)
		{
			Invoke(new SharedSessionsManager.SharedSessionModuleUserAction(m_SharedSessionModule_OnAnotherUserKicked_Unsafe),
				 sender,
				 Identifier,
				 SessionID,
				 OnlineUserID
			);
		}

		private void m_SharedSessionModule_OnAnotherUserKicked_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID)
		{
			if (!Created)
			{
				return;
			}

			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			RemoveNode(OnlineUserID);
		}

		private void m_SharedSessionModule_OnAnotherUserParted(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID)
		{
			Invoke(new SharedSessionsManager.SharedSessionModuleUserAction(m_SharedSessionModule_OnAnotherUserParted_Unsafe),
				 sender,
				 Identifier,
				 SessionID,
				 OnlineUserID
			);
		}

		private void m_SharedSessionModule_OnAnotherUserParted_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID)
		{
			if (!Created)
			{
				return;
			}

			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			RemoveNode(OnlineUserID);
		}

		private void m_SharedSessionModule_OnAnotherUserAttributeAdded(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, UserInfo.UserAttribute attr)
		{
			// The attribute, attribute-removed and state-changed handlers test Created before
			// calling Invoke as well as after. Events arriving while the window has no handle are
			// dropped without being marshalled.
			if (!Created)
			{
				return;
			}

			Invoke(new SharedSessionsManager.SharedSessionModuleAttributeAction(m_SharedSessionModule_OnAnotherUserAttributeAdded_Unsafe),
				 sender,
				 Identifier,
				 SessionID,
				 OnlineUserID,
				 attr
			);
		}

		/// <summary>
		/// A subject change updates both the stored session data and the read-only subject box, so
		/// later edit dialogs start from the new text.
		/// </summary>
		private void m_SharedSessionModule_OnSubjectChanged(SharedSessionsManager sender, ulong Identifier, long SessionID, string Subject)
		{
			Invoke(new SharedSessionsManager.SharedSessionModuleSubjectAction(m_SharedSessionModule_OnSubjectChanged_Unsafe),
				 sender,
				 Identifier,
				 SessionID,
				 Subject
			);
		}

		private void m_SharedSessionModule_OnSubjectChanged_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, string Subject)
		{
			if (!Created)
			{
				return;
			}

			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			m_AssociatedSession.Subject = Subject;

			SubjectTB.Text = Subject;
		}

		/// <summary>
		/// An attribute change for a user not in the tree is ignored.
		/// </summary>
		private void m_SharedSessionModule_OnAnotherUserAttributeAdded_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, UserInfo.UserAttribute attr)
		{
			if (!Created)
			{
				return;
			}

			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			System.Windows.Forms.TreeNode node = GetUserNode(OnlineUserID);

			if (node == null)
			{
				return;
			}

			// StimClient and StimServer only change the icon. Status and device attributes
			// become child nodes. Anything else resets the icon to the plain user image.
			switch (attr)
			{
				case UserInfo.UserAttribute.StimClient:
					node.ImageIndex = 2;
					break;
				case UserInfo.UserAttribute.StimServer:
					node.ImageIndex = 1;
					break;
				case UserInfo.UserAttribute.ET312Device:
				case UserInfo.UserAttribute.StereoStimDevice:
				case UserInfo.UserAttribute.Cam:
				case UserInfo.UserAttribute.Edging:
				case UserInfo.UserAttribute.Wired:
				case UserInfo.UserAttribute.Peaked:
				case UserInfo.UserAttribute.OtherDevice:
					AddAttribute(node, attr);
					break;
				default:
					node.ImageIndex = 0;
					break;
			}

			// Resynchronised after every case, so a selected node shows the same icon as an
			// unselected one.
			node.SelectedImageIndex = node.ImageIndex;
		}

		private void m_SharedSessionModule_OnAnotherUserAttributeRemoved(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, UserInfo.UserAttribute attr)
		{
			if (!Created)
			{
				return;
			}

			Invoke(new SharedSessionsManager.SharedSessionModuleAttributeAction(m_SharedSessionModule_OnAnotherUserAttributeRemoved_Unsafe),
				 sender,
				 Identifier,
				 SessionID,
				 OnlineUserID,
				 attr
			);
		}

		/// <summary>
		/// Removing StimClient or StimServer falls into the default case, which resets the icon to
		/// the plain user image.
		/// </summary>
		private void m_SharedSessionModule_OnAnotherUserAttributeRemoved_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, UserInfo.UserAttribute attr)
		{
			if (!Created)
			{
				return;
			}

			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			System.Windows.Forms.TreeNode node = GetUserNode(OnlineUserID);

			if (node == null)
			{
				return;
			}

			switch (attr)
			{
				case UserInfo.UserAttribute.ET312Device:
				case UserInfo.UserAttribute.StereoStimDevice:
				case UserInfo.UserAttribute.Cam:
				case UserInfo.UserAttribute.Edging:
				case UserInfo.UserAttribute.Wired:
				case UserInfo.UserAttribute.Peaked:
				case UserInfo.UserAttribute.OtherDevice:
					RemoveAttribute(node, attr);
					break;
				default:
					node.ImageIndex = 0;
					break;
			}

			node.SelectedImageIndex = node.ImageIndex;
		}

		private void m_SharedSessionModule_OnAnotherUserStateChanged(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, int State)
		{
			if (!Created)
			{
				return;
			}

			Invoke(new SharedSessionsManager.SharedSessionModuleStateAction(m_SharedSessionModule_OnAnotherUserStateChanged_Unsafe),
				 sender,
				 Identifier,
				 SessionID,
				 OnlineUserID,
				 State
			);
		}

		/// <summary>
		/// Only the node's label changes. The UserInfo in its Tag keeps the State it joined with,
		/// and StatusTrackBar is not moved here even for the local user.
		/// </summary>
		private void m_SharedSessionModule_OnAnotherUserStateChanged_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, ulong OnlineUserID, int State)
		{
			if (!Created)
			{
				return;
			}

			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			System.Windows.Forms.TreeNode node = GetUserNode(OnlineUserID);
			if (node == null)
			{
				return;
			}

			// Worked case: user u1 moving to state 75 is relabelled "u1(75)".
			node.Text = ((UserInfo)node.Tag).Username + "(" + State + ")";
		}

		/// <summary>
		/// Runs after every AddText append and keeps the newest text in view. ScrollToCaret works
		/// because AddText leaves the caret at the end.
		/// </summary>
		private void ChatlogRTB_TextChanged(object sender, System.EventArgs e)
		{
			System.Windows.Forms.RichTextBox textbox = (System.Windows.Forms.RichTextBox)sender;
			textbox.ScrollToCaret();

			// The control focused in the parent is remembered, the log is focused so that the
			// scroll takes effect, and then focus is handed back. When the form has no parent,
			// GetFocused returns null and the focus stays on the log.
			System.Windows.Forms.Control Focused = GetFocused(this.Parent);
			textbox.Focus();
			if (Focused != null)
			{
				Focused.Focus();
			}
		}


		/// <summary>
		/// MessageTB is multiline, so Enter inserts a new line (CR LF on Windows, LF under Mono). Only the first line break is stripped,
		/// and the rest is sent as one message. Clearing the box raises this handler again, but the
		/// empty text has no line break and returns at once.
		/// </summary>
		private void MessageTB_TextChanged(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TextBox textbox = (System.Windows.Forms.TextBox)sender;

			int enteridx = textbox.Text.IndexOf(Environment.NewLine);

			if (enteridx == -1)
				return;

			// Worked case: typing "hi" and pressing Enter on Windows gives "hi\r\n". enteridx is
			// 2, the two newline characters are removed, and "hi" is sent.
			string message = textbox.Text.Remove(enteridx, Environment.NewLine.Length);

			// No creating or destination user is given here, and the text is not added to
			// m_Messages. The log shows only what comes back through OnMessage.
			ChatMessage ChatMsg = new ChatMessage(null, null);
			ChatMsg.AddPart(new ChatMessagePart(message, m_SentColor));
			Message(ChatMsg);

			// Clearing raises TextChanged again, and the empty text returns at the IndexOf test.
			textbox.Text = "";
			textbox.Focus();
		}

		/// <summary>
		/// Runs before Dispose. Unlinking first stops manager events from reaching a window that is
		/// closing.
		/// </summary>
		private void SharedSessionForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			UnlinkEvents();
			if (!m_Kicked)
			{
				// The first argument is 0, as in every manager call this form makes.
				m_SharedSessionModule.Part(0, m_AssociatedSession.SharedSessionID);
			}
		}

		private void EmergencyStopBtn_Click(object sender, System.EventArgs e)
		{
			EmergencyStop();
		}

		/// <summary>
		/// Checking Edging also reports Peaked as cleared. Unchecking reports only Edging(false).
		/// </summary>
		private void EdgingCB_CheckedChanged(object sender, System.EventArgs e)
		{
			Edging(((System.Windows.Forms.CheckBox)sender).Checked);

			if (((System.Windows.Forms.CheckBox)sender).Checked)
			{
				Peaked(false);
			}
		}

		private void PeakedBtn_Click(object sender, System.EventArgs e)
		{
			// If the box was checked, this assignment already raises Edging(false) through
			// EdgingCB_CheckedChanged, so listeners can receive it twice before Peaked(true).
			EdgingCB.Checked = false;
			Edging(false);
			Peaked(true);
		}

		/// <summary>
		/// Setting StatusTrackBar.Value here does not raise MouseUp, so state 0 is reported only
		/// once, by StateChanged above.
		/// </summary>
		private void ClearStatusBtn_Click(object sender, System.EventArgs e)
		{
			// Events are raised before the controls are reset. If the Edging box was checked,
			// unchecking it raises one more Edging(false) through its handler.
			Edging(false);
			Peaked(false);
			StateChanged(0);
			EdgingCB.Checked = false;
			StatusTrackBar.Value = 0;
		}

		/// <summary>
		/// SelectedNode is set by UsersTV_MouseDown on the click that opened the menu. The menu
		/// offers this item only when that node held a UserInfo.
		/// </summary>
		private void OnHandOverControls_Click(object sender, System.EventArgs e)
		{
			if (UsersTV.SelectedNode.Tag is UserInfo)
			{
				HandOverControl((UserInfo)UsersTV.SelectedNode.Tag);
			}
		}

		private void OnKick_Click(object sender, System.EventArgs e)
		{
			if (UsersTV.SelectedNode.Tag is UserInfo)
			{
				Kick((UserInfo)UsersTV.SelectedNode.Tag);
			}
		}

		private void OnTakeControls_Click(object sender, System.EventArgs e)
		{
			TakeControls();
		}

		/// <summary>
		/// Selects the node under the pointer for any mouse button, so the context menu and
		/// double-click act on the node that was clicked. Clicking empty space clears the
		/// selection.
		/// </summary>
		private void UsersTV_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Windows.Forms.TreeNode clickedNode = ((System.Windows.Forms.TreeView)sender).GetNodeAt(e.X, e.Y);
			((System.Windows.Forms.TreeView)sender).SelectedNode = clickedNode;
		}

		/// <summary>
		/// The value is sent on MouseUp and not while dragging, so one drag produces a single state
		/// change. A change made with the keyboard raises nothing.
		/// </summary>
		private void StatusTrackBar_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			StateChanged((byte)((System.Windows.Forms.TrackBar)sender).Value);
		}

		/// <summary>
		/// After a new font is chosen, the whole log is cleared and redrawn from m_Messages, so
		/// existing lines take the font while each part keeps its own colour.
		/// </summary>
		private void SetFontBtn_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.FontDialog dialog = new System.Windows.Forms.FontDialog();
			dialog.Font = m_Font;
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				m_Font = dialog.Font;
				ChatlogRTB.Font = dialog.Font;
				lock (ChatlogRTB)
				{
					ChatlogRTB.Clear();
					foreach (ChatMessage msg in m_Messages)
					{
						// Entries with a creating user are drawn as chat lines with a name and " >
						// ". Entries without one are drawn as notifications.
						if (msg.CreatingUser != null)
							Unsafe_AddMessage(msg);
						else
							Unsafe_AddNotification(msg);
					}
				}
			}
		}

		/// <summary>
		/// The new colour applies only to messages sent afterwards. Lines already in the log keep
		/// their colour.
		/// </summary>
		private void SetColorBtn_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
			dialog.Color = m_SentColor;
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				m_SentColor = dialog.Color;
			}
		}

		/// <summary>
		/// Double-clicking an attribute child does nothing, since its Tag is not a UserInfo.
		/// </summary>
		private void UsersTV_DoubleClick(object sender, System.EventArgs e)
		{
			if (UsersTV.SelectedNode == null)
			{
				return;
			}

			if (UsersTV.SelectedNode.Tag is UserInfo)
			{
				// The dialog opens pre-filled with whatever is typed in MessageTB. That text stays
				// in the box.
				QueryForm qf = new QueryForm("Private message to " + ((UserInfo)UsersTV.SelectedNode.Tag).Username, MessageTB.Text);
				if (qf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					ChatMessage msg = new ChatMessage(null, (UserInfo)UsersTV.SelectedNode.Tag);
					msg.AddPart(new ChatMessagePart(qf.Answer, m_SentColor));
					// Private messages go straight to the manager and do not pass through
					// OnMessage. The destination user is set on the message.
					m_SharedSessionModule.SendMessage(0, m_AssociatedSession.SharedSessionID, msg);
				}
			}
		}

		private void RateTrackBtn_Click(object sender, System.EventArgs e)
		{
			Rate(RateTB.Value);
		}

		/// <summary>
		/// Reached from the subject context menu, which SubjectCM_Opening offers only while
		/// serving. Unlike the double-click path, an unchanged answer is still raised.
		/// </summary>
		private void OnSetSubject_Click(object sender, System.EventArgs e)
		{
			QueryForm qf = new QueryForm("What would you like the subject to be?", m_AssociatedSession.Subject);
			if (qf.ShowDialog(this) == DialogResult.OK)
			{
				Subject(qf.Answer);
			}
		}

		/// <summary>
		/// Only the serving side may edit the subject. Other users' double-clicks are ignored.
		/// </summary>
		private void SubjectTB_DoubleClick(object sender, System.EventArgs e)
		{
			if (m_SharedSessionModule.Serving)
			{
				QueryForm qf = new QueryForm("New subject:", m_AssociatedSession.Subject);
				if (qf.ShowDialog() == DialogResult.OK && qf.Answer != m_AssociatedSession.Subject)
				{
					Subject(qf.Answer);
				}
			}
		}

		private void WiredCB_CheckedChanged(object sender, System.EventArgs e)
		{
			Wired(((System.Windows.Forms.CheckBox)sender).Checked);
		}

		/// <summary>
		/// Switching devices raises this for the button unchecked too; only the checked one is
		/// reported.
		/// </summary>
		private void Device_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!((System.Windows.Forms.RadioButton)sender).Checked)
			{
				return;
			}
			// Exactly one of these comparisons matches, since each radio button has its own field.
			if (sender == ET312RB)
			{
				DeviceChanged(StimDevices.ET312);
			}
			if (sender == StereoStimRB)
			{
				DeviceChanged(StimDevices.StereoStim);
			}
			if (sender == OtherRB)
			{
				DeviceChanged(StimDevices.Other);
			}
		}

		private void CamCB_CheckedChanged(object sender, System.EventArgs e)
		{
			Cam(((System.Windows.Forms.CheckBox)sender).Checked);
		}

		/// <summary>
		/// Draws the stored snapshot once the window loads. Messages that arrived between
		/// construction and Load are already in m_Messages and are drawn here as well.
		/// </summary>
		private void SharedSessionForm_Load(object sender, System.EventArgs e)
		{
			lock (ChatlogRTB)
			{
				foreach (ChatMessage msg in m_Messages)
				{
					if (msg.CreatingUser != null)
					{
						Unsafe_AddMessage(msg);
					}
					else
					{
						Unsafe_AddNotification(msg);
					}
				}
			}
		}

		/// <summary>
		/// Returns a new typed array in arrival order, holding messages and notifications alike.
		/// </summary>
		public SolvoTra.Protocol.ChatMessage[] GetChatLog()
		{
			return (ChatMessage[])m_Messages.ToArray(typeof(ChatMessage));
		}

		/// <summary>
		/// Layout of a chat line: time in blue, sender in black, an optional red "[PM To name] ",
		/// then " &gt; " and each part in its own colour. Worked case: a public "hi" from u1 reads
		/// "&lt;time&gt; u1 &gt; hi".
		/// </summary>
		private void Unsafe_AddMessage(ChatMessage msg)
		{
			ChatMessagePart[] Parts = msg.Parts;
			AddText(msg.CreationTime.ToString() + " ", Color.Blue);
			if (msg.CreatingUser != null)
			{
				AddText(msg.CreatingUser.Username, Color.Black);
			}
			if (msg.DestinationUser != null)
			{
				AddText(" [PM To ", Color.Red);
				AddText(msg.DestinationUser.Username, Color.Red);
				AddText("] ", Color.Red);
			}
			AddText(" > ", Color.Black);
			foreach (ChatMessagePart Part in Parts)
			{
				AddText(Part.Text, Part.Clr);
			}
			// Every entry ends with CR LF in black, so the next entry starts on a new line.
			AddText("\r\n", Color.Black);
		}

		private void m_SharedSessionModule_OnMessage(SharedSessionsManager sender, ulong Identifier, long SessionID, ChatMessage Msg)
		{
			Invoke(new SharedSessionsManager.SharedSessionModuleMessageAction(m_SharedSessionModule_OnMessage_Unsafe),
			  sender,
			  Identifier,
			  SessionID,
			  Msg
			 );
		}

		private void m_SharedSessionModule_OnMessage_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, ChatMessage Msg)
		{
			if (!Created)
			{
				return;
			}
			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}
			// Stored before it is drawn, so a later redraw includes it.
			m_Messages.Add(Msg);

			lock (ChatlogRTB)
			{
				Unsafe_AddMessage(Msg);
			}
		}

		/// <summary>
		/// Notifications show the time and the coloured parts only, with no sender and no " &gt; "
		/// separator.
		/// </summary>
		private void Unsafe_AddNotification(ChatMessage Msg)
		{
			ChatMessagePart[] Parts = Msg.Parts;
			AddText(Msg.CreationTime.ToString() + " ", Color.Blue);
			foreach (ChatMessagePart Part in Parts)
			{
				AddText(Part.Text, Part.Clr);
			}
			AddText("\r\n", Color.Black);
		}

		private void m_SharedSessionModule_OnNotification(SharedSessionsManager sender, ulong Identifier, long SessionID, ChatMessage Msg)
		{
			Invoke(new SharedSessionsManager.SharedSessionModuleNotificationAction(m_SharedSessionModule_OnNotification_Unsafe),
			  sender,
			  Identifier,
			  SessionID,
			  Msg
			 );
		}

		private void m_SharedSessionModule_OnNotification_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID, ChatMessage Msg)
		{
			if (!Created)
			{
				return;
			}
			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}

			// Notifications are kept in the same list as messages. The redraw tells them apart by
			// their null CreatingUser.
			m_Messages.Add(Msg);

			lock (ChatlogRTB)
			{
				Unsafe_AddNotification(Msg);
			}
		}

		private void m_SharedSessionModule_OnKicked(SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			Invoke(new SharedSessionsManager.SharedSessionModuleSessionAction(m_SharedSessionModule_OnKicked_Unsafe),
			  sender,
			  Identifier,
			  SessionID
			 );
		}

		/// <summary>
		/// Only a kick from this window's session closes it. m_Kicked must be set before Close so
		/// that Closing skips Part.
		/// </summary>
		private void m_SharedSessionModule_OnKicked_Unsafe(SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			if (!Created)
			{
				return;
			}
			if (SessionID != m_AssociatedSession.SharedSessionID)
			{
				return;
			}
			m_Kicked = true;
			Close();
		}

		/// <summary>
		/// The menu is rebuilt on every opening. Cancelling the opening leaves non-serving users
		/// with no menu on the subject box.
		/// </summary>
		private void SubjectCM_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_SharedSessionModule.Serving)
			{
				SubjectCM.Items.Clear();
				SubjectCM.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Set Subject", null, new System.EventHandler(OnSetSubject_Click)));
				e.Cancel = false;
			}
			else
			{
				e.Cancel = true;
			}
		}

		private void UserTreeCM_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelled unless one of the branches below fills the menu. A serving user
			// right-clicking empty space or an attribute child gets no menu.
			e.Cancel = true;
			// Users who are not serving see only "Take the controls", whichever node is selected.
			if (!m_SharedSessionModule.Serving)
			{
				UserTreeCM.Items.Clear();
				UserTreeCM.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Take the controls", null, new System.EventHandler(OnTakeControls_Click)));
				e.Cancel = false;
			}
			else
			{
				// When serving, the hand-over and kick items act on the user node that
				// UsersTV_MouseDown selected.
				if (UsersTV.SelectedNode == null) return;
				if (UsersTV.SelectedNode.Tag is UserInfo)
				{
					UserTreeCM.Items.Clear();
					UserTreeCM.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Hand over the controls", null, new System.EventHandler(OnHandOverControls_Click)));
					UserTreeCM.Items.Add(new System.Windows.Forms.ToolStripSeparator());
					UserTreeCM.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Kick User", null, new System.EventHandler(OnKick_Click)));
					e.Cancel = false;
				}
			}
		}
	}
}
