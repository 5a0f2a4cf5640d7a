/*
 * Turns incoming packets for the sessions database module into typed .NET events, and builds the
 * outgoing request packets for that module. HandleUserPacket reads a message type and dispatches
 * to a Handle method. That method reads the remaining fields in a fixed order and reports "Invalid
 * Packet structure." through Error if any read throws; otherwise it raises the matching event
 * through a protected accessor that skips the call when nobody has subscribed. Each Send method
 * starts from the GeneratePacket overload here, which writes the identifier and then the message
 * type; the method then appends its arguments and hands the packet to Owner.SendPacket.
 * TaggedAutoResetEvent pairs an AutoResetEvent with a tag and an identifier guarded by one lock,
 * so a thread woken by the event can read what the signalling thread attached.
 */
using System;
using System.Threading;
using System.Diagnostics;
using SolvoTra.SignalGenerator;
using SolvoTra.Protocol;
using LorriVio;

namespace SolvoTra.Network
{
	namespace Modules
	{
		/// <summary>
		/// Registered under SessionsDatabase.ModuleID through the base constructor. Every event is
		/// raised synchronously, inside the HandleUserPacket call that received the packet, and so
		/// on that caller's thread.
		/// </summary>
		public class SessionsDatabaseManager : GenericModule
		{
			// events

			public delegate void DirectoryDlg(SessionsDatabaseManager sender, SDBDirectory dir);
			/// <summary>
			/// Raised with one SDBDirectory object read whole from the packet.
			/// </summary>
			public event DirectoryDlg					OnDirectory;

			public delegate void DirectoryCreatedDlg(SessionsDatabaseManager sender, long NewDirID, long ParentID, string DirectoryName);
			public event DirectoryCreatedDlg			OnDirectoryCreated;

			public delegate void DirectoryActionDlg(SessionsDatabaseManager sender, long DirID);
			public event DirectoryActionDlg				OnDirectoryDeleted;

			public delegate void DirectoryMovedDlg(SessionsDatabaseManager sender, long DirectoryID, long OldParentDirectoryID, long NewParentDirectoryID);
			public event DirectoryMovedDlg OnDirectoryMoved;

			public delegate void SessionDlg(SessionsDatabaseManager sender, long SessionID, Session session);
			public event SessionDlg						OnSession;

			/// <summary>
			/// Shares the SessionDlg signature with OnSession, so a handler can tell a play reply
			/// from a plain session reply only by the event it subscribed to.
			/// </summary>
			public event SessionDlg						OnSessionPlay;

			public delegate void SessionCreatedDlg(SessionsDatabaseManager sender, long NewSessionID, SDBSessionFile SessionFile);
			public event SessionCreatedDlg OnSessionCreated;

			public delegate void SessionDeletedDlg(SessionsDatabaseManager sender, long SessionID, long ParentDirectoryID);
			public event SessionDeletedDlg				OnSessionDeleted;

			public delegate void SessionMovedDlg(SessionsDatabaseManager sender, long SessionID, long OldParentDirectoryID, long NewParentDirectoryID);
			public event SessionMovedDlg				OnSessionMoved;

			// event accessors

			protected void Directory(SDBDirectory dir)
			{
				// Raising an event that has no subscribers would throw NullReferenceException;
				// every accessor below applies the same check.
				if (OnDirectory != null) 
					OnDirectory(this, dir);
			}
			
			protected void DirectoryCreated(long NewDirID, long ParentID, String DirectoryName)
			{
				if (OnDirectoryCreated != null) 
					OnDirectoryCreated(this, NewDirID, ParentID, DirectoryName);
			}
			
			protected void DirectoryDeleted(long DirID)
			{
				if (OnDirectoryDeleted != null) 
					OnDirectoryDeleted(this, DirID);
			}

			protected void DirectoryMoved(long DirectoryID, long OldParentDirectoryID, long NewParentDirectoryID)
			{
				if (OnDirectoryMoved != null) 
					OnDirectoryMoved(this, DirectoryID, OldParentDirectoryID, NewParentDirectoryID);
			}
			
			protected void SessionPlayReceived(long SessionID, Session session)
			{
				if (OnSessionPlay != null) 
					OnSessionPlay(this, SessionID, session);
			}
			
			protected void SessionReceived(long SessionID, Session session)
			{
				if (OnSession != null) 
					OnSession(this, SessionID, session);
			}
			
			protected void SessionCreated(long NewSessionID, SDBSessionFile SessionFile)
			{
				if (OnSessionCreated != null) 
					OnSessionCreated(this, NewSessionID, SessionFile);
			}
			
			protected void SessionDeleted(long SessionID, long ParentDirectoryID)
			{
				if (OnSessionDeleted != null) 
					OnSessionDeleted(this, SessionID, ParentDirectoryID);
			}
			
			protected void SessionMoved(long SessionID, long OldParentDirectoryID, long NewParentDirectoryID)
			{
				if (OnSessionMoved != null) 
					OnSessionMoved(this, SessionID, OldParentDirectoryID, NewParentDirectoryID);
			}
			
			// constructors
			#region Creation
			public SessionsDatabaseManager(ModuleOwner owner): base (owner, SessionsDatabase.ModuleID)
			{
			}

			/// <summary>
			/// The identifier goes in before the message type, and each Send method writes its
			/// arguments after both, so every outgoing packet shares that header layout.
			/// </summary>
			protected MPacket GeneratePacket(SessionsDatabase.UserMessages Type, ulong Identifier) 
			{
				MPacket packet = GeneratePacket();
				Owner.AddIdentifier(packet, Identifier);
				packet.Write(Type);
				return packet;
			}
			#endregion
			#region Message Handling
			/// <summary>
			/// The Identifier is passed unchanged to every handler and to every Error call, so each
			/// report carries the identifier of the packet that caused it.
			/// </summary>
			protected override void HandleUserPacket(ulong Identifier, MPacket packet)
			{
				// Starts as MessageUnknown so the switch has a defined value even when the read below
				// fails.
				SessionsDatabase.UserMessages  UserMessage = SessionsDatabase.UserMessages.MessageUnknown;
				try 
				{
					// Only the message type is read here; the chosen handler then reads the rest
					// of the packet from the current position.
					UserMessage = (SessionsDatabase.UserMessages)packet.Read(typeof(SessionsDatabase.UserMessages));
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.Message);
					Error(Identifier, "HandleUserPacket", ex.Message);
				}
				
				// If the read above threw, UserMessage is still MessageUnknown, so control reaches the
				// default branch and a second error is reported.
				switch(UserMessage) 
				{
					case SessionsDatabase.UserMessages.Directory:
						HandleDirectory(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.DirectoryCreated:
						HandleDirectoryCreated(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.DirectoryDeleted:
						HandleDirectoryDeleted(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.DirectoryMoved:
						HandleDirectoryMoved(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.Session:
						HandleSession(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.SessionPlay:
						HandleSessionPlay(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.SessionCreated:
						HandleSessionCreated(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.SessionDeleted:
						HandleSessionDeleted(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.SessionMoved:
						HandleSessionMoved(Identifier, packet);
						break;
					case SessionsDatabase.UserMessages.Error:
						HandleError(Identifier, packet);
						break;
					default:
						Debug.WriteLine("Invalid Sessions Database Manager Message: " + UserMessage.ToString());
						Error(Identifier, "HandleUserPacket", "Invalid Sessions Database Manager Message: " + UserMessage.ToString());
						break;
				};
			}
			/// <summary>
			/// Service packets addressed to this module are ignored.
			/// </summary>
			protected override void HandleServicePacket(ulong Identifier, MPacket packet)
			{}
			#endregion
			#region Mssage Handling
			void HandleError(ulong Identifier, MPacket packet) 
			{
				try 
				{
					// The text sent by the other side is forwarded as is; the fixed message below
					// is used only when the string itself cannot be read.
					String errmsg = packet.ReadString();
					Error(Identifier, "HandleError", errmsg);
				}
				catch (Exception)
				{
					Error(Identifier, "HandleError", "Invalid Packet structure.");
					return;
				}
			}

			void HandleDirectory(ulong Identifier, MPacket packet) 
			{
				SDBDirectory dir;

				try 
				{
					dir = (SDBDirectory)packet.Read(typeof(SDBDirectory));
				}
				catch (Exception)
				{
					Error(Identifier, "HandleDirectory", "Invalid Packet structure.");
					return;
				}
				
				// The event is raised outside the try block, so an exception thrown by a
				// subscriber propagates to the caller and is not reported as a malformed packet;
				// every handler below follows the same pattern.
				Directory(dir);
			}

			void HandleDirectoryCreated(ulong Identifier, MPacket packet) 
			{
				long NewDirID;
				long ParentID;
				String DirectoryName;

				try 
				{
					// The layout is new id, parent id, then name. A packet holding 12, 3, "Runs"
					// reports directory 12 named "Runs" created under directory 3.
					NewDirID = packet.ReadLong();
					ParentID = packet.ReadLong();
					DirectoryName = packet.ReadString();
				}
				catch (Exception)
				{
					Error(Identifier, "HandleDirectoryCreated", "Invalid Packet structure.");
					return;
				}
				
				DirectoryCreated(NewDirID, ParentID, DirectoryName);
			}

			void HandleDirectoryDeleted(ulong Identifier, MPacket packet) 
			{
				long DirID;

				try 
				{
					DirID = packet.ReadLong();
				}
				catch (Exception)
				{
					Error(Identifier, "HandleDirectoryDeleted", "Invalid Packet structure.");
					return;
				}
				
				DirectoryDeleted(DirID);
			}

			void HandleDirectoryMoved(ulong Identifier, MPacket packet) 
			{
                long DirectoryID;
                long OldParentDirectoryID;
                long NewParentDirectoryID;

				try 
				{
					// There are three longs: the moved directory, its old parent and its new
					// parent. A packet holding 7, 2, 5 reports directory 7 moved from 2 to 5.
					DirectoryID = packet.ReadLong();
					OldParentDirectoryID = packet.ReadLong();
                    NewParentDirectoryID = packet.ReadLong();
				}
				catch (Exception)
				{
					Error(Identifier, "HandleDirectoryMoved", "Invalid Packet structure.");
					return;
				}
				
				DirectoryMoved(DirectoryID, OldParentDirectoryID, NewParentDirectoryID);
			}

			void HandleSession(ulong Identifier, MPacket packet) 
			{
				long SessionID;
				Session session;

				try 
				{
					// The session id comes before the serialized Session object.
					SessionID = packet.ReadLong();
					session = (Session)packet.Read(typeof(Session));
				}
				catch (Exception)
				{
					Error(Identifier, "HandleSession", "Invalid Packet structure.");
					return;
				}
				
				SessionReceived(SessionID, session);
			}

			void HandleSessionPlay(ulong Identifier, MPacket packet) 
			{
				long SessionID;
				Session session;

				try 
				{
					// Uses the same layout as the Session message; only the event raised differs.
					SessionID = packet.ReadLong();
					session = (Session)packet.Read(typeof(Session));
				}
				catch (Exception)
				{
					Error(Identifier, "HandleSessionPlay", "Invalid Packet structure.");
					return;
				}
				
				SessionPlayReceived(SessionID, session);
			}
			void HandleSessionCreated(ulong Identifier, MPacket packet)
			{
				long NewSessionID;
				SDBSessionFile SessionFile;
			
				try 
				{
					// The new session id comes before the SDBSessionFile object describing it.
					NewSessionID = packet.ReadLong();
					SessionFile = (SDBSessionFile)packet.Read(typeof(SDBSessionFile));
				}
				catch (Exception)
				{
					Error(Identifier, "HandleSessionCreated", "Invalid Packet structure.");
					return;
				}
				SessionCreated(NewSessionID, SessionFile);
			}

			void HandleSessionDeleted(ulong Identifier, MPacket packet) 
			{
				long SessionID;
				long ParentDirectoryID;

				try 
				{
					// The parent directory id arrives with the deleted session id, so handlers
					// learn which directory lost an entry.
					SessionID = packet.ReadLong();
					ParentDirectoryID = packet.ReadLong();
				}
				catch (Exception)
				{
					Error(Identifier, "HandleSessionDeleted", "Invalid Packet structure.");
					return;
				}
				
				SessionDeleted(SessionID, ParentDirectoryID);
			}
			void HandleSessionMoved(ulong Identifier, MPacket packet)
			{
                long SessionID;
                long OldParentDirectoryID;
                long NewParentDirectoryID;

				try 
				{
					// Same three-long layout as DirectoryMoved, with the session id first.
					SessionID = packet.ReadLong();
					OldParentDirectoryID = packet.ReadLong();
                    NewParentDirectoryID = packet.ReadLong();
				}
				catch (Exception)
				{
					Error(Identifier, "HandleSessionMoved", "Invalid Packet structure.");
					return;
				}
				
				SessionMoved(SessionID, OldParentDirectoryID, NewParentDirectoryID);
			}
			#endregion
			#region Send Packets

			public void SendGetRootDirectory(ulong Identifier)
			{
				// Carries no payload beyond the identifier and the message type.
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.EnumerateRootDirectory, Identifier);
				Owner.SendPacket(packet);
			}

			public void SendGetDirectory(ulong Identifier, long DirectoryID)
			{
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.EnumerateDirectory, Identifier);
				packet.Write(DirectoryID);
				Owner.SendPacket(packet);
			}

			public void SendDeleteDirectory(ulong Identifier, long DirectoryID)
			{
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.DeleteDirectory, Identifier);
				packet.Write(DirectoryID);
				Owner.SendPacket(packet);
			}

            public void SendMoveDirectory(ulong Identifier, long DirectoryID, long NewParentID)
            {
                MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.MoveDirectory, Identifier);
                // The directory id goes first, then the new parent. No old parent is sent,
                // although the DirectoryMoved reply reads one.
                packet.Write(DirectoryID);
                packet.Write(NewParentID);
				Owner.SendPacket(packet);
            }
            
            public void SendCreateDirectory(ulong Identifier, String DirName, long ParentID)
			{
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.CreateDirectory, Identifier);
				// The name is written before the parent id, the opposite of the order in which
				// HandleDirectoryCreated reads the two fields.
				packet.Write(DirName);
				packet.Write(ParentID);
				Owner.SendPacket(packet);
			}

			public void SendUploadSession(ulong Identifier, long ParentDirectoryID, Session session, String Description)
			{
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.UploadSession, Identifier);
				// The order is parent directory, description, then the serialized session.
				packet.Write(ParentDirectoryID);
				packet.Write(Description);
				packet.Write(session);
				Owner.SendPacket(packet);
			}

			public void SendMoveSession(ulong Identifier, long SessionID, long NewParentID)
			{
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.MoveSession, Identifier);
				// Session id, then new parent id, matching SendMoveDirectory.
				packet.Write(SessionID);
				packet.Write(NewParentID);
				Owner.SendPacket(packet);
			}

			public void SendDeleteSession(ulong Identifier, long SessionID)
			{
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.DeleteSession, Identifier);
				packet.Write(SessionID);
				Owner.SendPacket(packet);
			}

			public void SendDownloadSession(ulong Identifier, long SessionID)
			{
				// SendDownloadSession and SendPlaySession build identical packets apart from the
				// message type.
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.DownloadSession, Identifier);
				packet.Write(SessionID);
				Owner.SendPacket(packet);
			}
			public void SendPlaySession(ulong Identifier, long SessionID)
			{
				MPacket packet = GeneratePacket(SessionsDatabase.UserMessages.PlaySession, Identifier);
				packet.Write(SessionID);
				Owner.SendPacket(packet);
			}
			#endregion
		}
		#region Utility Classes
		/// <summary>
		/// A signal that also carries a payload. Set stores a tag and an identifier and then
		/// signals; a thread released from WaitOne can read both through the properties.
		/// </summary>
		internal class TaggedAutoResetEvent
		{
			/// <summary>
			/// Also serves as the lock object for m_Tag and m_Identifier.
			/// </summary>
			AutoResetEvent m_Event;
			Object m_Tag;
			UInt64 m_Identifier;

			public TaggedAutoResetEvent(Boolean initialState)
			{
				m_Tag = null;
				m_Identifier = 0;
				m_Event = new AutoResetEvent(initialState);
			}

			/// <summary>
			/// The tag and identifier are stored before signalling, inside the lock, so a reader
			/// that takes the same lock never sees the signal paired with old values. The result is
			/// AutoResetEvent.Set's result.
			/// </summary>
			public Boolean Set(UInt64 p_Identifier, Object p_Tag)
			{
				lock(m_Event) 
				{
					m_Tag = p_Tag;
					m_Identifier = p_Identifier;
					return m_Event.Set();
				}
			}
			/// <summary>
			/// No lock is taken here; holding it while waiting would block Set and keep the event
			/// from ever being signalled. Timeout is in milliseconds, and Timeout.Infinite (-1)
			/// waits without limit.
			/// </summary>
			public Boolean WaitOne(Int32 Timeout, Boolean exitContext)
			{
				return m_Event.WaitOne(Timeout, exitContext);
			}

			public Object Tag
			{
				get {lock(m_Event) {return m_Tag;}}
			}

			public UInt64 Identifier
			{
				get {lock(m_Event) {return m_Identifier;}}
			}

			/// <summary>
			/// Clears the payload to the constructor's values, null and 0, and returns the event to
			/// non-signalled, all under the same lock as Set.
			/// </summary>
			public void Reset()
			{
				lock(m_Event) 
				{
					m_Tag = null;
					m_Identifier = 0;
					m_Event.Reset();
				}
			}
		}
		#endregion
	}
}
