using System;
using System.Collections;
namespace SolvoTra.Protocol
{
/// <summary>
/// Summary description for ChatMessage.
/// </summary>
	[Serializable()]
	public class ChatMessage
	{
		private ArrayList m_Parts;
		private DateTime m_CreationTime;
		private UserData m_CreatingUser;
		private UserData m_DestinationUser;
		public ChatMessagePart[] Parts {get {return (ChatMessagePart[])m_Parts.ToArray(typeof(ChatMessagePart));}}
	
		/// <summary> Creates a new ChatMessage without parts</summary>
		public ChatMessage(UserData p_CreatingUser, UserData p_DestinationUser)
		{
			m_CreationTime = DateTime.Now;
			if(p_CreatingUser != null)
			{
				m_CreatingUser = new UserData(p_CreatingUser);
			}
			if(p_DestinationUser != null)
			{
				m_DestinationUser = new UserData(p_DestinationUser);
			}
			m_Parts = new ArrayList();
		}
		/// <summary> Creates a new ChatMessage with one part</summary>
		/// <param name="p_Part">the ChatMessagePart of the message</param>
		public ChatMessage(UserData p_CreatingUser, UserData p_DestinationUser, ChatMessagePart p_Part) : this(p_CreatingUser, p_DestinationUser)
		{
			m_Parts.Add(p_Part);
		}
		/// <summary> Adds a part to the message</summary>
		public void AddPart(ChatMessagePart part)
		{
			m_Parts.Add(part);
		}

		public UserData DestinationUser 
		{
			get {return m_DestinationUser;}
			set
			{
				if(value != null)
				{
					m_DestinationUser = new UserData(value);
				}
			}
		}
		public UserData CreatingUser
		{
			get {return m_CreatingUser;}
			set
			{
				if(value != null)
				{
					m_CreatingUser = new UserData(value);
				}
			}
		}
		public DateTime CreationTime {get {return m_CreationTime;}}
	
		/// <summary> Checks if given UserData is allowed to see this ChatMessage</summary>
		public bool IsAllowedToSee(UserData user)
		{
			if(user != null)
			{
				if(user.SecurityLevel == User.UserLevels.Admin)
				{
					return true;
				}
				else
				{
					if(m_CreatingUser != null && user.Username == m_CreatingUser.Username)
					{
						return true;
					}
					if(m_DestinationUser != null && user.Username == m_DestinationUser.Username)
					{
						return true;
					}
					if((m_CreatingUser == null) || (m_DestinationUser == null))
					{
						return true;
					}
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Time message was received.
		/// </summary>
		public void UpdateTime()
		{
			m_CreationTime = DateTime.Now;
		}
	
		/// <summary>
		/// Message as string.
		/// </summary>
		/// <returns>String.</returns>
		public override string ToString()
		{
			string message = "";
			foreach(ChatMessagePart msg in m_Parts)
			{
				message += msg.Text;
			}
			return message;
		}
	}
}
