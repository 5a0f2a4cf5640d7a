namespace SolvoTra.Protocol{
	/// <summary>
	/// Summary description for SharedSessions.
	/// </summary>
	public sealed class SharedSessions{
		public static readonly int ModuleID = 3;

		///<summary>Types of messages sent and receieved by the SharedSessions module</summary>
		public enum UserMessages  {
			///<summary>User to service: creates a normal shared session</summary>
			Create,	
			///<summary>User to service: creates a shared session with AI</summary>
			CreateAI,	
			///<summary>User to service: joins an existent shared session</summary>
			Join,		
			///<summary>User to service: leaves an existent shared session</summary>
			Part,		
			///<summary>User to service: kicks a user from a shared session</summary>
			KickUser,
			///<summary>User to service: send notification</summary>
			Notification,	
			///<summary>User to service: lists the shared sessions</summary>
			List,		
			///<summary>User to service: the server user starts stimming</summary>
			StartStream,	
			///<summary>User to service: the server user stops stimming</summary>
			StopStream,	
			///<summary>User to service: the server user changed the track</summary>
			TrackChange,	
			///<summary>User to service: the server user loads another track</summary>
			TrackLoad, 	
			///<summary>User to service: the server user changes its state</summary>
			ChangeState,	
			///<summary>User to service: the server user changed an attribute</summary>
			ChangeAttribute,
			///<summary> User to service: sends a message </summary>
			SendMessage,
			///<summary> User to service: sends a private message </summary>
			SendPrivateMessage,
			///<summary>Service to user: the server changed the track</summary>
			TrackChanged,	
			///<summary>Service to user: the server loaded another track</summary>
			TrackLoaded, 	
			///<summary>Service to user: the server began stimming</summary>
			StreamStarted,	
			///<summary>Service to user: the server stopped stimming</summary>
			StreamStopped,	
			///<summary>Service to user: the server received a message</summary>
			Message,	
			///<summary>Service to user: the server parted the shared session</summary>
			Parted,		
			///<summary>Service to user: the user has successfully joined the shared session</summary>
			Joined,		
			///<summary>Service to user: the user has been kicked from the shared session</summary>
			Kicked,		
			///<summary>Service to user: another user in the shared session has parted it</summary>
			AnotherUserParted,
			///<summary>Service to user: another user has joined the shared session</summary>
			AnotherUserJoined,
			///<summary>Service to user: another user in the shared session has been kicked</summary>
			AnotherUserKicked,
			///<summary>Service to user: another user in the shared session added an attribute</summary>
			AnotherUserAttributeAdded,
			///<summary>Service to user: another user in the shared session removed an attribute</summary>
			AnotherUserAttributeRemoved,
			///<summary>Service to user: another user in the shared session has changed states</summary>
			AnotherUserStateChanged, 	
			///<summary>User to service: the server user hands over the session controls to another user</summary>
			HandOverControls,
			///<summary>Service to user: the server user handed over the session controls to another user</summary>
			ControlsHandedOver,
			///<summary>Service to user: the user acquired the session control</summary>
			AcquiredControl,
			///<summary>Service to user: the user relinquished the session control</summary>
			RelinquishedControl,
			///<summary>User to service: the user takes the session control</summary>
			TakeControls,
			///<summary>Service to user: the user that had the control successfully gave it up</summary>
			ControlsTaken,
			///<summary>Service to user: the user was able to aqcuire</summary>
			ControlsLost,
			///<summary>User to service: rate a track</summary>
			RateTrack,
			///<summary>Service to server user: buzz the client</summary>
			Buzz,
			///<summary>Service to user: enumerates the shared sessions in the service</summary>
			SessionsList,
			//<summary>Service to client: a new shared session was created</summary>
			SessionAdded,
			//<summary>Service to client: a shared session was destroyed</summary>
			SessionRemoved,
			//<summary>Service to client: a shared session's info was updated</summary>
			SessionUpdated,
			///<summary>Service to user: the user sets the subject</summary>
			SetSubject,
			///<summary>Service to user: gets the chat subject</summary>
			Subject,
			///<summary>Service to user: changes the password of a shared session</summary>
			SetPassword,
			///<summary>Service to user: unrecognized message</summary>
			MessageUnknown,
			///<summary>User to service: no operation</summary>
			Noop,
			///<summary>Service to user: error response</summary>
			Error
		}

		public enum ServiceMessages
		{
			///<summary> Service to user: unrecognized message </summary>
			MessageUnknown,
			///<summary> Service to user: error response </summary>
			Error
		}
		private SharedSessions(){}
	}
}
