using System;
using System.Drawing;
using System.Collections;
using System.Diagnostics;

namespace SolvoTra.Protocol
{		
	/// <summary>
	/// Summary description for Protocol.
	/// </summary>
	public sealed class Protocol
	{
		/// <summary> Name of the application to which this protocol pertains</summary>
		public const string  ApplicationName = "EvleLor";
		/// <summary>default and recommended port to use for connections to the application service </summary>
		public const int DefaultPort = 17581;
		/// <summary>Guid for the application </summary>
		public static readonly Guid applicationGuid = new Guid("B61B7F71-3FE5-4533-9C25-279E7CF30E36");
		/// <summary>default port to use for connections to the services service </summary>
		public const int DefaultServicesPort = 17582;
		private Protocol(){}

		/// <summary>
		/// Tries to determine the Local ip address
		/// NAT messes up
		/// </summary>
		public static string GetLocalIP()
		{
			ArrayList IPSites = new ArrayList();
			ArrayList NATedIPs = new ArrayList();			
			IPSites.Add("http://checkip.dyndns.org/");
			IPSites.Add("http://www.whatismyipaddress.com/");
			IPSites.Add("http://www.dnsart.com/myip.php");
			IPSites.Add("http://dynupdate.no-ip.com/ip.php");
			IPSites.Add("http://update.dynu.com/basic/ipcheck.asp");
			IPSites.Add("http://www.dnsart.com:7777/myip.php");
			IPSites.Add("http://checkip.dyndns.org:8245/");
			//retrieve ip from sites
			foreach(string officialSite in IPSites)
			{
				System.Net.HttpWebRequest  IPrequest  = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(officialSite);
				IPrequest.Timeout = 1000;
				try
				{
					System.Net.HttpWebResponse IPresponse = (System.Net.HttpWebResponse)IPrequest.GetResponse();
					System.IO.StreamReader IPresponseStreamReader = new System.IO.StreamReader(IPresponse.GetResponseStream());
					while(IPresponseStreamReader.Peek() >= 0)
					{
						//Regular expression matches any expression form of #.#.#.#
						System.Text.RegularExpressions.Regex IPRegEx    = new System.Text.RegularExpressions.Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}");
						System.Text.RegularExpressions.Match possibleIP = IPRegEx.Match(IPresponseStreamReader.ReadLine());
						if(possibleIP.Success)
						{
							NATedIPs.Add(possibleIP.Value);
						}
					}
					IPresponse.Close();
				}
				catch(Exception)
				{}
			}
			//find the most frequent one
			NATedIPs.Sort();
			String winner = "";
			int hI = -1;
			String currentIP = "";
			int curI = 0;
			foreach(string ip in NATedIPs)
			{
				if(currentIP != ip)
				{
					if(curI > hI)
					{
						winner = currentIP;
						hI = curI;
					}
					currentIP = ip;
					curI = 1;
				}
				else
				{
					curI++;
				}
			}
			if(curI > hI)
			{
				winner = currentIP;
				hI = curI;
			}
			//return the winner
			return winner;
		}

		/// <summary> Calculates an md5 byte array (not really)
		/// This method is used by class Protocol to generate a checksum for a track byte array </summary>
		/// <returns>the byte array as a string</returns>
		public static string CalcMD5(byte[] data)
		{
			System.Security.Cryptography.HashAlgorithm md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(data);
			return System.Text.Encoding.ASCII.GetString(hash, 0, hash.Length);
		}
	}

	/// <summary>
	/// Summary description for ChatRoomData.
	/// </summary>
	[Serializable()]
	public class ChatRoomData
	{
		protected ulong m_Operator;
		protected string m_Name;
		protected bool m_PasswordNeeded;
		protected long m_RoomID;
		protected int m_UsersCount;

		public string Name {get {return m_Name;}}
		public long RoomID {get {return m_RoomID;}}
		public bool PasswordNeeded {get {return m_PasswordNeeded;}}
		public int UsersCount
		{
			get {return m_UsersCount;}
			set 
			{
				if(value > -1)
				{
					m_UsersCount = value;
				}
			}
		}
		public ChatRoomData(ChatRoomData source)
		{
			m_PasswordNeeded = source.m_PasswordNeeded;
			m_Name = source.m_Name;
			m_Operator = source.m_Operator;
			m_UsersCount = source.m_UsersCount;
			m_RoomID = source.m_RoomID;
		}
		protected ChatRoomData(long p_RoomID, string p_Name, ulong p_Operator, bool p_PasswordNeeded)
		{
			m_RoomID = p_RoomID;
			m_UsersCount = 0;
			m_PasswordNeeded = p_PasswordNeeded;
			m_Name = p_Name;
			m_Operator = p_Operator;
		}
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is ChatRoomData))
				return false;

			return ((ChatRoomData)obj).m_RoomID == m_RoomID;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public override string ToString()
		{
			return  m_Name + " - (" + m_UsersCount + ")";
		}
	}

	/// <summary>
	/// Summary description for ChatMessagePart.
	/// </summary>
	[Serializable()]
	public class ChatMessagePart
	{
		private string m_Text;
		private int m_Clr;
		public ChatMessagePart(string p_Text, Color p_Clr)
		{
			m_Text = p_Text;
			m_Clr = p_Clr.ToArgb();
		}
		public string Text
		{
			get {return m_Text;}
		}
		public Color Clr
		{
			get {return Color.FromArgb(m_Clr);}
		}
		private string ToHex(byte pHexNum)
		{
			string Hex = Convert.ToString(pHexNum, 16);
			if(Hex.Length < 2) {return "0" + Hex;} 
			else return Hex;
		}
		public string HtmlColor
		{
			get {return ToHex(Clr.R) + ToHex(Clr.G) + ToHex(Clr.B);}
		}
	}

	/// <summary>
	/// Summary description for Versions.
	/// </summary>
	public sealed class Versions
	{
		public static readonly int ModuleID;
		public static readonly string CurrentVersion = "2.3.3";

		///<summary>Types of Messages defined in the module</summary>
		public enum UserMessages
		{
			///<summary>User to service: query; contains version</summary>
			Version,
			///<summary>Service to User: response to query if user version is the same as service: no</summary>
			WrongVersion,
			///<summary>Service to User: response to query if user version is the same as service: yes</summary>
			VersionUpToDate,
			///<summary>Service to user: error</summary>
			Error,
			///<summary>Sevice to User: unrecognized message</summary>
			MessageUnknown
		}
		public enum ServiceMessages
		{
			///<summary>Service to user: unrecognized message</summary>
			MessageUnknown,
			///<summary>Service to user: error response</summary>
			Error
		}
		private Versions(){}
	}
	public class DebugViewer : System.Diagnostics.TraceListener
	{
		public delegate void DebugMessageDlg(string text);

		public event DebugMessageDlg OnDebugWrite;
		public event DebugMessageDlg OnDebugWriteLine;

		public DebugViewer()
		{
			Debug.Listeners.Add(this);
		}

		public override void Write(string Text)
		{
			if(OnDebugWrite != null)
			{
				OnDebugWrite(Text);
			}
		}
		public override void WriteLine(string Text)
		{
			if(OnDebugWriteLine != null)
			{
				OnDebugWriteLine(Text + '\n');
			}
		}
	}
}
