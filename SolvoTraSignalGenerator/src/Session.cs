using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace SolvoTra.SignalGenerator
{
	/// <remarks>
	/// Storage class for a set of double buffered enveloped stimulation signals
	/// </remarks>
	[Serializable]
	public class Session:System.Collections.IEnumerable,IHasXmlNode
	{
		#region Data members

		private int				m_Channels;
		public	ArrayList		m_Tracks;
		public string			Session_Name		=	"Untitled";
		public string			Creator_Username	=	"Anonymous";
		public DateTime			Creation_DateTime	=	DateTime.Now;
		public DateTime			Modification_DateTime=	DateTime.Now;

		#endregion data members
		
		#region Constructors

		/// <summary>
		/// Simple Constructor
		/// Creates a 1 Track session
		/// </summary>
		/// <param name="Channels"></param>
		public Session(int Channels)
		{
			m_Channels=Channels;
			m_Tracks=new ArrayList();
			m_Tracks.Add(new Track(m_Channels));
		}
		/// <summary>
		/// 1 Track session out of existing Track
		/// </summary>
		/// <param name="Trk"></param>
		public Session(Track Trk)
		{
			m_Channels=Trk.SubTracks;
			m_Tracks=new ArrayList();
			m_Tracks.Add(Trk);
		}
		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="session"></param>
		public Session(Session session)
		{
			Session_Name=session.Session_Name;
			Creator_Username=session.Creator_Username;
			Creation_DateTime=session.Creation_DateTime;
			Modification_DateTime=session.Modification_DateTime;
			m_Channels=session.m_Channels;
			m_Tracks=new ArrayList();
			foreach (Track t in session.m_Tracks)
			{
				m_Tracks.Add(new Track(t));
				((Track)m_Tracks[m_Tracks.Count-1]).TrackName=t.TrackName;
			}
		}

		/// <summary>
		/// Xml Deserialize
		/// </summary>
		/// <param name="node"></param>
		public Session(XmlNode node)
		{
			Session_Name=node["Session"].Attributes["Name"].InnerText;
			Creator_Username=node["Session"].Attributes["Creator"].InnerText;
			Creation_DateTime=DateTime.Parse(node["Session"].Attributes["Creation"].InnerText,CultureInfo.InvariantCulture);
			
			Modification_DateTime=DateTime.Parse(node["Session"].Attributes["Modification"].InnerText,CultureInfo.InvariantCulture);
			
			m_Channels=int.Parse(node["Session"].Attributes["Channels"].InnerText);
			
			m_Tracks=new ArrayList();
			foreach (XmlNode track in node["Session"]["Tracks"])
			{
				m_Tracks.Add(new Track(track));
			}

		}

		#endregion Constructors	
		
		#region Static utilities

		/// <summary>
		/// Deserializer
		/// </summary>
		/// <param name="ByteStream"></param>
		/// <returns>A session from a byte stream</returns>
		public static Session Deserialize(byte[] ByteStream)
		{
			return Deserialize(new MemoryStream(ByteStream));
		}

		/// <summary>
		/// Deserializer
		/// </summary>
		/// <param name="s"></param>
		/// <returns>A session from a stream</returns>
		public static Session Deserialize(Stream s)
		{
			InflaterInputStream str=new InflaterInputStream(s);
			try
			{
				BinaryFormatter bf=new BinaryFormatter();
				bf.Binder=new LorriVio.MPacketBinder();
				return (Session)bf.Deserialize(str);
			}
			finally
			{
				s?.Close();
			}
		}

		#endregion Static utilities

		#region Properties

		public int Tracks{get{return m_Tracks.Count;}}
		/// <summary>
		/// Total duration of all Tracks.
		/// </summary>
		public long Length
		{
			get
			{
				double result=0;
				foreach (Track T in m_Tracks)
				{
					result+=T.TrackTime;
				}
				return (long)result;
			}
		}

		/// <summary>
		/// Indexer allow client to use this object as if it was an array of Track.
		/// </summary>
		public Track this[int index]{get{return (Track)m_Tracks[index];}}

		#endregion Properties

		
		#region Tracks Methods

		/// <summary>
		/// Adds a copy of an existing Track to this session.
		/// </summary>
		/// <param name="CopyFromIndex">Position of the Track to be copied</param>
		/// <param name="NewIndex">Position that the new Track should be at</param>
		public void AddTrack(int CopyFromIndex,int NewIndex)
		{
			m_Tracks.Insert(NewIndex,new Track(this[CopyFromIndex]));
		}
		/// <summary>
		/// Adds an existing Track to this session.
		/// </summary>
		/// <param name="Trk">Track to be added</param>
		/// <param name="NewIndex">Position that the new Track should be at</param>
		public void AddTrack(Track Trk, int NewIndex)
		{
			if (Trk==null) return;
			m_Tracks.Insert(NewIndex,Trk);
		}
		public void AddTrack(Track Trk)
		{
			if (Trk == null) return;
			m_Tracks.Add(Trk);
		}

		/// <summary>
		/// Removes a Track from this session.
		/// </summary>
		/// <param name="Index">Position to remove the Track from</param>
		public void RemoveTrack(int Index)
		{
			m_Tracks.RemoveAt(Index);
			if (m_Tracks.Count==0) m_Tracks.Add(new Track(m_Channels));
		}
		/// <summary>
		/// <para>Move Track one position up in this <code>Session</code></para>
		/// </summary>
		/// <example>
		/// Move the last track one position up:
		/// <code>
		/// MySession.MoveUp(MySession.Tracks-1);// position of last element is Tracks-1
		/// </code>
		/// </example>
		/// <param name="Index">Track to be moved up</param>
		/// <returns>The new index for this Track</returns>
		public int MoveUp(int Index)
		{
			if (Index==0 || m_Tracks.Count==1) return Index;// Can't move Index=0
			object o=m_Tracks[Index];
			m_Tracks.RemoveAt(Index);
			m_Tracks.Insert(Index-1,o);
			
			return Index-1;
		}

		/// <summary>
		/// <para>Moves a Track one position down in this <code>Session</code>.</para>
		/// </summary>
		/// <example>
		/// Move the first track one position down:
		/// <code>
		/// MySession.MoveDown(0);
		/// </code>
		/// </example>
		/// <param name="Index">Track to be moved down</param>
		/// <returns>The new index for this Track</returns>
		public int MoveDown(int Index)
		{
			if (Index==m_Tracks.Count-1 || m_Tracks.Count==1) return Index;// Can't move Last track

			object o=m_Tracks[Index];
			m_Tracks.RemoveAt(Index);
			m_Tracks.Insert(Index+1,o);
			
			return Index+1;
		}

		#endregion Tracks Methods

		/// <summary>
		/// Serializer
		/// </summary>
		/// <returns>A byte stream based on this object</returns>
		public byte[] Serialize()
		{
			MemoryStream s=new MemoryStream();
			
			BinaryFormatter bf=new BinaryFormatter();
			Deflater def=new Deflater(Deflater.BEST_COMPRESSION);
			DeflaterOutputStream str=new DeflaterOutputStream(s,def);
			bf.Serialize(str,this);
			str.Finish();
			s.Flush();
			byte[] b=s.ToArray();
			s.Close();
			return b;
		}
		/// <summary>
		/// Enumerator
		/// </summary>
		/// <returns>A session enumerator</returns>
		public IEnumerator GetEnumerator()
		{
			return new SessionEnumerator(this);
		}

		public class SessionEnumerator: System.Collections.IEnumerator
		{
			private Session m_Session;
			private int index=-1;
			public SessionEnumerator(Session p_Session)
			{
				m_Session=p_Session;
			}
			public object Current{get{return m_Session[index];}}
			public bool MoveNext()
			{
				index+=1;
				return index < m_Session.m_Tracks.Count;
			}
			
			public void Reset()
			{
				index=-1;
			}
		}
		/// <summary>
		/// Build a xml representation of this object
		/// </summary>

		public XmlNode GetNode()
		{
			XmlDocument doc=new XmlDocument();
			XmlNode Session=doc.AppendChild(doc.CreateElement("Session"));
			Session.Attributes.Append(doc.CreateAttribute("Name")).InnerText=Session_Name;
			Session.Attributes.Append(doc.CreateAttribute("Creator")).InnerText=Creator_Username;
			Session.Attributes.Append(doc.CreateAttribute("Creation")).InnerText=Creation_DateTime.ToString(CultureInfo.InvariantCulture);
			Session.Attributes.Append(doc.CreateAttribute("Modification")).InnerText=Modification_DateTime.ToString(CultureInfo.InvariantCulture);
			Session.Attributes.Append(doc.CreateAttribute("Channels")).InnerText=m_Channels.ToString();
			
			XmlNode Tracks=Session.AppendChild(doc.CreateElement("Tracks"));

			for (int i=0;i<m_Tracks.Count;i++)
			{
				Tracks.AppendChild(doc.ImportNode(this[i].GetNode(),true)).Attributes.Append(doc.CreateAttribute("Index")).InnerText=i.ToString();
			}
			return doc;
		}

	} // End of class
}
