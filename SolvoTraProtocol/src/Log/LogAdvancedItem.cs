using System;

namespace SolvoTra.Protocol.Log
{
	[Serializable()]
	public class LogAdvancedItem
	{
		private long m_AssociatedItemID;
		private long m_ServerActivationsID;
		private string m_Name;
		private long m_NumOfUsers;
		private long m_NumOfLines;

		public long NumOfLines{get{return m_NumOfLines;}}
		public long NumOfUsers{get{return m_NumOfUsers;}}
		public string Name{get{return m_Name;}}
		public long ServerActivationsID{get{return m_ServerActivationsID;}}
		public long AssociatedItemID{get{return m_AssociatedItemID;}}

		public override string ToString()
		{
			return(m_Name + " (" + NumOfUsers.ToString() + "," + m_NumOfLines.ToString() + ")");
		}
		public LogAdvancedItem(long p_ServerActivationsID,long p_AssociatedItemID,string p_Name,long p_NumOfUsers,long p_NumOfLines)
		{
			m_ServerActivationsID = p_ServerActivationsID;
                        m_AssociatedItemID = p_AssociatedItemID;
                        m_Name = p_Name;
                        m_NumOfUsers = p_NumOfUsers;
                        m_NumOfLines = p_NumOfLines;
		}
	}
}
