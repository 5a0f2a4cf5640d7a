/*
 * Holds a named, timed set of SubTracks and moves it between several forms. A track can be built
 * with sine patterns from a sub-track count, copied from another track, or read from the XML
 * element GetNode writes. It can also be restored from the deflate-compressed BinaryFormatter
 * bytes Serialize writes, with TrackBinder limiting which types those bytes may name. ToPacket
 * writes a fixed field sequence to an MPacket, and CreateFromPacket and FromPacket read that
 * sequence back, so the three must change together. FromPacket and FromTrack overwrite an existing
 * track in place, while the constructors and CreateFromPacket make new ones.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System.Xml;
using LorriVio;

namespace SolvoTra.SignalGenerator
{
    /// <summary>
    /// Lets BinaryFormatter write the whole object, including its SubTrack array, in Serialize.
    /// </summary>
    [Serializable]
    public class Track : IHasXmlNode
    {
        public double TrackTime
        {
            get { return m_TrackTime; }
            set { m_TrackTime = value; }
        }

        /// <summary>
        /// Set by whichever constructor ran; only FromTrack replaces the array afterwards.
        /// </summary>
        public int SubTracks 
        {
            get { return m_SubTracks.Length; }
        }

        private string m_TrackName = "Untitled";
        /// <summary>
        /// Returned by ToString; the Phaser importer sets it from the file's Filename field.
        /// </summary>
        public string TrackName
        {
            get { return m_TrackName; }
            set { m_TrackName = value; }
        }
        
        private SubTrack[] m_SubTracks;
        /// <summary>
        /// Indexes the array directly, so an index outside 0 to SubTracks-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public SubTrack this[int index]
        {
            get { return m_SubTracks[index]; }
        }

        public override string ToString()
        {
            return m_TrackName;
        }

        /// <summary>
        /// Length in seconds (the MP3 exporter multiplies it by the sample rate); kept only by the
        /// count constructor, since the others overwrite it.
        /// </summary>
        private double m_TrackTime = 120;

		/// <summary>
		/// Every sub-track starts with BF, BFM, PAM and SAM patterns from one sine SoundPattern;
		/// all other values are whatever SubTrack's own constructor sets.
		/// </summary>
		public Track(int SubTracks)
		{
			m_SubTracks = new SubTrack[SubTracks];
			SoundPattern Sine = new SoundPattern(null, 360, 0, 0);
			Sine.SetAsSine();
			for (int i = 0; i < SubTracks; i++)
			{
				m_SubTracks[i] = new SubTrack();
				m_SubTracks[i].BF_Pattern = Sine.Pattern;
				m_SubTracks[i].BFM_Pattern = Sine.Pattern;
				m_SubTracks[i].PAM_Pattern = Sine.Pattern;
				m_SubTracks[i].SAM_Pattern = Sine.Pattern;
			}
		}

        /// <summary>
        /// Name and Time attributes are required, and Time is parsed with the invariant culture as
        /// GetNode writes it. The sub-track count comes from the children of Subtracks in document
        /// order, not from their Length or Index attributes.
        /// </summary>
        public Track(XmlNode node)
        {
            m_TrackName = node.Attributes["Name"].InnerText;
            m_TrackTime = Double.Parse(node.Attributes["Time"].InnerText, CultureInfo.InvariantCulture);
            m_SubTracks = new SubTrack[node["Subtracks"].ChildNodes.Count];
            for (int i = 0; i < node["Subtracks"].ChildNodes.Count; i++)
                m_SubTracks[i] = new SubTrack(node["Subtracks"].ChildNodes[i]);
        }

		public Track(Track SourceTrack)
		{
			// The copy's name gets a "Copy of " prefix; each sub-track is built by SubTrack's
			// copying constructor.
			m_TrackName = "Copy of " + SourceTrack.TrackName;
			m_TrackTime = SourceTrack.TrackTime;
			m_SubTracks = new SubTrack[SourceTrack.SubTracks];

			for (int i=0; i < SourceTrack.SubTracks; i++)
				m_SubTracks[i] = new SubTrack(SourceTrack[i]);
		}

        /// <summary>
        /// The bytes are wrapped in a MemoryStream, which the Stream overload closes.
        /// </summary>
        public static Track Deserialize(byte[] ByteStream)
        {
            return Deserialize(new MemoryStream(ByteStream));
        }

        /// <summary>
        /// Expects the deflate stream Serialize produces, and closes the given stream whether or
        /// not deserialization succeeds.
        /// </summary>
        public static Track Deserialize(Stream s)
        {
            InflaterInputStream iis = new InflaterInputStream(s);

            try
            {
                BinaryFormatter b = new BinaryFormatter();
                // Every type name met in the data goes through the binder before an object of it
                // is created.
                b.Binder = new TrackBinder();
                return (Track)b.Deserialize(iis);
            }
            finally
            {
                if (s != null)
                    s.Close();
            }
        }

        /// <summary>
        /// Maps each type name in serialized data to a Type and throws SerializationException for
        /// any name that does not resolve or is refused by IsAllowed.
        /// </summary>
        private sealed class TrackBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolved with its assembly name first, then by type name within this assembly,
                // so data whose assembly name does not resolve can still bind to a type defined
                // here.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null)
                    type = typeof(Track).Assembly.GetType(typeName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            /// <summary>
            /// Arrays are judged by their innermost element type, so double[][] reduces to double
            /// and passes as a primitive.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                while (type.IsArray)
                    type = type.GetElementType();
                return type.Assembly == typeof(Track).Assembly ||
                    type.IsPrimitive || type.IsEnum ||
                    type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(DateTime) || type == typeof(TimeSpan);
            }
        }

        /// <summary>
        /// Writes the sub-track count, name and time, then per sub-track the fields below. Each
        /// pattern is preceded by its element count so the reader knows how many doubles follow.
        /// The same packet is returned for chaining.
        /// </summary>
        public MPacket ToPacket(MPacket Packet)
        {
            Packet.Write(SubTracks);
            Packet.Write(TrackName);
            Packet.Write(TrackTime);

            foreach (SubTrack track in m_SubTracks)
            {
                Packet.Write(track.BF);
                Packet.Write(track.BF_Pattern.Length);
                Packet.Write(track.BF_Pattern);
                Packet.Write(track.BFC);
                Packet.Write(track.BFM_Act);
                Packet.Write(track.BFM_MD);
                Packet.Write(track.BFM_MDC);
                Packet.Write(track.BFM_MF);
                Packet.Write(track.BFM_MFC);
                Packet.Write(track.BFM_Pattern.Length);
                Packet.Write(track.BFM_Pattern);
                Packet.Write(track.BFM_PS);
                Packet.Write(track.PAM_Act);
                Packet.Write(track.PAM_MD);
                Packet.Write(track.PAM_MDC);
                Packet.Write(track.PAM_MF);
                Packet.Write(track.PAM_MFC);
                Packet.Write(track.PAM_Pattern.Length);
                Packet.Write(track.PAM_Pattern);
                Packet.Write(track.PAM_PS);
                Packet.Write(track.SAM_Act);
                Packet.Write(track.SAM_MD);
                Packet.Write(track.SAM_MDC);
                Packet.Write(track.SAM_MF);
                Packet.Write(track.SAM_MFC);
                Packet.Write(track.SAM_Pattern.Length);
                Packet.Write(track.SAM_Pattern);
                Packet.Write(track.SAM_PS);
                Packet.Write(track.TAtt);
                Packet.Write(track.TOff);
                Packet.Write(track.TOn);
                Packet.Write(track.Vol);
                Packet.Write(track.VolC);
            }
            return Packet;
        }

        /// <summary>
        /// Reads the ToPacket sequence into a new track sized from the leading count. Any
        /// exception, such as a short packet, is written to debug output and gives null.
        /// </summary>
        public static Track CreateFromPacket(MPacket Packet)
        {
            try
            {
                int SubTrackCount = (int)Packet.Read(typeof(int));
                // The constructor's default sine patterns are replaced by the patterns read below.
                Track retVal = new Track(SubTrackCount);
                retVal.TrackName = Packet.ReadString();
                retVal.TrackTime = (double)Packet.Read(typeof(double));
                for (int i = 0; i < retVal.SubTracks; i++)
                {
                    int Length = 0;
                    retVal[i].BF = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    // The int read just before says how many doubles make up this pattern.
                    retVal[i].BF_Pattern = (double[])Packet.Read(typeof(double), Length);
                    retVal[i].BFC = (double)Packet.Read(typeof(double));
                    retVal[i].BFM_Act = (bool)Packet.Read(typeof(bool));
                    retVal[i].BFM_MD = (double)Packet.Read(typeof(double));
                    retVal[i].BFM_MDC = (double)Packet.Read(typeof(double));
                    retVal[i].BFM_MF = (double)Packet.Read(typeof(double));
                    retVal[i].BFM_MFC = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    retVal[i].BFM_Pattern = (double[])Packet.Read(typeof(double), Length);
                    retVal[i].BFM_PS = (double)Packet.Read(typeof(double));
                    retVal[i].PAM_Act = (bool)Packet.Read(typeof(bool));
                    retVal[i].PAM_MD = (double)Packet.Read(typeof(double));
                    retVal[i].PAM_MDC = (double)Packet.Read(typeof(double));
                    retVal[i].PAM_MF = (double)Packet.Read(typeof(double));
                    retVal[i].PAM_MFC = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    retVal[i].PAM_Pattern = (double[])Packet.Read(typeof(double), Length);
                    retVal[i].PAM_PS = (double)Packet.Read(typeof(double));
                    retVal[i].SAM_Act = (bool)Packet.Read(typeof(bool));
                    retVal[i].SAM_MD = (double)Packet.Read(typeof(double));
                    retVal[i].SAM_MDC = (double)Packet.Read(typeof(double));
                    retVal[i].SAM_MF = (double)Packet.Read(typeof(double));
                    retVal[i].SAM_MFC = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    retVal[i].SAM_Pattern = (double[])Packet.Read(typeof(double), Length);
                    retVal[i].SAM_PS = (double)Packet.Read(typeof(double));
                    retVal[i].TAtt = (double)Packet.Read(typeof(double));
                    retVal[i].TOff = (double)Packet.Read(typeof(double));
                    retVal[i].TOn = (double)Packet.Read(typeof(double));
                    retVal[i].Vol = (double)Packet.Read(typeof(double));
                    retVal[i].VolC = (double)Packet.Read(typeof(double));
                }

				return retVal;
            }
            catch (Exception exp) 
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                return null;
            }
        }

        /// <summary>
        /// Overwrites this track from the ToPacket sequence. It returns false at once if the
        /// packet's sub-track count differs from SubTracks, because the array is not resized here.
        /// A non-empty ForcedName replaces the name read from the packet.
        /// </summary>
        public bool FromPacket(MPacket Packet, string ForcedName)
        {
            try
            {
                int SubTracksCount = (int)Packet.Read(typeof(int));
                if (SubTracksCount != this.SubTracks)
                    return false;

                m_TrackName = Packet.ReadString();
                if ((ForcedName != null) && (ForcedName != ""))
                    m_TrackName = ForcedName;

                m_TrackTime = (double)Packet.Read(typeof(double));
                for (int i = 0; i < SubTracksCount; i++)
                {
                    int Length = 0;
                    this[i].BF = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    this[i].BF_Pattern = (double[])Packet.Read(typeof(double), Length);
                    this[i].BFC = (double)Packet.Read(typeof(double));
                    this[i].BFM_Act = (bool)Packet.Read(typeof(bool));
                    this[i].BFM_MD = (double)Packet.Read(typeof(double));
                    this[i].BFM_MDC = (double)Packet.Read(typeof(double));
                    this[i].BFM_MF = (double)Packet.Read(typeof(double));
                    this[i].BFM_MFC = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    this[i].BFM_Pattern = (double[])Packet.Read(typeof(double), Length);
                    this[i].BFM_PS = (double)Packet.Read(typeof(double));
                    this[i].PAM_Act = (bool)Packet.Read(typeof(bool));
                    this[i].PAM_MD = (double)Packet.Read(typeof(double));
                    this[i].PAM_MDC = (double)Packet.Read(typeof(double));
                    this[i].PAM_MF = (double)Packet.Read(typeof(double));
                    this[i].PAM_MFC = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    this[i].PAM_Pattern = (double[])Packet.Read(typeof(double), Length);
                    this[i].PAM_PS = (double)Packet.Read(typeof(double));
                    this[i].SAM_Act = (bool)Packet.Read(typeof(bool));
                    this[i].SAM_MD = (double)Packet.Read(typeof(double));
                    this[i].SAM_MDC = (double)Packet.Read(typeof(double));
                    this[i].SAM_MF = (double)Packet.Read(typeof(double));
                    this[i].SAM_MFC = (double)Packet.Read(typeof(double));
                    Length = (int)Packet.Read(typeof(int));
                    this[i].SAM_Pattern = (double[])Packet.Read(typeof(double), Length);
                    this[i].SAM_PS = (double)Packet.Read(typeof(double));
                    this[i].TAtt = (double)Packet.Read(typeof(double));
                    this[i].TOff = (double)Packet.Read(typeof(double));
                    this[i].TOn = (double)Packet.Read(typeof(double));
                    this[i].Vol = (double)Packet.Read(typeof(double));
                    this[i].VolC = (double)Packet.Read(typeof(double));
                }
			    return true;
            }
            catch (Exception exp)
            {
                // A failure part-way returns false with the fields read so far already assigned.
                System.Diagnostics.Debug.WriteLine(exp.Message);
                return false;
            }
        }
        
		/// <summary>
		/// Unlike FromPacket, this replaces the sub-track array, so the count follows the source;
		/// each new SubTrack takes the source's values field by field.
		/// </summary>
		public void FromTrack(Track SourceTrack)
		{
			m_TrackName = SourceTrack.TrackName;
			m_TrackTime = SourceTrack.TrackTime;
			m_SubTracks = new SubTrack[SourceTrack.SubTracks];

			for (int i = 0; i < SourceTrack.SubTracks; i++)
			{
				m_SubTracks[i] = new SubTrack();
				m_SubTracks[i].BF = SourceTrack[i].BF;
				m_SubTracks[i].BF_Pattern = SourceTrack[i].BF_Pattern;
				m_SubTracks[i].BFC = SourceTrack[i].BFC;
				m_SubTracks[i].TAtt = SourceTrack[i].TAtt;
				m_SubTracks[i].TOff = SourceTrack[i].TOff;
				m_SubTracks[i].TOn = SourceTrack[i].TOn;
				m_SubTracks[i].Vol = SourceTrack[i].Vol;
				m_SubTracks[i].VolC = SourceTrack[i].VolC;
				m_SubTracks[i].BFM_Act = SourceTrack[i].BFM_Act;
				m_SubTracks[i].BFM_MD = SourceTrack[i].BFM_MD;
				m_SubTracks[i].BFM_MDC = SourceTrack[i].BFM_MDC;
				m_SubTracks[i].BFM_MF = SourceTrack[i].BFM_MF;
				m_SubTracks[i].BFM_MFC = SourceTrack[i].BFM_MFC;
				m_SubTracks[i].BFM_Pattern = SourceTrack[i].BFM_Pattern;
				m_SubTracks[i].BFM_PS = SourceTrack[i].BFM_PS;
				m_SubTracks[i].PAM_Act = SourceTrack[i].PAM_Act;
				m_SubTracks[i].PAM_MD = SourceTrack[i].PAM_MD;
				m_SubTracks[i].PAM_MDC = SourceTrack[i].PAM_MDC;
				m_SubTracks[i].PAM_MF = SourceTrack[i].PAM_MF;
				m_SubTracks[i].PAM_MFC = SourceTrack[i].PAM_MFC;
				m_SubTracks[i].PAM_Pattern = SourceTrack[i].PAM_Pattern;
				m_SubTracks[i].PAM_PS = SourceTrack[i].PAM_PS;
				m_SubTracks[i].SAM_Act = SourceTrack[i].SAM_Act;
				m_SubTracks[i].SAM_MD = SourceTrack[i].SAM_MD;
				m_SubTracks[i].SAM_MDC = SourceTrack[i].SAM_MDC;
				m_SubTracks[i].SAM_MF = SourceTrack[i].SAM_MF;
				m_SubTracks[i].SAM_MFC = SourceTrack[i].SAM_MFC;
				m_SubTracks[i].SAM_Pattern = SourceTrack[i].SAM_Pattern;
				m_SubTracks[i].SAM_PS = SourceTrack[i].SAM_PS;
			}
		}
		
		/// <summary>
		/// BinaryFormatter output passed through a deflater at best compression, in the form
		/// Deserialize reads back.
		/// </summary>
		public byte[] Serialize()
        {
            MemoryStream ms = new MemoryStream();
            BinaryFormatter b = new BinaryFormatter();

            Deflater def = new Deflater(Deflater.BEST_COMPRESSION);
            DeflaterOutputStream dos = new DeflaterOutputStream(ms, def);

            b.Serialize(dos, this);
            // Finish writes the last compressed block into ms, so ToArray below sees the complete
            // data.
            dos.Finish();
            ms.Flush();
            byte[] serializedData = ms.ToArray();
            ms.Close();

            return serializedData;
        }

        /// <summary>
        /// The element belongs to a new XmlDocument made here, so a caller must import it before
        /// adding it to another document, as this method does with each SubTrack node.
        /// </summary>
        public XmlNode GetNode()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.CreateElement("Track");
            node.Attributes.Append(doc.CreateAttribute("Name")).InnerText = this.TrackName;
            // Written in the invariant culture so the XmlNode constructor parses it back the same
            // way under any locale.
            node.Attributes.Append(doc.CreateAttribute("Time")).InnerText = this.TrackTime.ToString(CultureInfo.InvariantCulture);
            XmlNode subTracksNode = node.AppendChild(doc.CreateElement("Subtracks"));
            // Length and the per-child Index are written out, but the XmlNode constructor relies
            // only on child order.
            subTracksNode.Attributes.Append(doc.CreateAttribute("Length")).InnerText = this.m_SubTracks.Length.ToString();
            for(int i = 0; i < this.m_SubTracks.Length; i++)
            {
                XmlNode subTrackNode = 
                    subTracksNode.AppendChild(doc.ImportNode(this[i].GetNode(), true));
                subTrackNode.Attributes.Append(doc.CreateAttribute("Index")).InnerText = i.ToString();
            }
            return node;
        }
    }
}
