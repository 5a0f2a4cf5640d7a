using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SolvoTra.Tests")]

namespace SolvoTra.SignalGenerator
{
	/// <summary>
	/// Holds the current session (the playlist), loads its tracks into the generator, reads and
	/// writes session files (*.SmrtStm2 in the Sessions folder), imports Phaser files, starts the
	/// exports and counts the timed playlist down.
	/// </summary>
	public class SessionManager
	{
		public delegate void TimerTick_Delegate(SessionManager sender, double TimeLeft);
		public delegate void TrackChanged_Delegate(SessionManager sender, int Index);
		public delegate void SessionChanged_Delegate(SessionManager sender, int index);
		public delegate void SessionManagerEvent_Delegate(SessionManager sender);

		public event TimerTick_Delegate OnTimerTick;
		public event TrackChanged_Delegate OnTrackChanged;
		public event SessionChanged_Delegate OnSessionChanged;
		/// <summary>
		/// Raised when the generator is replaced. The generator given to the constructor is kept
		/// for the manager's lifetime, so nothing raises it today.
		/// </summary>
		public event SessionManagerEvent_Delegate OnSignalGeneratorChanged;

		private SignalGenerator m_SigGen;
		private Session m_CurrentSession;
		private int m_CurrentTrackIndex;
		private bool m_TrackTimeEnabled;
		private double m_TimeLeft;
		private bool m_EndReached;
		private System.Windows.Forms.Timer m_PlaylistTimer;
		private Stopwatch m_TickWatch = new Stopwatch();

		private const string SessionFilter = "Evlelor files|*.SmrtStm2";
		private const string SessionExtension = "SmrtStm2";

		private static string SessionsFolder { get { return Path.GetDirectoryName(Application.ExecutablePath) + "\\Sessions"; } }
		private static string ImportsFolder { get { return Path.GetDirectoryName(Application.ExecutablePath) + "\\Imports"; } }
		private static string ExportsFolder { get { return Path.GetDirectoryName(Application.ExecutablePath) + "\\Exports"; } }

		public SignalGenerator SigGen { get { return m_SigGen; } }
		public Session CurrentSession { get { return m_CurrentSession; } }
		public Track CurrentTrack { get { return m_CurrentSession[m_CurrentTrackIndex]; } }
		public int CurrentTrackIndex { get { return m_CurrentTrackIndex; } }

		/// <summary>
		/// Playlist mode: while the generator streams, the time left in the track counts down and
		/// the next track is loaded when it runs out; after the last track the stream stops.
		/// </summary>
		public bool TrackTimeEnabled
		{
			get { return m_TrackTimeEnabled; }
			set { m_TrackTimeEnabled = value; }
		}

		/// <summary>
		/// Seconds left in the current track.
		/// </summary>
		public double TimeLeft
		{
			get { return m_TimeLeft; }
			set { m_TimeLeft = value; }
		}

		/// <summary>
		/// Total time of the tracks after the current one.
		/// </summary>
		public double TimeUntilEnd
		{
			get
			{
				double result = 0;
				for (int i = m_CurrentTrackIndex + 1; i < m_CurrentSession.Tracks; i++)
					result += m_CurrentSession[i].TrackTime;
				return result;
			}
		}

		/// <summary>
		/// Total time of all tracks of the session.
		/// </summary>
		public double TotalTime
		{
			get
			{
				double result = 0;
				foreach (Track l_Track in m_CurrentSession)
					result += l_Track.TrackTime;
				return result;
			}
		}

		/// <summary>
		/// Creates the manager with a new one-track session, loaded into the generator. It must be
		/// created on the UI thread: the playlist timer ticks on the thread that created it.
		/// </summary>
		public SessionManager(SignalGenerator sigGen)
		{
			m_SigGen = sigGen;
			m_CurrentSession = new Session(m_SigGen.Channels);
			LoadTrack(0);

			m_PlaylistTimer = new System.Windows.Forms.Timer();
			// 100 ms matches the tenths of a second the time labels show.
			m_PlaylistTimer.Interval = 100;
			m_PlaylistTimer.Tick += new EventHandler(m_PlaylistTimer_Tick);
			m_PlaylistTimer.Enabled = true;
		}

		private void TrackChanged(int Index)
		{
			if (OnTrackChanged != null)
				OnTrackChanged(this, Index);
		}

		private void SessionChanged(int Index)
		{
			if (OnSessionChanged != null)
				OnSessionChanged(this, Index);
		}

		private void TimerTick()
		{
			if (OnTimerTick != null)
				OnTimerTick(this, m_TimeLeft);
		}

		private void m_PlaylistTimer_Tick(object sender, EventArgs e)
		{
			// Time is measured between ticks, so a late tick still counts the real time passed.
			// The watch starts at the first tick: the time before the message loop runs is not
			// counted.
			double l_Elapsed = m_TickWatch.Elapsed.TotalSeconds;
			m_TickWatch.Reset();
			m_TickWatch.Start();

			if (!m_TrackTimeEnabled || !m_SigGen.IsStreaming)
				return;

			m_TimeLeft -= l_Elapsed;
			if (m_TimeLeft <= 0)
			{
				m_TimeLeft = 0;
				if (m_CurrentTrackIndex + 1 < m_CurrentSession.Tracks)
				{
					// The stream keeps running into the next track.
					LoadTrack(m_CurrentTrackIndex + 1);
				}
				else if (!m_EndReached)
				{
					// The generator stays streaming during its 300 ms fade, so the stop is asked
					// for once only.
					m_EndReached = true;
					m_SigGen.StopSoundStream();
				}
			}
			TimerTick();
		}

		/// <summary>
		/// Loads a track of the current session into the generator and makes it the current track.
		/// A track whose channel count differs from the generator's is not loaded.
		/// </summary>
		public void LoadTrack(int Index)
		{
			if (!m_SigGen.Load(m_CurrentSession[Index]))
				return;
			m_CurrentTrackIndex = Index;
			// Set here as well: the form resets it only when its track time box changes value.
			m_TimeLeft = m_SigGen.TrackTime;
			m_EndReached = false;
			TrackChanged(Index);
		}

		/// <summary>
		/// Loads the current track again; uncommitted changes in the generator are dropped.
		/// </summary>
		public void ReloadTrack()
		{
			LoadTrack(m_CurrentTrackIndex);
		}

		/// <summary>
		/// Replaces the current session with a new one-track session.
		/// </summary>
		public void NewSession()
		{
			Load(new Session(m_SigGen.Channels));
		}

		/// <summary>
		/// Makes the session the current one and loads its first track.
		/// </summary>
		/// <returns>false if its tracks do not have the generator's channel count.</returns>
		public bool Load(Session session)
		{
			if (session[0].SubTracks != m_SigGen.Channels)
				return false;
			m_CurrentSession = session;
			m_CurrentTrackIndex = 0;
			LoadTrack(0);
			SessionChanged(0);
			return true;
		}

		/// <summary>
		/// Loads a session file from the stream, which is closed. Errors are left to the caller.
		/// </summary>
		public void LoadSessionFromStream(Stream s)
		{
			Load(Session.Deserialize(s));
		}

		/// <summary>
		/// Loads a session file.
		/// </summary>
		/// <returns>false if the file could not be read or does not fit the generator.</returns>
		public bool Load(string Filename)
		{
			try
			{
				return Load(Session.Deserialize(new FileStream(Filename, FileMode.Open, FileAccess.Read)));
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Asks for a session file in the Sessions folder and loads it.
		/// </summary>
		/// <returns>false if the chosen file could not be loaded; true when cancelled.</returns>
		public bool Load()
		{
			OpenFileDialog l_Dialog = new OpenFileDialog();
			l_Dialog.InitialDirectory = SessionsFolder;
			l_Dialog.Filter = SessionFilter;
			l_Dialog.DefaultExt = SessionExtension;
			if (l_Dialog.ShowDialog() != DialogResult.OK)
				return true;
			return Load(l_Dialog.FileName);
		}

		/// <summary>
		/// Asks for a file name in the Sessions folder and saves the current session there, as
		/// created by Username. The generator's changes go into the track only through
		/// CommitChanges.
		/// </summary>
		public void SaveAs(string Username)
		{
			SaveFileDialog l_Dialog = new SaveFileDialog();
			l_Dialog.InitialDirectory = SessionsFolder;
			l_Dialog.Filter = SessionFilter;
			l_Dialog.DefaultExt = SessionExtension;
			l_Dialog.OverwritePrompt = true;
			if (l_Dialog.ShowDialog() != DialogResult.OK)
				return;
			SaveAs(Username, l_Dialog.FileName);
		}

		internal void SaveAs(string Username, string Filename)
		{
			m_CurrentSession.Creator_Username = Username;
			m_CurrentSession.Session_Name = Path.GetFileNameWithoutExtension(Filename);
			m_CurrentSession.Modification_DateTime = DateTime.Now;
			File.WriteAllBytes(Filename, m_CurrentSession.Serialize());
		}

		/// <summary>
		/// Saves a session (a download) into the Sessions folder under its own name.
		/// </summary>
		public static void SaveSession(Session session)
		{
			// The name keeps to one file name part, as the exporters do with track names.
			char[] l_Name = session.Session_Name.ToCharArray();
			char[] l_Invalid = Path.GetInvalidFileNameChars();
			for (int i = 0; i < l_Name.Length; i++)
			{
				if (Array.IndexOf(l_Invalid, l_Name[i]) >= 0)
					l_Name[i] = '_';
			}
			File.WriteAllBytes(SessionsFolder + "\\" + new string(l_Name) + "." + SessionExtension, session.Serialize());
		}

		/// <summary>
		/// Asks for a Phaser 3.0 file in the Imports folder and makes it the current session.
		/// </summary>
		public void ImportPhaser()
		{
			OpenFileDialog l_Dialog = new OpenFileDialog();
			l_Dialog.InitialDirectory = ImportsFolder;
			l_Dialog.Filter = "All files (*.*)|*.*";
			if (l_Dialog.ShowDialog() != DialogResult.OK)
				return;
			try
			{
				if (!ImportPhaser(l_Dialog.FileName))
					MessageBox.Show("The file could not be imported: it is not a supported Phaser 3.0 file, or the generator does not have 2 channels.");
			}
			catch (Exception ex)
			{
				MessageBox.Show("The file could not be imported: " + ex.Message);
			}
		}

		internal bool ImportPhaser(string Filename)
		{
			Session l_Session;
			using (FileStream l_File = new FileStream(Filename, FileMode.Open, FileAccess.Read))
			{
				l_Session = new Importers.PhaserImporter(l_File).Import(Path.GetFileNameWithoutExtension(Filename), "Anonymous");
			}
			// A Phaser session always has 2 channels; Load refuses it for another generator.
			return l_Session != null && Load(l_Session);
		}

		/// <summary>
		/// Asks for a file name in the Exports folder and exports the session to WAV, one file per
		/// track named name.track.wav.
		/// </summary>
		public void ExportToWave()
		{
			string l_File = AskExportFile("wav", "Wave files (*.wav)|*.wav", "WAV");
			if (l_File != null)
				m_SigGen.ExportWave(l_File, m_CurrentSession);
		}

		/// <summary>
		/// Asks for a file name in the Exports folder and exports the session to MP3, one file per
		/// track named name.track.mp3.
		/// </summary>
		public void ExportToMp3()
		{
			string l_File = AskExportFile("mp3", "MP3 files (*.mp3)|*.mp3", "MP3");
			if (l_File != null)
				m_SigGen.ExportMp3(l_File, m_CurrentSession);
		}

		private string AskExportFile(string Extension, string Filter, string Format)
		{
			SaveFileDialog l_Dialog = new SaveFileDialog();
			l_Dialog.InitialDirectory = ExportsFolder;
			l_Dialog.Filter = Filter;
			l_Dialog.DefaultExt = Extension;
			l_Dialog.Title = "Export to " + Format + " (one file per track: name.track." + Extension + ")";
			return l_Dialog.ShowDialog() == DialogResult.OK ? l_Dialog.FileName : null;
		}

		/// <summary>
		/// Stores the generator's current settings and track time into the current track.
		/// </summary>
		public void CommitChanges()
		{
			if (!m_SigGen.Save(CurrentTrack))
				return;
			m_CurrentSession.Modification_DateTime = DateTime.Now;
			SessionChanged(m_CurrentTrackIndex);
		}

		/// <summary>
		/// Inserts a copy of the track after it.
		/// </summary>
		public void Add(int Index)
		{
			m_CurrentSession.AddTrack(Index, Index + 1);
			if (m_CurrentTrackIndex > Index)
				m_CurrentTrackIndex++;
			SessionChanged(Index + 1);
		}

		/// <summary>
		/// Removes the track; the session keeps at least one track.
		/// </summary>
		public void Remove(int Index)
		{
			m_CurrentSession.RemoveTrack(Index);
			int l_Selected = Math.Min(Index, m_CurrentSession.Tracks - 1);
			if (m_CurrentTrackIndex > Index)
				m_CurrentTrackIndex--;
			else if (m_CurrentTrackIndex == Index)
				LoadTrack(l_Selected);
			SessionChanged(l_Selected);
		}

		public void MoveUp(int Index)
		{
			Moved(Index, m_CurrentSession.MoveUp(Index));
		}

		public void MoveDown(int Index)
		{
			Moved(Index, m_CurrentSession.MoveDown(Index));
		}

		private void Moved(int OldIndex, int NewIndex)
		{
			// The current track follows its place in the list.
			if (m_CurrentTrackIndex == OldIndex)
				m_CurrentTrackIndex = NewIndex;
			else if (m_CurrentTrackIndex == NewIndex)
				m_CurrentTrackIndex = OldIndex;
			SessionChanged(NewIndex);
		}

		/// <summary>
		/// Adds 10 seconds to the time left in the current track.
		/// </summary>
		public void PlusTen()
		{
			m_TimeLeft += 10;
			TimerTick();
		}
	}
}
