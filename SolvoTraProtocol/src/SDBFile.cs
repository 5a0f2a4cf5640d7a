using System;

namespace SolvoTra.Protocol
{
	/// <summary>
	/// Summary description for SDBFile.
	/// </summary>
	[Serializable()]
	public abstract class SDBFile
	{
		protected string m_Name;
		protected long m_ParentDirectoryID;
		protected long m_FileID;

		public SDBFile(long p_FileID, string p_Name, long p_ParentDirectoryID)
		{
			m_FileID   =  p_FileID;
			m_Name     =  p_Name;
			m_ParentDirectoryID =  p_ParentDirectoryID;
		}

		public string Name
		{
			get {return m_Name;}
		}
		public long ParentDirectoryID
		{
			get {return m_ParentDirectoryID;}
		}
		public long FileID
		{
			get {return m_FileID;}
		}
	}
}
