using System;

namespace SolvoTra.Protocol
{
	/// <summary>
	/// Summary description for SDBSessionFile.
	/// </summary>
	[Serializable()]
	public class SDBSessionFile : SDBFile
	{
		private string m_Description;
		private string m_SessionName;
		private string m_Uploader;
		private long   m_UploaderID;
		private long   m_FileSize;
		private long   m_SessionLength;
		private string m_Hash;
		private DateTime m_UploadedDate;

		public string SessionName
		{
			get {return m_SessionName;}
		}
		public string Description
		{
			get {return m_Description;}
		}
		public string Filename
		{
			get {return m_Name;}
		}
		public long FileSize
		{
			get {return m_FileSize;}
		}
		public long SessionLength
		{
			get {return m_SessionLength;}
		}
		public string Hash
		{
			get {return m_Hash;}
		}
		public long SessionID
		{
			get {return m_FileID;}
			set { if (m_FileID == 0) m_FileID = value; }
		}
		public long UploaderID
		{
			get {return m_UploaderID;}
		}
		public string Uploader
		{
			get {return m_Uploader;}
		}
		public DateTime UploadedDate
		{
			get {return m_UploadedDate;}
		}

		public override string ToString()
		{
			return SessionName;
		}

		public SDBSessionFile(long p_SessionID, 
							  string p_FileName, 
							  long p_ParentDirectoryID, 
							  long p_FileSize,
							  string p_Hash,
							  string p_SessionName,
							  string p_Description,
							  long p_SessionLength,
							  string p_Uploader,
							  long p_UploaderID,
							  DateTime p_UploadedDate
							  ) : base(p_SessionID, p_FileName, p_ParentDirectoryID)
		{
			m_FileSize		= p_FileSize;
			m_Hash          = p_Hash;
			m_SessionName   = p_SessionName;
			m_Description   = p_Description;
			m_SessionLength = p_SessionLength;
			m_Uploader		= p_Uploader;
			m_UploaderID	= p_UploaderID;
			m_UploadedDate  = p_UploadedDate;
		}
	}
}
