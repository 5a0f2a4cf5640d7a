using System;

namespace SolvoTra.Protocol
{
	/// <summary>
	/// Summary description for SDBTrack.
	/// </summary>
	[Serializable()]
	public class SDBTrack
	{
		private string  m_TrackName;
		private long    m_TrackID;
		private long    m_Size;
		private double  m_Length;
		private string  m_Hash;
		private long    m_SessionID;
		private double  m_Force;
		private int m_PossitionInSession;

		public string Name
		{
			get {return m_TrackName;}
		}
		public long Size
		{
			get {return m_Size;}
		}
		public double Length
		{
			get {return m_Length;}
		}
		public string Hash
		{
			get {return m_Hash;}
		}
		public long TrackID
		{
			get {return m_TrackID;}
			set
			{
				if (m_TrackID == 0)
					m_TrackID = value;
			}
		}
		public long SessionID
		{
			get {return m_SessionID;}
		}
		public double Force
		{
			get {return m_Force;}
		}
		public int PositionInSession
		{
			get {return m_PossitionInSession;}
		}

		public override string ToString()
		{
			return Name;
		}

		public SDBTrack(string p_TrackName, long p_TrackID, long p_Size, double p_Length, string p_Hash, long p_SessionID, double p_Force, int p_PositionInSession)
		{
			m_TrackName		= p_TrackName;
			m_TrackID		= p_TrackID;
			m_Size			= p_Size;
			m_Length		= p_Length;
			m_Hash			= p_Hash;
			m_SessionID		= p_SessionID;
			m_Force			= p_Force;
			m_PossitionInSession   = p_PositionInSession;
		}
	}
}
