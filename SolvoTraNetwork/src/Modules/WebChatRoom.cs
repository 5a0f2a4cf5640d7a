/*
 * Keeps a local copy of one chat room's members and messages, updated by events from a
 * CommunicationManager. The constructor seeds both lists from the join data and then subscribes
 * seven handlers to the owner. Every handler drops events whose room ID differs from RoomID or
 * whose identifier is nonzero. Members are WebChatroomUserInfo entries that can carry a one-shot
 * timeout timer; when it fires, the room asks the owner to part that user. Dispose must be called
 * when the room is dropped, so that it detaches from the owner and from its members' timers.
 */
using System;
using System.Collections;
using SolvoTra.Protocol;

namespace SolvoTra.Network.Modules
{
	/// <summary>
	/// Describes the Chat Room
	/// </summary>
	public class WebChatRoom : ChatRoomData, IDisposable
	{
		/// <summary>
		/// Stores every message in the chat.
		/// </summary>
		private ArrayList m_Messages;

		/// <summary>
		/// Stores every user in the chat.
		/// </summary>
		private ArrayList m_Users;

		/// <summary>
		/// Chat module that raises the room events and performs sending and parting; Dispose needs
		/// the same instance to detach the handlers.
		/// </summary>
		private CommunicationManager m_Owner;

		/// <summary>
		/// Retrieves the messages that are contained in this room
		/// </summary>
		public ChatMessage[] Messages
		{
			get
			{
				// Builds a new array on each read, so changing the returned array does not alter
				// the internal list.
				ChatMessage[] Msgs = new ChatMessage[m_Messages.Count];
				int Index = 0;
				foreach(ChatMessage cmsg in m_Messages)
					Msgs[Index++] = cmsg;
				return Msgs;
			}
		}

		/// <summary>
		/// Users at the chat
		/// </summary>
		public WebChatroomUserInfo[] Users
		{
			get
			{
				// Same copy-out as Messages; the entries themselves are shared with the room.
				WebChatroomUserInfo[] Users = new WebChatroomUserInfo[m_Users.Count];
				int Index = 0;
				foreach(WebChatroomUserInfo cui in m_Users)
					Users[Index++] = cui;
				return Users;
			}
		}

		/// <summary>
		/// Msgs goes straight into AddRange, which throws on null. Every item in Users must be a
		/// UserInfo, or the foreach cast throws.
		/// </summary>
		public WebChatRoom(CommunicationManager p_Owner, SolvoTra.Protocol.ChatRoomData source, ArrayList Users, ChatMessage[] Msgs) : base(source)
		{
			m_Messages = new ArrayList();
			m_Messages.AddRange(Msgs);
			
			m_Users = new ArrayList();
			// Seeded members get no timer (TimesOut is false). A repeated OnlineUserID is kept
			// only once.
			foreach(SolvoTra.Protocol.UserInfo ui in Users)
				AddWebChatroomUserInfo(new WebChatroomUserInfo(ui.OnlineUserID, ui, false));
			
			// Must be assigned before the subscriptions below, which dereference it.
			m_Owner = p_Owner;
	
			// Subscribing for the happenings
			m_Owner.OnAnotherUserAttributeAdded += new CommunicationManager.ChatRoomModuleAttributeAction(m_Owner_OnAnotherUserAttributeAdded);
			m_Owner.OnAnotherUserAttributeRemoved += new CommunicationManager.ChatRoomModuleAttributeAction(m_Owner_OnAnotherUserAttributeRemoved);
			m_Owner.OnAnotherUserJoined += new CommunicationManager.ChatRoomModuleUserInfoAction(m_Owner_OnAnotherUserJoined);
			m_Owner.OnAnotherUserKicked += new CommunicationManager.ChatRoomModuleUserAction(m_Owner_OnAnotherUserKicked);
			m_Owner.OnAnotherUserParted += new CommunicationManager.ChatRoomModuleUserAction(m_Owner_OnAnotherUserParted);
			m_Owner.OnMessage += new CommunicationManager.ChatRoomModuleMessageAction(m_Owner_OnMessage);
			m_Owner.OnNotification += new CommunicationManager.ChatRoomModuleMessageAction(m_Owner_OnNotification);
		}

		/// <summary>
		/// The finalizer also runs Dispose, so the detach steps can run a second time after an
		/// explicit Dispose.
		/// </summary>
		~WebChatRoom()
		{
			Dispose();
		}
		
		/// <summary>
		/// Membership is tested by OnlineUserID only, through the linear search in
		/// GetWebChatroomUserInfo.
		/// </summary>
		public bool InRoom(ulong pOnlineUserID)
		{
			return (GetWebChatroomUserInfo(pOnlineUserID) != null);
		}

		/// <summary>
		/// Returns false and keeps the existing entry when the OnlineUserID is already present, so
		/// the new object is never stored or subscribed. On success, the room listens to the
		/// member's timeout so that its timer can part the user.
		/// </summary>
		private bool AddWebChatroomUserInfo(WebChatroomUserInfo pUser)
		{
			WebChatroomUserInfo wui = GetWebChatroomUserInfo(pUser.OnlineUserID);
			if(wui == null)
			{
				m_Users.Add(pUser);
				pUser.OnTimedOut += new WebChatroomUserInfo.TimedOutEventHandlerDlg(wui_OnTimedOut);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Detaches the timeout handler before dropping the entry, so a timer left running on the
		/// removed object no longer calls Part for this room. Removing a freshly created delegate
		/// works because delegate equality compares target and method.
		/// </summary>
		private bool RemoveWebChatroomUserInfo(ulong pOnlineUserID)
		{
			WebChatroomUserInfo pt = GetWebChatroomUserInfo(pOnlineUserID);
			if(pt != null)
			{
				pt.OnTimedOut -= new WebChatroomUserInfo.TimedOutEventHandlerDlg(wui_OnTimedOut);
				m_Users.Remove(pt);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Linear scan that returns the first match, or null when no member has that ID.
		/// </summary>
		private WebChatroomUserInfo GetWebChatroomUserInfo(ulong p_OnlineUserID)
		{
			foreach(WebChatroomUserInfo wui in this.m_Users)
				if(wui.OnlineUserID == p_OnlineUserID)
					return wui;
				
			return null;
		}

		private void m_Owner_OnAnotherUserAttributeAdded(CommunicationManager sender, ulong Identifier, long p_RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val)
		{
			// Shared filter: events for other rooms, or with any identifier other than 0, are
			// ignored here and in the six handlers below. Attribute changes for users not in the
			// list are dropped.
			if(p_RoomID != this.RoomID || Identifier != 0) return;

			WebChatroomUserInfo pt = GetWebChatroomUserInfo(OnlineUserID);
			if(pt != null) pt.AddAttribute(attr, val);
		}

		private void m_Owner_OnAnotherUserAttributeRemoved(CommunicationManager sender, ulong Identifier, long p_RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val)
		{
			if(p_RoomID != this.RoomID || Identifier != 0) return;

			WebChatroomUserInfo pt = GetWebChatroomUserInfo(OnlineUserID);
			if(pt != null) pt.RemoveAttribute(attr);
		}

		private void m_Owner_OnAnotherUserJoined(CommunicationManager sender, ulong Identifier, long p_RoomID, UserInfo User)
		{
			if(p_RoomID != this.RoomID || Identifier != 0) return;
			
			// A joiner gets no timer until EnableTimer is called. If the user is already listed,
			// the existing entry stays and the new UserInfo is discarded.
			WebChatroomUserInfo pt = new WebChatroomUserInfo(User.OnlineUserID, User, false);
			AddWebChatroomUserInfo(pt);
		}

		private void m_Owner_OnAnotherUserKicked(CommunicationManager sender, ulong Identifier, long p_RoomID, ulong OnlineUserID)
		{
			if(p_RoomID != this.RoomID || Identifier != 0) return;
			
			// Kick and part both just drop the entry; an unknown ID changes nothing.
			RemoveWebChatroomUserInfo(OnlineUserID);
		}

		private void m_Owner_OnAnotherUserParted(CommunicationManager sender, ulong Identifier, long p_RoomID, ulong OnlineUserID)
		{
			if(p_RoomID != this.RoomID || Identifier != 0) return;

			RemoveWebChatroomUserInfo(OnlineUserID);
		}

		private void m_Owner_OnMessage(CommunicationManager sender, ulong Identifier, long p_RoomID, ChatMessage Msg)
		{
			if(p_RoomID != this.RoomID || Identifier != 0) return;

			// Null messages are skipped. Messages and notifications share one list, so Messages
			// returns both in arrival order.
			if(Msg == null) return;
			m_Messages.Add(Msg);
		}

		private void m_Owner_OnNotification(CommunicationManager sender, ulong Identifier, long p_RoomID, ChatMessage Msg)
		{
			if(p_RoomID != this.RoomID || Identifier != 0) return;

			if(Msg == null) return;
			m_Messages.Add(Msg);
		}
		
		/// <summary>
		/// Without this, the owner's events would keep feeding a room that has been discarded, and
		/// timers would still part its members.
		/// </summary>
		public void Dispose()
		{
			m_Owner.OnAnotherUserAttributeAdded -= new CommunicationManager.ChatRoomModuleAttributeAction(m_Owner_OnAnotherUserAttributeAdded);
			m_Owner.OnAnotherUserAttributeRemoved -= new CommunicationManager.ChatRoomModuleAttributeAction(m_Owner_OnAnotherUserAttributeRemoved);
			m_Owner.OnAnotherUserJoined -= new CommunicationManager.ChatRoomModuleUserInfoAction(m_Owner_OnAnotherUserJoined);
			m_Owner.OnAnotherUserKicked -= new CommunicationManager.ChatRoomModuleUserAction(m_Owner_OnAnotherUserKicked);
			m_Owner.OnAnotherUserParted -= new CommunicationManager.ChatRoomModuleUserAction(m_Owner_OnAnotherUserParted);
			m_Owner.OnMessage -= new CommunicationManager.ChatRoomModuleMessageAction(m_Owner_OnMessage);
			m_Owner.OnNotification -= new CommunicationManager.ChatRoomModuleMessageAction(m_Owner_OnNotification);
			// A member's timer still running no longer parts the member from this room.
			foreach(WebChatroomUserInfo wui in m_Users)
				wui.OnTimedOut -= new WebChatroomUserInfo.TimedOutEventHandlerDlg(wui_OnTimedOut);
		}

		/// <summary>
		/// Passes pIdentifier through unchanged and names the room by m_Name.
		/// </summary>
		public void SendMessage(ulong pIdentifier, ChatMessage pMsg)
		{
			m_Owner.SendMessage(pIdentifier, m_Name, pMsg);
		}
		
		/// <summary>
		/// Elapsed from System.Timers.Timer runs on a thread-pool thread, so this call reaches the
		/// owner off the caller's thread. The entry itself is removed only when a kick or part
		/// event arrives.
		/// </summary>
		private void wui_OnTimedOut(WebChatroomUserInfo sender)
		{
			m_Owner.Part(sender.OnlineUserID, this.Name);
		}
		/// <summary>
		/// Restarts the member's countdown. It does nothing for an unknown ID or for a member
		/// without a timer.
		/// </summary>
		public void KeepAlive(ulong pOnlineUserID)
		{
			WebChatroomUserInfo pt = GetWebChatroomUserInfo(pOnlineUserID);
			if(pt != null) pt.KeepAlive();
		}
		/// <summary>
		/// Starts a timer only for a listed member that has none yet.
		/// </summary>
		public void EnableTimer(ulong pOnlineUserID)
		{
			WebChatroomUserInfo pt = GetWebChatroomUserInfo(pOnlineUserID);
			if(pt != null) pt.EnableTimer();
		}
	}

	/// <summary>
	/// Chat member that can carry a one-shot inactivity timer and raises OnTimedOut when it
	/// elapses. Two instances are Equal when their OnlineUserID matches.
	/// </summary>
	public class WebChatroomUserInfo : UserInfo
	{
		/// <summary>
		/// In minutes: 4 × 60 × 1000 gives an Interval of 240000 ms.
		/// </summary>
		private readonly uint TimeoutInterval = 4;

		public delegate void TimedOutEventHandlerDlg(WebChatroomUserInfo sender);
		private TimedOutEventHandlerDlg m_TimedOut;
		
		public event TimedOutEventHandlerDlg OnTimedOut
		{
			// The accessors combine into a single delegate field; combining with a null field
			// yields the added handler alone.
			add{this.m_TimedOut = (TimedOutEventHandlerDlg) Delegate.Combine(this.m_TimedOut, value);}
			remove{this.m_TimedOut = (TimedOutEventHandlerDlg) Delegate.Remove(this.m_TimedOut, value);}
		}
		
		protected void TimedOut()
		{
			// Does nothing when no handler is attached, for example after the room has removed or
			// disposed this member.
			if(m_TimedOut != null)
				m_TimedOut(this);
		}

		private System.Timers.Timer TimeOutTimer = null;

		public WebChatroomUserInfo(ulong p_OnlineUserID, UserData source, bool TimesOut) : base(p_OnlineUserID, source)
		{
			if(TimesOut)
			{
				TimeOutTimer = new System.Timers.Timer();
				TimeOutTimer.Interval = TimeoutInterval * 60 * 1000;
				TimeOutTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimeOutTimer_Elapsed);
				// Fires once. After it fires, the timer stays non-null, so EnableTimer does not
				// replace it, but KeepAlive can restart it.
				TimeOutTimer.AutoReset = false;
				TimeOutTimer.Enabled = true;
			}
			else
				TimeOutTimer = null;
		}
		
		public void EnableTimer()
		{
			// Leaves an existing timer alone, even one that has already fired, so repeated calls
			// never stack timers.
			if(TimeOutTimer == null)
			{
				TimeOutTimer = new System.Timers.Timer();
				TimeOutTimer.Interval = TimeoutInterval * 60 * 1000;
				TimeOutTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimeOutTimer_Elapsed);
				TimeOutTimer.AutoReset = false;
				TimeOutTimer.Enabled = true;
			}
		}
		
		
		public void KeepAlive()
		{
			if(TimeOutTimer != null)
			{
				// Turning it off and on restarts the full 240000 ms countdown; this also rearms a
				// timer that has already fired.
				TimeOutTimer.Enabled = false;
				TimeOutTimer.Enabled = true;
			}
		}

		private void TimeOutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			TimedOut();
		}

		public override bool Equals(object obj)
		{
			// Compares OnlineUserID only, so entries built from different UserData for the same
			// user count as equal.
			return (obj != null && obj is WebChatroomUserInfo && ((WebChatroomUserInfo) obj).OnlineUserID == this.OnlineUserID);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}
}
