using System;
using System.Collections;
using System.Diagnostics;

using LorriVio;
using SolvoTra.Protocol;


namespace SolvoTra.Network.Modules
{
	/// <summary>
	/// The component that handles communication and chat room management.
	/// </summary>
	public class CommunicationManager : GenericModule
	{
		#region Delegates

		/// <summary>
		/// Handler for getting a list of all available chat rooms.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="ChatRooms">The list of general info for the chat rooms on the server.</param>
		public delegate void ChatRoomModuleListAction(CommunicationManager sender, ulong Identifier, ArrayList ChatRooms);

		/// <summary>
		/// Handler for the user joining a chat room.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="RoomID">The ID of the chat room that has been joined.</param>
		/// <param name="Users">The list of information about the users already in the chat room.</param>
		/// <param name="Msgs">The chat messages that the user hasn't seen yet.</param>
		public delegate void ChatRoomModuleJoinRoom(CommunicationManager sender, ulong Identifier, long RoomID, ArrayList Users, ChatMessage[] Msgs);

		/// <summary>
		/// Handler for when an action has been completed on a specified chat room.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="RoomID">The ID of the chat room the action is complete on.</param>
		public delegate void ChatRoomModuleRoomAction(CommunicationManager sender, ulong Identifier, long RoomID);

		/// <summary>
		/// Handler for the message actions in the chat room module.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="RoomID">The ID of the chat room the message is for.</param>
		/// <param name="Msg">The message data.</param>
		public delegate void ChatRoomModuleMessageAction(CommunicationManager sender, ulong Identifier, long RoomID, ChatMessage Msg);

		/// <summary>
		/// Handler for when another user has joined a chat room.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="RoomID">The ID of the chat room the user has joined.</param>
		/// <param name="User">The login info for the user.</param>
		public delegate void ChatRoomModuleUserInfoAction(CommunicationManager sender, ulong Identifier, long RoomID, UserInfo User);

		/// <summary>
		/// Handler for user actions in the chat room module.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="RoomID">The ID of the chat room the user joined.</param>
		/// <param name="OnlineUserID">The user's online identifier.</param>
		public delegate void ChatRoomModuleUserAction(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID);

		/// <summary>
		/// Handler for user attribute actions in the chat room module.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="RoomID">The ID of the chat room the user's attributes are being changed.</param>
		/// <param name="OnlineUserID">The user's online identifier.</param>
		/// <param name="attr">The attribute being changed.</param>
		/// <param name="val">The new value of the user attribute.</param>
		public delegate void ChatRoomModuleAttributeAction(CommunicationManager sender, ulong Identifier, long RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val);

		/// <summary>
		/// Handler for when a chat room has been added.
		/// </summary>
		/// <param name="sender">CommunicationModule sending this event.</param>
		/// <param name="Identifier">Message identifier</param>
		/// <param name="Room">The chat room that has been added.</param>
		public delegate void ChatRoomModuleRoomInfoAction(CommunicationManager sender, ulong Identifier, ChatRoomData Room);

		#endregion

		#region Private Data Members

		/// <summary>
		/// The available chat rooms.  This is updated when the complete list of chat
		/// rooms is recieved.
		/// </summary>
		private ArrayList m_ChatRooms;

		/// <summary>
		/// Used to syncronized joining chat rooms.
		/// </summary>
		private TaggedAutoResetEvent SyncJoinEvent = new TaggedAutoResetEvent(false);

		#endregion

		#region Public Events

		/// <summary>
		/// Fired when a list of all available chat rooms is recieved.
		/// </summary>
		public event ChatRoomModuleListAction OnChatRoomList;

		/// <summary>
		/// Fired when the client successfully joins a chat room.
		/// </summary>
		/// <a href="ChatRoomModuleJoinRoom"/>
		public event ChatRoomModuleJoinRoom OnJoined;

		/// <summary>
		/// Fired when the client successfully parts a chat room.
		/// </summary>
		/// <a href="ChatRoomModuleRoomAction"/>
		public event ChatRoomModuleRoomAction OnParted;

		/// <summary>
		/// Fired when a chat room has kicked the client.
		/// </summary>
		/// <a href="ChatRoomModuleRoomAction"/>
		public event ChatRoomModuleRoomAction OnKicked;

		/// <summary>
		/// Fired when the server sends the client a notification.
		/// </summary>
		/// <a href="ChatRoomModuleMessageAction"/>
		public event ChatRoomModuleMessageAction OnNotification;

		/// <summary>
		/// Fired when the server delivers the client a chat message.
		/// </summary>
		/// <a href="ChatRoomModuleMessageAction"/>
		public event ChatRoomModuleMessageAction OnMessage;

		/// <summary>
		/// Fired when another user joins the chat room that the client is in.
		/// </summary>
		/// <a href="ChatRoomModuleUserInfoAction"/>
		public event ChatRoomModuleUserInfoAction OnAnotherUserJoined;

		/// <summary>
		/// Fired when another user has been kicked from the chat room that the client is in.
		/// </summary>
		/// <a href="ChatRoomModuleUserAction"/>
		public event ChatRoomModuleUserAction OnAnotherUserKicked;

		/// <summary>
		/// Fired when another user has parted the chat room that the client is in.
		/// </summary>
		/// <a href="ChatRoomModuleUserAction"/>
		public event ChatRoomModuleUserAction OnAnotherUserParted;

		/// <summary>
		/// Fired when another user's client sends an user attribute that the client should conform to.
		/// </summary>
		/// <a href="ChatRoomModuleAttributeAction"/>
		public event ChatRoomModuleAttributeAction OnAnotherUserAttributeAdded;

		/// <summary>
		/// Fired when another user's client removes an user attribute that the client should conform to.
		/// </summary>
		/// <a href="ChatRoomModuleAttributeAction"/>
		public event ChatRoomModuleAttributeAction OnAnotherUserAttributeRemoved;

		/// <summary>
		/// Fired when the server notifies the client of a new chat room.
		/// </summary>
		/// <a href="ChatRoomModuleRoomInfoAction"/>
		public event ChatRoomModuleRoomInfoAction OnChatRoomAdded;

		/// <summary>
		/// Fired when the server notifies the client that a chat room has been removed; the chat
		/// room has ended.
		/// </summary>
		/// <a href="ChatRoomModuleRoomAction"/>
		public event ChatRoomModuleRoomAction OnChatRoomRemoved;

		/// <summary>
		/// Fired when the server notifies the client that a chat room has been updated - new info
		/// given.
		/// </summary>
		/// <a href="ChatRoomModuleRoomInfoAction"/>
		public event ChatRoomModuleRoomInfoAction OnChatRoomUpdated;

		#endregion

		#region Protected Event Invokers

		/// <summary>
		/// Replaces the cached list wholesale, so rooms added or updated before this packet are
		/// dropped if the server's list lacks them. Handlers receive the packet's list itself, not
		/// the cache.
		/// </summary>
		protected void ChatRoomList( ulong Identifier, ArrayList ChatRooms )
		{
			//update the chat room list
			lock( m_ChatRooms )
			{
				m_ChatRooms.Clear();
				m_ChatRooms.AddRange( ChatRooms );
			}

			//do notifications
			if( OnChatRoomList != null )
			{
				OnChatRoomList( this, Identifier, ChatRooms );
			}
		}

		protected void Joined( ulong Identifier, long RoomID, ArrayList Users, ChatMessage[] Msgs )
		{
			// All invokers check for null because an event with no subscribers is null and calling
			// it would throw.
			if( OnJoined != null )
			{
				OnJoined( this, Identifier, RoomID, Users, Msgs );
			}
		}

		protected void Parted( ulong Identifier, long RoomID )
		{
			if( OnParted != null )
			{
				OnParted( this, Identifier, RoomID );
			}
		}

		protected void Kicked( ulong Identifier, long RoomID )
		{
			if( OnKicked != null )
			{
				OnKicked( this, Identifier, RoomID );
			}
		}

		protected void Notification( ulong Identifier, long RoomID, ChatMessage Msg )
		{
			if( OnNotification != null )
			{
				OnNotification( this, Identifier, RoomID, Msg );
			}
		}

		protected void Message( ulong Identifier, long RoomID, ChatMessage Msg )
		{
			if( OnMessage != null )
			{
				OnMessage( this, Identifier, RoomID, Msg );
			}
		}

		protected void AnotherUserJoined( ulong Identifier, long RoomID, UserInfo User )
		{
			if( OnAnotherUserJoined != null )
			{
				OnAnotherUserJoined( this, Identifier, RoomID, User );
			}
		}

		protected void AnotherUserKicked( ulong Identifier, long RoomID, ulong OnlineUserID )
		{
			if( OnAnotherUserKicked != null )
			{
				OnAnotherUserKicked( this, Identifier, RoomID, OnlineUserID );
			}
		}

		protected void AnotherUserParted( ulong Identifier, long RoomID, ulong OnlineUserID )
		{
			if( OnAnotherUserParted != null )
			{
				OnAnotherUserParted( this, Identifier, RoomID, OnlineUserID );
			}
		}

		protected void AnotherUserAttributeAdded( ulong Identifier, long RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val )
		{
			if( OnAnotherUserAttributeAdded != null )
			{
				OnAnotherUserAttributeAdded( this, Identifier, RoomID, OnlineUserID, attr, val );
			}
		}

		protected void AnotherUserAttributeRemoved( ulong Identifier, long RoomID, ulong OnlineUserID, UserData.UserAttribute attr, object val )
		{
			if( OnAnotherUserAttributeRemoved != null )
			{
				OnAnotherUserAttributeRemoved( this, Identifier, RoomID, OnlineUserID, attr, val );
			}
		}

		protected void ChatRoomAdded( ulong Identifier, ChatRoomData Room )
		{
			// Added without a duplicate check; a room announced twice appears twice in the cache,
			// and GetChatRoomData returns the first copy.
			lock( m_ChatRooms )
			{
				m_ChatRooms.Add( Room );
			}
			if( OnChatRoomAdded != null )
			{
				OnChatRoomAdded( this, Identifier, Room );
			}
		}

		/// <summary>
		/// Rooms not in the cache are ignored and raise no event. The event fires before removal,
		/// so handlers can still look the room up with GetChatRoomData.
		/// </summary>
		protected void ChatRoomRemoved( ulong Identifier, long RoomID )
		{
			ChatRoomData Room = GetChatRoomData( RoomID );

			if( Room != null )
			{
				// Raised only for rooms already in the cache.
				if( OnChatRoomRemoved != null )
				{
					OnChatRoomRemoved( this, Identifier, RoomID );
				}
				lock( m_ChatRooms )
				{
					m_ChatRooms.Remove( Room );
				}
			}
		}

		/// <summary>
		/// Updates for unknown rooms are dropped silently rather than added. The new data is
		/// appended, so the updated room moves to the end of the list order.
		/// </summary>
		protected void ChatRoomUpdated( ulong Identifier, ChatRoomData Room )
		{
			ChatRoomData OldRoom = GetChatRoomData( Room.RoomID );

			if( OldRoom != null )
			{
				// Under the lock, so a lookup on another thread never finds the room missing.
				lock( m_ChatRooms )
				{
					m_ChatRooms.Remove( OldRoom );
					m_ChatRooms.Add( Room );
				}

				if( OnChatRoomUpdated != null )
				{
					OnChatRoomUpdated( this, Identifier, Room );
				}
			}
		}

		#endregion

		#region Public Methods

		public CommunicationManager( ModuleOwner owner ) : base( owner, Communication.ModuleID )
		{
			m_ChatRooms = new ArrayList();
		}

		//generates a user packet
		protected MPacket GeneratePacket( Communication.UserMessages Type, ulong Identifier )
		{
			// The identifier is written before the message type, so the server reads them in that
			// order; swapping these writes changes the wire format.
			MPacket packet = GeneratePacket();
			Owner.AddIdentifier( packet, Identifier );


			packet.Write( Type );

			return packet;
		}

		//generates a service packet
		protected MPacket GeneratePacket( Communication.ServiceMessages Type, ulong Identifier )
		{
			MPacket packet = GeneratePacket();
			// Service packets share the same layout as user packets: identifier, then type.
			Owner.AddIdentifier( packet, Identifier );

			packet.Write( Type );

			return packet;
		}

		#region Packet Handlers

		protected override void HandleUserPacket( ulong Identifier, MPacket packet )
		{
			// If the type can't be read, the error is reported and MessageUnknown stays as the type;
			// the switch has no case for it, so it lands in the default branch and raises a second
			// error for the same packet.
			Communication.UserMessages type = Communication.UserMessages.MessageUnknown;

			try
			{
				type = (Communication.UserMessages) packet.Read( typeof( Communication.UserMessages ) );
			}
			catch( Exception E )
			{
				Debug.WriteLine( E.Message );
				Error( Identifier, "HandleUserPacket", E.Message );
			}

			switch( type )
			{
				case Communication.UserMessages.AnotherUserJoined:
					HandleAnotherUserJoined( Identifier, packet );
					break;
				case Communication.UserMessages.AnotherUserKicked:
					HandleAnotherUserKicked( Identifier, packet );
					break;
				case Communication.UserMessages.AnotherUserParted:
					HandleAnotherUserParted( Identifier, packet );
					break;
				case Communication.UserMessages.ChatRoomAdded:
					HandleChatRoomAdded( Identifier, packet );
					break;
				case Communication.UserMessages.ChatRoomRemoved:
					HandleChatRoomRemoved( Identifier, packet );
					break;
				case Communication.UserMessages.ChatRoomUpdated:
					HandleChatRoomUpdated( Identifier, packet );
					break;
				case Communication.UserMessages.ChatRoomList:
					HandleChatroomList( Identifier, packet );
					break;
				case Communication.UserMessages.JoinResponse:
					HandleJoinResponse( Identifier, packet );
					break;
				case Communication.UserMessages.Parted:
					HandleParted( Identifier, packet );
					break;
				case Communication.UserMessages.Kicked:
					HandleKicked( Identifier, packet );
					break;
				case Communication.UserMessages.Message:
					HandleMessage( Identifier, packet );
					break;
				case Communication.UserMessages.Notification:
					HandleNotification( Identifier, packet );
					break;
				// Errors go through HandleError, which also cancels any pending SyncJoin.
				case Communication.UserMessages.Error:
					HandleError( Identifier, packet );
					break;
				case Communication.UserMessages.AnotherUserAttributeAdded:
					HandleAnotherUserAttributeAdded( Identifier, packet );
					break;
				case Communication.UserMessages.AnotherUserAttributeRemoved:
					HandleAnotherUserAttributeRemoved( Identifier, packet );
					break;
				default:
					Debug.WriteLine( "Invalid User Manager Message: " + type );
					Error( Identifier, "HandleUserPacket", "Invalid User Manager Message: " + type );
					break;
			}
		}

		protected override void HandleServicePacket( ulong Identifier, MPacket packet )
		{
			// Same fallback as the user handler: an unreadable type is reported twice, once here
			// and once by the default branch.
			Communication.ServiceMessages type = Communication.ServiceMessages.MessageUnknown;

			try
			{
				type = (Communication.ServiceMessages) packet.Read( typeof( Communication.ServiceMessages ) );
			}
			catch( Exception E )
			{
				Debug.WriteLine( E.Message );
				Error( Identifier, "HandleServicePacket", E.Message );
			}

			switch( type )
			{
				// The service error path cancels a pending SyncJoin too.
				case Communication.ServiceMessages.Error:
					HandleError( Identifier, packet );
					break;
				case Communication.ServiceMessages.AnotherUserAttributeAdded:
					HandleAnotherUserAttributeAdded( Identifier, packet );
					break;
				case Communication.ServiceMessages.AnotherUserAttributeRemoved:
					HandleAnotherUserAttributeRemoved( Identifier, packet );
					break;
				case Communication.ServiceMessages.AnotherUserJoined:
					HandleAnotherUserJoined( Identifier, packet );
					break;
				case Communication.ServiceMessages.AnotherUserKicked:
					HandleAnotherUserKicked( Identifier, packet );
					break;
				case Communication.ServiceMessages.AnotherUserParted:
					HandleAnotherUserParted( Identifier, packet );
					break;
				case Communication.ServiceMessages.ChatRoomList:
					HandleChatroomList( Identifier, packet );
					break;
				case Communication.ServiceMessages.ChatRoomAdded:
					HandleChatRoomAdded( Identifier, packet );
					break;
				case Communication.ServiceMessages.ChatRoomRemoved:
					HandleChatRoomRemoved( Identifier, packet );
					break;
				case Communication.ServiceMessages.Message:
					HandleMessage( Identifier, packet );
					break;
				case Communication.ServiceMessages.Notification:
					HandleNotification( Identifier, packet );
					break;
				case Communication.ServiceMessages.JoinResponse:
					HandleJoinResponse( Identifier, packet );
					break;
				case Communication.ServiceMessages.Parted:
					HandleParted( Identifier, packet );
					break;
				default:
					Debug.WriteLine( "Invalid service manage message: " + type );
					Error( Identifier, "HandleServicePacket", "Invalid service manage message: " + type );
					break;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets a list of the known chat rooms.
		/// </summary>
		public ChatRoomData[] ChatRooms
		{
			// Returns a copy, so callers can't change the cache through the array, though the
			// ChatRoomData objects themselves are shared.
			get
			{
				lock( m_ChatRooms )
				{
					ChatRoomData[] rooms = new ChatRoomData[ m_ChatRooms.Count ];
					m_ChatRooms.CopyTo( rooms );

					return rooms;
				}
			}
		}

		/// <summary>
		/// Releases the lock held by the syncronized operations.
		/// </summary>
		public void EndSyncOperations()
		{
			// Identifier 0 never matches a real SyncJoin identifier, so the waiter always reports
			// Undefined rather than a stale result.
			SyncJoinEvent.Set( 0, Communication.JoinResult.Undefined );
		}

		/// <summary>
		/// Sends a noop to the service level manager.  Up to this point, the service
		/// noop hasn't been handled by the client.
		/// </summary>
		public void ServiceNoop()
		{
			//create the noop packet w/ identifier
			MPacket packet = GeneratePacket( Communication.ServiceMessages.Noop, 0 );

			//send it to the server
			Owner.SendPacket( packet );
		}

		/// <summary>
		/// Sends a noop.
		/// </summary>
		public void Noop( ulong Identifier )
		{
			//create the noop packet w/ identifier
			MPacket packet = GeneratePacket( Communication.UserMessages.Noop, Identifier );

			//send it to the server
			Owner.SendPacket( packet );
		}

		/// <summary>
		/// Sends a list request to the server.
		/// </summary>
		public void List( ulong Identifier )
		{
			//build the actual packet
			MPacket packet = GeneratePacket( Communication.UserMessages.List, Identifier );

			Owner.SendPacket( packet );
		}

		/// <summary>
		/// Sends a join request to the server.
		/// </summary>
		public void Join( ulong Identifier, string RoomName, string Password )
		{
			//build the first part of the packet
			MPacket packet = GeneratePacket( Communication.UserMessages.Join, Identifier );
			packet.Write( RoomName );

			//write and see if it has a password or not
			if( Password == null || Password == "" )
			{
				packet.Write( false );
			}
			else
			{
				packet.Write( true );
				packet.Write( Password );
			}

			//pump it out the door
			Owner.SendPacket( packet );
		}

		public Communication.JoinResult SyncJoin( ulong Identifier, string RoomName, string Password, int Timeout )
		{
			// Serializes synchronous joins: the single event and its tag can hold only one pending
			// result, so two overlapping SyncJoin calls would otherwise read each other's outcome.
			lock( SyncJoinEvent )
			{
				// Clears any signal left over from an earlier join or error, so the wait below
				// reflects only this request. The reset must come before sending, or a fast
				// response could be wiped out.
				SyncJoinEvent.Reset();

				Join( Identifier, RoomName, Password );

				// Timeout is in milliseconds as for WaitHandle.WaitOne; a value of -1 waits with
				// no limit. The call blocks the calling thread, so running it on the UI thread
				// freezes the form until a response, an error or the timeout.
				if( SyncJoinEvent.WaitOne( Timeout, false ) )
				{
					// Only a result whose identifier matches this call is returned; a signal from
					// EndSyncOperations carries identifier 0 and Undefined, so it falls through to
					// Undefined here. A nonzero Identifier is needed for the join response to
					// signal this wait at all.
					if( SyncJoinEvent.Tag is Communication.JoinResult && Identifier == SyncJoinEvent.Identifier )
					{
						return ( Communication.JoinResult ) SyncJoinEvent.Tag;
					}
					else
					{
						return Communication.JoinResult.Undefined;
					}
				}
				else
				{
					return Communication.JoinResult.TimedOut;
				}
			}
		}

		/// <summary>
		/// Sends a part request to the server.
		/// </summary>
		public void Part( ulong Identifier, string RoomName )
		{
			//build the packet
			MPacket packet = GeneratePacket( Communication.UserMessages.Part, Identifier );
			packet.Write( RoomName );

			Owner.SendPacket( packet );
		}

		/// <summary>
		/// Sends a message to a room.
		/// </summary>
		public void SendMessage( ulong Identifier, string RoomName, ChatMessage Msg )
		{
			MPacket packet = GeneratePacket( Communication.UserMessages.SendMessage, Identifier );
			packet.Write( RoomName );
			packet.Write( Msg );

			Owner.SendPacket( packet );
		}

		/// <summary>
		/// Creates a chat room.
		/// </summary>
		/// <param name="Identifier"></param>
		/// <param name="RoomName"></param>
		/// <param name="Password">An empty sring or null for no password, otherwise the password for the chat room.
		/// </param>
		public void CreateRoom( ulong Identifier, string RoomName, string Password )
		{
			//make the packet and all
			MPacket packet = GeneratePacket( Communication.UserMessages.Create, Identifier );
			packet.Write( RoomName );

			// Same layout as a join request: name, then a flag, then the password only when the
			// flag is true.
			if( Password == null || Password == "" )
			{
				packet.Write( false );
			}
			else
			{
				packet.Write( true );
				packet.Write( Password );
			}

			//send the packet
			Owner.SendPacket( packet );
		}

		/// <summary>
		/// Finds the data structure describing a particular chat room.
		/// </summary>
		/// <param name="RoomID">The ID of the chat room.</param>
		/// <returns>The specified ChatRoomData structure or null if the chat room isn't known or doesn't exist.</returns>
		public ChatRoomData GetChatRoomData( long RoomID )
		{
			// Linear search; with duplicate IDs the earliest entry wins. The list is changed by the
			// receiving thread while windows look rooms up on theirs, so both take its lock.
			lock( m_ChatRooms )
			{
				foreach( ChatRoomData Room in m_ChatRooms )
				{
					if( Room.RoomID == RoomID )
					{
						return Room;
					}
				}
			}

			return null;
		}

		#endregion

		#region Private Methods

		//handle an error packet
		private void HandleError( ulong Identifier, MPacket packet )
		{
			try
			{
				string ErrorString = packet.ReadString();

				Error( Identifier, "HandleError", ErrorString );
			}
			catch( Exception )
			{
				Error( Identifier, "HandleError", "Invalid Packet structure." );
			}
			finally
			{
				// Any server error, whether or not it was about a join, wakes a pending SyncJoin
				// with Undefined, so the caller doesn't sit out the full timeout after a failure.
				EndSyncOperations();
			}
		}

		//handle a chat room list packet
		private void HandleChatroomList( ulong Identifier, MPacket packet )
		{
			int nRooms;
			ArrayList Rooms;

			try
			{
				nRooms = packet.ReadInt();
				// A negative count is treated as a malformed packet so it goes through the same
				// error path as a failed read. Nothing bounds a large count; the loop reads until
				// the packet runs out and throws.
				if( nRooms < 0 )
				{
					throw new ArgumentOutOfRangeException( "nRooms" );
				}

				Rooms = new ArrayList();

				for( int i=0; i<nRooms; i++ )
				{
					Rooms.Add( (ChatRoomData) packet.Read( typeof( ChatRoomData ) ) );
				}
			}
			catch( Exception )
			{
				Error( Identifier, "HandleChatroomList", "Invalid Packet structure." );
				return;
			}

			ChatRoomList( Identifier, Rooms );
		}

		//handle an packet
		private void HandleJoinResponse( ulong Identifier, MPacket packet )
		{
			Communication.JoinResult result;
			long RoomID = 0;
			int nUsers;
			ulong OnlineUserID;
			ArrayList Users = null;
			int nMessages;
			ChatMessage[] Messages = null;

			try
			{
				result = (Communication.JoinResult) packet.Read( typeof( Communication.JoinResult ) );

				// Only a successful response carries a room ID, user list and backlog; for any
				// other result RoomID stays 0 and Users and Messages stay null.
				if( result == Communication.JoinResult.Joined )
				{
					RoomID = packet.ReadLong();
					nUsers = packet.ReadInt();
					// Negative counts are rejected so they fall into the same malformed packet
					// error as a failed read.
					if( nUsers < 0 )
					{
						throw new ArgumentOutOfRangeException( "nUsers" );
					}
					Users = new ArrayList();
					for( int i=0; i<nUsers; i++ )
					{
						OnlineUserID = packet.ReadUlong();
						UserData UData = (UserData) packet.Read( typeof( UserData ) );
						
						// Each user entry is an online ID followed by its UserData, in that order.
						Users.Add( new UserInfo( OnlineUserID, UData ) );
					}

					nMessages = packet.ReadInt();
					if( nMessages < 0 )
					{
						throw new ArgumentOutOfRangeException( "nMessages" );
					}
					ArrayList MessageList = new ArrayList();
					for( int i=0; i<nMessages; i++ )
					{
						MessageList.Add( (ChatMessage) packet.Read( typeof( ChatMessage ) ) );
					}
					// An empty backlog gives a zero-length array, not null.
					Messages = (ChatMessage[]) MessageList.ToArray( typeof( ChatMessage ) );
				}
			}
			catch( Exception )
			{
				// A malformed response returns before signalling, so a pending SyncJoin ends only
				// by timeout or by a later error packet.
				Error( Identifier, "HandleJoinResponse", "Invalid Packet structure." );
				return;
			}
			
			if( result == Communication.JoinResult.Joined )
			{
				Joined( Identifier, RoomID, Users, Messages );
			}
			else
			{
				// A refusal is reported through the error path and raises no join event.
				Error( Identifier, "HandleJoinResponse", "Failed to join: " + result );
			}

			//do syncornization
			if( Identifier != 0 )
			{
				// Only requests sent with a nonzero identifier signal the waiting SyncJoin, so a
				// join made with identifier 0 is never picked up by the synchronous wait and times
				// out there. Failed results are signalled too, so SyncJoin returns the server's
				// reason rather than timing out.
				SyncJoinEvent.Set( Identifier, result );
			}
		}

		//handle a part from room notification
		private void HandleParted( ulong Identifier, MPacket packet )
		{
			long RoomID;

			try
			{
				RoomID = packet.ReadLong();
			}
			catch( Exception )
			{
				Error( Identifier, "HandleParted", "Invalid Packet structure." );
				return;
			}

			Parted( Identifier, RoomID );
		}

		//Handle a kick
		private void HandleKicked( ulong Identifier, MPacket packet )
		{
			long RoomID;

			try
			{
				RoomID = packet.ReadLong();
			}
			catch( Exception )
			{
				Error( Identifier, "HandleKicked", "Invalid Packet structure." );
				return;
			}

			Kicked( Identifier, RoomID );
		}

		//handle a notification
		private void HandleNotification( ulong Identifier, MPacket packet )
		{
			long RoomID;
			ChatMessage Msg;

			try
			{
				// Notifications and messages share one layout: room ID, then the message.
				RoomID = packet.ReadLong();
				Msg = (ChatMessage) packet.Read( typeof( ChatMessage ) );
			}
			catch( Exception )
			{
				Error( Identifier, "HandleNotification", "Invalid Packet structure." );
				return;
			}

			Notification( Identifier, RoomID, Msg );
		}

		//handle a message
		private void HandleMessage( ulong Identifier, MPacket packet )
		{
			long RoomID;
			ChatMessage Msg;

			try
			{
				RoomID = packet.ReadLong();
				Msg = (ChatMessage) packet.Read( typeof( ChatMessage ) );
			}
			catch( Exception )
			{
				Error( Identifier, "HandleMessage", "Invalid Packet structure." );
				return;
			}

			Message( Identifier, RoomID, Msg );
		}

		//handle another user joined packet
		private void HandleAnotherUserJoined( ulong Identifier, MPacket packet )
		{
			long RoomID;
			ulong OnlineUserID;
			UserData UData;

			try
			{
				RoomID = packet.ReadLong();
				// A joined user arrives as room ID, online user ID and UserData, in that order.
				OnlineUserID = packet.ReadUlong();
				UData = (UserData) packet.Read( typeof( UserData ) );
			}
			catch( Exception )
			{
				Error( Identifier, "HandleAnotherUserJoined", "Invalid Packet structure." );
				return;
			}

			AnotherUserJoined( Identifier, RoomID, new UserInfo( OnlineUserID, UData ) );
		}

		//handle another user kicked
		private void HandleAnotherUserKicked( ulong Identifier, MPacket packet )
		{
			long RoomID;
			ulong OnlineUserID;

			try
			{
				RoomID = packet.ReadLong();
				// Kick and part notices carry only the room and the online user ID, with no
				// UserData.
				OnlineUserID = packet.ReadUlong();
			}
			catch( Exception )
			{
				Error( Identifier, "HandleAnotherUserKicked", "Invalid Packet structure." );
				return;
			}

			AnotherUserKicked( Identifier, RoomID, OnlineUserID );
		}

		//handle another user parting
		private void HandleAnotherUserParted( ulong Identifier, MPacket packet )
		{
			long RoomID;
			ulong OnlineUserID;

			try
			{
				RoomID = packet.ReadLong();
				OnlineUserID = packet.ReadUlong();
			}
			catch( Exception )
			{
				Error( Identifier, "HandleAnotherUserParted", "Invalid Packet structure." );
				return;
			}

			AnotherUserParted( Identifier, RoomID, OnlineUserID );
		}

		//handle a chat room added notification
		private void HandleChatRoomAdded( ulong Identifier, MPacket packet )
		{
			ChatRoomData Room;

			try
			{
				Room = (ChatRoomData) packet.Read( typeof( ChatRoomData ) );
			}
			catch( Exception )
			{
				Error( Identifier, "HandleChatRoomAdded", "Invalid Packet structure." );
				return;
			}

			ChatRoomAdded( Identifier, Room );
		}

		//handle a chat room removed notification
		private void HandleChatRoomRemoved( ulong Identifier, MPacket packet )
		{
			long RoomID;

			try
			{
				RoomID = packet.ReadLong();
			}
			catch( Exception )
			{
				Error( Identifier, "HandleChatRoomRemoved", "Invalid Packet structure." );
				return;
			}

			ChatRoomRemoved( Identifier, RoomID );
		}

		//handle a chat room updated notification
		private void HandleChatRoomUpdated( ulong Identifier, MPacket packet )
		{
			ChatRoomData Room;

			try
			{
				Room = (ChatRoomData) packet.Read( typeof( ChatRoomData ) );
			}
			catch( Exception )
			{
				Error( Identifier, "HandleChatRoomUpdated", "Invalid Packet structure." );
				return;
			}

			ChatRoomUpdated( Identifier, Room );
		}

		//Handles a user changing an attribute.
		private void HandleAnotherUserAttributeAdded( ulong Identifier, MPacket packet )
		{
			long RoomID;
			ulong OnlineUserID;
			UserData.UserAttribute attr;
			object val;

			try
			{
				RoomID = packet.ReadLong();
				OnlineUserID = packet.ReadUlong();
				attr = (UserData.UserAttribute) packet.Read( typeof( UserData.UserAttribute ) );
				// The value is read untyped because its type depends on the attribute; handlers
				// must cast it themselves.
				val = packet.Read();
			}
			catch( Exception )
			{
				Error( Identifier, "HandleAnotherUserAttributeAdded", "Invalid Packet structure." );
				return;
			}

			AnotherUserAttributeAdded( Identifier, RoomID, OnlineUserID, attr, val );
		}

		//Handles a user removing an attribute.
		private void HandleAnotherUserAttributeRemoved( ulong Identifier, MPacket packet )
		{
			long RoomID;
			ulong OnlineUserID;
			UserData.UserAttribute attr;
			object val;

			try
			{
				RoomID = packet.ReadLong();
				OnlineUserID = packet.ReadUlong();
				attr = (UserData.UserAttribute) packet.Read( typeof( UserData.UserAttribute ) );
				// Read the same way as an added attribute, so both events give the value in the
				// same form.
				val = packet.Read();
			}
			catch( Exception )
			{
				Error( Identifier, "HandleAnotherUserAttributeRemoved", "Invalid Packet structure." );
				return;
			}

			AnotherUserAttributeRemoved( Identifier, RoomID, OnlineUserID, attr, val );
		}

		#endregion

		#endregion
	}
}
