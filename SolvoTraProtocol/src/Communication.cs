namespace SolvoTra.Protocol
{
	/// <summary>
	/// Summary description for Communication.
	/// </summary>
	public sealed class Communication
	{
		public static readonly int ModuleID = 2;

		///<summary>Types of messages sent and receieved by the chat module</summary>
		public enum UserMessages
		{
			/// <summary> User to service: requests creation of and join to room </summary>
			Create,			
			/// <summary> User to service: requests join to room </summary>				
			Join,			
			/// <summary> Service to User: response to join request, contains the information of why user couldn't join if the case</summary>							
			JoinResponse,	
			/// <summary> User to service: requests MUC part room </summary>						
			Part,			
			/// <summary> User to service: requests MUC kick user from room </summary>					
			Kick,			
			/// <summary> User to service: send notification </summary>					
			Notification,	
			/// <summary> User to service: lists the chatrooms </summary>				
			List,
			/// <summary> User to service: sends message </summary>
			SendMessage,
			/// <summary> Service to User: send message </summary>
			Message,
			/// <summary> Service to User: user parted chatroom successfully</summary>
			Parted,			
			/// <summary> Service to User: removed from chatroom</summary>				
			Kicked,			
			/// <summary> Service to User: another user parted </summary>
			AnotherUserParted,	
			/// <summary> Service to User: another user joined </summary>			
			AnotherUserJoined,	
			/// <summary> Service to User: another user was kicked </summary>
			AnotherUserKicked,	
			/// <summary> Service to User: another user added a property </summary>
			AnotherUserAttributeAdded,
			/// <summary> Service to User: another user removed a property </summary>
			AnotherUserAttributeRemoved,
			/// <summary> Service to User: list of chatrooms</summary>
			ChatRoomList,	
			/// <summary> Service to User: new chatroom was created</summary>		
			ChatRoomAdded,	
			/// <summary> Service to User: chatroom was removed </summary>		
			ChatRoomRemoved,	
			/// <summary> User to service: requests chatroom update </summary>				
			ChatRoomUpdated,
			///<summary> Service to user: unrecognized</summary>				
			MessageUnknown,	
			/// <summary> User to service: no operation</summary>
			Noop,			
			///<summary>Service to user: error</summary>				
			Error
		}

		public enum ServiceMessages
		{
			///<summary>Service to user: received a message</summary>
			Message,
			///<summary>Service to user: user parted the chatroom</summary>
			Parted, 
			///<summary>Service to user: response to the join request</summary>
			JoinResponse,
			///<summary>Service to user: received a notification</summary>
			Notification,
			///<summary>Service to user: another user parted the chatroom</summary>
			AnotherUserParted,
			///<summary>Service to user: another user joined the chatroom</summary>
			AnotherUserJoined,
			///<summary>Service to user: another user was kicked from the chatroom</summary>
			AnotherUserKicked,
			///<summary>Service to user: another user added an attribute</summary>
			AnotherUserAttributeAdded,
			///<summary>Service to user: another user removed an attribute</summary>
			AnotherUserAttributeRemoved,
			///<summary>Service to user: enumerates the chatrooms available on the service</summary>
			ChatRoomList,
			///<summary>Service to user: a new chatroom was added to the service</summary>
			ChatRoomAdded,
			///<summary>Service to user: a chatroom was removed from the service</summary>
			ChatRoomRemoved,
			///<summary>User to service: noop</summary>
			Noop,
			///<summary>Service to user: unrecognized message</summary>
			MessageUnknown,
			///<summary>Service to user: error message</summary>
			Error
		}


		/// <summary>Result of a join request </summary>
		public enum JoinResult
		{
			///<summary>user joined</summary>
			Joined,
			///<summary>unknown room</summary>
			InvalidRoomName,
			///<summary>Wrong password</summary>
			InvalidPassword,
			///<summary>Already in room</summary>
			AlreadyInRoom,
			///<summary>No response or wrong response received from service</summary>
			TimedOut,
			///<summary>No message received</summary>
			Undefined
		}

		private Communication(){}
	}
}
