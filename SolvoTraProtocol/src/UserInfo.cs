namespace SolvoTra.Protocol
{
	using System;

	/// <summary>
	/// senderd user info.
	/// </summary>
	[Serializable]
	public class UserInfo : UserData		   
	{
		#region Class Variables
		protected UInt64 m_OnlineUserID;
		protected DateTime m_CreatedTime;
		#endregion

		public UInt64 OnlineUserID{get{return m_OnlineUserID;}}

		/// <summary>
		/// Constructor
		/// </summary>
		public UserInfo()
		{
			m_OnlineUserID = 0;
			// Creation time is local time when this object is built. The copy constructor keeps
			// the source's time instead.
			m_CreatedTime = DateTime.Now;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public UserInfo(UInt64 p_OnlineUserID, UserData source):base(source)
		{
			m_OnlineUserID = p_OnlineUserID;
			m_CreatedTime = DateTime.Now;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public UserInfo(UserInfo source):base(source)
		{
			m_OnlineUserID = source.m_OnlineUserID;
			m_CreatedTime = source.m_CreatedTime;
		}

		public override string ToString()
		{
			return this.Username;
		}
		public DateTime CreatedTime
		{
			get{return m_CreatedTime;}
		}

		/// <summary>
		/// Two UserInfo objects are equal when their OnlineUserID matches. Other fields are
		/// ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj != null  &&  obj is UserInfo)
				return ((UserInfo)obj).m_OnlineUserID == m_OnlineUserID;
			else
				return false;
		}
		/// <summary>
		/// The hash comes from OnlineUserID, as equality does, so equal objects find each other as hashtable keys.
		/// </summary>
		public override int GetHashCode()
		{
			return m_OnlineUserID.GetHashCode();
		}
	}
}
