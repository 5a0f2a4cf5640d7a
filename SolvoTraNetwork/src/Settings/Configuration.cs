using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SolvoTra.Settings
{
	/// <summary>
	/// The program's settings: the account, the server and the sound output. Kept in a plain
	/// "Name=Value" file next to the program. The server is this machine (127.0.0.1) until the
	/// user sets another one.
	/// </summary>
	public class Configuration
	{
		public const string FileName = "SolvoTra.settings";

		private string m_Username = "";
		private string m_Password = "";
		private string m_Server = "127.0.0.1";
		private bool m_AutoJoinLobby = true;
		private bool m_ConfirmOnlineStreaming = true;
		private int m_SampleRate = 44100;
		private short m_BitPerSample = 16;
		private short m_Channels = 2;
		private int m_Device = -1;

		/// <summary>Null when the settings are kept in memory only.</summary>
		private string m_Path = null;

		/// <summary>
		/// LoadSaved: read the saved settings, and save them again whenever one changes.
		/// Otherwise the defaults, kept in memory only.
		/// </summary>
		public Configuration(bool LoadSaved)
		{
			if (LoadSaved)
			{
				m_Path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), FileName);
				Load();
			}
		}

		#region Settings

		public string Username
		{
			get { return m_Username; }
			set { m_Username = value; Save(); }
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; Save(); }
		}

		/// <summary>Host name or address of the server.</summary>
		public string Server
		{
			get { return m_Server; }
			set { m_Server = value; Save(); }
		}

		public bool AutoJoinLobby
		{
			get { return m_AutoJoinLobby; }
			set { m_AutoJoinLobby = value; Save(); }
		}

		/// <summary>Ask before a remote user's stream is played.</summary>
		public bool ConfirmOnlineStreaming
		{
			get { return m_ConfirmOnlineStreaming; }
			set { m_ConfirmOnlineStreaming = value; Save(); }
		}

		public int SampleRate
		{
			get { return m_SampleRate; }
			set { m_SampleRate = value; Save(); }
		}

		public short BitPerSample
		{
			get { return m_BitPerSample; }
			set { m_BitPerSample = value; Save(); }
		}

		public short Channels
		{
			get { return m_Channels; }
			set { m_Channels = value; Save(); }
		}

		/// <summary>Sound output device; -1 is the system's default device.</summary>
		public int Device
		{
			get { return m_Device; }
			set { m_Device = value; Save(); }
		}

		#endregion

		/// <summary>
		/// A missing file or an unreadable line keeps the defaults.
		/// </summary>
		private void Load()
		{
			if (!File.Exists(m_Path))
				return;

			foreach (string line in File.ReadAllLines(m_Path))
			{
				int eq = line.IndexOf('=');
				if (eq < 0)
					continue;

				string name = line.Substring(0, eq).Trim();
				string val = line.Substring(eq + 1);

				switch (name)
				{
					case "Username": m_Username = val; break;
					case "Password": m_Password = val; break;
					case "Server": m_Server = val.Trim(); break;
					case "AutoJoinLobby": m_AutoJoinLobby = ReadBool(val, m_AutoJoinLobby); break;
					case "ConfirmOnlineStreaming": m_ConfirmOnlineStreaming = ReadBool(val, m_ConfirmOnlineStreaming); break;
					case "SampleRate": m_SampleRate = ReadInt(val, m_SampleRate); break;
					case "BitPerSample": m_BitPerSample = (short)ReadInt(val, m_BitPerSample); break;
					case "Channels": m_Channels = (short)ReadInt(val, m_Channels); break;
					case "Device": m_Device = ReadInt(val, m_Device); break;
				}
			}
		}

		private static bool ReadBool(string text, bool current)
		{
			bool b;
			return bool.TryParse(text.Trim(), out b) ? b : current;
		}

		private static int ReadInt(string text, int current)
		{
			int i;
			return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : current;
		}

		private void Save()
		{
			if (m_Path == null)
				return;

			string[] lines = new string[]
			{
				"Username=" + m_Username,
				"Password=" + m_Password,
				"Server=" + m_Server,
				"AutoJoinLobby=" + m_AutoJoinLobby,
				"ConfirmOnlineStreaming=" + m_ConfirmOnlineStreaming,
				"SampleRate=" + m_SampleRate.ToString(CultureInfo.InvariantCulture),
				"BitPerSample=" + m_BitPerSample.ToString(CultureInfo.InvariantCulture),
				"Channels=" + m_Channels.ToString(CultureInfo.InvariantCulture),
				"Device=" + m_Device.ToString(CultureInfo.InvariantCulture)
			};

			try
			{
				File.WriteAllLines(m_Path, lines);
			}
			catch (Exception e)
			{
				Debug.WriteLine("Configuration: settings not saved - " + e.Message);
			}
		}
	}
}
