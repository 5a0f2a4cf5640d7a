using System;

namespace SolvoTra.Protocol
{
	/// <summary>
	/// Summary description for SharedSessionData.
	/// </summary>
	[Serializable()]
	public class SharedSessionData
	{
		protected string m_Password;
		protected ulong  m_ServingOnlineUserID;
		protected string m_ServingUserName;
		protected string m_Name;
		protected long m_SharedSessionID;
		protected int m_UsersCount;
		protected string m_Subject;

		public string Name {get {return m_Name;}}
		public long SharedSessionID {get {return m_SharedSessionID;}}
		public ulong ServingOnlineUserID {get {return m_ServingOnlineUserID;}}
		public bool PasswordNeeded {get {if(m_Password == "") return false; else return true;}}
		public virtual int UsersCount {get {return m_UsersCount;}}
		public string ServingUserName {get {return m_ServingUserName;}}
		public virtual string Subject
		{
			get {return m_Subject;}
			set { m_Subject = value;}
		}

		protected SharedSessionData(long p_SharedSessionID, string p_Name, ulong p_ServingOnlineUserID, 
									string p_Password, int p_UsersCount, string p_ServingUserName, string p_Subject)
		{
			m_SharedSessionID = p_SharedSessionID;
			m_Name = p_Name;
			m_ServingOnlineUserID = p_ServingOnlineUserID;
			m_Password = p_Password;
			m_UsersCount = p_UsersCount;
			m_ServingUserName = p_ServingUserName;
			m_Subject = p_Subject;
		}

		public SharedSessionData(SharedSessionData source)
		{
			m_Name = source.m_Name;
			m_ServingOnlineUserID = source.m_ServingOnlineUserID;
			m_Password = source.m_Password;
			m_UsersCount = source.m_UsersCount;
			m_ServingUserName = source.m_ServingUserName;
			m_SharedSessionID = source.m_SharedSessionID;
			m_Subject = source.m_Subject;
		}

		public override string ToString()
		{
			return  m_Name + " - (" + m_UsersCount + ") - Served by " + m_ServingUserName;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is SharedSessionData))
				return false;

			return ((SharedSessionData)obj).m_SharedSessionID == m_SharedSessionID;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}
}
