/*
 * Holds this module's log identifier and the message kinds it logs, split into service messages
 * and user messages.
 */
namespace SolvoTra.Protocol
{
	public sealed class Logs
	{
		/// <summary>
		/// Class constructor
		/// </summary>
		private Logs(){}

		public static readonly int ModuleID = 10;

		public enum ServiceMessages
		{
			MessageUnknown, 
			Error
		} 
		/// <summary>
		/// Values follow declaration order from 0 (Sessions 0, MessageUnknown 16), so inserting a
		/// member renumbers all that follow.
		/// </summary>
		public enum UserMessages
		{
			//Control objects's log
				Sessions,
				GetSessions, 
				SessionLog, 
				GetSessionLog,
				Chatrooms,
				GetChatrooms, 
				ChatroomLog, 
				GetChatroomLog,
				ServerStatus,
				GetServerStatus,
				OnlineUsers, 
				GetOnlineUsers,
			//my log
				UserConnected,
				UserDisconnected,
				UserChanged,
				Error,
			MessageUnknown
		}
	}
}
