/*
 * Runs a network window with four areas: a connection status view with a timestamped log, a tree
 * of chat rooms and shared sessions, a browser for a sessions database (a directory tree beside a
 * sortable session list), and an admin tab with users and logs. The form does not contact any
 * server itself. Each user action raises an event, and the owner pushes results back through
 * public methods. Each of those methods passes an _Unsafe counterpart to Invoke so it runs on the
 * UI thread. The SDBDirectory objects in the DirTV node tags serve as the local copy of the
 * database, and the session list is rebuilt from them. The root directory has to be loaded before
 * its children and their sessions, because anything whose parent is not in the tree is dropped.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using SolvoTra.Protocol;
using SolvoTra.Protocol.Log;
using SolvoTra.SignalGenerator;

namespace SolvoTra.Network.Forms
{
	/// <summary>
	/// Each event passes the form itself as sender. The form never looks at what a handler did. The
	/// trees and lists change only when the owner calls one of the matching Load, Unload, Select,
	/// Update, Populate or Fill methods.
	/// </summary>
	public class NetSupportForm : System.Windows.Forms.Form
	{
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label ServerLbl;
		private System.Windows.Forms.Label StatusLbl;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox LogTB;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.TreeView NetSupportTV;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// One of the two top-level nodes of NetSupportTV, created in the constructor. Its children
		/// carry ChatRoomData tags. The popup and double-click handlers recognise chat-room nodes
		/// by this parent.
		/// </summary>
		private System.Windows.Forms.TreeNode m_ChatroomsTN;
		/// <summary>
		/// Uses the older ContextMenu type. NetSupportCM_Popup clears its items and adds new ones
		/// each time it opens, so the designer adds none.
		/// </summary>
		private System.Windows.Forms.ContextMenu NetSupportCM;
		private System.Windows.Forms.TabControl NetworkTabControl;
		private System.Windows.Forms.TabPage NetworkTabPage;
		private System.Windows.Forms.TabPage SessionDB;
		/// <summary>
		/// Menu of SessionsListView. SessionCM_Opening fills its move-target list when the menu
		/// opens.
		/// </summary>
		private System.Windows.Forms.ContextMenuStrip SessionCM;
		private ToolStripMenuItem toolStripMenuItem2;
		/// <summary>
		/// Its items are SDBDirectory objects, so the text shown is each directory's ToString.
		/// commitMoveSessionMI_Click reads the FileID of the selected item as the new parent.
		/// </summary>
		private ToolStripComboBox MoveSessionToCBmenuitem;
		private ToolStripMenuItem commitMoveSessionMI;
		/// <summary>
		/// Menu of DirTV. DirectoryCM_Opening enables or disables its items for the selected node
		/// and refills the move list.
		/// </summary>
		private ContextMenuStrip DirectoryCM;
		private ToolStripMenuItem createToolStripMenuItem;
		private ToolStripMenuItem movetoolStripMenuItem;
		/// <summary>
		/// Holds SDBDirectory objects as move targets for the selected directory.
		/// commitMoveDirMI_Click reads the FileID of the selected one.
		/// </summary>
		private ToolStripComboBox MoveDirToCBmenuitem;
		private ToolStripMenuItem commitMoveDirMI;
		private ToolStripMenuItem DeleteDirMI;
		/// <summary>
		/// When removed from NetworkTabControl, the page is kept in this field with its controls,
		/// so the IsAdmin setter can add the same page back.
		/// </summary>
		private TabPage ServerLogsPage;
        private TabPage UsersPage;
        /// <summary>
        /// Each top-level node is one user, named by the OnlineUserID string and showing the
        /// Username. Its children are detail lines.
        /// </summary>
        private TreeView UsersTV;
        private TabPage LogsPage;
        private TextBox ServerLogTB;
        private TabPage SessionsPage;
        private ListBox SessionsLogsLB;
        private TextBox SessionLogTB;
        private TabPage ChatroomsPage;
        private ListBox ChatroomsLogsLB;
        private TextBox ChatroomTB;
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel2;
        /// <summary>
        /// Each row's Tag holds the SDBSessionFile it shows. The download, play, delete, move and
        /// drag handlers read the FileID from there.
        /// </summary>
        private ListView SessionsListView;
        private ColumnHeader NameHeader;
        private ColumnHeader SizeHeader;
        private ColumnHeader DateUploadedHeader;
        private ColumnHeader UploaderHeader;
        private ColumnHeader LengthHeader;
        private ColumnHeader DescriptionHeader;
        private Button PlayBtn;
        private Button DownloadBtn;
        private Button UploadBtn;
        private Label label3;
        /// <summary>
        /// Every node's Tag must be an SDBFile, in practice an SDBDirectory. GetDirNode and most
        /// handlers cast it without checking.
        /// </summary>
        private TreeView DirTV;
        private Label label4;
        /// <summary>
        /// Second top-level node of NetSupportTV. Its children carry SharedSessionData tags, and
        /// the handlers recognise them by this parent.
        /// </summary>
        private TreeNode m_SharedSessionsTN;
        /// <summary>
        /// True only while LoadDir_Unsafe replaces a subtree. While it is set, DirSelected still
        /// refreshes the list but does not raise OnDirSelected.
        /// </summary>
        private bool m_ReloadingDir;
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel3;

        #region Event declarations
		/// <summary>
		/// When raised from NetSupportTV, SelectedItem is the Tag of the double-clicked node: a
		/// ChatRoomData for rooms, a SharedSessionData for sessions.
		/// </summary>
		public delegate void ItemSelectedAction( NetSupportForm sender, Object SelectedItem );
		public event NetSupportForm.ItemSelectedAction OnChatroomSelected;
		public event NetSupportForm.ItemSelectedAction OnSessionSelected;

		/// <summary>
		/// Actions without data, raised from the items that NetSupportCM_Popup builds.
		/// </summary>
		public delegate void NetSupportFormAction( NetSupportForm sender );
		public event NetSupportForm.NetSupportFormAction OnRefreshRoomsListClick;
		public event NetSupportForm.NetSupportFormAction OnRefreshSessionsClick;
		public event NetSupportForm.NetSupportFormAction OnCreateRoomClick;
		public event NetSupportForm.NetSupportFormAction OnCreateSessionClick;
		public event NetSupportForm.NetSupportFormAction OnCreateAISessionClick;
		public event NetSupportForm.NetSupportFormAction OnRefreshRequest;

        /// <summary>
        /// DirID carries a FileID. For OnDirSelected and OnDeleteDir it is a directory's, for
        /// OnDeleteSession a session's.
        /// </summary>
        public delegate void FileDlg( NetSupportForm sender, long DirID );
        public event FileDlg OnDirSelected;
        public event FileDlg OnDeleteDir;

        /// <summary>
        /// DirID is the parent directory's FileID. It is -1 when the node named Root is selected.
        /// </summary>
        public delegate void CreateDirDlg(NetSupportForm sender, long DirID, string DirName);
        public event CreateDirDlg OnCreateDir;

        /// <summary>
        /// FileID is the item being moved and NewParentID the FileID of the target directory. -1
        /// stands for the root.
        /// </summary>
        public delegate void MoveDlg(NetSupportForm sender, long FileID, long NewParentID);
        public event MoveDlg OnMoveDir;
        public event MoveDlg OnMoveSession;

        public event FileDlg OnDeleteSession;

        /// <summary>
        /// session is already deserialized from the chosen file. Both upload paths pass the
        /// session's own name as Description.
        /// </summary>
        public delegate void UploadSessionDlg(NetSupportForm sender, long ParentDirectoryID,
            SolvoTra.SignalGenerator.Session session, String Description);
        public event UploadSessionDlg OnUploadSession;

        /// <summary>
        /// SessionID is the FileID of a session row. The same signature serves both download and
        /// play.
        /// </summary>
        public delegate void DownloadSessionDlg(NetSupportForm sender, long SessionID);
        public event DownloadSessionDlg OnDownloadSession;

        public event DownloadSessionDlg OnPlaySession;

        /// <summary>
        /// Raised when the admin tab control is double-clicked.
        /// </summary>
        public delegate void RefreshDataDlg(NetSupportForm sender);
        public event RefreshDataDlg OnRefreshData;

        /// <summary>
        /// Carries the LogAdvancedItem that the admin double-clicked in one of the admin lists.
        /// FillSessionLog and FillChatroomLog fill the text boxes beside those lists.
        /// </summary>
        public delegate void GetLogAdvancedItemDlg(NetSupportForm sender, LogAdvancedItem session);
        public event GetLogAdvancedItemDlg OnGetSessionLog;
        public event GetLogAdvancedItemDlg OnGetChatroomLog;
        #endregion

        #region Event Launchers
        /// <summary>
        /// Each launcher checks for subscribers first, because raising a C# event with none
        /// attached throws NullReferenceException.
        /// </summary>
        protected void RefreshRequest() {
            if (OnRefreshRequest != null)
                OnRefreshRequest( this );
        }
		protected void ChatroomSelected( Object SelectedChatroom )
		{
			if( OnChatroomSelected != null )
				OnChatroomSelected( this, SelectedChatroom );
		}
		protected void SessionSelected( Object SelectedSession )
		{
			if( OnSessionSelected != null )
				OnSessionSelected( this, SelectedSession );
		}

		protected void RefreshRoomsListClick()
		{
			if( OnRefreshRoomsListClick != null )
				OnRefreshRoomsListClick( this );
		}

		protected void RefreshSessionsClick()
		{
			if( OnRefreshSessionsClick != null )
				OnRefreshSessionsClick( this );
		}

		protected void CreateRoomClick()
		{
			if( OnCreateRoomClick != null )
				OnCreateRoomClick( this );
		}

		protected void CreateSessionClick()
		{
			if( OnCreateSessionClick != null )
				OnCreateSessionClick( this );
		}

		protected void CreateAISessionClick()
		{
			if( OnCreateAISessionClick != null )
				OnCreateAISessionClick( this );
        }

        /// <summary>
        /// RefreshSessions runs whether or not anyone subscribes and even during a reload, so the
        /// list always follows the selected directory from the locally held data.
        /// </summary>
        protected void DirSelected( long DirID ) {
            this.RefreshSessions( DirID );
            if (OnDirSelected != null && !m_ReloadingDir)
                OnDirSelected( this, DirID );
        }

        protected void DeleteDir( long DirID ) {            
            if (OnDeleteDir != null)
                OnDeleteDir( this, DirID );
        }

        protected void CreateDir(long DirID, String DirName)
        {
            if (OnCreateDir != null)
                OnCreateDir(this, DirID, DirName);
        }

        protected void MoveDir(long DirID, long NewParentID) {
            if( OnMoveDir != null )
                OnMoveDir( this, DirID, NewParentID );
        }

        protected void MoveSession(long FileID, long NewParentID) {
            if (OnMoveSession != null)
                OnMoveSession(this, FileID, NewParentID);
        }

        protected void DeleteSession( long SessionID ) {
            if (OnDeleteSession != null)
                OnDeleteSession( this, SessionID );
        }

        protected void UploadSession( long ParentDirectoryID, SolvoTra.SignalGenerator.Session session, 
            String Description) {
            if (OnUploadSession != null)
                OnUploadSession( this, ParentDirectoryID, session, Description );
        }

        protected void DownloadSession( long SessionID ) {
            if (OnDownloadSession != null)
                OnDownloadSession( this, SessionID );
        }

        protected void PlaySession( long SessionID ) {
            if (OnPlaySession != null)
                OnPlaySession( this, SessionID );
        }

        protected void RefreshData() {
            if (OnRefreshData != null)
                OnRefreshData( this );
        }
        protected void GetSessionLog( LogAdvancedItem session ) {
            if (OnGetSessionLog != null)
                OnGetSessionLog( this, session );
        }
        protected void GetChatroomLog( LogAdvancedItem session ) {
            if (OnGetChatroomLog != null)
                OnGetChatroomLog( this, session );
        }
		#endregion

		/// <summary>
		/// Write-only, and it sets the label directly rather than through Invoke, so callers must
		/// already be on the UI thread.
		/// </summary>
		public string Server {
			set {ServerLbl.Text = value;}
		}

		/// <summary>
		/// Like Server, this sets the label directly and needs the UI thread.
		/// </summary>
		public string Status {
			set {StatusLbl.Text = value;}
		}

		/// <summary>
		/// Non-admins lose the server logs tab at once. The IsAdmin setter can add it back later.
		/// </summary>
		public NetSupportForm( Boolean IsAdmin )
		{
            // Required for Windows Form Designer support
			InitializeComponent();

            // Sorting starts on the Name column in ascending order.
            SessionsListView.ListViewItemSorter = new ListViewItemComparer(0);
			if( !IsAdmin )
				NetworkTabControl.Controls.Remove( ServerLogsPage );

			// Image indices 0 and 1 pick entries from imageList. Every chat-room child uses 0 and
			// every shared-session child uses 1, matching its root.
			m_ChatroomsTN = new TreeNode( "Chat rooms", 0, 0 );
			m_SharedSessionsTN = new TreeNode( "Shared sessions", 1, 1 );
			// These two roots are the only top-level nodes. Every other method on NetSupportTV
			// adds or removes direct children of one of them.
			NetSupportTV.Nodes.Add( m_ChatroomsTN );
            NetSupportTV.Nodes.Add(m_SharedSessionsTN);
		}

		#region IsAdmin Threadsafe set interface & Methods
		/// <summary>
		/// Marshals onto the UI thread with the blocking Invoke, so callers on any thread wait
		/// until the tab is added or removed.
		/// </summary>
		public bool IsAdmin {
			// There is no getter. The value only adds or removes the tab, and no admin state is
			// stored.
			set {Invoke( new IsAdminDlg(IsAdmin_Unsafe), new Object[]{ value } );}
		}
		private void IsAdmin_Unsafe( bool p_IsAdmin ) {
			if( p_IsAdmin )
			{
				// The tab is added only if it is missing, so repeated true values do not add a
				// second copy.
				if( NetworkTabControl.Controls.IndexOf( ServerLogsPage ) == -1 )
					NetworkTabControl.Controls.Add( ServerLogsPage );
			}
			else {
				// Removing a page that is not in the collection leaves the collection unchanged,
				// so false can also be set more than once.
				NetworkTabControl.Controls.Remove( ServerLogsPage );
			}
		}
		private delegate void IsAdminDlg( bool p_IsAdmin );
		#endregion

		#region AddRemoveNode Dlg &methods
		/// <summary>
		/// One signature for AddNode and RemoveNode, so either can be passed to Invoke with the
		/// root and the child.
		/// </summary>
		private delegate void AddRemoveNodeDlg( TreeNode root, TreeNode child );
		/// <summary>
		/// Expands the root after every add, so new chat rooms and sessions are visible without a
		/// click.
		/// </summary>
		private void AddNode( TreeNode root, TreeNode child )
		{
			root.Nodes.Add( child );
			root.Expand();
		}

		private void RemoveNode( TreeNode root, TreeNode child )
		{
			root.Nodes.Remove( child );
		}
		#endregion

		#region (Un)PopulateSessions Dlg &methods
		/// <summary>
		/// Public update methods run their _Unsafe counterpart through Invoke on the UI thread.
		/// They block the caller and need the window handle to exist.
		/// </summary>
		public void PopulateSessions( ArrayList Sessions )
		{
			Invoke( new ArrayListDlg(PopulateSessions_Unsafe), new Object[]{ Sessions } );
		}
		/// <summary>
		/// Replaces the shared-session nodes. Every element must be a SharedSessionData, or the
		/// foreach cast throws.
		/// </summary>
		private void PopulateSessions_Unsafe( ArrayList Sessions )
		{
			// Clearing first makes the given list the full content, replacing sessions that were
			// added one by one earlier. An empty list leaves only the root.
			m_SharedSessionsTN.Nodes.Clear();
			foreach (SharedSessionData e in Sessions)
				AddSession( e );
			m_SharedSessionsTN.Expand();
		}
		#endregion

		#region (Un)Populate Chatrooms Dlg & methods
		/// <summary>
		/// Works like PopulateSessions, for the chat-room branch of the tree.
		/// </summary>
		public void PopulateChatrooms( ArrayList ChatRooms )
		{
			Invoke( new ArrayListDlg(PopulateChatrooms_Unsafe), new Object[]{ ChatRooms } );
		}
		private void PopulateChatrooms_Unsafe( ArrayList ChatRooms )
		{
			m_ChatroomsTN.Nodes.Clear();
			// Every element must be a ChatRoomData, or the foreach cast throws part way through.
			// Rooms added before the failing element stay in the tree.
			foreach( ChatRoomData e in ChatRooms )
				AddChatroom(e );
			m_ChatroomsTN.Expand();
		}

		/// <summary>
		/// Shared by both Populate methods.
		/// </summary>
		private delegate void ArrayListDlg( ArrayList list );
		#endregion

		#region SharedSession Delegates &Methods
		/// <summary>
		/// Nothing checks for an existing node with the same ID, so adding the same session twice
		/// shows two nodes.
		/// </summary>
		public void AddSession( SharedSessionData session )
		{
			Invoke( new SharedSessionDataDlg( AddSession_UnSafe ), new Object[]{ session });
		}
		/// <summary>
		/// Already runs on the UI thread, so the nested Invoke for AddNode runs its delegate
		/// directly.
		/// </summary>
		private void AddSession_UnSafe( SharedSessionData session )
		{
			// The node text comes from the session's ToString. Image 1 matches the shared-sessions
			// root.
			TreeNode SessionNode = new TreeNode( session.ToString(), 1, 1 );
			// The Tag keeps the object itself. Double-click hands it to OnSessionSelected, and the
			// Remove and Update methods find the node through it.
			SessionNode.Tag = session;
			Invoke( new AddRemoveNodeDlg( AddNode ), new object[]{ m_SharedSessionsTN, SessionNode } );
		}

		public void RemoveSession( SharedSessionData session )
		{
			Invoke( new SharedSessionDataDlg( RemoveSession_UnSafe ), new Object[]{ session});
		}
		/// <summary>
		/// Matches by reference. A different object with the same SharedSessionID is not found;
		/// UpdateSession matches by ID instead.
		/// </summary>
		private void RemoveSession_UnSafe( SharedSessionData session )
		{
			TreeNode RemovedNode = null;
			// Only direct children of the shared-sessions root are searched. That is the only
			// level where sessions are added.
			foreach( TreeNode TN in m_SharedSessionsTN.Nodes )
				if( TN.Tag == session )
				{
					RemovedNode = TN;
					break;
				}
			// If no node holds this exact object, nothing happens.
			if( RemovedNode != null )
				Invoke( new AddRemoveNodeDlg( RemoveNode ), new object[]{	m_SharedSessionsTN, RemovedNode } );
		}

		public void UpdateSession( SharedSessionData session )
		{
			Invoke( new SharedSessionDataDlg( UpdateSession_UnSafe ), new Object[]{ session} );
		}
		/// <summary>
		/// Sessions not already in the tree are ignored rather than added.
		/// </summary>
		private void UpdateSession_UnSafe( SharedSessionData session )
		{
			TreeNode SessionNode = null;
			foreach( TreeNode TN in m_SharedSessionsTN.Nodes )
				if( TN.Tag is SharedSessionData && ((SharedSessionData)TN.Tag).SharedSessionID == session.SharedSessionID )
				{
					SessionNode = TN;
					break;
				}
			if( SessionNode == null )
				return;

			// The Tag is replaced as well as the text. After an update, RemoveSession must be
			// given this new object, because it matches by reference.
			SessionNode.Tag = session;
			SessionNode.Text = session.ToString();
		}

		private delegate void SharedSessionDataDlg( SharedSessionData session );
		#endregion

		#region Chatroom Dlg & methods
		public void AddChatroom( ChatRoomData Room )
		{
			// Like AddSession, this adds a second node if the room is already listed.
			Invoke( new ChatRoomDataDlg( AddChatroom_UnSafe ), new Object[]{ Room });
		}
		private void AddChatroom_UnSafe( ChatRoomData Room )
		{
			// Image 0 matches the chat-rooms root.
			TreeNode ChatRoomNode = new TreeNode( Room.ToString(), 0, 0 );
			ChatRoomNode.Tag = Room;
			Invoke( new AddRemoveNodeDlg( AddNode ), new object[]{ m_ChatroomsTN, ChatRoomNode } );
		}

		public void RemoveChatroom( ChatRoomData Room )
		{
			Invoke( new ChatRoomDataDlg( RemoveChatroom_UnSafe ), new Object[]{ Room});
		}
		/// <summary>
		/// Matches by reference, like RemoveSession_UnSafe.
		/// </summary>
		private void RemoveChatroom_UnSafe( ChatRoomData Room )
		{
			TreeNode RemovedNode = null;
			// Searches the direct children of the chat-rooms root only.
			foreach( TreeNode TN in m_ChatroomsTN.Nodes )
				if( TN.Tag == Room )
				{
					RemovedNode = TN;
					break;
				}
			if( RemovedNode != null )
			Invoke( new AddRemoveNodeDlg( RemoveNode ), new object[]{	m_ChatroomsTN, RemovedNode } );
		}

		public void UpdateRoom( ChatRoomData Room )
		{
			Invoke( new ChatRoomDataDlg( UpdateRoom_UnSafe ), new Object[]{ Room} );
		}
		/// <summary>
		/// Matches by RoomID. Rooms not already in the tree are ignored.
		/// </summary>
		private void UpdateRoom_UnSafe( ChatRoomData Room )
		{
			TreeNode ChatRoomNode = null;
			foreach( TreeNode TN in m_ChatroomsTN.Nodes )
				if( TN.Tag is ChatRoomData && ((ChatRoomData)TN.Tag).RoomID == Room.RoomID )
				{
					ChatRoomNode = TN;
					break;
				}
			if( ChatRoomNode == null )
				return;

			// Replacing the Tag means RemoveChatroom must then be given this new object.
			ChatRoomNode.Tag = Room;
			ChatRoomNode.Text = Room.ToString();
		}


		private delegate void ChatRoomDataDlg( ChatRoomData Room );
		#endregion

		/// <summary>
		/// components owns imageList and the two ContextMenuStrips created with it. base.Dispose
		/// disposes the controls in the form's Controls tree.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        #region Declaration
/// <summary>
/// Creates every control and connects the handlers below. Every control field is null until it has
/// run, so the constructor calls it before anything else.
/// </summary>
private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetSupportForm));
			this.UsersPage = new System.Windows.Forms.TabPage();
			this.UsersTV = new System.Windows.Forms.TreeView();
			this.LogsPage = new System.Windows.Forms.TabPage();
			this.ServerLogTB = new System.Windows.Forms.TextBox();
			this.SessionsPage = new System.Windows.Forms.TabPage();
			this.SessionsLogsLB = new System.Windows.Forms.ListBox();
			this.SessionLogTB = new System.Windows.Forms.TextBox();
			this.ChatroomsPage = new System.Windows.Forms.TabPage();
			this.ChatroomsLogsLB = new System.Windows.Forms.ListBox();
			this.ChatroomTB = new System.Windows.Forms.TextBox();
			this.roundedPanel1 = new SolvoTra.DisplayControls.RoundedPanel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.LogTB = new System.Windows.Forms.TextBox();
			this.ServerLbl = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.NetSupportTV = new System.Windows.Forms.TreeView();
			this.NetSupportCM = new System.Windows.Forms.ContextMenu();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.StatusLbl = new System.Windows.Forms.Label();
			this.NetworkTabControl = new System.Windows.Forms.TabControl();
			this.NetworkTabPage = new System.Windows.Forms.TabPage();
			this.SessionDB = new System.Windows.Forms.TabPage();
			this.roundedPanel2 = new SolvoTra.DisplayControls.RoundedPanel();
			this.SessionsListView = new System.Windows.Forms.ListView();
			this.NameHeader = new System.Windows.Forms.ColumnHeader();
			this.SizeHeader = new System.Windows.Forms.ColumnHeader();
			this.DateUploadedHeader = new System.Windows.Forms.ColumnHeader();
			this.UploaderHeader = new System.Windows.Forms.ColumnHeader();
			this.LengthHeader = new System.Windows.Forms.ColumnHeader();
			this.DescriptionHeader = new System.Windows.Forms.ColumnHeader();
			this.SessionCM = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.MoveSessionToCBmenuitem = new System.Windows.Forms.ToolStripComboBox();
			this.commitMoveSessionMI = new System.Windows.Forms.ToolStripMenuItem();
			this.PlayBtn = new System.Windows.Forms.Button();
			this.DownloadBtn = new System.Windows.Forms.Button();
			this.UploadBtn = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.DirTV = new System.Windows.Forms.TreeView();
			this.DirectoryCM = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.createToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.movetoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MoveDirToCBmenuitem = new System.Windows.Forms.ToolStripComboBox();
			this.commitMoveDirMI = new System.Windows.Forms.ToolStripMenuItem();
			this.DeleteDirMI = new System.Windows.Forms.ToolStripMenuItem();
			this.label4 = new System.Windows.Forms.Label();
			this.ServerLogsPage = new System.Windows.Forms.TabPage();
			this.roundedPanel3 = new SolvoTra.DisplayControls.RoundedPanel();
			System.Windows.Forms.ToolStripMenuItem DeleteSessionMI = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.TabControl AdminTC = new System.Windows.Forms.TabControl();
			AdminTC.SuspendLayout();
			this.UsersPage.SuspendLayout();
			this.LogsPage.SuspendLayout();
			this.SessionsPage.SuspendLayout();
			this.ChatroomsPage.SuspendLayout();
			this.roundedPanel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.NetworkTabControl.SuspendLayout();
			this.NetworkTabPage.SuspendLayout();
			this.SessionDB.SuspendLayout();
			this.roundedPanel2.SuspendLayout();
			this.SessionCM.SuspendLayout();
			this.DirectoryCM.SuspendLayout();
			this.ServerLogsPage.SuspendLayout();
			this.roundedPanel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// DeleteSessionMI
			// 
			DeleteSessionMI.Name = "DeleteSessionMI";
			DeleteSessionMI.Size = new System.Drawing.Size(130, 22);
			DeleteSessionMI.Text = "Delete";
			DeleteSessionMI.Click += new System.EventHandler(this.DeleteSessionMI_Click);
			// 
			// AdminTC
			// 
			AdminTC.Controls.Add(this.UsersPage);
			AdminTC.Controls.Add(this.LogsPage);
			AdminTC.Controls.Add(this.SessionsPage);
			AdminTC.Controls.Add(this.ChatroomsPage);
			AdminTC.Dock = System.Windows.Forms.DockStyle.Fill;
			AdminTC.Location = new System.Drawing.Point(7, 7);
			AdminTC.Name = "AdminTC";
			AdminTC.SelectedIndex = 0;
			AdminTC.Size = new System.Drawing.Size(784, 425);
			AdminTC.TabIndex = 7;
			AdminTC.TabStop = false;
			AdminTC.DoubleClick += new System.EventHandler(this.AdminTC_DoubleClick);
			// 
			// UsersPage
			// 
			this.UsersPage.Controls.Add(this.UsersTV);
			this.UsersPage.Location = new System.Drawing.Point(4, 22);
			this.UsersPage.Name = "UsersPage";
			this.UsersPage.Padding = new System.Windows.Forms.Padding(3);
			this.UsersPage.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.UsersPage.Size = new System.Drawing.Size(776, 399);
			this.UsersPage.TabIndex = 0;
			this.UsersPage.Text = "Online Users";
			this.UsersPage.UseVisualStyleBackColor = true;
			// 
			// UsersTV
			// 
			this.UsersTV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.UsersTV.Location = new System.Drawing.Point(6, 6);
			this.UsersTV.Name = "UsersTV";
			this.UsersTV.ShowRootLines = false;
			this.UsersTV.Size = new System.Drawing.Size(764, 387);
			this.UsersTV.Sorted = true;
			this.UsersTV.TabIndex = 5;
			// 
			// LogsPage
			// 
			this.LogsPage.Controls.Add(this.ServerLogTB);
			this.LogsPage.Location = new System.Drawing.Point(4, 22);
			this.LogsPage.Name = "LogsPage";
			this.LogsPage.Padding = new System.Windows.Forms.Padding(3);
			this.LogsPage.Size = new System.Drawing.Size(776, 399);
			this.LogsPage.TabIndex = 1;
			this.LogsPage.Text = "Server Logs";
			this.LogsPage.UseVisualStyleBackColor = true;
			// 
			// ServerLogTB
			// 
			this.ServerLogTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ServerLogTB.Location = new System.Drawing.Point(6, 6);
			this.ServerLogTB.Multiline = true;
			this.ServerLogTB.Name = "ServerLogTB";
			this.ServerLogTB.ReadOnly = true;
			this.ServerLogTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.ServerLogTB.Size = new System.Drawing.Size(767, 387);
			this.ServerLogTB.TabIndex = 0;
			this.ServerLogTB.WordWrap = false;
			// 
			// SessionsPage
			// 
			this.SessionsPage.Controls.Add(this.SessionsLogsLB);
			this.SessionsPage.Controls.Add(this.SessionLogTB);
			this.SessionsPage.Location = new System.Drawing.Point(4, 22);
			this.SessionsPage.Name = "SessionsPage";
			this.SessionsPage.Padding = new System.Windows.Forms.Padding(3);
			this.SessionsPage.Size = new System.Drawing.Size(776, 399);
			this.SessionsPage.TabIndex = 2;
			this.SessionsPage.Text = "Online Sessions Log";
			this.SessionsPage.UseVisualStyleBackColor = true;
			// 
			// SessionsLogsLB
			// 
			this.SessionsLogsLB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.SessionsLogsLB.FormattingEnabled = true;
			this.SessionsLogsLB.Location = new System.Drawing.Point(6, 6);
			this.SessionsLogsLB.Name = "SessionsLogsLB";
			this.SessionsLogsLB.Size = new System.Drawing.Size(181, 368);
			this.SessionsLogsLB.TabIndex = 2;
			this.SessionsLogsLB.DoubleClick += new System.EventHandler(this.SessionsLogsLB_DoubleClick);
			// 
			// SessionLogTB
			// 
			this.SessionLogTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.SessionLogTB.Location = new System.Drawing.Point(193, 6);
			this.SessionLogTB.Multiline = true;
			this.SessionLogTB.Name = "SessionLogTB";
			this.SessionLogTB.ReadOnly = true;
			this.SessionLogTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.SessionLogTB.Size = new System.Drawing.Size(580, 385);
			this.SessionLogTB.TabIndex = 1;
			this.SessionLogTB.WordWrap = false;
			// 
			// ChatroomsPage
			// 
			this.ChatroomsPage.Controls.Add(this.ChatroomsLogsLB);
			this.ChatroomsPage.Controls.Add(this.ChatroomTB);
			this.ChatroomsPage.Location = new System.Drawing.Point(4, 22);
			this.ChatroomsPage.Name = "ChatroomsPage";
			this.ChatroomsPage.Padding = new System.Windows.Forms.Padding(3);
			this.ChatroomsPage.Size = new System.Drawing.Size(776, 399);
			this.ChatroomsPage.TabIndex = 3;
			this.ChatroomsPage.Text = "Chatrooms Log";
			this.ChatroomsPage.UseVisualStyleBackColor = true;
			// 
			// ChatroomsLogsLB
			// 
			this.ChatroomsLogsLB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.ChatroomsLogsLB.FormattingEnabled = true;
			this.ChatroomsLogsLB.Location = new System.Drawing.Point(6, 6);
			this.ChatroomsLogsLB.Name = "ChatroomsLogsLB";
			this.ChatroomsLogsLB.Size = new System.Drawing.Size(181, 368);
			this.ChatroomsLogsLB.TabIndex = 4;
			this.ChatroomsLogsLB.DoubleClick += new System.EventHandler(this.ChatroomsLogsLB_DoubleClick);
			// 
			// ChatroomTB
			// 
			this.ChatroomTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ChatroomTB.Location = new System.Drawing.Point(193, 6);
			this.ChatroomTB.Multiline = true;
			this.ChatroomTB.Name = "ChatroomTB";
			this.ChatroomTB.ReadOnly = true;
			this.ChatroomTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.ChatroomTB.Size = new System.Drawing.Size(580, 385);
			this.ChatroomTB.TabIndex = 3;
			this.ChatroomTB.WordWrap = false;
			// 
			// roundedPanel1
			// 
			this.roundedPanel1.BackColor = System.Drawing.SystemColors.Control;
			this.roundedPanel1.Controls.Add(this.groupBox2);
			this.roundedPanel1.Controls.Add(this.ServerLbl);
			this.roundedPanel1.Controls.Add(this.label2);
			this.roundedPanel1.Controls.Add(this.label1);
			this.roundedPanel1.Controls.Add(this.groupBox1);
			this.roundedPanel1.Controls.Add(this.StatusLbl);
			this.roundedPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.roundedPanel1.Location = new System.Drawing.Point(3, 3);
			this.roundedPanel1.Name = "roundedPanel1";
			this.roundedPanel1.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel1.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel1.Radius = 15;
			this.roundedPanel1.Size = new System.Drawing.Size(798, 439);
			this.roundedPanel1.TabIndex = 0;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.BackColor = System.Drawing.Color.Transparent;
			this.groupBox2.Controls.Add(this.LogTB);
			this.groupBox2.Location = new System.Drawing.Point(8, 64);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(581, 366);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Network Log";
			// 
			// LogTB
			// 
			this.LogTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.LogTB.Location = new System.Drawing.Point(8, 16);
			this.LogTB.Multiline = true;
			this.LogTB.Name = "LogTB";
			this.LogTB.ReadOnly = true;
			this.LogTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.LogTB.Size = new System.Drawing.Size(565, 342);
			this.LogTB.TabIndex = 0;
			// 
			// ServerLbl
			// 
			this.ServerLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ServerLbl.BackColor = System.Drawing.Color.Transparent;
			this.ServerLbl.Location = new System.Drawing.Point(48, 16);
			this.ServerLbl.Name = "ServerLbl";
			this.ServerLbl.Size = new System.Drawing.Size(541, 16);
			this.ServerLbl.TabIndex = 3;
			this.ServerLbl.Text = "...............";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Status:";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Server:";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.Controls.Add(this.NetSupportTV);
			this.groupBox1.Location = new System.Drawing.Point(597, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(192, 422);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Chat rooms and sessions";
			// 
			// NetSupportTV
			// 
			this.NetSupportTV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.NetSupportTV.ContextMenu = this.NetSupportCM;
			this.NetSupportTV.ImageIndex = 0;
			this.NetSupportTV.ImageList = this.imageList;
			this.NetSupportTV.Location = new System.Drawing.Point(8, 16);
			this.NetSupportTV.Name = "NetSupportTV";
			this.NetSupportTV.SelectedImageIndex = 0;
			this.NetSupportTV.ShowRootLines = false;
			this.NetSupportTV.Size = new System.Drawing.Size(176, 398);
			this.NetSupportTV.TabIndex = 0;
			this.NetSupportTV.DoubleClick += new System.EventHandler(this.NetSupportTV_DoubleClick);
			this.NetSupportTV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.NetSupportTV_MouseDown);
			// 
			// NetSupportCM
			// 
			this.NetSupportCM.Popup += new System.EventHandler(this.NetSupportCM_Popup);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "User.ico");
			this.imageList.Images.SetKeyName(1, "StimServer.ico");
			// 
			// StatusLbl
			// 
			this.StatusLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.StatusLbl.BackColor = System.Drawing.Color.Transparent;
			this.StatusLbl.Location = new System.Drawing.Point(48, 40);
			this.StatusLbl.Name = "StatusLbl";
			this.StatusLbl.Size = new System.Drawing.Size(541, 16);
			this.StatusLbl.TabIndex = 2;
			this.StatusLbl.Text = "...............";
			// 
			// NetworkTabControl
			// 
			this.NetworkTabControl.Controls.Add(this.NetworkTabPage);
			this.NetworkTabControl.Controls.Add(this.SessionDB);
			this.NetworkTabControl.Controls.Add(this.ServerLogsPage);
			this.NetworkTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.NetworkTabControl.Location = new System.Drawing.Point(0, 0);
			this.NetworkTabControl.Name = "NetworkTabControl";
			this.NetworkTabControl.SelectedIndex = 0;
			this.NetworkTabControl.Size = new System.Drawing.Size(812, 471);
			this.NetworkTabControl.TabIndex = 1;
			// 
			// NetworkTabPage
			// 
			this.NetworkTabPage.Controls.Add(this.roundedPanel1);
			this.NetworkTabPage.Location = new System.Drawing.Point(4, 22);
			this.NetworkTabPage.Name = "NetworkTabPage";
			this.NetworkTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.NetworkTabPage.Size = new System.Drawing.Size(804, 445);
			this.NetworkTabPage.TabIndex = 0;
			this.NetworkTabPage.Text = "Network";
			this.NetworkTabPage.UseVisualStyleBackColor = true;
			// 
			// SessionDB
			// 
			this.SessionDB.Controls.Add(this.roundedPanel2);
			this.SessionDB.Location = new System.Drawing.Point(4, 22);
			this.SessionDB.Name = "SessionDB";
			this.SessionDB.Padding = new System.Windows.Forms.Padding(3);
			this.SessionDB.Size = new System.Drawing.Size(804, 445);
			this.SessionDB.TabIndex = 1;
			this.SessionDB.Text = "Sessions Database";
			this.SessionDB.UseVisualStyleBackColor = true;
			// 
			// roundedPanel2
			// 
			this.roundedPanel2.Controls.Add(this.SessionsListView);
			this.roundedPanel2.Controls.Add(this.PlayBtn);
			this.roundedPanel2.Controls.Add(this.DownloadBtn);
			this.roundedPanel2.Controls.Add(this.UploadBtn);
			this.roundedPanel2.Controls.Add(this.label3);
			this.roundedPanel2.Controls.Add(this.DirTV);
			this.roundedPanel2.Controls.Add(this.label4);
			this.roundedPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.roundedPanel2.Location = new System.Drawing.Point(3, 3);
			this.roundedPanel2.Name = "roundedPanel2";
			this.roundedPanel2.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel2.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel2.Radius = 15;
			this.roundedPanel2.Size = new System.Drawing.Size(798, 439);
			this.roundedPanel2.TabIndex = 2;
			// 
			// SessionsListView
			// 
			this.SessionsListView.AllowColumnReorder = true;
			this.SessionsListView.AllowDrop = true;
			this.SessionsListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.SessionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameHeader,
            this.SizeHeader,
            this.DateUploadedHeader,
            this.UploaderHeader,
            this.LengthHeader,
            this.DescriptionHeader});
			this.SessionsListView.ContextMenuStrip = this.SessionCM;
			this.SessionsListView.FullRowSelect = true;
			this.SessionsListView.Location = new System.Drawing.Point(230, 23);
			this.SessionsListView.Name = "SessionsListView";
			this.SessionsListView.Size = new System.Drawing.Size(557, 381);
			this.SessionsListView.TabIndex = 26;
			this.SessionsListView.UseCompatibleStateImageBehavior = false;
			this.SessionsListView.View = System.Windows.Forms.View.Details;
			this.SessionsListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.SessionsListView_DragEnter);
			this.SessionsListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.SessionsListView_DragDrop);
			this.SessionsListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SessionsListView_KeyDown);
			this.SessionsListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.SessionsListView_ColumnClick);
			this.SessionsListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.SessionsListView_ItemSelectionChanged);
			this.SessionsListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.SessionsListView_ItemDrag);
			// 
			// NameHeader
			// 
			this.NameHeader.Text = "Name";
			// 
			// SizeHeader
			// 
			this.SizeHeader.Text = "Size";
			// 
			// DateUploadedHeader
			// 
			this.DateUploadedHeader.Text = "DateUploaded";
			this.DateUploadedHeader.Width = 98;
			// 
			// UploaderHeader
			// 
			this.UploaderHeader.Text = "Uploader";
			// 
			// LengthHeader
			// 
			this.LengthHeader.Text = "Length";
			// 
			// DescriptionHeader
			// 
			this.DescriptionHeader.Text = "Description";
			this.DescriptionHeader.Width = 86;
			// 
			// SessionCM
			// 
			this.SessionCM.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2,
            DeleteSessionMI});
			this.SessionCM.Name = "DirectoryCM";
			this.SessionCM.Size = new System.Drawing.Size(131, 48);
			this.SessionCM.Opening += new System.ComponentModel.CancelEventHandler(this.SessionCM_Opening);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MoveSessionToCBmenuitem,
            this.commitMoveSessionMI});
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(130, 22);
			this.toolStripMenuItem2.Text = "Move To...";
			// 
			// MoveSessionToCBmenuitem
			// 
			this.MoveSessionToCBmenuitem.Name = "MoveSessionToCBmenuitem";
			this.MoveSessionToCBmenuitem.Size = new System.Drawing.Size(121, 23);
			// 
			// commitMoveSessionMI
			// 
			this.commitMoveSessionMI.Name = "commitMoveSessionMI";
			this.commitMoveSessionMI.Size = new System.Drawing.Size(181, 22);
			this.commitMoveSessionMI.Text = "Commit";
			this.commitMoveSessionMI.Click += new System.EventHandler(this.commitMoveSessionMI_Click);
			// 
			// PlayBtn
			// 
			this.PlayBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PlayBtn.Enabled = false;
			this.PlayBtn.Location = new System.Drawing.Point(339, 411);
			this.PlayBtn.Name = "PlayBtn";
			this.PlayBtn.Size = new System.Drawing.Size(100, 23);
			this.PlayBtn.TabIndex = 25;
			this.PlayBtn.Text = "Play";
			this.PlayBtn.UseVisualStyleBackColor = true;
			this.PlayBtn.Click += new System.EventHandler(this.PlayBtn_Click);
			// 
			// DownloadBtn
			// 
			this.DownloadBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.DownloadBtn.Enabled = false;
			this.DownloadBtn.Location = new System.Drawing.Point(687, 411);
			this.DownloadBtn.Name = "DownloadBtn";
			this.DownloadBtn.Size = new System.Drawing.Size(100, 23);
			this.DownloadBtn.TabIndex = 9;
			this.DownloadBtn.Text = "Download";
			this.DownloadBtn.UseVisualStyleBackColor = true;
			this.DownloadBtn.Click += new System.EventHandler(this.DownloadBtn_Click);
			// 
			// UploadBtn
			// 
			this.UploadBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.UploadBtn.Enabled = false;
			this.UploadBtn.Location = new System.Drawing.Point(10, 411);
			this.UploadBtn.Name = "UploadBtn";
			this.UploadBtn.Size = new System.Drawing.Size(100, 23);
			this.UploadBtn.TabIndex = 8;
			this.UploadBtn.Text = "Upload";
			this.UploadBtn.UseVisualStyleBackColor = true;
			this.UploadBtn.Click += new System.EventHandler(this.UploadBtn_Click);
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Location = new System.Drawing.Point(227, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 23);
			this.label3.TabIndex = 7;
			this.label3.Text = "Sessions:";
			// 
			// DirTV
			// 
			this.DirTV.AllowDrop = true;
			this.DirTV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
			this.DirTV.ContextMenuStrip = this.DirectoryCM;
			this.DirTV.Location = new System.Drawing.Point(10, 23);
			this.DirTV.Name = "DirTV";
			this.DirTV.ShowRootLines = false;
			this.DirTV.Size = new System.Drawing.Size(209, 381);
			this.DirTV.Sorted = true;
			this.DirTV.TabIndex = 5;
			this.DirTV.DragDrop += new System.Windows.Forms.DragEventHandler(this.DirTV_DragDrop);
			this.DirTV.DragOver += new System.Windows.Forms.DragEventHandler(this.DirTV_DragOver);
			this.DirTV.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.DirTV_AfterSelect);
			this.DirTV.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DirTV_KeyDown);
			this.DirTV.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.DirTV_ItemDrag);
			this.DirTV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DirTV_MouseDown);
			// 
			// DirectoryCM
			// 
			this.DirectoryCM.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createToolStripMenuItem,
            this.movetoolStripMenuItem,
            this.DeleteDirMI});
			this.DirectoryCM.Name = "DirectoryCM";
			this.DirectoryCM.Size = new System.Drawing.Size(131, 70);
			this.DirectoryCM.Opening += new System.ComponentModel.CancelEventHandler(this.DirectoryCM_Opening);
			// 
			// createToolStripMenuItem
			// 
			this.createToolStripMenuItem.Name = "createToolStripMenuItem";
			this.createToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
			this.createToolStripMenuItem.Text = "Create";
			this.createToolStripMenuItem.Click += new System.EventHandler(this.CreateDirMI_Click);
			// 
			// movetoolStripMenuItem
			// 
			this.movetoolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MoveDirToCBmenuitem,
            this.commitMoveDirMI});
			this.movetoolStripMenuItem.Name = "movetoolStripMenuItem";
			this.movetoolStripMenuItem.Size = new System.Drawing.Size(130, 22);
			this.movetoolStripMenuItem.Text = "Move To...";
			// 
			// MoveDirToCBmenuitem
			// 
			this.MoveDirToCBmenuitem.Name = "MoveDirToCBmenuitem";
			this.MoveDirToCBmenuitem.Size = new System.Drawing.Size(121, 23);
			// 
			// commitMoveDirMI
			// 
			this.commitMoveDirMI.Name = "commitMoveDirMI";
			this.commitMoveDirMI.Size = new System.Drawing.Size(181, 22);
			this.commitMoveDirMI.Text = "Commit";
			this.commitMoveDirMI.Click += new System.EventHandler(this.commitMoveDirMI_Click);
			// 
			// DeleteDirMI
			// 
			this.DeleteDirMI.Name = "DeleteDirMI";
			this.DeleteDirMI.Size = new System.Drawing.Size(130, 22);
			this.DeleteDirMI.Text = "Delete";
			this.DeleteDirMI.Click += new System.EventHandler(this.DeleteDirMI_Click);
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(10, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 23);
			this.label4.TabIndex = 4;
			this.label4.Text = "Directories:";
			// 
			// ServerLogsPage
			// 
			this.ServerLogsPage.Controls.Add(this.roundedPanel3);
			this.ServerLogsPage.Location = new System.Drawing.Point(4, 22);
			this.ServerLogsPage.Name = "ServerLogsPage";
			this.ServerLogsPage.Padding = new System.Windows.Forms.Padding(3);
			this.ServerLogsPage.Size = new System.Drawing.Size(804, 445);
			this.ServerLogsPage.TabIndex = 2;
			this.ServerLogsPage.Text = "Server Logs";
			this.ServerLogsPage.UseVisualStyleBackColor = true;
			this.ServerLogsPage.Enter += new System.EventHandler(this.ServerLogsPage_Enter);
			// 
			// roundedPanel3
			// 
			this.roundedPanel3.Controls.Add(AdminTC);
			this.roundedPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.roundedPanel3.Location = new System.Drawing.Point(3, 3);
			this.roundedPanel3.Name = "roundedPanel3";
			this.roundedPanel3.Padding = new System.Windows.Forms.Padding(7);
			this.roundedPanel3.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel3.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel3.Radius = 15;
			this.roundedPanel3.Size = new System.Drawing.Size(798, 439);
			this.roundedPanel3.TabIndex = 8;
			// 
			// NetSupportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(812, 471);
			this.Controls.Add(this.NetworkTabControl);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(600, 400);
			this.Name = "NetSupportForm";
			this.Text = "Network";
			AdminTC.ResumeLayout(false);
			this.UsersPage.ResumeLayout(false);
			this.LogsPage.ResumeLayout(false);
			this.LogsPage.PerformLayout();
			this.SessionsPage.ResumeLayout(false);
			this.SessionsPage.PerformLayout();
			this.ChatroomsPage.ResumeLayout(false);
			this.ChatroomsPage.PerformLayout();
			this.roundedPanel1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.NetworkTabControl.ResumeLayout(false);
			this.NetworkTabPage.ResumeLayout(false);
			this.SessionDB.ResumeLayout(false);
			this.roundedPanel2.ResumeLayout(false);
			this.SessionCM.ResumeLayout(false);
			this.DirectoryCM.ResumeLayout(false);
			this.ServerLogsPage.ResumeLayout(false);
			this.roundedPanel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion

		//=====================
		// GUI logic
		//=====================
		private void ChatroomsLB_DoubleClick( object sender, System.EventArgs e )
		{
			if( ((ListBox)sender).SelectedItem == null )
				return;
			ChatroomSelected(((ListBox)sender).SelectedItem);
		}

		/// <summary>
		/// Blocks the calling thread until the line has been added on the UI thread.
		/// </summary>
		public void AddToNetworkLog( string LogStr )
		{
			Invoke( new AddToNetworkLogDlg( UnSafe_AddToNetworkLog ), new Object[]{LogStr}  );
		}
		/// <summary>
		/// Adds a line with a timestamp, for example "&lt;time&gt; - Connected". The whole text is
		/// rebuilt on every call, so the cost grows with the log's length.
		/// </summary>
		private void UnSafe_AddToNetworkLog( string LogStr )
		{
			// DateTime.Now is turned into text with the current culture's default date and time
			// format.
			this.LogTB.Text  = this.LogTB.Text + DateTime.Now + " - " +  LogStr + "\r\n";
		}
		private delegate void AddToNetworkLogDlg( string LogStr );

		/// <summary>
		/// These five handlers are attached to the menu items that NetSupportCM_Popup creates. Each
		/// only calls its launcher.
		/// </summary>
		private void CreateRoomMI_Click( object sender, System.EventArgs e )
		{
			CreateRoomClick();
		}

		private void RefreshRoomsListMI_Click( object sender, System.EventArgs e )
		{
			RefreshRoomsListClick();
		}

		private void CreateSessionMI_Click( object sender, System.EventArgs e )
		{
			CreateSessionClick();
		}
		
		private void CreateAISessionMI_Click( object sender, System.EventArgs e )
		{
			CreateAISessionClick();
		}

		private void RefreshSessionsListMI_Click( object sender, System.EventArgs e )
		{
			RefreshSessionsClick();
		}
		
		/// <summary>
		/// Rebuilds the menu for the part of the tree that was clicked, so each right-click shows
		/// only actions for chat rooms or for sessions.
		/// </summary>
		private void NetSupportCM_Popup(object sender, System.EventArgs e)
		{
			// The empty-space case offers only the two refresh actions. NetSupportTV_MouseDown
			// clears the selection when the click misses every node.
			if (NetSupportTV.SelectedNode == null)
			{
				NetSupportCM.MenuItems.Clear();
				NetSupportCM.MenuItems.Add(new MenuItem("Refresh rooms list", new EventHandler(this.RefreshRoomsListMI_Click)));
				NetSupportCM.MenuItems.Add(new MenuItem("Refresh sessions list", new EventHandler(this.RefreshSessionsListMI_Click)));
			}
			else if (NetSupportTV.SelectedNode == m_ChatroomsTN || NetSupportTV.SelectedNode.Parent == m_ChatroomsTN)
			{
				// The three branches cover every node this form adds, because each node is one of
				// the two roots or one of their direct children.
				NetSupportCM.MenuItems.Clear();
				NetSupportCM.MenuItems.Add(new MenuItem("Create a chat room", new EventHandler(this.CreateRoomMI_Click)));
				NetSupportCM.MenuItems.Add(new MenuItem("Refresh rooms list", new EventHandler(this.RefreshRoomsListMI_Click)));
			}
			else if (NetSupportTV.SelectedNode == m_SharedSessionsTN || NetSupportTV.SelectedNode.Parent == m_SharedSessionsTN)
			{
				NetSupportCM.MenuItems.Clear();
				NetSupportCM.MenuItems.Add(new MenuItem("Create a shared session", new EventHandler(this.CreateSessionMI_Click)));
				NetSupportCM.MenuItems.Add(new MenuItem("Create a shared AI session", new EventHandler(this.CreateAISessionMI_Click)));
				NetSupportCM.MenuItems.Add(new MenuItem("Refresh sessions list", new EventHandler(this.RefreshSessionsListMI_Click)));
			}
		}

		/// <summary>
		/// Only child nodes raise a selection; double-clicking a category root does nothing.
		/// </summary>
		private void NetSupportTV_DoubleClick(object sender, System.EventArgs e)
		{
			if (NetSupportTV.SelectedNode == null)
				return;
			// The Tag is passed unchanged, so handlers receive the ChatRoomData or
			// SharedSessionData stored when the node was added.
			if (NetSupportTV.SelectedNode.Parent == m_ChatroomsTN)
			{
				ChatroomSelected(NetSupportTV.SelectedNode.Tag);
			}
			else if (NetSupportTV.SelectedNode.Parent == m_SharedSessionsTN)
			{
				SessionSelected(NetSupportTV.SelectedNode.Tag);
			}
		}

		/// <summary>
		/// Selects the node under the cursor on any mouse button, so right-click menus act on the
		/// clicked node. A click on empty space clears the selection.
		/// </summary>
		private void NetSupportTV_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// GetNodeAt returns null below the last node. The selection is then cleared, and the
			// next popup shows the refresh-only menu.
			TreeNode clickedNode = ((TreeView)sender).GetNodeAt(e.X, e.Y);
			((TreeView)sender).SelectedNode = clickedNode;
		}
        
		/// <summary>
		/// Set as SessionsListView.ListViewItemSorter. The ListView passes two ListViewItem rows to
		/// Compare whenever it sorts.
		/// </summary>
		private class ListViewItemComparer : System.Collections.IComparer
		{
            /// <summary>
            /// False gives ascending order. SessionsListView_ColumnClick flips it when the same
            /// column is clicked again.
            /// </summary>
            private bool m_ReverseOrder;
            public bool ReverseOrder
            {
                get { return m_ReverseOrder; }
                set { m_ReverseOrder = value; }
            }

            /// <summary>
            /// Index into SubItems. Index 0 is the item's own text (the session name), and 1 to 5
            /// are Size, DateUploaded, Uploader, Length and Description.
            /// </summary>
            private int m_col;
			public int Col
			{
				get{ return m_col; }
				set{ m_col = value; }
			}
            /// <summary>
            /// Same as passing column 0: sort by name, ascending.
            /// </summary>
            public ListViewItemComparer()
			{
				m_col = 0;
                m_ReverseOrder = false;
			}
			/// <summary>
			/// column must be a valid SubItems index for every row. RefreshSessions gives each row
			/// six, so 0 to 5 are valid.
			/// </summary>
			public ListViewItemComparer(int column)
			{
				m_col = column;
                m_ReverseOrder = false;
			}

            /// <summary>
            /// Gives -1 or 1 to multiply each result by, so a single flag flips every branch of
            /// Compare.
            /// </summary>
            private int Reverse
            {
                get { return m_ReverseOrder ? -1 : 1; }
            }

			/// <summary>
			/// Orders two session rows by the column in Col, choosing the comparison from the type
			/// of that cell's Tag: DateTime, long and TimeSpan compare by value, and a null Tag or
			/// any other type compares by the shown text. The type is taken from x only, so both
			/// rows must carry the same Tag type in that column, as RefreshSessions arranges.
			/// </summary>
			public int Compare(object x, object y)
			{
				// Name, Uploader and Description cells carry no Tag, so they sort as plain text.
				if (((ListViewItem)x).SubItems[m_col].Tag == null)
					return Reverse * String.Compare(((ListViewItem)x).SubItems[m_col].Text,
						((ListViewItem)y).SubItems[m_col].Text);

				// Dates compare by value, because the shown short date text would not sort in time
				// order.
				if (((ListViewItem)x).SubItems[m_col].Tag.GetType() == typeof(System.DateTime))
					return Reverse * DateTime.Compare((DateTime)((ListViewItem)x).SubItems[m_col].Tag,
										(DateTime)((ListViewItem)y).SubItems[m_col].Tag);

				// The long difference is cast to int. For sizes 5000 and 3000 the result is 2000,
				// so the first row sorts after the second.
				if (((ListViewItem)x).SubItems[m_col].Tag.GetType() == typeof(long))
					return Reverse * (int)((long)((ListViewItem)x).SubItems[m_col].Tag -
										(long)((ListViewItem)y).SubItems[m_col].Tag);

				// Lengths compare as TimeSpan values rather than by their text.
				if (((ListViewItem)x).SubItems[m_col].Tag.GetType() == typeof(TimeSpan))
					return Reverse * TimeSpan.Compare((TimeSpan)((ListViewItem)x).SubItems[m_col].Tag,
										(TimeSpan)((ListViewItem)y).SubItems[m_col].Tag);

				// Any other Tag type falls back to the shown text, compared with the current
				// culture, where "10" sorts before "9".
				return Reverse * String.Compare(((ListViewItem)x).SubItems[m_col].Text,
						((ListViewItem)y).SubItems[m_col].Text);
			} 
		}

        #region Load/Unload Sessions/SessionDirs Methods
        #region SessionsDBDlgs
        #region LoadSession Methods
        /// <summary>
        /// LoadSession_Unsafe is public and can be called directly, but only from the UI thread.
        /// LoadSession builds this delegate for other threads.
        /// </summary>
        public delegate void LoadSessionDlg(SDBSessionFile SessionFile);
        public void LoadSession( SDBSessionFile SessionFile ) {
            Invoke( new LoadSessionDlg( LoadSession_Unsafe  ), new object[] { SessionFile } );
        }

        /// <summary>
        /// Adds the file only to the parent's SDBDirectory object. The list view shows it only
        /// after the next RefreshSessions.
        /// </summary>
        public void LoadSession_Unsafe(SDBSessionFile SessionFile) {
            // GetDirNode searches the whole of DirTV, so the parent may be at any depth.
            TreeNode ParentDir = this.GetDirNode(SessionFile.ParentDirectoryID);
            // A session whose parent is not loaded, or whose parent node holds something other
            // than a directory, is dropped without notice.
            if (ParentDir == null || ParentDir.Tag == null || !(ParentDir.Tag is SDBDirectory))
                return;
            ((SDBDirectory)ParentDir.Tag).AddFile(SessionFile);            
        }
        #endregion

        #region LoadDir Methods
        public delegate void LoadDirDlg(SDBDirectory Dir);
        public void LoadDir( SDBDirectory Dir ) {
            Invoke( new LoadDirDlg( LoadDir_Unsafe  ), new object[] { Dir } );
        }

        /// <summary>
        /// A DirectoryID of zero or less is taken as the root and replaces the whole tree. Any
        /// other directory is placed under its parent. If the parent is not loaded, nothing is
        /// added.
        /// </summary>
        private void LoadDir_Unsafe( SDBDirectory Dir ) {
            if (Dir.DirectoryID <= 0) {// It is a root dir
                // LoadRootDir builds from the root object's own collection, so subdirectories
                // appear only if that object already contains them.
                LoadRootDir(Dir);
                return;
            }
            
            TreeNode ParentNode = this.GetDirNode(Dir.ParentDirectoryID);
            if (ParentNode == null)
                return;
            // Removes an earlier node with the same ID first, so loading a directory again
            // replaces it instead of adding a copy. The directory selected before stays selected,
            // and the selection changes made here ask the server for nothing.
            long SelectedID = DirTV.SelectedNode == null ? 0 : ((SDBFile)DirTV.SelectedNode.Tag).FileID;
            m_ReloadingDir = true;
            // If the ID is not in the tree yet, UnloadDir_Unsafe finds nothing, and the directory
            // is simply added.
            this.UnloadDir_Unsafe(Dir.DirectoryID);
            // BuildDirNode copies the whole directory subtree held by Dir, so nested directories
            // arrive with it. Directories loaded earlier under the old node are replaced by what
            // Dir holds.
            ParentNode.Nodes.Add(BuildDirNode(Dir));
            ParentNode.Expand();
            // The node is looked up again by ID, because the previously selected node object may
            // have been removed with the old subtree.
            if (this.GetDirNode(SelectedID) != null)
                DirTV.SelectedNode = this.GetDirNode(SelectedID);
            m_ReloadingDir = false;
        }
        #endregion

        #region UnloadDir Methods
        /// <summary>
        /// One signature for SelectDir and UnloadDir. Each takes a single directory FileID.
        /// </summary>
        public delegate void DirActionDlg( long DirID );
        public void SelectDir( long DirID ) {
            Invoke( new DirActionDlg( SelectDir_Unsafe  ), new object[] { DirID } );
        }

        /// <summary>
        /// Setting SelectedNode raises AfterSelect, which loads the sessions. When the node is
        /// already selected, AfterSelect would not fire, so DirSelected is called directly.
        /// </summary>
        private void SelectDir_Unsafe(long DirID) {
            TreeNode DirNode = this.GetDirNode(DirID);
            // An ID that is not in the tree leaves the selection and the list unchanged.
            if( DirNode == null )
                return;
            if (DirTV.SelectedNode != DirNode)
                DirTV.SelectedNode = DirNode;
            else
                DirSelected(DirID);
        }

        
        /// <summary>
        /// Removes the node and all its children from DirTV. The parent's SDBDirectory object still
        /// lists the directory, so a later BuildDirNode from that object would show it again.
        /// </summary>
        public void UnloadDir(long DirID) {
            Invoke(new DirActionDlg(UnloadDir_Unsafe), new object[] { DirID });
        }

        private void UnloadDir_Unsafe(long DirID) {
            TreeNode DirNode = this.GetDirNode(DirID);
            if (DirNode != null)
                DirNode.Remove();
        }

        public delegate void RemoveSessionActionDlg(long ParentDirectoryID, long SessionID);
        /// <summary>
        /// Overload of RemoveSession(SharedSessionData). This one works on the sessions database,
        /// not on the shared-sessions tree.
        /// </summary>
        public void RemoveSession(long ParentDirectoryID, long SessionID)
        {
            Invoke(new RemoveSessionActionDlg(RemoveSession_Unsafe), new object[] { ParentDirectoryID, SessionID });
        }
        
        /// <summary>
        /// The list is refreshed only when it shows the parent directory, the one selected in the
        /// tree.
        /// </summary>
        private void RemoveSession_Unsafe(long ParentDirectoryID, long SessionID) {
            TreeNode DirNode = this.GetDirNode(ParentDirectoryID);
            if (DirNode != null) {
                // Assumes the node's Tag is an SDBDirectory; any other Tag type throws here.
                SDBDirectory Dir = (SDBDirectory)DirNode.Tag;
                // Updates the locally held collection, so the next RefreshSessions no longer lists
                // the session.
                Dir.RemoveFile(SessionID);
            }
            if (DirNode != null && DirTV.SelectedNode == DirNode)
                RefreshSessions(ParentDirectoryID);
        }

        /// <summary>
        /// Rebuilds the session list from the files already held by the directory's SDBDirectory
        /// Tag; it does not ask the server. Play and Download are disabled because clearing the
        /// items also clears the selection.
        /// </summary>
        private void RefreshSessions( long DirID ) {
            SessionsListView.Items.Clear();
            PlayBtn.Enabled = DownloadBtn.Enabled = false;
            TreeNode DirNode = this.GetDirNode(DirID);
            if (DirNode == null)
                return;
            // Only SDBSessionFile entries are listed. Subdirectories in the same collection appear
            // only in DirTV.
            foreach (SDBFile File in (SDBDirectory)DirNode.Tag) {
                if (File is SDBSessionFile) {
                    ListViewItem item = new ListViewItem();
                    item.Tag = File;
                    // Column 0 is the session name. SubItems[0] gets no Tag, so the comparer sorts
                    // names as text.
                    item.Text = ((SDBSessionFile)File).SessionName;
                    // Each sortable cell keeps its raw value in Tag for ListViewItemComparer. Size
                    // is stored as a long and the date as a DateTime, so sorting does not depend
                    // on the shown text.
                    item.SubItems.Add(((SDBSessionFile)File).FileSize.ToString()).Tag = ((SDBSessionFile)File).FileSize; 
                    item.SubItems.Add(((SDBSessionFile)File).UploadedDate.ToShortDateString()).Tag = ((SDBSessionFile)File).UploadedDate;
                    // Uploader gets no Tag and sorts as text, and so does Description.
                    item.SubItems.Add(((SDBSessionFile)File).Uploader);
                    // SessionLength is taken as seconds. A length of 3725 is shown as 01:02:05 and
                    // its Tag holds the TimeSpan used for sorting.
                    item.SubItems.Add(TimeSpan.FromSeconds(((SDBSessionFile)File).SessionLength).ToString()).Tag = TimeSpan.FromSeconds(((SDBSessionFile)File).SessionLength);
                    item.SubItems.Add(((SDBSessionFile)File).Description);
                    // The order of the SubItems.Add calls must match the headers Name, Size,
                    // DateUploaded, Uploader, Length and Description, because the comparer reads
                    // cells by column index.
                    SessionsListView.Items.Add(item);
                
                }
            }

            // With no rows, sizing columns to their content would collapse them, so the header
            // width is used instead.
            if (SessionsListView.Items.Count > 0)
                SessionsListView.AutoResizeColumns( ColumnHeaderAutoResizeStyle.ColumnContent );
            else
                SessionsListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }
        #endregion

        #region get DirNode by ID
        /// <summary>
        /// Depth-first search of DirTV for the node whose Tag has this FileID. Every node in DirTV
        /// must carry an SDBFile Tag, or the cast fails. Returns null when no node matches.
        /// </summary>
        private TreeNode GetDirNode(long DirID) {
            foreach (TreeNode DirNode in DirTV.Nodes) {
                // Top-level nodes are tested here. The overload below tests only children, so both
                // are needed to cover every node.
                if (((SDBFile)DirNode.Tag).FileID == DirID)
                    return DirNode;
                // The search is depth-first: a match deeper under an earlier node is found before
                // a later top-level node.
                TreeNode SubDirNode = GetDirNode(DirID, DirNode);
                if (SubDirNode != null)
                    return SubDirNode;
            }

            return null;
        }

        /// <summary>
        /// Searches below BaseNode only; BaseNode itself is not tested.
        /// </summary>
        private TreeNode GetDirNode(long DirID, TreeNode BaseNode) {
            foreach (TreeNode DirNode in BaseNode.Nodes) {
                if (((SDBFile)DirNode.Tag).FileID == DirID)
                    return DirNode;
                TreeNode SubDirNode = GetDirNode(DirID, DirNode);
                if (SubDirNode != null)
                    return SubDirNode;
            }

            return null;
        }
        #endregion
        #endregion

        #region DirTV helpers
        private void LoadRootDir(SDBDirectory Dir) {
            // The root replaces every node, so only one top-level node is ever in DirTV.
            this.DirTV.Nodes.Clear();
            this.DirTV.Nodes.Add(BuildDirNode(Dir));
            // ExpandAll opens every level. LoadDir_Unsafe expands only the parent it adds to.
            this.DirTV.ExpandAll();
        }

        /// <summary>
        /// Recurses only into SDBDirectory entries. Session files in the same collection are
        /// skipped, so DirTV shows directories only.
        /// </summary>
        private TreeNode BuildDirNode(SDBDirectory Dir) {
            // DirTV is Sorted, so sibling directories appear in name order whatever order they
            // were loaded in.
            TreeNode TN = new TreeNode(Dir.Name);
            TN.Tag = Dir;

            foreach( SDBFile File in Dir) {
                if (!(File is SDBDirectory))
                    continue;
                TN.Nodes.Add(BuildDirNode((SDBDirectory)File));
            }
            return TN;
        }

        private void CreateDirMI_Click(object sender, EventArgs e) {
            CreateDir();
        }

        /// <summary>
        /// Rejects an empty name and the name "Root". A directory created while Root is selected is
        /// given parent -1.
        /// </summary>
        private void CreateDir() {
            QueryForm qf = new QueryForm("New directory name", "");
            // Covers both paths to this method, the Create menu item and the Insert key.
            if (qf.ShowDialog() != DialogResult.OK || qf.Answer == "" || qf.Answer == "Root")
                return;
            // With no directory selected, the typed name is discarded and no event is raised.
            if (this.DirTV.SelectedNode != null) {
                // Root is recognised by its text, not by its ID.
                if (this.DirTV.SelectedNode.Text == "Root")
                    CreateDir(-1, qf.Answer);
                else
                    CreateDir(((SDBFile)this.DirTV.SelectedNode.Tag).FileID, qf.Answer);
            }
        }

        /// <summary>
        /// Directories with ID 0 or less are never deleted, even after the user confirms.
        /// </summary>
        private void DeleteDirMI_Click(object sender, EventArgs e) {
            if (this.DirTV.SelectedNode == null || MessageBox.Show("Are you sure you want to delete this directory?",
                        "Delete confirmation", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            if (((SDBFile)this.DirTV.SelectedNode.Tag).FileID > 0) {
                DeleteDir(((SDBFile)this.DirTV.SelectedNode.Tag).FileID);
            }
        }

        /// <summary>
        /// Any mouse button selects the node under the pointer before DirectoryCM opens, so Opening
        /// sees the clicked node. Because selecting raises AfterSelect, a right-click also loads
        /// that directory's sessions.
        /// </summary>
        private void DirTV_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            TreeNode clickedNode = ((TreeView)sender).GetNodeAt(e.X, e.Y);
            ((TreeView)sender).SelectedNode = clickedNode;
        }
        #endregion

        #region SelectedNode DownloadBtn/UploadBtn/Play handlers
        /// <summary>
        /// Raises one OnDownloadSession per selected row, in selection order.
        /// </summary>
        private void DownloadBtn_Click(object sender, EventArgs e) {
            foreach (ListViewItem item in SessionsListView.SelectedItems) {
                if (item.Tag is SDBFile)
                    DownloadSession(((SDBFile)item.Tag).FileID);
            }
        }

        /// <summary>
        /// When the chosen file cannot be read as a session, the error is shown in a message box
        /// and written to the debug output. The session is uploaded into the selected directory,
        /// with the session's own name passed as its description.
        /// </summary>
        private void UploadBtn_Click(object sender, EventArgs e) {
            try {
                OpenFileDialog OFQ = new OpenFileDialog();
                // The default extension and the filter limit the dialog to .SmrtStm2 session
                // files, the same extension the drag-and-drop path accepts.
                OFQ.DefaultExt = "SmrtStm2";
                OFQ.Filter = "Evlelor files|*.SmrtStm2";
                OFQ.ShowReadOnly = true;
                OFQ.Title = "Upload a evlelor session";
                OFQ.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath) + "\\Sessions";

                SolvoTra.SignalGenerator.Session s;
                if (OFQ.ShowDialog() == DialogResult.OK) {
                    // OpenFile gives a read-only stream of the chosen file. Session.Deserialize
                    // reads the session from it.
                    s = SolvoTra.SignalGenerator.Session.Deserialize(OFQ.OpenFile());
                    // A null session or no directory selected ends the upload without a message.
                    // The exception path shows one only when something throws.
                    if (s != null && this.DirTV.SelectedNode != null && this.DirTV.SelectedNode.Tag is SDBFile) {
                        this.UploadSession(((SDBFile)this.DirTV.SelectedNode.Tag).FileID, s, s.Session_Name);
                    }
                }
            }
            catch (Exception ex) {
                Debug.WriteLine(ex.Message);
                MessageBox.Show(ex.Message, "Upload", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        #endregion

        #region contextmenu popups
        /// <summary>
        /// Directories with FileID 0 or less cannot be moved or deleted. For the others, the move
        /// targets are rebuilt every time the menu opens. With no node selected, the menu is not
        /// shown.
        /// </summary>
        private void DirectoryCM_Opening(object sender, CancelEventArgs e) {

            if (this.DirTV.SelectedNode != null) {
                // The root (ID -1) and any directory with an ID of zero or less cannot be moved or
                // deleted.
                if (((SDBFile)this.DirTV.SelectedNode.Tag).FileID > 0) {
                    this.DeleteDirMI.Enabled = this.movetoolStripMenuItem.Enabled = true;
                    this.MoveDirToCBmenuitem.Items.Clear();
                    // Searches from the node with ID -1, the root. Root is included as a target,
                    // and the selected directory and its subtree are left out.
                    this.LoadObjectCollection(this.MoveDirToCBmenuitem.Items, this.GetDirNode(-1),
                                    ((SDBFile)this.DirTV.SelectedNode.Tag).FileID, true, true);
                    // The walk adds a node before its children, and the root is included, so index
                    // 0 is the root and the menu defaults to moving there.
                    this.MoveDirToCBmenuitem.SelectedIndex = 0;
                }
                else
                    this.DeleteDirMI.Enabled = this.movetoolStripMenuItem.Enabled = false;

            }
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Fills a combo box with move targets by walking the tree from TN. The directory equal to
        /// DiscludeDir is always left out, and when DiscludeSubdirs is set its whole subtree is
        /// skipped. This stops a directory from being moved into itself or into one of its own
        /// children. The root (ID -1) is added only when IncludeRoot is true.
        /// </summary>
        private void LoadObjectCollection(System.Windows.Forms.ComboBox.ObjectCollection col, TreeNode TN, long DiscludeDir,
                    bool DiscludeSubdirs, bool IncludeRoot) {
            // A node without an SDBDirectory Tag ends the walk for that branch.
            if (!(TN.Tag is SDBDirectory))
                return;
            // The excluded directory itself is never added. Its children are still visited when
            // DiscludeSubdirs is false.
            if (((SDBDirectory)TN.Tag).DirectoryID == DiscludeDir) {
                if (DiscludeSubdirs)
                    return;
            }
            else {
                // Example for sessions: with directory 5 open under the root, DiscludeDir 5 and
                // IncludeRoot false leave out -1 and 5 but add every subdirectory of 5.
                if (((SDBDirectory)TN.Tag).DirectoryID != -1 || IncludeRoot)
                    col.Add(TN.Tag);
            }
            // Parents are added before their children, so the combo box lists directories in tree
            // order.
            foreach (TreeNode ctn in TN.Nodes)
                this.LoadObjectCollection(col, ctn, DiscludeDir, DiscludeSubdirs, IncludeRoot);
        }

        /// <summary>
        /// Move targets for sessions leave out the directory that is open now and the root, but do
        /// include its subdirectories.
        /// </summary>
        private void SessionCM_Opening(object sender, CancelEventArgs e) {

            // Unlike DirectoryCM, this menu still opens when no directory is selected or the root
            // is selected. The move list then keeps the items it was last filled with.
            if (this.DirTV.SelectedNode != null) {
                if (((SDBFile)this.DirTV.SelectedNode.Tag).FileID > 0) {
                    this.MoveSessionToCBmenuitem.Items.Clear();
                    this.LoadObjectCollection(this.MoveSessionToCBmenuitem.Items, this.GetDirNode(-1),
                                    ((SDBFile)this.DirTV.SelectedNode.Tag).FileID, false, false);
                    // The list is empty when no directory below the root exists other than the
                    // open one. SelectedItem then stays null.
                    if (this.MoveSessionToCBmenuitem.Items.Count > 0) {
                        this.MoveSessionToCBmenuitem.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Assumes MoveDirToCBmenuitem has a selected item. The Opening handler selects the first
        /// entry.
        /// </summary>
        private void commitMoveDirMI_Click(object sender, EventArgs e) {
            if (this.DirTV.SelectedNode != null) {
                if (((SDBFile)this.DirTV.SelectedNode.Tag).FileID > 0) {
                    // The target's FileID comes from the SDBDirectory chosen in the combo box.
                    // Choosing the root sends -1.
                    this.MoveDir(((SDBFile)this.DirTV.SelectedNode.Tag).FileID, 
                        ((SDBFile)this.MoveDirToCBmenuitem.SelectedItem).FileID);
                }
            }
        }

        /// <summary>
        /// Every selected session goes to the same target. The combo box is empty when no other
        /// directory than the open one exists below the root; nothing is moved then.
        /// </summary>
        private void commitMoveSessionMI_Click(object sender, EventArgs e) {
            foreach (ListViewItem item in SessionsListView.SelectedItems) {
                if (item.Tag is SDBFile && this.MoveSessionToCBmenuitem.SelectedItem != null)
                    this.MoveSession(((SDBFile)item.Tag).FileID,
                        ((SDBFile)this.MoveSessionToCBmenuitem.SelectedItem).FileID);
            }
        }

        /// <summary>
        /// Same rules as the Delete key in SessionsListView_KeyDown: one confirmation, then one
        /// OnDeleteSession per selected row.
        /// </summary>
        private void DeleteSessionMI_Click(object sender, EventArgs e) {
            if (SessionsListView.SelectedItems.Count <= 0 || MessageBox.Show("Are you sure you want to delete these sessions?",
                    "Delete confirmation", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            foreach (ListViewItem item in SessionsListView.SelectedItems) {
                if (item.Tag is SDBFile)
                    DeleteSession(((SDBFile)item.Tag).FileID);
            }
        }
        #endregion
        #endregion

        #region Admin Methods
        #region AdminDlgs
        #region FillUsers Method
        private delegate void FillUsersDlg( UserInfo[] Users );
		/// <summary>
		/// Replaces the whole Users tree with the given array.
		/// </summary>
		public void FillUsers(UserInfo[] Users) {
            Invoke( new FillUsersDlg( FillUsers_Unsafe  ), new object[] { Users } );
		}
        #endregion

        #region User Methods
        /// <summary>
        /// AddUser does not check for an existing node with the same ID. After a repeated add, two
        /// nodes share the key, and UpdateUser then changes neither.
        /// </summary>
        public void AddUser(UserInfo user) {
            Invoke(new UserActionDlg(AddUser_Unsafe), new object[] { user });
        }
        public void RemoveUser(UserInfo user) {
            Invoke(new UserActionDlg(RemoveUser_Unsafe), new object[] { user });
        }
        public void UpdateUser(UserInfo user) {
            Invoke(new UserActionDlg(UpdateUser_Unsafe), new object[] { user });
        }

        private delegate void UserActionDlg(UserInfo user);
        #endregion

        /// <summary>
        /// Shared by the list fillers for sessions and chat rooms.
        /// </summary>
        private delegate void LogAdvancedItemDlg(LogAdvancedItem[] LoggedSessions);
        /// <summary>
        /// Shared by the three log text fillers.
        /// </summary>
        private delegate void LoggedItemsDlg(LogItem[] LoggedItems);

        /// <summary>
        /// Replaces the list of logged sessions. Double-clicking one raises OnGetSessionLog.
        /// </summary>
        public void FillSessions(LogAdvancedItem[] LoggedSessions) {
            Invoke(new LogAdvancedItemDlg(FillSessions_Unsafe), new object[] { LoggedSessions });
        }

        /// <summary>
        /// Shows the entries of one logged session in the text box beside the list.
        /// </summary>
        public void FillSessionLog(LogItem[] LoggedItems) {
            Invoke(new LoggedItemsDlg(FillSessionLog_Unsafe), new object[] { LoggedItems });
        }


        /// <summary>
        /// Chat-room counterpart of FillSessions. Double-clicking an entry raises OnGetChatroomLog.
        /// </summary>
        public void FillChatrooms(LogAdvancedItem[] LoggedSessions) {
            Invoke(new LogAdvancedItemDlg(FillChatrooms_Unsafe), new object[] { LoggedSessions });
        }

        public void FillChatroomLog(LogItem[] LoggedItems) {
            Invoke(new LoggedItemsDlg(FillChatroomLog_Unsafe), new object[] { LoggedItems });
        }

        /// <summary>
        /// Fills the single text box on the Server Logs tab.
        /// </summary>
        public void FillServerLog(LogItem[] LoggedItems) {
            Invoke(new LoggedItemsDlg(FillServerLog_Unsafe), new object[] { LoggedItems });
        }

        #endregion

        /// <summary>
        /// Each user node is keyed by OnlineUserID, so RemoveUser_Unsafe and UpdateUser_Unsafe can
        /// find it with RemoveByKey or Find. A byte attribute equal to 0 is shown by name only; any
        /// other value is shown as name and value.
        /// </summary>
        private void FillUsers_Unsafe(UserInfo[] Users) {
		    UsersTV.SuspendLayout();
			UsersTV.Nodes.Clear();
			foreach(UserInfo user in Users){
				// The Username is the visible text. Two users with the same name are told apart
				// only by their OnlineUserID lines.
				TreeNode node = UsersTV.Nodes.Add(user.Username );
                node.Name = user.OnlineUserID.ToString();
				node.Nodes.Add("OnlineUserID: " + user.OnlineUserID.ToString());
				node.Nodes.Add("SecurityLevel: " + user.SecurityLevel.ToString());
				node.Nodes.Add("State: " + user.State.ToString());
				node.Nodes.Add("Created Time: " + user.CreatedTime.ToString());
				foreach( UserInfo.UserAttribute attrib in user.Attributes)
					if( user[attrib] is byte && (byte)user[attrib] == 0 )
						node.Nodes.Add( attrib.ToString() );
					else
						node.Nodes.Add( attrib.ToString()+" - " + user[attrib].ToString() );
			}
			UsersTV.ExpandAll();
		    UsersTV.ResumeLayout();
        }

        #region User Methods
        /// <summary>
        /// Public, so it can be called directly, but only from the UI thread. It builds the same
        /// node layout as FillUsers_Unsafe and UpdateUser_Unsafe, and the three must be changed
        /// together to keep user nodes alike.
        /// </summary>
        public void AddUser_Unsafe(UserInfo user) {
            UsersTV.SuspendLayout();
            TreeNode node = UsersTV.Nodes.Add(user.Username); 
            node.Name = user.OnlineUserID.ToString();
            node.Nodes.Add("OnlineUserID: " + user.OnlineUserID.ToString());
            node.Nodes.Add("SecurityLevel: " + user.SecurityLevel.ToString());
            node.Nodes.Add("State: " + user.State.ToString());
            node.Nodes.Add("Created Time: " + user.CreatedTime.ToString());
            foreach (UserInfo.UserAttribute attrib in user.Attributes)
                if (user[attrib] is byte && (byte)user[attrib] == 0)
                    node.Nodes.Add(attrib.ToString());
                else
                    node.Nodes.Add(attrib.ToString() + " - " + user[attrib].ToString());
            UsersTV.ExpandAll();
            UsersTV.ResumeLayout(); 
        }

        public void RemoveUser_Unsafe(UserInfo user) {
            UsersTV.SuspendLayout();
            // Only top-level nodes are searched. If no node has the key, nothing changes.
            UsersTV.Nodes.RemoveByKey(user.OnlineUserID.ToString());
            UsersTV.ExpandAll();
            UsersTV.ResumeLayout(); 
        }

        public void UpdateUser_Unsafe(UserInfo user) {
            UsersTV.SuspendLayout();
            // Updates only when exactly one node has this ID. No match, or duplicates, leave the
            // tree unchanged.
            TreeNode[] nodes = UsersTV.Nodes.Find(user.OnlineUserID.ToString(), false);
            if (nodes.Length == 1) {
                TreeNode node = nodes[0];
                node.Text = user.Username;
                // The child lines are rebuilt from scratch, so attributes the user no longer has
                // disappear from the tree.
                node.Nodes.Clear();
                node.Nodes.Add("OnlineUserID: " + user.OnlineUserID.ToString());
                node.Nodes.Add("SecurityLevel: " + user.SecurityLevel.ToString());
                node.Nodes.Add("State: " + user.State.ToString());
                node.Nodes.Add("Created Time: " + user.CreatedTime.ToString());
                foreach (UserInfo.UserAttribute attrib in user.Attributes)
                    if (user[attrib] is byte && (byte)user[attrib] == 0)
                        node.Nodes.Add(attrib.ToString());
                    else
                        node.Nodes.Add(attrib.ToString() + " - " + user[attrib].ToString());
            }
            UsersTV.ExpandAll();
            UsersTV.ResumeLayout(); 
        }
        #endregion

        /// <summary>
        /// Adds to Text one line at a time, so the text box is rebuilt for every log item.
        /// </summary>
        private void FillSessionLog_Unsafe( LogItem[] LoggedItems ) {
            SessionLogTB.SuspendLayout();
            // Clearing first means each call shows only the items it is given.
            SessionLogTB.Clear();
            foreach ( LogItem li in LoggedItems ) {
                SessionLogTB.Text += li.ToString() + "\r\n";
            }
            SessionLogTB.ResumeLayout();
        }
        public void FillSessions_Unsafe( LogAdvancedItem[] LoggedSessions ) {
            SessionsLogsLB.SuspendLayout();
            SessionsLogsLB.Items.Clear();
            // The list items are the LogAdvancedItem objects themselves. The box shows their
            // ToString, and double-clicking passes the object back out through OnGetSessionLog.
            foreach (LogAdvancedItem lai in LoggedSessions) {
                SessionsLogsLB.Items.Add(lai);
            }
            SessionsLogsLB.ResumeLayout();
        }

        private void FillChatroomLog_Unsafe(LogItem[] LoggedItems) {
            ChatroomTB.SuspendLayout();
            // Like FillSessionLog_Unsafe, this clears first and appends one line per item.
            ChatroomTB.Clear();
            foreach (LogItem li in LoggedItems) {
                ChatroomTB.Text += li.ToString() + "\r\n";
            }
            ChatroomTB.ResumeLayout();
        }
        public void FillChatrooms_Unsafe(LogAdvancedItem[] LoggedSessions) {
            ChatroomsLogsLB.SuspendLayout();
            ChatroomsLogsLB.Items.Clear();
            // As in FillSessions_Unsafe, the objects are stored so that double-clicking can pass
            // them to OnGetChatroomLog.
            foreach (LogAdvancedItem lai in LoggedSessions) {
                ChatroomsLogsLB.Items.Add(lai);
            }
            ChatroomsLogsLB.ResumeLayout();
        }

        /// <summary>
        /// Builds the text in a local string and assigns it once, so the box is rebuilt one time.
        /// </summary>
        public void FillServerLog_Unsafe(LogItem[] LoggedItems) {
            ServerLogTB.SuspendLayout();
            ServerLogTB.Clear();
            string sLog = "";
            foreach (LogItem li in LoggedItems) {
                sLog += li.ToString() + "\r\n";
            }
            ServerLogTB.Text = sLog;
            ServerLogTB.ResumeLayout();
        }

        private void SessionsLogsLB_DoubleClick(object sender, EventArgs e) {
            // Ignores double-clicks on empty space and on any item that is not a LogAdvancedItem.
            if (((ListBox)sender).SelectedItem == null || !(((ListBox)sender).SelectedItem is  LogAdvancedItem))
                return;
            GetSessionLog((LogAdvancedItem)((ListBox)sender).SelectedItem);
        }

        /// <summary>
        /// Same checks as the sessions list, for the chat-room logs.
        /// </summary>
        private void ChatroomsLogsLB_DoubleClick(object sender, EventArgs e) {
            if (((ListBox)sender).SelectedItem == null || !(((ListBox)sender).SelectedItem is LogAdvancedItem))
                return;
            GetChatroomLog((LogAdvancedItem)((ListBox)sender).SelectedItem);
        }

        private void ServerLogsPage_Enter(object sender, EventArgs e) {

        }

        /// <summary>
        /// Double-clicking the admin tabs asks the owner to reload all admin data.
        /// </summary>
        private void AdminTC_DoubleClick(object sender, EventArgs e) {
            RefreshData();
        }

        #region SelectedNode Play
        /// <summary>
        /// Plays only the first selected item.
        /// </summary>
        private void PlayBtn_Click(object sender, EventArgs e) {
            if (SessionsListView.SelectedItems.Count <= 0 || !(SessionsListView.SelectedItems[0].Tag is SDBFile))
                return;
            // Uses the first selected row's FileID. Selection handling enables Play only when
            // exactly one row is selected.
            PlaySession(((SDBFile)SessionsListView.SelectedItems[0].Tag).FileID);
        }
        #endregion

        #region TreeView Events
        /// <summary>
        /// Only directories with a positive FileID allow sessions to be listed or uploaded. The
        /// root (ID -1) and an empty selection clear the list and disable all three buttons.
        /// </summary>
        private void DirTV_AfterSelect(object sender, TreeViewEventArgs e) {
            TreeNode SelectedNode = ((TreeView)sender).SelectedNode;
            // The FileID cast runs before the "is SDBDirectory" test, so the Tag must already be
            // an SDBFile.
            if (SelectedNode != null && ((SDBFile)SelectedNode.Tag).FileID > 0
                && SelectedNode.Tag is SDBDirectory) {              
                // DirSelected rebuilds the list from local data, and raises OnDirSelected unless a
                // reload is under way.
                this.DirSelected(((SDBFile)SelectedNode.Tag).FileID);
                UploadBtn.Enabled = true;
            }
            else {
                // This path clears the rows directly instead of calling RefreshSessions, so column
                // widths stay as they were.
                this.SessionsListView.Items.Clear();
                UploadBtn.Enabled = false;
                PlayBtn.Enabled = DownloadBtn.Enabled = false;
            }
        }

        #region Drag & Drop
        /// <summary>
        /// Drags the selected session files as an SDBFile array. DirTV accepts this format for
        /// moves.
        /// </summary>
        private void SessionsListView_ItemDrag(object sender, ItemDragEventArgs e) {
            if (SessionsListView.SelectedItems.Count <= 0)
                return;
            // Each row's Tag is the SDBSessionFile stored by RefreshSessions.
            SDBFile[] files = new SDBFile[SessionsListView.SelectedItems.Count];
            for (int i = 0; i < SessionsListView.SelectedItems.Count; i++)
                files[i] = (SDBFile)SessionsListView.SelectedItems[i].Tag;
            // Offers Move only. DirTV_DragOver refuses any other allowed effect, and
            // DirTV_DragDrop reads the array back by its type.
            this.DoDragDrop(files, DragDropEffects.Move);
        }

        /// <summary>
        /// Play needs exactly one selected session; Download accepts one or more.
        /// </summary>
        private void SessionsListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
            PlayBtn.Enabled = SessionsListView.SelectedItems.Count == 1;
            DownloadBtn.Enabled = SessionsListView.SelectedItems.Count > 0;            
        }
        #endregion
        #endregion

        #region SessionsListView Sort
        /// <summary>
        /// Clicking the column that is already sorted flips the direction. Clicking another column
        /// switches to it and keeps the current direction.
        /// </summary>
        private void SessionsListView_ColumnClick(object sender, ColumnClickEventArgs e) {
            // The cast assumes the sorter set in the constructor is still in place.
            if (((ListViewItemComparer)SessionsListView.ListViewItemSorter).Col == e.Column)
                ((ListViewItemComparer)SessionsListView.ListViewItemSorter).ReverseOrder =
                    !((ListViewItemComparer)SessionsListView.ListViewItemSorter).ReverseOrder;
            else
                ((ListViewItemComparer)SessionsListView.ListViewItemSorter).Col = e.Column;
            // Sort applies the updated Col and ReverseOrder to every row. Example: while sorted by
            // Name, clicking Size sorts by Size in the current direction, and clicking Size again
            // reverses it.
            SessionsListView.Sort();
        }
        #endregion

        #region LocalDragandDrop
        /// <summary>
        /// Each item is sent as a directory move or a session move, depending on its type. The drop
        /// point is in screen coordinates and must be converted to DirTV client coordinates first.
        /// </summary>
        private void DirTV_DragDrop(object sender, DragEventArgs e) {
            // Only arrays dragged from this form's own list or tree are handled here. Shell file
            // drops are handled by SessionsListView.
            if (!e.Data.GetDataPresent(typeof(SDBFile[])))
                return;
            TreeNode node = DirTV.GetNodeAt(DirTV.PointToClient(new Point(e.X, e.Y)));
            if (node == null || !(node.Tag is SDBDirectory))
                return;
            // Once the data format has been checked, the cast of the returned object to SDBFile[]
            // cannot fail.
            SDBFile[] files = (SDBFile[])e.Data.GetData(typeof(SDBFile[]));
            if (MessageBox.Show("Are you sure you want to move these items?",
                     "Move confirmation", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                // Each element raises its own event, in array order.
                foreach (SDBFile f in files) {
                    if (f is SDBDirectory)
                        MoveDir(f.FileID, ((SDBFile)node.Tag).FileID);
                    else
                        MoveSession(f.FileID, ((SDBFile)node.Tag).FileID);               
                }
            }
        }

        /// <summary>
        /// Allows only a Move of SDBFile arrays onto a node that holds a directory, so shell file
        /// drops are refused here. As in the directory menu, the root is not moved, nor a
        /// directory into itself or one of its subdirectories.
        /// </summary>
        private void DirTV_DragOver(object sender, DragEventArgs e) {
            // Starting from None means every early return refuses the drop.
            e.Effect = DragDropEffects.None;
            // AllowedEffect must be exactly Move, which is what both DoDragDrop calls in this form
            // offer.
            if (!e.Data.GetDataPresent(typeof(SDBFile[])) || e.AllowedEffect != DragDropEffects.Move)
                return;
            TreeNode node = DirTV.GetNodeAt(DirTV.PointToClient(new Point(e.X, e.Y)));
            if (node == null || !(node.Tag is SDBDirectory))
                return;
            foreach (SDBFile f in (SDBFile[])e.Data.GetData(typeof(SDBFile[])))
                for (TreeNode n = node; f is SDBDirectory && n != null; n = n.Parent)
                    if (f.FileID <= 0 || ((SDBFile)n.Tag).FileID == f.FileID)
                        return;
            // Example: dragging directory 7 over node 9, whose parent is 7, walks 9 then 7, finds
            // the match and refuses. Over sibling 8 the walk reaches the root without a match and
            // allows the move. Sessions skip the walk, so they may drop on any directory, the root
            // included.
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Wraps one dragged directory in an SDBFile array so DirTV_DragDrop handles directories
        /// and sessions in the same way.
        /// </summary>
        private void DirTV_ItemDrag(object sender, ItemDragEventArgs e) {
            if (e.Item is TreeNode && ((TreeNode)e.Item).Tag is SDBDirectory) {
                SDBFile[] files = new SDBFile[] { (SDBDirectory)((TreeNode)e.Item).Tag };
                this.DoDragDrop(files, DragDropEffects.Move);
            }
        }



        #endregion

        #region ExternalDragAndDrop
        /// <summary>
        /// Accepts a drop from the shell only if every file exists, has the .smrtstm2 extension and
        /// can be deserialized. A single bad file refuses the whole drop.
        /// </summary>
        private void SessionsListView_DragEnter(object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.None;
            // Copy must be among the allowed effects, and the data must carry a file-name list
            // under the "FileNameW" format.
            if ((e.AllowedEffect & DragDropEffects.Copy) != DragDropEffects.Copy ||
                !e.Data.GetDataPresent("FileNameW"))
                return;
            // A directory must be selected in DirTV, because the drop uploads into it.
            if (DirTV.SelectedNode == null || !(DirTV.SelectedNode.Tag is SDBFile))
                return;
            // Each file is fully deserialized here, and again on drop.
            String[] FileNames = (String[])e.Data.GetData("FileNameW");
            // Now check all Files:
            foreach (String Filename in FileNames) {
                // The extension test ignores case, so both .SmrtStm2 and .SMRTSTM2 pass.
                if (!File.Exists(Filename) || Path.GetExtension(Filename).ToLower() != ".smrtstm2")
                    return;
                SolvoTra.SignalGenerator.Session s;
                try {
                    s = SolvoTra.SignalGenerator.Session.Deserialize(File.OpenRead(Filename));
                    if (s == null)
                        return;
                }
                catch (Exception) {
                    return;
                }
            }
            // SessionsListView_DragDrop checks for this Copy effect before uploading anything.
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Files are uploaded one by one. The first file that is missing, has another extension, or
        /// fails to load stops the loop, and files already uploaded stay uploaded.
        /// </summary>
        private void SessionsListView_DragDrop(object sender, DragEventArgs e) {
            if (e.Effect != DragDropEffects.Copy)
                return;
            // Same requirement as in DragEnter: a node with an SDBFile Tag must be selected.
            if (DirTV.SelectedNode == null || !(DirTV.SelectedNode.Tag is SDBFile))
                return;
            String[] FileNames = (String[])e.Data.GetData("FileNameW");
             foreach (String Filename in FileNames) {
                if (!File.Exists(Filename) || Path.GetExtension(Filename).ToLower() != ".smrtstm2")
                    return;
                SolvoTra.SignalGenerator.Session s;
                try {
                    s = SolvoTra.SignalGenerator.Session.Deserialize(File.OpenRead(Filename));
                    if (s == null)
                        return;
                    // Uploads into the directory selected in DirTV, not into anything under the
                    // pointer. Each file raises its own OnUploadSession.
                    this.UploadSession(((SDBFile)DirTV.SelectedNode.Tag).FileID, s, s.Session_Name);
                }
                catch (Exception) {
                    return;
                }
            }
        }
        #endregion

        #region Key handlers
        /// <summary>
        /// Deletes every selected session after one confirmation and raises one event per session.
        /// </summary>
        private void SessionsListView_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyValue == (char)Keys.Delete) {
                if (SessionsListView.SelectedItems.Count <= 0 ||
                    MessageBox.Show("Are you sure you want to delete these sessions?",
                        "Delete confirmation", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                // Raises one OnDeleteSession per selected row that holds an SDBFile.
                foreach (ListViewItem item in SessionsListView.SelectedItems) {
                    if (item.Tag is SDBFile)
                        DeleteSession(((SDBFile)item.Tag).FileID);
                }
            }
        }

        /// <summary>
        /// Insert creates a directory under the selected node. Delete deletes the selected
        /// directory, with the same rules as the context menu.
        /// </summary>
        private void DirTV_KeyDown(object sender, KeyEventArgs e) {
            // Insert uses the same prompt and rules as the Create menu item.
            if (e.KeyValue == (char)Keys.Insert)
                CreateDir();
            if (e.KeyValue == (char)Keys.Delete) {
                if (this.DirTV.SelectedNode == null || MessageBox.Show("Are you sure you want to delete this directory?",
                            "Delete confirmation", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                // As with DeleteDirMI_Click, the ID test comes after the confirmation, so the root
                // is never deleted even when the user confirms.
                if (((SDBFile)this.DirTV.SelectedNode.Tag).FileID > 0) {
                    DeleteDir(((SDBFile)this.DirTV.SelectedNode.Tag).FileID);
                }
            }
        }
        #endregion
        #endregion
    }
}
