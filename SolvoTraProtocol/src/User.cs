using System;
using System.Collections;

namespace SolvoTra.Protocol
{
	/// <summary>
	/// Summary description for User.
	/// </summary>
	public sealed class User
	{
		public static readonly int ModuleID = 1;
		///<summary>Levels of users</summary>
		public enum UserLevels
		{
			///<summary>Normal registered user</summary>
			User = 1,
			///<summary>User with moderator privileges</summary>
			Moderator = 50,
			///<summary>User with adminitrator privileges</summary>
			Admin = 100
		}
		///<summary>message types defined in the User module</summary>
		public enum UserMessages
		{
			///<summary>User to service: User login information</summary>
			Login,
			///<summary>Service to User: response to user login request</summary>
			LoginResponse,
			///<summary>User to service: information used to create new account</summary>
			CreateNewAccount,
			///<summary>Service to User: response to request for account creation</summary>
			CreateNewAccountResponse,
			///<summary>User to service: change of password request. Requires old password</summary>
			SetPassword,
			///<summary>Service to user: response to password request</summary>
			SetPasswordResponse,
			///<summary>User to service: reset password request</summary>
			ResetPassword,
			///<summary>Service to user: response to reset password request</summary>
			ResetPasswordResponse,
			///<summary>service to user: error response</summary>
			Error,
			///<summary>service to user: unrecognized message response</summary>
			MessageUnknown,
			///<summary>User to service: add new attribute to user</summary>
			AddAttribute,
			///<summary>User to service: remove attribute from user</summary>
			RemoveAttribute,
			///<summary>Service to user: new attribute added</summary>
			AttributeAdded,
			///<summary>Service to user: attibute was removed</summary>
			AttributeRemoved,
			///<summary>Service to user: state changed</summary>
			StateChanged,
			///<summary>user to service: no operation</summary>
			NoOp
		}
		///<summary>Messages used by the users service</summary>
		public enum ServiceMessages
		{
			///<summary>user to service: credentials for a new connection</summary>
			Login,          
			LoginResponse,
			AddServiceUser,
			ServiceUserAdded,
			RemoveServiceUser,
			ServiceUserRemoved,
			Error,
			MessageUnknown,
			NoOp
		}
		///<summary>Types of users in the users service</summary>
		public enum ServiceUserTypes  
		{
			///<summary>Web user</summary>
			TempWebUser,
			///<summary>Registered web user</summary>
			RegisteredWebUser
		}
		///<summary>Reply from service when trying to create a new account</summary>
		public enum CreateNewAccountResult
		{
			IllegalUsername,
			UserCreated,
			InvalidEMail,
			TimedOut,
			Undefined
		}
		///<summary>Response from login procedure</summary>
		public enum LoginResult
		{
			///<summary>Login successfully completed</summary>
			Success,
			///<summary>Login with incorrect password</summary>
			InvalidPassword,
			///<summary>Login with unknwon username</summary>
			InvalidUsername,
			///<summary>Login to unknown service</summary>
			InvalidServiceName,
			///<summary>Login to another location with the same username</summary>
			LogonOtherLocation,
			///<summary>Login when another service is connected with same username</summary>
			AlreadyLoggedin,
			///<summary>No response from service, or service did not send response</summary>
			TimedOut,
			///<summary>No message received</summary>
			Undefined
		}

		//Password follows alfanumeric, is between boundaries and is equal to another one if the two strings are the same.
		public enum PasswordLegality 
		{
			///<summary>Legal password</summary>
			Legal,
			///<summary>Wrong characters used</summary>
			IllegalCharacters,
			///<summary>Password too short</summary>
			TooShort,
			///<summary>Password too long</summary>
			TooLong
		}
		///<summary>Response from the service when attemting a change of password</summary>
		public enum SetPasswordResult
		{
			///<summary>Password can be set. Password has been set</summary>
			PasswordSet,
			///<summary>Old password is wrong</summary>
			WrongOldPassword,
			///<summary>Provided password is eitherillegal or too short or too long</summary>
			IllegalPassword,
			///<summary>No response from service or service did not issue a response</summary>
			TimedOut,
			///<summary>No message recevied</summary>
			Undefined
		}


		//username must start with a letter and it can only contain alfanumeric characters i.e. letters and numbers
		//should not be the same as other peoples usernames, regardless if there online or not.
		///<summary>Legality of usernames</summary>
		public enum UsernameLegality
		{
			///<summary>Username can be used to register for an account</summary>
			Legal,
			///<summary>Username too short</summary>
			TooShort,
			///<summary>Username too long</summary>
			TooLong,
			///<summary>Username starts with tilde</summary>
			StartsWithTilde,
			///<summary>Username is already taken by another user</summary>
			Taken,
			///<summary>Username is already registered to an account</summary>
			Registered,
			///<summary>Username is banned from registration</summary>
			Banned
		}
		///<summary>Response from service when requesting password reset</summary>
		public enum ResetPasswordResult
		{
			InvalidUsername,
			InvalidEMail,
			ErrorSendingEmail,
			Success,
			TimedOut,
			Undefined
		}

		private User(){}
	}

	/// <summary>
	/// Summary description for UserData.
	/// </summary>
	[Serializable()]
	public class UserData
	{
		/// <summary> A delegate for callbacks from the AttributeAdded/removed notifications. </summary>
		public delegate void AttributeAction(UserData sender, UserAttribute attr, object val);
		public delegate void StateAction(UserData sender, byte New_State, byte Old_State);
		/// <summary>Called when a new attribute was added</summary>
		public event AttributeAction OnAttributeAdded;
		/// <summary>Called when an attribute was removed </summary>
		public event AttributeAction OnAttributeRemoved;
		/// <summary>Called when an attribute value has changed</summary>
		public event AttributeAction OnAttributeChanged;
		/// <summary>Called when the state changes</summary>
		public event StateAction OnStateChanged;

		protected void AttributeAdded(UserAttribute attr, object val)
		{
			if(OnAttributeAdded!= null)
			{
				OnAttributeAdded(this, attr, val);
			}
		}
		protected void AttributeRemoved(UserAttribute attr, object val)
		{
			if(OnAttributeRemoved!= null)
			{
				OnAttributeRemoved(this, attr, val);
			}
		}
		protected void AttributeChanged(UserAttribute attr, object val)
		{
			if(OnAttributeChanged!= null)
			{
				OnAttributeChanged(this, attr, val);
			}
		}
		protected void StateChanged(byte New_State, byte Old_State)
		{
			if(OnStateChanged != null)
			{
				OnStateChanged(this, New_State, Old_State);
			}
		}
		///<summary>copy constructor</summary>
		public UserData(UserData source)
		{
			m_Attributes = new Hashtable(source.m_Attributes);
			m_Username = source.m_Username;
			m_SecurityLevel = source.m_SecurityLevel;
			m_State = source.m_State;
		}
		protected UserData()
		{
			m_Attributes = new Hashtable();
			m_Username = "Anonymous";
			m_SecurityLevel = 0;
			m_State = 0;
		}

		/// <summary>List of possible attributes for a user</summary>
		public enum UserAttribute
		{
			/// <summary>reserved</summary>
			Web,
			/// <summary>Account created</summary>
			Registered,
			/// <summary>Stimulation server</summary>
			StimServer,
			/// <summary>Stimulation client</summary>
			StimClient,
			Edging,
			Peaked,
			Typing,
			/// <summary>Device is wired</summary>
			Wired,
			Cam,
			/// <summary>Electrode Stim device</summary>
			ET312Device,
			/// <summary>Electrode Stim device</summary>
			StereoStimDevice,
			/// <summary>Electrode Stim device</summary>
			OtherDevice,
			/// <summary>Any kind of device</summary>
			Device,
			YIM,
			/// <summary>Type and position of electrodes</summary>
			Electrodes,
			Comment,
			/// <summary>Chat room administrator (ChatRoomForm)</summary>
			IsAdmin,
			/// <summary>Chat room operator (ChatRoomForm)</summary>
			IsOperator
		}
		protected string m_Username;
		protected User.UserLevels m_SecurityLevel;
		private Hashtable m_Attributes;
		private byte m_State;
		/// <summary> Returns whether the user has the specified attribute </summary>
		/// <param name="p_Attribute">the attribute</param>
		/// <returns>true if the user has the specified attribute</returns>
		public bool IsAttributeSet(UserAttribute p_Attribute)
		{
			return m_Attributes.ContainsKey(p_Attribute);
		}
		/// <summary> Adds an attribute for the user</summary>
		/// <param name="p_Attribute"> the attribute</param>
		/// <param name="Value">the value</param>
		/// <returns>false if the attribute already exists for the user</returns>
		public bool AddAttribute(UserAttribute p_Attribute, object Value)
		{
			if(Value == null) Value = (byte)0;
			if(!m_Attributes.ContainsKey(p_Attribute))
			{
				m_Attributes.Add(p_Attribute, Value);
				AttributeAdded(p_Attribute, Value);
				return true;
			}
			return false;
		}
		/// <summary> Removes an attribute from the user</summary>
		/// <param name="p_Attribute">the attribute</param>
		/// <returns>true if the user already had the attribute</returns>
		public bool RemoveAttribute(UserAttribute p_Attribute)
		{
			if(m_Attributes.ContainsKey(p_Attribute))
			{
				object val=m_Attributes[p_Attribute];
				m_Attributes.Remove(p_Attribute);
				AttributeRemoved(p_Attribute, val);
				return true;
			}
			return false;
		}
		/// <summary> Sets the value for the specified attribute and overwrites it if it already exists</summary>
		/// <param name="p_Attribute"> the attribute</param>
		/// <param name="Value">the value for the attribute</param>
		public void SetAttribute(UserAttribute p_Attribute, object Value)
		{
			if(Value == null) Value = (byte)0;
			if(m_Attributes.ContainsKey(p_Attribute))
			{
				if(!m_Attributes[p_Attribute].Equals(Value))
				{
					m_Attributes[p_Attribute] = Value;
				}
			}
			else
			{
				m_Attributes.Add(p_Attribute, Value);
			}
		}
		///<summary>the username</summary>
		public string Username {get {return m_Username;}}
		///<summary>Security level of the user</summary>
		public User.UserLevels SecurityLevel {get {return m_SecurityLevel;}}
		/// <summary> Gets the attributes of the user</summary>
		public UserAttribute[] Attributes 
		{
			get 
			{
				UserAttribute[] Attributes = new UserAttribute[m_Attributes.Keys.Count];
				m_Attributes.Keys.CopyTo(Attributes, 0);
				return Attributes;
			}
		}
		///<summary> Returns the value of the attribute for the user. Throws an exception if the user does not have the attribute</summary>
		public object this[UserAttribute p_Attribute]   
		{
			get {return m_Attributes[p_Attribute];}
		}
		///<summary>State of the user</summary>
		public byte State
		{
			get {return m_State;}
			set
			{
				if(!(value <0 || value >100))
				{
					byte Old = m_State;
					m_State = value;
					StateChanged(m_State, Old);
				}
			}
		}

		public override string ToString()
		{
			return m_Username;
		}
	}
}
