/*
 * Connects to a server through an MSocket, builds the protocol modules (user, chat, shared
 * sessions, version, sessions database, log) with this object as their owner, and turns their
 * events into updates on one NetSupportForm. Connect resolves the host and opens the socket. When
 * the socket connects, Connected raises OnConnected, sends a version check, then either logs in or
 * raises OnRequireToRegister, and the form is built on the thread captured in Connect. Each
 * received packet goes through HandlePacket, which reads an int packet ID and passes the packet to
 * OnHandlePacket subscribers. The logged-in user in m_UserInfo is set by the login reply and
 * cleared on disconnect, and LoggedIn and IsMe depend on it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using LorriVio;
using SolvoTra.Protocol;
using SolvoTra.Network.Modules;
using SolvoTra.Settings;
using System.Windows.Forms;
using SolvoTra.Network.Forms;
using System.Diagnostics;
using SolvoTra.SignalGenerator;

namespace SolvoTra.Network
{
    /// <summary>
    /// Acts as the ModuleOwner handed to every module it creates. SendPacket forwards to the single
    /// socket, AddIdentifier writes nothing and ReadIdentifier returns 0, so every request made in
    /// this class passes identifier 0.
    /// </summary>
    public class NetSupport : ModuleOwner
    {
		/// <summary>
		/// Creates the socket and all six modules and subscribes to their events before any
		/// connection exists, so events raised after Connect have handlers in place. Nothing is
		/// sent here; network traffic starts only when Connect is called.
		/// </summary>
		public NetSupport(Configuration Config)
        {
			m_Configuration = Config;
			// One socket per instance; it is never replaced, so Connect after a disconnect reuses
			// it and the handlers subscribed below.
			m_Socket = new MSocket();

			m_Socket.OnConnected += new MSocket.SocketActionDlg(m_Socket_OnConnected);
			m_Socket.OnDisconnected += new MSocket.SocketDisconnectionDlg(m_Socket_OnDisconnected);
			m_Socket.OnError += new MSocket.ErrorDlg(m_Socket_OnError);
			m_Socket.OnReceived += new MSocket.ReceivedEventDlg(m_Socket_OnReceived);
			m_Socket.OnSent += new MSocket.SentEventDlg(m_Socket_OnSent);
			m_Socket.OnSending += new MSocket.SendingEventDlg(m_Socket_OnSending);

			// Each module gets this object as its owner, so module requests leave through
			// SendPacket below and module replies arrive through OnHandlePacket.
			m_AuthenticationModule = new Modules.UserManager(this);

			m_AuthenticationModule.OnUserCreated += new SolvoTra.Network.Modules.UserManager.AuthenticationModuleUserAction(m_AuthenticationModule_OnUserCreated);
			m_AuthenticationModule.OnError += new GenericModule.GenericModuleError(m_AuthenticationModule_OnError);
			m_AuthenticationModule.OnLoggedIn += new SolvoTra.Network.Modules.UserManager.AuthenticationModuleUserInfoAction(m_AuthenticationModule_OnLoggedIn);
			m_AuthenticationModule.OnAttributeAdded += new SolvoTra.Network.Modules.UserManager.AuthenticationModuleServiceAttributeAction(m_AuthenticationModule_OnAttributeAdded);
			m_AuthenticationModule.OnAttributeRemoved += new SolvoTra.Network.Modules.UserManager.AuthenticationModuleServiceAttributeAction(m_AuthenticationModule_OnAttributeRemoved);

			m_ChatModule = new Modules.CommunicationManager(this);
			m_ChatModule.OnChatRoomList += new CommunicationManager.ChatRoomModuleListAction(m_ChatModule_OnChatRoomList);
			m_ChatModule.OnChatRoomAdded += new CommunicationManager.ChatRoomModuleRoomInfoAction(m_ChatModule_OnChatRoomAdded);
			m_ChatModule.OnChatRoomRemoved += new CommunicationManager.ChatRoomModuleRoomAction(m_ChatModule_OnChatRoomRemoved);
			m_ChatModule.OnChatRoomUpdated += new CommunicationManager.ChatRoomModuleRoomInfoAction(m_ChatModule_OnChatRoomUpdated);
			m_ChatModule.OnJoined += new CommunicationManager.ChatRoomModuleJoinRoom(m_ChatModule_OnJoined);
			m_ChatModule.OnKicked += new CommunicationManager.ChatRoomModuleRoomAction(m_ChatModule_OnKicked);
			m_ChatModule.OnParted += new CommunicationManager.ChatRoomModuleRoomAction(m_ChatModule_OnParted);
			m_ChatModule.OnError += new GenericModule.GenericModuleError(m_ChatModule_OnError);

			m_SharedSessionModule = new SharedSessionsManager(this);
			m_SharedSessionModule.OnSessionAdded += new SharedSessionsManager.SharedSessionModuleSessionInfoAction(m_SharedSessionModule_OnSessionAdded);
			m_SharedSessionModule.OnSessionRemoved += new SharedSessionsManager.SharedSessionModuleSessionAction(m_SharedSessionModule_OnSessionRemoved);
			m_SharedSessionModule.OnSessionUpdated += new SharedSessionsManager.SharedSessionModuleSessionInfoAction(m_SharedSessionModule_OnSessionUpdated);
			m_SharedSessionModule.OnSessionsList += new SharedSessionsManager.SharedSessionModuleListAction(m_SharedSessionModule_OnSessionsList);
			m_SharedSessionModule.OnJoined += new SharedSessionsManager.SharedSessionModuleSessionJoinedAction(m_SharedSessionModule_OnJoined);
			m_SharedSessionModule.OnKicked += new SharedSessionsManager.SharedSessionModuleSessionAction(m_SharedSessionModule_OnKicked);
			m_SharedSessionModule.OnParted += new SharedSessionsManager.SharedSessionModuleSessionAction(m_SharedSessionModule_OnParted);
			m_SharedSessionModule.OnError += new GenericModule.GenericModuleError(m_SharedSessionModule_OnError);

			// The version module only reports up-to-date, mismatch or error here; none of its
			// handlers end the connection.
			m_VersionModule = new VersionsManager(this);

			m_VersionModule.OnVersionUpToDate += new SolvoTra.Network.Modules.VersionsManager.VersionModuleAction(m_VersionModule_OnVersionUpToDate);
			m_VersionModule.OnWrongVersion += new SolvoTra.Network.Modules.VersionsManager.VersionModuleAction(m_VersionModule_OnWrongVersion);
			m_VersionModule.OnError += new GenericModule.GenericModuleError(m_VersionModule_OnError);

			// Sessions-database replies drive the directory tree on the form: directory listings,
			// downloads, and the results of create, delete and move requests.
			m_SessionsDBModule = new SessionsDatabaseManager(this);
			m_SessionsDBModule.OnError += new GenericModule.GenericModuleError(m_SessionsDBModule_OnError);

			m_SessionsDBModule.OnDirectory += new SolvoTra.Network.Modules.SessionsDatabaseManager.DirectoryDlg(m_SessionsDBModule_OnDirectory);
			m_SessionsDBModule.OnSession += new SolvoTra.Network.Modules.SessionsDatabaseManager.SessionDlg(m_SessionsDBModule_OnSession);
			m_SessionsDBModule.OnDirectoryCreated += new SolvoTra.Network.Modules.SessionsDatabaseManager.DirectoryCreatedDlg(m_SessionsDBModule_OnDirectoryCreated);
			m_SessionsDBModule.OnDirectoryDeleted += new SolvoTra.Network.Modules.SessionsDatabaseManager.DirectoryActionDlg(m_SessionsDBModule_OnDirectoryDeleted);
			m_SessionsDBModule.OnDirectoryMoved += new SolvoTra.Network.Modules.SessionsDatabaseManager.DirectoryMovedDlg(m_SessionsDBModule_OnDirectoryMoved);
			m_SessionsDBModule.OnSessionCreated += new SolvoTra.Network.Modules.SessionsDatabaseManager.SessionCreatedDlg(m_SessionsDBModule_OnSessionCreated);
			m_SessionsDBModule.OnSessionDeleted += new SolvoTra.Network.Modules.SessionsDatabaseManager.SessionDeletedDlg(m_SessionsDBModule_OnSessionDeleted);
			m_SessionsDBModule.OnSessionMoved += new SolvoTra.Network.Modules.SessionsDatabaseManager.SessionMovedDlg(m_SessionsDBModule_OnSessionMoved);


			// Log-manager replies only fill panes on the form: online users, logged sessions and
			// chatrooms, their logs, and server status.
			m_LogManager = new LogManager(this);
			m_LogManager.OnOnlineUsers += new LogManager.LogModuleUsersAction(m_LogManagerOnOnlineUsers);
			m_LogManager.OnUserConnected += new LogManager.LogModuleUserAction(m_LogManager_OnUserConnected);
			m_LogManager.OnUserDisconnected += new LogManager.LogModuleUserAction(m_LogManager_OnUserDisconnected);
			m_LogManager.OnUserChanged += new LogManager.LogModuleUserAction(m_LogManager_OnUserChanged);

			m_LogManager.OnSessions += new LogManager.LogAdvancedItemAction(m_LogManagerOnSessions);
			m_LogManager.OnSessionLog += new LogManager.LogItemAction(m_LogManagerOnSessionLog);
			m_LogManager.OnChatrooms += new LogManager.LogAdvancedItemAction(m_LogManagerOnChatrooms);
            m_LogManager.OnChatroomLog += new LogManager.LogItemAction(m_LogManagerOnChatroomLog);

            m_LogManager.OnServerStatus += new LogManager.LogItemAction(m_LogManagerOnServerStatus);
        }


		#region [ Events & Event Handlers ]

		/// <summary>
		/// Raised from Connected before the version check and the login are sent, so subscribers
		/// see it while LoggedIn is still false.
		/// </summary>
		public event NetSupportAction OnConnected;
		public event NetSupportDisconnection OnDisconnected;
		/// <summary>
		/// Raised in place of a login whenever the configured password is empty; no login request
		/// is sent in that case.
		/// </summary>
		public event NetSupportAction OnRequireToRegister;
		/// <summary>
		/// Carries socket errors and exceptions from Connect, such as a failed DNS lookup, as plain
		/// message text.
		/// </summary>
		public event NetSupportExplainedAction OnError;
		/// <summary>
		/// Raised each time CreateAssociatedForm builds a new form, but not when it only restores a
		/// form that already exists.
		/// </summary>
		public event NetSupportFormAction OnFormCreated;

		/// <summary>
		/// Runs once per socket connection, in this order: notify subscribers, request a version
		/// check, then authenticate. Login and registration are mutually exclusive: a non-empty
		/// password sends Login with the stored username, and an empty one raises
		/// OnRequireToRegister.
		/// </summary>
		protected void Connected()
		{
			if (OnConnected != null)
				OnConnected(this);

			// Identifier 0 matches ReadIdentifier, which always returns 0 for this owner.
			m_VersionModule.CheckVersion(0);

			if (m_Configuration.Password != "")
			{
				m_AuthenticationModule.Login(0, m_Configuration.Username, m_Configuration.Password);
			}
			else
			{
				if (OnRequireToRegister != null)
					OnRequireToRegister(this);
			}
		}

		/// <summary>
		/// Only forwards the reason to subscribers; the socket handler has already cleared
		/// m_UserInfo before this runs.
		/// </summary>
		protected void Disconnected(string Reason)
		{
			if (OnDisconnected != null)
				OnDisconnected(this, Reason);
		}

		/// <summary>
		/// Shared by socket errors and Connect failures; with no subscriber the message is dropped.
		/// </summary>
		protected void Error(string Error)
		{
			if (OnError != null)
				OnError(this, Error);
		}

		/// <summary>
		/// Hands the new form to subscribers, which is the only way code outside this class
		/// receives it.
		/// </summary>
		protected void FormCreated(NetSupportForm form)
		{
			if (OnFormCreated != null)
				OnFormCreated(this, form);
		}

		/// <summary>
		/// Attribute changes are broadcast for any online user. Only those whose OnlineUserID
		/// matches the logged-in user change m_UserInfo; before login and after a disconnect none
		/// does.
		/// </summary>
		private void m_AuthenticationModule_OnAttributeRemoved(Modules.UserManager sender, ulong Identifier, ulong OnlineUserID, UserData.UserAttribute Attr, object val)
		{
			if (IsMe(OnlineUserID))
			{
                m_UserInfo.RemoveAttribute(Attr);
			}
			
		}

		/// <summary>
		/// Adds the attribute to the local user only when the broadcast concerns this client's
		/// online user; the same rule as the removal handler above.
		/// </summary>
		private void m_AuthenticationModule_OnAttributeAdded(Modules.UserManager sender, ulong Identifier, ulong OnlineUserID, UserData.UserAttribute Attr, object val)
		{
			if (IsMe(OnlineUserID))
			{
				m_UserInfo.AddAttribute(Attr, val);
			}
		}

		/// <summary>
		/// Compares the given ID with the logged-in user's OnlineUserID. The LoggedIn check comes
		/// first so m_UserInfo is never read while null. For example, with the logged-in user's
		/// OnlineUserID equal to 42, IsMe(42) is true and IsMe(7) is false; before login both are
		/// false.
		/// </summary>
		public bool IsMe(ulong OnlineUserID)
		{
			if (!LoggedIn)
				return false;

			return m_UserInfo.OnlineUserID == OnlineUserID;
		}

		#endregion

		#region [ Variables & Accessors ]

		/// <summary>
		/// The same Configuration object passed to the constructor; OnUserCreated writes new
		/// credentials into it.
		/// </summary>
		public Configuration Config
		{
			get { return m_Configuration; }
		}

		public Modules.UserManager AuthMod
		{
			get { return m_AuthenticationModule; }
		}

		public Modules.CommunicationManager ChatMod
		{
			get { return m_ChatModule; }
		}

		public Modules.SharedSessionsManager SessionMod
		{
			get { return m_SharedSessionModule; }
		}

		public Modules.VersionsManager VersionMod
		{
			get { return m_VersionModule; }
		}

		public Modules.SessionsDatabaseManager SessionsDBModule
		{
			get { return m_SessionsDBModule; }
		}

		public Modules.LogManager LogMod
        {
            get { return m_LogManager; }
        }

		/// <summary>
		/// True from the login reply (OnLoggedIn) until the socket reports a disconnect, which sets
		/// m_UserInfo back to null.
		/// </summary>
		public bool LoggedIn
		{
			get { return m_UserInfo != null; }
		}

        /// <summary>
        /// Exposes the logged-in user as UserData; null whenever LoggedIn is false.
        /// </summary>
        public UserData Me
		{
			get { return m_UserInfo; }
		}

		private Configuration m_Configuration;
		private MSocket m_Socket;
        /// <summary>
        /// Set only in m_AuthenticationModule_OnLoggedIn and cleared only in
        /// m_Socket_OnDisconnected. LoggedIn, IsMe and the attribute handlers all depend on it.
        /// </summary>
        private UserInfo m_UserInfo = null;
		/// <summary>
		/// At most one form at a time. It is built when the socket connects and closed on
		/// disconnect. Most module handlers do nothing while it is null or not yet Created.
		/// </summary>
		private NetSupportForm m_AssociatedForm = null;

		Modules.UserManager m_AuthenticationModule;
		Modules.CommunicationManager m_ChatModule;
		Modules.SharedSessionsManager m_SharedSessionModule;
		Modules.VersionsManager m_VersionModule;
		Modules.SessionsDatabaseManager m_SessionsDBModule;
		Modules.LogManager m_LogManager;
		/// <summary>
		/// Captured in Connect and used in m_Socket_OnConnected to build the form on the thread
		/// that called Connect.
		/// </summary>
		System.Threading.SynchronizationContext m_UIContext;

		#endregion

		#region [ Private Methods ]

		/// <summary>
		/// Errors are not thrown to the caller. Every exception from the DNS lookup or the socket
		/// connect is passed to OnError instead.
		/// </summary>
		public void Connect()
		{
			// The network form is made on the thread that asks to connect: under Mono a form made on a
			// socket thread never shows its context menus.
			m_UIContext = System.Threading.SynchronizationContext.Current;
			try
			{
				IPHostEntry serverhostname = Dns.GetHostEntry(m_Configuration.Server);

				// Uses the last resolved address, so a host resolving to three addresses connects
				// to index 2. An empty address list gives index -1, and that exception is reported
				// through OnError like any other.
				m_Socket.Connect(serverhostname.AddressList[serverhostname.AddressList.Length - 1], SolvoTra.Protocol.Protocol.DefaultPort);
			}
			catch (Exception e)
			{
				Error(e.Message);
			}
		}

		/// <summary>
		/// Passes the reason straight to the socket; the disconnect handling below runs from the
		/// socket's own disconnected event.
		/// </summary>
		public void Disconnect(string Reason)
		{
			m_Socket.Disconnect(Reason);
		}

		/// <summary>
		/// Disconnects the socket and disposes the authentication and chat modules; no other module
		/// is disposed here.
		/// </summary>
		public void Dispose()
		{
			if (m_Socket != null)
				m_Socket.Disconnect("Socket Disposed");

			if (m_AuthenticationModule != null)
				m_AuthenticationModule.Dispose();

			if (m_ChatModule != null)
				m_ChatModule.Dispose();
		}

		private void m_Socket_OnConnected(MSocket sender)
		{
			Debug.WriteLine(this + " - " + sender + ", Connected.");

            // Connected() sends the version check and login, then the form is made and shown on the
            // connecting thread. The socket reads only after this handler returns, so every reply
            // finds the form created.
            Connected();

			// SynchronizationContext.Send is synchronous, so this handler does not return until
			// CreateAssociatedForm has finished on the captured thread.
			if (m_UIContext != null)
				m_UIContext.Send(delegate { CreateAssociatedForm(); }, null);
			else
				CreateAssociatedForm();
		}

        /// <summary>
        /// Clears the user before notifying subscribers, so OnDisconnected handlers already see
        /// LoggedIn as false and IsMe as false for every ID.
        /// </summary>
        private void m_Socket_OnDisconnected(MSocket sender, string Reason)
        {
			m_UserInfo = null;

            Debug.WriteLine(this + " - " + sender + ", Disconnected - " + Reason);

            Disconnected(Reason);
                       

            // Close is marshalled to the form's thread with Invoke. Closing raises the form's
            // Closed event, whose handler unhooks the form and calls Disconnect again. Any
            // exception from Invoke is swallowed, and in that case m_AssociatedForm keeps its
            // reference.
            if (m_AssociatedForm != null)
            {
                if (m_AssociatedForm.Created)
                {
                    try
                    {
                        m_AssociatedForm.Invoke(new SimpleFunction(m_AssociatedForm.Close));
                        m_AssociatedForm = null;
                    }
                    catch (Exception) { }
                }
            }
		}

		/// <summary>
		/// Socket errors are only logged and forwarded; the connection is not closed here.
		/// </summary>
		private void m_Socket_OnError(MSocket sender, string err)
		{
			Debug.WriteLine(this + " - " + sender + ", Error - " + err);

			Error(err);
		}

		/// <summary>
		/// Every incoming packet goes through HandlePacket.
		/// </summary>
		private void m_Socket_OnReceived(MSocket sender, MPacket packet)
		{
			Debug.WriteLine(this + " - " + sender + ", Received Packet.");

			HandlePacket(sender, packet);
		}

		/// <summary>
		/// Writes each outgoing packet to debug output: the packet ID, then every item read from
		/// the start. The loop ends at the first null item or at a SerializationException. That
		/// exception is swallowed, so it never leaves this handler.
		/// </summary>
		private void m_Socket_OnSending(MSocket sender, MPacket packet)
		{
			Debug.WriteLine(this + " - " + sender + ", Sending Packet : " + packet.PacketID);

            Debug.WriteLine("Packet:");

            packet.Reset();

            object item = null;

            try
            {
                while ((item = packet.Read(typeof(object))) != null)
                {
                    Debug.WriteLine(">>  " + item.GetType().Name + " - " + item);
                }
            }
            catch (System.Runtime.Serialization.SerializationException) { }
		}

		private void m_Socket_OnSent(MSocket sender, int sentbytes)
		{
			Debug.WriteLine(this + " - " + sender + ", Sent Packet.");
		}

		#region [ Packet Reading ]

		/// <summary>
		/// Subscribers get the socket, the packet positioned after its int ID, and the ID itself,
		/// and each reads the fields it needs.
		/// </summary>
		public event GenericModule.HandlePacketDelegate OnHandlePacket;

		/// <summary>
		/// Reads the first int as the packet ID and raises OnHandlePacket. For a packet starting
		/// with 12, subscribers receive PacketID 12. Any exception, from reading the ID or from any
		/// subscriber, ends the connection with the exception message as the reason. With no
		/// subscribers at all, the packet is dumped and the connection is dropped.
		/// </summary>
		protected void HandlePacket(MSocket socket, MPacket packet)
		{
			if (OnHandlePacket != null)
			{
				try
				{
					int PacketID = (int)packet.Read(typeof(int));

					OnHandlePacket(socket, packet, PacketID);

                    Debug.WriteLine("Packet:");

                    // Subscribers have already read past the items, so Reset is called before the
                    // debug dump reads them again.
                    packet.Reset();

                    object item = null;

                    try
					{
						while ((item = packet.Read(typeof(object))) != null)
						{
							Debug.WriteLine(">>  " + item.GetType().Name + " - " + item);
						}
					}
					catch (System.Runtime.Serialization.SerializationException)
					{ }
				}
				catch (Exception e)
				{
					// Everything inside the outer try is covered, including the debug dump's reads
					// when they throw anything other than SerializationException.
					Debug.WriteLine("HandlePacket error: " + e);

					socket.Disconnect("HandlePacket error: " + e.Message);
				}
			}
            else
            {
                Debug.WriteLine("No packet handlers found.");

                Debug.WriteLine("Packet:");

                object item = null;

                try
                {
                    while ((item = packet.Read(typeof(object))) != null)
                    {
                        Debug.WriteLine(">>  " + item.GetType().Name + " - " + item);
                    }
                }
                catch (System.Runtime.Serialization.SerializationException)
                { }

                // A client with no handlers drops the connection on its first received packet.
                socket.Disconnect("No packet handlers found.");
            }
		}

		#endregion

		#endregion

		#region [ Modules & Module Events ]

		/// <summary>
		/// Saves the new account's credentials into the shared Configuration, so the next Connected
		/// sends Login instead of raising OnRequireToRegister. It then logs in with them on this
		/// connection straight away.
		/// </summary>
		private void m_AuthenticationModule_OnUserCreated(Modules.UserManager sender, ulong Identifier, string Username, string Password)
		{
			m_Configuration.Username = Username;
			m_Configuration.Password = Password;

			m_AuthenticationModule.Login(0, m_Configuration.Username, m_Configuration.Password);
		}

		/// <summary>
		/// Stores the user first, which turns on LoggedIn and IsMe, then sends Noop on the chat and
		/// shared-session modules with the login's identifier. The log entry, the admin flag, the
		/// lobby join and the root-directory request all happen only if the form has already been
		/// created.
		/// </summary>
		private void m_AuthenticationModule_OnLoggedIn(Modules.UserManager sender, ulong Identifier, UserInfo userinfo)
		{
			m_UserInfo = userinfo;

			m_ChatModule.Noop(Identifier);
			m_SharedSessionModule.Noop(Identifier);

			if (m_AssociatedForm != null && m_AssociatedForm.Created)
			{
				if (m_AssociatedForm != null && m_AssociatedForm.Created)
				{
					m_AssociatedForm.AddToNetworkLog("Logged In.");

                    // Only the Admin security level sets IsAdmin; every other level clears it.
                    m_AssociatedForm.IsAdmin = userinfo.SecurityLevel == SolvoTra.Protocol.User.UserLevels.Admin;
				}
				if (m_Configuration.AutoJoinLobby)
				{
					// Joins the room named "Lobby" with a null password whenever AutoJoinLobby is
					// set.
					m_ChatModule.Join(0, "Lobby", null);
				}

				// Its reply reaches m_SessionsDBModule_OnDirectory, which loads the root into the
				// form's tree.
				m_SessionsDBModule.SendGetRootDirectory(0);

			}
		}

		/// <summary>
		/// Shows the error only when a live form exists; otherwise it is dropped. MessageBox.Show
		/// is modal and blocks the thread that raised the error until it is dismissed.
		/// </summary>
		private void m_AuthenticationModule_OnError(GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created)
			{
				m_AssociatedForm.AddToNetworkLog("Authentication Module, " + SourceName + " - Error: " + ErrorMessage);

				MessageBox.Show(ErrorMessage, "Authentication Module", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		#endregion

		#region [ Associated Form ]

		/// <summary>
		/// Run through Invoke on the form's thread; it restores a minimized window without building
		/// a new one.
		/// </summary>
		private void BringUpNetworkWindow()
        {
            m_AssociatedForm.WindowState = FormWindowState.Normal;
        }

		/// <summary>
		/// If a live form already exists, it is only restored and this method returns. Otherwise a
		/// new form is built, every form event is hooked, and OnFormCreated is raised. Every event
		/// hooked here is unhooked in m_AssociatedForm_Closed, so the two lists must change
		/// together.
		/// </summary>
		private void CreateAssociatedForm()
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
                m_AssociatedForm.Invoke(new SimpleFunction(BringUpNetworkWindow));
                return;
			}

            m_AssociatedForm = new NetSupportForm(false);

			m_AssociatedForm.Server = Config.Server;
			// The status text starts empty for each new form.
			m_AssociatedForm.Status = "";

			m_AssociatedForm.Closed += new EventHandler(m_AssociatedForm_Closed);

			m_AssociatedForm.OnChatroomSelected += new NetSupportForm.ItemSelectedAction(m_AssociatedForm_OnChatroomSelected);
			m_AssociatedForm.OnCreateRoomClick += new NetSupportForm.NetSupportFormAction(m_AssociatedForm_OnCreateRoomClick);
			m_AssociatedForm.OnRefreshRoomsListClick += new NetSupportForm.NetSupportFormAction(m_AssociatedForm_OnRefreshRoomsListClick);
			m_AssociatedForm.OnRefreshSessionsClick += new NetSupportForm.NetSupportFormAction(m_AssociatedForm_OnRefreshSessionsClick);
			m_AssociatedForm.OnCreateSessionClick += new NetSupportForm.NetSupportFormAction(m_AssociatedForm_OnCreateSessionClick);
			m_AssociatedForm.OnCreateAISessionClick += new NetSupportForm.NetSupportFormAction(m_AssociatedForm_OnCreateAISessionClick);
			m_AssociatedForm.OnSessionSelected += new NetSupportForm.ItemSelectedAction(m_AssociatedForm_OnSessionSelected);
			m_AssociatedForm.OnRefreshRequest += new NetSupportForm.NetSupportFormAction(m_AssociatedForm_OnRefreshRequest);

			m_AssociatedForm.OnCreateDir += new NetSupportForm.CreateDirDlg(m_AssociatedForm_OnCreateDir);
			m_AssociatedForm.OnDeleteDir += new NetSupportForm.FileDlg(m_AssociatedForm_OnDeleteDir);
			m_AssociatedForm.OnMoveDir += new NetSupportForm.MoveDlg(m_AssociatedForm_OnMoveDir);
			m_AssociatedForm.OnMoveSession += new NetSupportForm.MoveDlg(m_AssociatedForm_OnMoveSession);
			m_AssociatedForm.OnDirSelected += new NetSupportForm.FileDlg(m_AssociatedForm_OnDirSelected);
			m_AssociatedForm.OnDeleteSession += new NetSupportForm.FileDlg(m_AssociatedForm_OnDeleteSession);
			m_AssociatedForm.OnUploadSession += new NetSupportForm.UploadSessionDlg(m_AssociatedForm_OnUploadSession);
			m_AssociatedForm.OnDownloadSession += new NetSupportForm.DownloadSessionDlg(m_AssociatedForm_OnDownloadSession);
			m_AssociatedForm.OnPlaySession += new NetSupportForm.DownloadSessionDlg(m_AssociatedForm_OnPlaySession);

			m_AssociatedForm.OnRefreshData += new NetSupportForm.RefreshDataDlg(m_AssociatedForm_OnRefreshData);

			m_AssociatedForm.OnGetSessionLog += new NetSupportForm.GetLogAdvancedItemDlg(m_AssociatedForm_OnGetSessionLog);
			m_AssociatedForm.OnGetChatroomLog += new NetSupportForm.GetLogAdvancedItemDlg(m_AssociatedForm_OnGetChatroomLog);


			FormCreated(m_AssociatedForm);
		}

		/// <summary>
		/// Asks for the log of the chatroom row the user picked, identified by its
		/// ServerActivationsID and AssociatedItemID; the reply arrives in
		/// m_LogManagerOnChatroomLog.
		/// </summary>
		private void m_AssociatedForm_OnGetChatroomLog(NetSupportForm sender, SolvoTra.Protocol.Log.LogAdvancedItem session)
		{
			m_LogManager.SendGetChatroomLog(0, session.ServerActivationsID, session.AssociatedItemID);
		}

		/// <summary>
		/// Same as the chatroom case, but for a session row; the reply arrives in
		/// m_LogManagerOnSessionLog.
		/// </summary>
		private void m_AssociatedForm_OnGetSessionLog(NetSupportForm sender, SolvoTra.Protocol.Log.LogAdvancedItem session)
		{
			m_LogManager.SendGetSessionLog(0, session.ServerActivationsID, session.AssociatedItemID);
		}

		/// <summary>
		/// Sends four independent log requests with identifier 0. Each reply is handled by its own
		/// log event below, and they do not depend on each other's order.
		/// </summary>
		private void m_AssociatedForm_OnRefreshData(NetSupportForm sender)
		{
			m_LogManager.SendGetOnlineUsers(0);
			m_LogManager.SendGetSessions(0);
			m_LogManager.SendGetChatrooms(0);
            m_LogManager.SendGetServerStatus(0);
		}

		/// <summary>
		/// Unhooks every handler from the closed form, so it holds no reference back to this
		/// object, then ends the connection. Closing the network window therefore logs the client
		/// out. m_AssociatedForm is not cleared here; CreateAssociatedForm checks Created as well
		/// as null, so on the next connect a closed form is replaced.
		/// </summary>
		private void m_AssociatedForm_Closed(object sender, EventArgs e)
		{
			((NetSupportForm)sender).Closed -= new EventHandler(m_AssociatedForm_Closed);

			((NetSupportForm)sender).OnChatroomSelected -= m_AssociatedForm_OnChatroomSelected;
			((NetSupportForm)sender).OnCreateRoomClick -= m_AssociatedForm_OnCreateRoomClick;
			((NetSupportForm)sender).OnRefreshRoomsListClick -= m_AssociatedForm_OnRefreshRoomsListClick;
			((NetSupportForm)sender).OnRefreshSessionsClick -= m_AssociatedForm_OnRefreshSessionsClick;
			((NetSupportForm)sender).OnCreateSessionClick -= m_AssociatedForm_OnCreateSessionClick;
			((NetSupportForm)sender).OnCreateAISessionClick -= m_AssociatedForm_OnCreateAISessionClick;
			((NetSupportForm)sender).OnSessionSelected -= m_AssociatedForm_OnSessionSelected;
			((NetSupportForm)sender).OnRefreshRequest -= m_AssociatedForm_OnRefreshRequest;

			((NetSupportForm)sender).OnCreateDir -= m_AssociatedForm_OnCreateDir;
			((NetSupportForm)sender).OnDeleteDir -= m_AssociatedForm_OnDeleteDir;
			((NetSupportForm)sender).OnMoveDir -= m_AssociatedForm_OnMoveDir;
			((NetSupportForm)sender).OnMoveSession -= m_AssociatedForm_OnMoveSession;
			((NetSupportForm)sender).OnDirSelected -= m_AssociatedForm_OnDirSelected;
			((NetSupportForm)sender).OnDeleteSession -= m_AssociatedForm_OnDeleteSession;
			((NetSupportForm)sender).OnUploadSession -= m_AssociatedForm_OnUploadSession;
			((NetSupportForm)sender).OnDownloadSession -= m_AssociatedForm_OnDownloadSession;
			((NetSupportForm)sender).OnPlaySession -= m_AssociatedForm_OnPlaySession;

			((NetSupportForm)sender).OnRefreshData -= m_AssociatedForm_OnRefreshData;

			((NetSupportForm)sender).OnGetSessionLog -= m_AssociatedForm_OnGetSessionLog;
			((NetSupportForm)sender).OnGetChatroomLog -= m_AssociatedForm_OnGetChatroomLog;

			Disconnect("Form closed");
		}

		/// <summary>
		/// The selection is cast to ChatRoomData. A room that needs a password prompts for it, and
		/// a cancelled dialog or an empty answer joins nothing. Rooms without a password are joined
		/// by name with a null password.
		/// </summary>
		private void m_AssociatedForm_OnChatroomSelected(NetSupportForm sender, object SelectedChatroom)
		{
			ChatRoomData room = (ChatRoomData)SelectedChatroom;

			if (room.PasswordNeeded)
			{
				QueryForm query = new QueryForm("Please enter the password for " + room.Name, "");

				if (query.ShowDialog() == DialogResult.OK)
				{
					if (query.Answer != "")
					{
						m_ChatModule.Join(0, room.Name, query.Answer);
						
					}
				}
			}
			else
			{
				m_ChatModule.Join(0, room.Name, null);
			}
		}

		/// <summary>
		/// Uses one QueryForm for two prompts. An empty or cancelled name stops at once. After a
		/// name is given, a blank password is passed as an empty string rather than null, and
		/// cancelling the second prompt creates nothing.
		/// </summary>
		private void m_AssociatedForm_OnCreateRoomClick(NetSupportForm sender)
		{
			QueryForm query = new QueryForm("Please enter the new rooms name.", "");

			if (query.ShowDialog() == DialogResult.OK)
			{
				if (query.Answer != "")
				{
					string roomname = query.Answer;

					query.Query = "Rooms Password (Leave blank for none)";
					query.Answer = "";

					if (query.ShowDialog() == DialogResult.OK)
					{
						m_ChatModule.CreateRoom(0, roomname, query.Answer);
					}
				}
			}
		}

		private void m_AssociatedForm_OnRefreshRoomsListClick(NetSupportForm sender)
		{
			m_ChatModule.List(0);
		}

		private void m_AssociatedForm_OnRefreshSessionsClick(NetSupportForm sender)
		{
			m_SharedSessionModule.List(0);
		}

		/// <summary>
		/// Refreshes both lists; each reply arrives separately in its own list handler below.
		/// </summary>
		private void m_AssociatedForm_OnRefreshRequest(NetSupportForm sender)
		{
			m_ChatModule.List(0);
			m_SharedSessionModule.List(0);
		}

		/// <summary>
		/// Same two-prompt flow as creating a room, ending in CreateSession.
		/// </summary>
		private void m_AssociatedForm_OnCreateSessionClick(NetSupportForm sender)
		{
			QueryForm query = new QueryForm("Please enter the new sessions name.", "");

			if (query.ShowDialog() == DialogResult.OK)
			{
				if (query.Answer != "")
				{
					string sessionname = query.Answer;

					query.Query = "Sessions Password (Leave blank for none)";
					query.Answer = "";

					if (query.ShowDialog() == DialogResult.OK)
					{
						m_SharedSessionModule.CreateSession(0, sessionname, query.Answer);
					}
				}
			}
		}

		/// <summary>
		/// Same two-prompt flow again, ending in CreateAISession.
		/// </summary>
		private void m_AssociatedForm_OnCreateAISessionClick(NetSupportForm sender)
		{
			QueryForm query = new QueryForm("Please enter the new AI sessions name.", "");

			if (query.ShowDialog() == DialogResult.OK)
			{
				if (query.Answer != "")
				{
					string sessionname = query.Answer;

					query.Query = "AI Sessions Password (Leave blank for none)";
					query.Answer = "";

					if (query.ShowDialog() == DialogResult.OK)
					{
						m_SharedSessionModule.CreateAISession(0, sessionname, query.Answer);
					}
				}
			}
		}

		/// <summary>
		/// Shared sessions are joined by SharedSessionID, while chat rooms are joined by name.
		/// Password and cancel handling match the chatroom case.
		/// </summary>
		private void m_AssociatedForm_OnSessionSelected(NetSupportForm sender, object SelectedSession)
		{
			SharedSessionData session = (SharedSessionData)SelectedSession;

			if (session.PasswordNeeded)
			{
				QueryForm query = new QueryForm("Please enter the password for " + session.Name, "");

				if (query.ShowDialog() == DialogResult.OK)
				{
					if (query.Answer != "")
					{
						m_SharedSessionModule.Join(0, session.SharedSessionID, query.Answer);
					}
				}
			}
			else
			{
				m_SharedSessionModule.Join(0, session.SharedSessionID, null);
			}
		}

		#endregion

		#region [ ChatModule Events ]

		/// <summary>
		/// Every chat handler returns early when there is no live form, so chat events that arrive
		/// before the form exists or after it closes are dropped. This one replaces the whole room
		/// list on the form.
		/// </summary>
		void m_ChatModule_OnChatRoomList(CommunicationManager sender, ulong Identifier, ArrayList ChatRooms)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.PopulateChatrooms(ChatRooms);
			m_AssociatedForm.AddToNetworkLog("Refreshing Chatrooms list");

		}

		void m_ChatModule_OnChatRoomAdded(CommunicationManager sender, ulong Identifier, ChatRoomData Room)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddChatroom(Room);
			m_AssociatedForm.AddToNetworkLog("New room created: " + Room.Name);
		}

		/// <summary>
		/// Only the room ID arrives, so the name comes from the chat module's stored room data for
		/// that ID.
		/// </summary>
		void m_ChatModule_OnChatRoomRemoved(CommunicationManager sender, ulong Identifier, long RoomID)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;
			
			ChatRoomData Room = m_ChatModule.GetChatRoomData(RoomID);

			m_AssociatedForm.RemoveChatroom(Room);
			m_AssociatedForm.AddToNetworkLog("Room removed: " + Room.Name);
		}

		void m_ChatModule_OnChatRoomUpdated(CommunicationManager sender, ulong Identifier, ChatRoomData Room)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.UpdateRoom(Room);
			m_AssociatedForm.AddToNetworkLog("Room updated: " + Room.Name);
		}

		/// <summary>
		/// Only logs the join; the user list and message history passed in are not used here.
		/// </summary>
		void m_ChatModule_OnJoined(CommunicationManager sender, ulong Identifier, long RoomID, ArrayList Users, ChatMessage[] Msgs)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			ChatRoomData Room = m_ChatModule.GetChatRoomData(RoomID);

			m_AssociatedForm.AddToNetworkLog("Joined room: " + Room.Name);
		}

		void m_ChatModule_OnKicked(CommunicationManager sender, ulong Identifier, long RoomID)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;
			ChatRoomData Room = m_ChatModule.GetChatRoomData(RoomID);

			m_AssociatedForm.AddToNetworkLog("Kicked from room: " + Room.Name);
		}

		void m_ChatModule_OnParted(CommunicationManager sender, ulong Identifier, long RoomID)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			ChatRoomData Room = m_ChatModule.GetChatRoomData(RoomID);

			m_AssociatedForm.AddToNetworkLog("Parted from room: " + Room.Name);
		}

		/// <summary>
		/// Same reporting as the other module error handlers: a network-log line, then a modal
		/// message box.
		/// </summary>
		void m_ChatModule_OnError(GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddToNetworkLog("Chat Module, " + SourceName + " - Error: " + ErrorMessage);

			MessageBox.Show(ErrorMessage, "Chat Module", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		#endregion

		#region [ Shared Sessions Events ]

		/// <summary>
		/// Same early return as the chat handlers; the new session is added to the form's list.
		/// </summary>
		void m_SharedSessionModule_OnSessionAdded(SharedSessionsManager sender, ulong Identifier, SharedSessionData Session)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddSession(Session);
			m_AssociatedForm.AddToNetworkLog("New session created: " + Session.Name);
		}

		void m_SharedSessionModule_OnSessionRemoved(SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			// sender is m_SharedSessionModule, the only module this handler is subscribed to, so
			// both lookups read the same data.
			SharedSessionData session = sender.GetSharedSessionData(SessionID);

			m_AssociatedForm.RemoveSession(session);
			m_AssociatedForm.AddToNetworkLog("Session removed: " + session.Name);
		}

		void m_SharedSessionModule_OnSessionsList(SharedSessionsManager sender, ulong Identifier, ArrayList Sessions)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.PopulateSessions(Sessions);
			m_AssociatedForm.AddToNetworkLog("Refreshing Sessions list");
			
		}

		/// <summary>
		/// Only logs the join; the serving flag, users, messages, subject, track and streaming flag
		/// are not used here.
		/// </summary>
		void m_SharedSessionModule_OnJoined(SharedSessionsManager sender, ulong Identifier, long SessionID, bool Serving, ArrayList Users, ChatMessage[] Msgs, string Subject, Track Trk, bool Streaming)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;
			 
			SharedSessionData session = m_SharedSessionModule.GetSharedSessionData(SessionID);

			m_AssociatedForm.AddToNetworkLog("Joined session: " + session.Name);
			
		}

		void m_SharedSessionModule_OnKicked(SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			SharedSessionData session = m_SharedSessionModule.GetSharedSessionData(SessionID);

			m_AssociatedForm.AddToNetworkLog("Kicked out of session: " + session.Name);
		}

		void m_SharedSessionModule_OnParted(SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			SharedSessionData session = m_SharedSessionModule.GetSharedSessionData(SessionID);

			m_AssociatedForm.AddToNetworkLog("Parted session: " + session.Name);
		}

		void m_SharedSessionModule_OnError(GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddToNetworkLog("Shared Session Module, " + SourceName + " - Error: " + ErrorMessage);

			MessageBox.Show(ErrorMessage, "Shared Session Module", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		void m_SharedSessionModule_OnSessionUpdated(SharedSessionsManager sender, ulong Identifier, SharedSessionData Session)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.UpdateSession(Session);
			m_AssociatedForm.AddToNetworkLog("Session updated: " + Session.Name);
		}

		#endregion

		#region [ Version Module Events ]

		void m_VersionModule_OnError(GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddToNetworkLog("Version Module Module, " + SourceName + " - Error: " + ErrorMessage);

			MessageBox.Show(ErrorMessage, "Version Module Module", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// Logs both the local Versions.CurrentVersion and the server's version. A mismatch is only
		/// reported and the connection stays open.
		/// </summary>
		void m_VersionModule_OnWrongVersion(VersionsManager sender, string Version)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddToNetworkLog("Version Module Module - Version mismatch, Your version is " + Versions.CurrentVersion + " and the servers version is " + Version);

		}

		/// <summary>
		/// Only the reported version is logged here, in the same text the module passes.
		/// </summary>
		void m_VersionModule_OnVersionUpToDate(VersionsManager sender, string Version)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddToNetworkLog("Version Module Module - Version up to date, Your version is " + Version);
		}

		#endregion

		#region ModuleOwner Members

		/// <summary>
		/// Writes nothing, so packets sent through this owner carry no identifier field. This pairs
		/// with ReadIdentifier, which returns 0 without reading, so changing one means changing the
		/// other.
		/// </summary>
		public void AddIdentifier(MPacket packet, ulong Identifier)
		{
		}

		public ulong ReadIdentifier(MPacket packet)
		{
			return 0;
		}

		public void SendPacket(MPacket packet)
		{
			m_Socket.SendPacket(packet);
		}

		/// <summary>
		/// Reports the User handler type for every identifier.
		/// </summary>
		public GenericModule.PacketHandlerType GetPacketHandlerType(ulong Identifier)
		{
			return GenericModule.PacketHandlerType.User;
		}

		#endregion

		/// <summary>
		/// The sessions-database requests below pass the form's IDs straight through with
		/// identifier 0; their results come back through the Sessions DB events.
		/// </summary>
		private void m_AssociatedForm_OnDownloadSession(NetSupportForm sender, long SessionID)
		{
			m_SessionsDBModule.SendDownloadSession(0, SessionID);
		}

		private void m_AssociatedForm_OnPlaySession(NetSupportForm sender, long SessionID)
		{
			m_SessionsDBModule.SendPlaySession(0, SessionID);
		}

		private void m_AssociatedForm_OnDeleteSession(NetSupportForm sender, long SessionID)
		{
			m_SessionsDBModule.SendDeleteSession(0, SessionID);
		}

		private void m_AssociatedForm_OnMoveSession(NetSupportForm sender, long FileID, long NewParentID)
		{
			m_SessionsDBModule.SendMoveSession(0, FileID, NewParentID);
		}

		private void m_AssociatedForm_OnMoveDir(NetSupportForm sender, long DirID, long NewParentID)
		{
			m_SessionsDBModule.SendMoveDirectory(0, DirID, NewParentID);
		}

		private void m_AssociatedForm_OnDirSelected(NetSupportForm sender, long DirID)
		{
			m_SessionsDBModule.SendGetDirectory(0, DirID);
		}

		private void m_AssociatedForm_OnDeleteDir(NetSupportForm sender, long DirID)
		{
			m_SessionsDBModule.SendDeleteDirectory(0, DirID);
		}

		/// <summary>
		/// The argument order differs between the two sides: the form gives (directory ID, name),
		/// and the module takes (name, parent directory ID).
		/// </summary>
		private void m_AssociatedForm_OnCreateDir(NetSupportForm sender, long DirID, string DirName)
		{
			m_SessionsDBModule.SendCreateDirectory(0, DirName, DirID);
		}

		private void m_AssociatedForm_OnUploadSession(NetSupportForm sender, long ParentDirectoryID, Session session, string Description)
		{
			m_SessionsDBModule.SendUploadSession(0, ParentDirectoryID, session, Description);
		}

		#region [ Sessions DB Events ]

		/// <summary>
		/// Unlike the other Sessions DB handlers, this one checks that the form exists before using
		/// it.
		/// </summary>
		private void m_SessionsDBModule_OnError(GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage)
		{
			if (m_AssociatedForm == null || m_AssociatedForm.Created == false)
				return;

			m_AssociatedForm.AddToNetworkLog("Sessions DB Module Module, " + SourceName + " - Error: " + ErrorMessage);

			MessageBox.Show(ErrorMessage, "Sessions DB Module Module", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// Saves the downloaded session through SessionManager.SaveSession, then logs its name.
		/// These sessions-database handlers call m_AssociatedForm directly, so they rely on the
		/// form existing when a reply arrives. Their requests come from the form itself or from
		/// OnLoggedIn after its form check.
		/// </summary>
		private void m_SessionsDBModule_OnSession(SessionsDatabaseManager sender, long SessionID, Session session)
		{
			SessionManager.SaveSession(session);

			m_AssociatedForm.AddToNetworkLog("Session downloaded: " + session.Session_Name);
		}

		private void m_SessionsDBModule_OnDirectory(SessionsDatabaseManager sender, SDBDirectory dir)
		{
			m_AssociatedForm.LoadDir(dir);
		}

		/// <summary>
		/// Drops the session from its old directory in the tree, then requests the new parent
		/// directory so the session reappears there with server data.
		/// </summary>
		private void m_SessionsDBModule_OnSessionMoved(SessionsDatabaseManager sender, long SessionID, long OldParentDirectoryID, long NewParentDirectoryID)
		{
			m_AssociatedForm.RemoveSession(OldParentDirectoryID, SessionID);

			m_SessionsDBModule.SendGetDirectory(0, NewParentDirectoryID);
		}

		private void m_SessionsDBModule_OnSessionDeleted(SessionsDatabaseManager sender, long SessionID, long ParentDirectoryID)
		{
			m_AssociatedForm.RemoveSession(ParentDirectoryID, SessionID);
		}

		/// <summary>
		/// Adds the new session entry to the tree, then selects its parent directory.
		/// </summary>
		private void m_SessionsDBModule_OnSessionCreated(SessionsDatabaseManager sender, long NewSessionID, SDBSessionFile SessionFile)
		{
			m_AssociatedForm.LoadSession(SessionFile);
            m_AssociatedForm.SelectDir(SessionFile.ParentDirectoryID);
		}

		/// <summary>
		/// Unloads the moved directory, then reloads its new parent. A parent ID of 0 or less is
		/// treated as the root: a move to parent 0 sends SendGetRootDirectory, and a move to parent
		/// 5 sends SendGetDirectory for 5.
		/// </summary>
		private void m_SessionsDBModule_OnDirectoryMoved(SessionsDatabaseManager sender, long DirectoryID, long OldParentDirectoryID, long NewParentDirectoryID)
		{
			m_AssociatedForm.UnloadDir(DirectoryID);
			if (NewParentDirectoryID > 0)
			{
				m_SessionsDBModule.SendGetDirectory(0, NewParentDirectoryID);
			}
			else
			{
				m_SessionsDBModule.SendGetRootDirectory(0);
			}
		}

		private void m_SessionsDBModule_OnDirectoryDeleted(SessionsDatabaseManager sender, long DirID)
		{
			m_AssociatedForm.UnloadDir(DirID);
		}

		/// <summary>
		/// Builds the new directory locally, with no files, from the reply's ID, name and parent
		/// instead of requesting it again, then selects it.
		/// </summary>
		private void m_SessionsDBModule_OnDirectoryCreated(SessionsDatabaseManager sender, long NewDirID, long ParentID, string DirectoryName)
		{
			m_AssociatedForm.LoadDir(new SDBDirectory(NewDirID, DirectoryName, ParentID, new SDBFile[0]));
			m_AssociatedForm.SelectDir(NewDirID);
		}

		#endregion

		#region [ Log Events ]

		/// <summary>
		/// Each log handler fills its pane only when a live form exists; otherwise the reply is
		/// dropped.
		/// </summary>
		void m_LogManagerOnOnlineUsers(LogManager sender, ulong Identifier, UserInfo[] Users)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
				m_AssociatedForm.FillUsers(Users);
			}
		}

		void m_LogManager_OnUserChanged(LogManager sender, ulong Identifier, UserInfo user)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
				m_AssociatedForm.UpdateUser(user);
			}

		}

		void m_LogManager_OnUserDisconnected(LogManager sender, ulong Identifier, UserInfo user)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
				m_AssociatedForm.RemoveUser(user);
			}
		}

		void m_LogManager_OnUserConnected(LogManager sender, ulong Identifier, UserInfo user)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
				m_AssociatedForm.AddUser(user);
			}
		}



		/// <summary>
		/// The logged sessions listed here are what the form's OnGetSessionLog later refers to by
		/// ServerActivationsID and AssociatedItemID.
		/// </summary>
		void m_LogManagerOnSessions(LogManager sender, ulong Identifier, SolvoTra.Protocol.Log.LogAdvancedItem[] LoggedSessions)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
                m_AssociatedForm.FillSessions(LoggedSessions);
			}
		}

		void m_LogManagerOnSessionLog(LogManager sender, ulong Identifier, SolvoTra.Protocol.Log.LogItem[] LoggedItems)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
				m_AssociatedForm.FillSessionLog(LoggedItems);
			}
		}

		/// <summary>
		/// The logged chatrooms listed here are what the form's OnGetChatroomLog later refers to.
		/// </summary>
		void m_LogManagerOnChatrooms(LogManager sender, ulong Identifier, SolvoTra.Protocol.Log.LogAdvancedItem[] LoggedSessions)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
				m_AssociatedForm.FillChatrooms(LoggedSessions);
			}
		}

		void m_LogManagerOnChatroomLog(LogManager sender, ulong Identifier, SolvoTra.Protocol.Log.LogItem[] LoggedItems)
		{
			if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
			{
				m_AssociatedForm.FillChatroomLog(LoggedItems);
			}
		}

        /// <summary>
        /// Server status replies go to the form's server log pane.
        /// </summary>
        void m_LogManagerOnServerStatus(LogManager sender, ulong Identifier, SolvoTra.Protocol.Log.LogItem[] LoggedItems)
        {
            if (m_AssociatedForm != null && m_AssociatedForm.Created == true)
            {
                m_AssociatedForm.FillServerLog(LoggedItems);
            }
        }


		#endregion

        /// <summary>
        /// A parameterless delegate for Control.Invoke, used to run the form's Close and
        /// BringUpNetworkWindow on the form's thread.
        /// </summary>
        private delegate void SimpleFunction();

        #region NetSupportActions

        /// <summary>
        /// Signatures for the public events above; every one passes this instance as sender.
        /// </summary>
        public delegate void NetSupportAction(NetSupport sender);
		public delegate void NetSupportDisconnection(NetSupport sender, string Reason);
		public delegate void NetSupportExplainedAction(NetSupport sender, string Message);
		public delegate void NetSupportFormAction(NetSupport sender, NetSupportForm form);

		#endregion
    }
}
