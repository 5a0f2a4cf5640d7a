/*
 * Sends log requests through the owner and turns the replies into events. Each request is built by
 * the GeneratePacket overload, which writes the owner's identifier and then a message type, before
 * the owner sends it. Each incoming user packet is dispatched by the message type read from its
 * front. The handler for that type reads the body and either raises the matching event with the
 * same identifier, or reports Error and stops. The class keeps no fields besides its events, so a
 * request and its reply are linked only by the identifier the caller supplies.
 */
using System;
using System.Collections.Generic;
using SolvoTra.Protocol;
using SolvoTra.Protocol.Log;
using LorriVio;
using UserMessages = SolvoTra.Protocol.Logs.UserMessages;

namespace SolvoTra.Network.Modules
{
	public class LogManager : GenericModule
	{
		/// <summary>
		/// The base class is given the owner and the module ID from Logs; the send methods reach
		/// the owner through the inherited Owner.
		/// </summary>
		public LogManager(ModuleOwner owner) : base(owner, Logs.ModuleID) {}
		
		#region events
		/// <summary>
		/// In every delegate, Identifier is the value the incoming packet was handled with, passed
		/// through unchanged so a subscriber can tell which request or connection the data belongs
		/// to.
		/// </summary>
		public delegate void LogItemAction (LogManager sender, UInt64 Identifier, LogItem[] LoggedItems);
		public delegate void LogAdvancedItemAction (LogManager sender, UInt64 Identifier, LogAdvancedItem[] LoggedSessions);
		public delegate void LogModuleUsersAction (LogManager sender, UInt64 Identifier, UserInfo[] Users);
		public delegate void LogModuleUserAction (LogManager sender, UInt64 Identifier, UserInfo User);

		public event LogItemAction OnSessionLog;
		public event LogAdvancedItemAction OnSessions;
		public event LogItemAction OnChatroomLog;
		public event LogAdvancedItemAction OnChatrooms;
		public event LogModuleUsersAction OnOnlineUsers;
		public event LogModuleUserAction OnUserConnected;
		public event LogModuleUserAction OnUserDisconnected;
		public event LogModuleUserAction OnUserChanged;
		public event LogItemAction OnServerStatus;

		/// <summary>
		/// Each raiser checks for null because invoking an event with no subscribers throws
		/// NullReferenceException; with no subscribers the decoded data is simply dropped.
		/// </summary>
		protected void SessionLog (UInt64 Identifier, LogItem[] LoggedItems)
		{
			if (OnSessionLog != null) OnSessionLog(this, Identifier, LoggedItems);
		}
		protected void Sessions (UInt64 Identifier, LogAdvancedItem[] LoggedSessions)
		{
			if (OnSessions != null) OnSessions(this, Identifier, LoggedSessions);
		}
		protected void ChatroomLog (UInt64 Identifier, LogItem[] LoggedItems)
		{
			if (OnChatroomLog != null) OnChatroomLog(this, Identifier, LoggedItems);
		}
		protected void Chatrooms (UInt64 Identifier, LogAdvancedItem[] LoggedChatrooms)
		{
			if (OnChatrooms != null) OnChatrooms(this, Identifier, LoggedChatrooms);
		}
		protected void OnlineUsers (UInt64 Identifier, UserInfo[] Users)
		{
			if (OnOnlineUsers != null) OnOnlineUsers(this, Identifier, Users);
		}
		protected void UserConnected (UInt64 Identifier, UserInfo user)
		{
			if (OnUserConnected != null) OnUserConnected(this, Identifier, user);
		}
		protected void UserDisconnected (UInt64 Identifier, UserInfo user)
		{
			if (OnUserDisconnected != null) OnUserDisconnected(this, Identifier, user);
		}
		protected void UserChanged (UInt64 Identifier, UserInfo user)
		{
			if (OnUserChanged != null) OnUserChanged(this, Identifier, user);
		}
		protected void ServerStatus (UInt64 Identifier, LogItem[] LoggedItems)
		{
			if (OnServerStatus != null) OnServerStatus(this, Identifier, LoggedItems);
		}
		#endregion events
		#region generalization
		/// <summary>
		/// Every Send method goes through this overload, so each request starts with the identifier
		/// the owner adds and then the message type; any arguments must be written after this
		/// returns.
		/// </summary>
		protected MPacket GeneratePacket (UserMessages Type, UInt64 Identifier)
		{
			MPacket packet = GeneratePacket();
			Owner.AddIdentifier(packet, Identifier);
			packet.Write(Type);
			return packet;
		}
		#endregion generalization
		#region integration
		protected override void HandleUserPacket (ulong Identifier, MPacket packet)
		{
			UserMessages type = UserMessages.MessageUnknown;
			try {type = (UserMessages) packet.Read(typeof(UserMessages));}
			catch (Exception ex) {Error(Identifier, "HandleUserPacket", ex.Message);}
			// If the type read fails, type stays MessageUnknown, which no case handles, so the
			// packet falls to default and a second Error is raised after the first.
			switch (type)
			{
				case UserMessages.ServerStatus: HandleServerStatus(Identifier, packet);
					break;
				case UserMessages.SessionLog: HandleSessionLog(Identifier, packet);
					break;
				case UserMessages.Sessions: HandleSessions(Identifier, packet);
					break;
				case UserMessages.ChatroomLog: HandleChatroomLog(Identifier, packet);
					break;
				case UserMessages.Chatrooms: HandleChatrooms(Identifier, packet);
					break;
				case UserMessages.Error: HandleError(Identifier, packet);
					break;
				case UserMessages.OnlineUsers: HandleOnlineUsers(Identifier, packet);
					break;
				case UserMessages.UserConnected: HandleUserConnected(Identifier, packet);
					break;
				case UserMessages.UserDisconnected: HandleUserDisconnected(Identifier, packet);
					break;
				case UserMessages.UserChanged: HandleUserChanged(Identifier, packet);
					break;
				// Besides unreadable types, this is also reached by the request types this class
				// only sends, such as GetSessions, since none of them has a case.
				default: Error(Identifier, "HandleUserPacket", "Invalid Log Manager Message: " + type);
					break;
			}
		}
		/// <summary>
		/// Service packets are accepted and ignored.
		/// </summary>
		protected override void HandleServicePacket(ulong Identifier, MPacket packet) {}
		private void HandleServerStatus (ulong Identifier, MPacket packet)
		{
			LogItem[] items;
			// A failed read or cast reports Error and returns, so OnServerStatus never fires with
			// a missing array; the other array handlers follow the same pattern.
			try {items = (LogItem[]) packet.Read(typeof(LogItem[]));}
			catch (Exception) {Error(Identifier, "HandleServerStatus", "Invalid Packet structure."); return;}
			ServerStatus(Identifier, items);
		}
		private void HandleChatroomLog (ulong Identifier, MPacket packet)
		{
			LogItem[] items;
			try {items = (LogItem[]) packet.Read(typeof(LogItem[]));}
			catch (Exception) {Error(Identifier, "HandleChatroomLog", "Invalid Packet structure."); return;}
			ChatroomLog(Identifier, items);
		}
		private void HandleChatrooms (ulong Identifier, MPacket packet)
		{
			LogAdvancedItem[] items;
			try {items = (LogAdvancedItem[]) packet.Read(typeof(LogAdvancedItem[]));}
			catch (Exception) {Error(Identifier, "HandleChatrooms", "Invalid Packet structure."); return;}
			Chatrooms(Identifier, items);
		}
		private void HandleSessionLog (ulong Identifier, MPacket packet)
		{
			LogItem[] items;
			try {items = (LogItem[]) packet.Read(typeof(LogItem[]));}
			catch (Exception) {Error(Identifier, "HandleSessionLog", "Invalid Packet structure."); return;}
			SessionLog(Identifier, items);
		}
		private void HandleSessions (ulong Identifier, MPacket packet)
		{
			LogAdvancedItem[] items;
			try {items = (LogAdvancedItem[]) packet.Read(typeof(LogAdvancedItem[]));}
			catch (Exception) {Error(Identifier, "HandleSessionLog", "Invalid Packet structure."); return;}
			Sessions(Identifier, items);
		}
		/// <summary>
		/// Unlike the other handlers, this one raises no event and passes the received text to
		/// Error under the same identifier. If the string cannot be read, a generic message is
		/// reported instead.
		/// </summary>
		private void HandleError (ulong Identifier, MPacket packet)
		{
			try
			{
				string msg = packet.ReadString();
				Error(Identifier, "HandleError", msg);
			}
			catch (Exception) {Error(Identifier, "HandleError", "Invalid Packet structure.");}
		}
		private void HandleOnlineUsers (ulong Identifier, MPacket packet)
		{
			int c;
			UserInfo[] items;
			try
			{
				// Users arrive as a count followed by that many UserInfo records, not as one array
				// read. For example, c = 3 reads three records in order, while c = 0 gives an
				// empty array and OnOnlineUsers still fires. A negative count is thrown here so
				// the catch reports it like any other bad read.
				c = packet.ReadInt();
				if (c < 0) throw new ArgumentOutOfRangeException("c");
				List<UserInfo> read = new List<UserInfo>();
				for (int i=0; i<c; i++)
					read.Add((UserInfo) packet.Read(typeof(UserInfo)));
				// The array is built only after every record has been read, so one failing record
				// drops the whole list instead of raising a partial one.
				items = read.ToArray();
			}
			catch (Exception) {Error(Identifier, "HandleOnlineUsers", "Invalid Packet structure."); return;}
			OnlineUsers(Identifier, items);
		}
		private void HandleUserConnected (ulong Identifier, MPacket packet)
		{
			UserInfo user;
			try
			{
				// A single UserInfo with no count; the connected, disconnected and changed
				// messages share this layout.
				user = (UserInfo) packet.Read(typeof(UserInfo));
			}
			catch (Exception) {Error(Identifier, "HandleUserConnected", "Invalid Packet structure."); return;}
			UserConnected(Identifier, user);
		}
		private void HandleUserDisconnected (ulong Identifier, MPacket packet)
		{
			UserInfo user;
			try {user = (UserInfo) packet.Read(typeof(UserInfo));}
			catch (Exception) {Error(Identifier, "HandleUserDisconnected", "Invalid Packet structure."); return;}
			UserDisconnected(Identifier, user);
		}
		private void HandleUserChanged (ulong Identifier, MPacket packet)
		{
			UserInfo user;
			try {user = (UserInfo) packet.Read(typeof(UserInfo));}
			catch (Exception) {Error(Identifier, "HandleUserChanged", "Invalid Packet structure."); return;}
			UserChanged(Identifier, user);
		}
		#endregion integration
		#region send packets
		/// <summary>
		/// This request has no body beyond the identifier and type written by GeneratePacket.
		/// </summary>
		public void SendGetSessions(UInt64 Identifier)
		{
			MPacket packet = GeneratePacket(UserMessages.GetSessions, Identifier);
			Owner.SendPacket(packet);
		}
		/// <summary>
		/// ServerActivationsID is written before AssociatedItemID, both as 64-bit signed values,
		/// and whatever reads this request must take them in that order.
		/// </summary>
		public void SendGetSessionLog(UInt64 Identifier, Int64 ServerActivationsID, Int64 AssociatedItemID)
		{
			MPacket packet = GeneratePacket(UserMessages.GetSessionLog, Identifier);
			packet.Write(ServerActivationsID);
			packet.Write(AssociatedItemID);
			Owner.SendPacket(packet);
		}
		public void SendGetChatrooms(UInt64 Identifier)
		{
			MPacket packet = GeneratePacket(UserMessages.GetChatrooms, Identifier);
			Owner.SendPacket(packet);
		}
		/// <summary>
		/// Same layout as SendGetSessionLog, with only the message type differing.
		/// </summary>
		public void SendGetChatroomLog(UInt64 Identifier, Int64 ServerActivationsID, Int64 AssociatedItemID)
		{
			MPacket packet = GeneratePacket(UserMessages.GetChatroomLog, Identifier);
			packet.Write(ServerActivationsID);
			packet.Write(AssociatedItemID);
			Owner.SendPacket(packet);
		}
		public void SendGetOnlineUsers(UInt64 Identifier)
		{
			MPacket packet = GeneratePacket(UserMessages.GetOnlineUsers, Identifier);
			Owner.SendPacket(packet);
		}
		/// <summary>
		/// Like the other parameterless requests, this sends only the identifier and type.
		/// </summary>
		public void SendGetServerStatus(UInt64 Identifier)
		{
			MPacket packet = GeneratePacket(UserMessages.GetServerStatus, Identifier);
			Owner.SendPacket(packet);
		}
		#endregion send packets
	}
}
