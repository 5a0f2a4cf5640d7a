namespace SolvoTra.Protocol
{
	/// <summary>
	/// Summary description for SessionsDatabase.
	/// </summary>
	public sealed class SessionsDatabase
	{
		public static readonly int ModuleID = 4;

		///<summary>types of messages sent/received by the module</summary>
		public enum UserMessages
		{
			///<summary> User to service, the user plays a session</summary>
			PlaySession,	
			///<summary> User to service, the user downloads a session</summary>
			DownloadSession,	
			///<summary> User to service, the user uploads a session</summary>
			UploadSession,	
			///<summary> User to service, the user deletes a session on the database</summary>
			DeleteSession,	
			///<summary> User to service, the user moves a session to another directory on the database</summary>
			MoveSession,	
			///<summary> User to service, the user accesses to the root directory</summary>
			EnumerateRootDirectory,	
			///<summary> User to service, the user enumerates the a directory on the database</summary>
			EnumerateDirectory,	
			///<summary> User to service, the user creates a new directory on the database</summary>
			CreateDirectory,	
			///<summary> User to service, the user deletes a directory on the database</summary>
			DeleteDirectory,	
			///<summary> User to service, the user moves a directory on the database</summary>
			MoveDirectory,	
			///<summary> Service to user, the service created a new directory </summary>
			DirectoryCreated,	
			///<summary> Service to user, the service deleted a directory </summary>
			DirectoryDeleted,	
			///<summary> Service to user, the service moved a directory </summary>
			DirectoryMoved,		
			///<summary> Service to user, the service enumerated its root directory</summary>
			Directory,		
			///<summary> Service to user, the service lists the files in a directory on the database</summary>
			Session,		
			///<summary> Service to user, the service is sending the data packets that correspond to the track played</summary>
			SessionPlay,	
			///<summary> Service to user, the service created a new session on the database</summary>
			SessionCreated,	
			///<summary> Service to user, the service moved a session on the database</summary>
			SessionMoved,	
			///<summary> Service to user, the service deleted a session on the database</summary>
			SessionDeleted,		
			///<summary> Service to user: error response </summary>
			Error,		
			///<summary> Service to user: unrecognized message </summary>
			MessageUnknown
		}

		public enum ServiceMessages
		{
			///<summary> Service to user: unrecognized message </summary>
			MessageUnknown,
			///<summary> Service to user: error response </summary>
			Error
		}

		private SessionsDatabase(){}
	}
}
