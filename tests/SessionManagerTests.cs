using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SolvoTra.SignalGenerator;
using SolvoTra.SignalGenerator.WaveLib;
using Xunit;

namespace SolvoTra.Tests
{
	public class SessionManagerTests
	{
		// The folders as MainApp creates them beside the executable.
		private static string Folder(string Name)
		{
			string l_Folder = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + Name;
			Directory.CreateDirectory(l_Folder);
			return l_Folder;
		}

		private static SessionManager NewManager()
		{
			return new SessionManager(new SignalGenerator.SignalGenerator(new WaveFormat(8000, 16, 2), 0));
		}

		// Runs the test on a thread with a window, as the program runs the manager: under Mono, once another thread
		// has shown a window, a WinForms timer ticks only on a thread that has a window handle.
		private static void OnWindowThread(Action Test)
		{
			Exception l_Failure = null;
			System.Threading.Thread l_Window = new System.Threading.Thread(() =>
			{
				using (Form l_Form = new Form())
				{
					IntPtr l_Handle = l_Form.Handle;
					try { Test(); }
					catch (Exception e) { l_Failure = e; }
				}
			});
			l_Window.Start();
			l_Window.Join();
			if (l_Failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(l_Failure).Throw();
		}

		// Runs the message loop (the playlist and fade timers) until the condition holds.
		private static bool PumpUntil(Func<bool> Condition)
		{
			Stopwatch l_Watch = Stopwatch.StartNew();
			while (!Condition() && l_Watch.ElapsedMilliseconds < 5000)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			return Condition();
		}

		// Reaches the generator's own stream-started path without opening the sound device.
		private class DeviceLessGenerator : SignalGenerator.SignalGenerator
		{
			public DeviceLessGenerator() : base(new WaveFormat(8000, 16, 2), 0) { }
			public void Started() { OnSoundStreamStarted(this); }
		}

		[Fact]
		public void SavedSessionLoadsBackIntoTheGenerator()
		{
			SessionManager l_Mgr = NewManager();
			l_Mgr.Add(0);
			l_Mgr.CurrentSession[0].TrackTime = 42.5;
			l_Mgr.CurrentSession[0][1].BF = 750;
			l_Mgr.CurrentSession[1].TrackName = "Second";
			string l_File = Path.Combine(Folder("Sessions"), "SmTest Save.SmrtStm2");
			l_Mgr.SaveAs("Tester", l_File);

			SessionManager l_Loaded = NewManager();
			Assert.True(l_Loaded.Load(l_File));
			Assert.Equal("SmTest Save", l_Loaded.CurrentSession.Session_Name);
			Assert.Equal("Tester", l_Loaded.CurrentSession.Creator_Username);
			Assert.Equal(2, l_Loaded.CurrentSession.Tracks);
			Assert.Equal("Second", l_Loaded.CurrentSession[1].TrackName);
			Assert.Equal(0, l_Loaded.CurrentTrackIndex);
			Assert.Equal(42.5, l_Loaded.SigGen.TrackTime);
			Assert.Equal(750, (double)l_Loaded.SigGen.GeneratorInfo[1].Base_Pattern.Frequency);

			File.Delete(l_File);
			Assert.False(l_Loaded.Load(Path.Combine(Folder("Sessions"), "SmTest missing.SmrtStm2")));

			Session l_Foreign = new Session(2);
			l_Foreign.m_Tracks.Add(new Version(1, 0)); // a type no session file holds
			Assert.Throws<SerializationException>(() => Session.Deserialize(l_Foreign.Serialize()));
		}

		[Fact]
		public void PhaserFileImportsAsATwoTrackSession()
		{
			string l_File = Path.Combine(Folder("Imports"), "SmTest.phs");
			File.WriteAllLines(l_File, new string[] {
				"[Phaser]", "Saved by Phaser", "", "Phaser 3.0.020202", "", "[Playlist]", "Warmup", "Main", "",
				"[Templates]",
				"Warmup->Filename=Warmup.wav", "Warmup->Frequency Left=600", "Warmup->Frequency Right=650",
				"Warmup->(AM) Mod.-Freq. Right=-0.5", "Warmup->(AM) Mod.-Depth Right=50",
				"Warmup->Starting Amplitude=30", "Warmup->Output Level=60",
				"Warmup->Duration of Cycle=30", "Warmup->Number of Cycles=2", "",
				"Main->Filename=Main.wav", "Main->PulseMode=bPulse", "Main->Ton=0", "Main->Toff=0",
				"Main->Duration of Cycle=10", "Main->Number of Cycles=1", "[EOF]" });
			SessionManager l_Mgr = NewManager();

			// under a culture with a decimal comma: the file's numbers keep their decimal point
			CultureInfo l_Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try { Assert.True(l_Mgr.ImportPhaser(l_File)); }
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = l_Culture; }
			File.Delete(l_File);
			Session l_Session = l_Mgr.CurrentSession;
			Assert.Equal(2, l_Session.Tracks);
			Assert.Equal("Warmup.wav", l_Session[0].TrackName);
			Assert.Equal("Main.wav", l_Session[1].TrackName);
			Assert.Equal(60, l_Session[0].TrackTime);
			Assert.Equal(650, l_Session[0][1].BF);
			Assert.True(l_Session[0][1].PAM_Act);
			Assert.Equal(0.5, l_Session[0][1].PAM_PS);
			Assert.Equal(0.5, l_Session[0][1].PAM_MF);
			Assert.Equal(0.005, l_Session[0][0].VolC, 9);
			Assert.Equal(0.1, l_Session[1][0].TOn);
			Assert.Equal(-1, l_Session[1][0].BF_Pattern[270], 9);
			Assert.Equal(60, l_Mgr.SigGen.TrackTime);
		}

		[Fact]
		public void PlaylistAddMoveRemove()
		{
			SessionManager l_Mgr = NewManager();
			List<int> l_Changes = new List<int>();
			l_Mgr.OnSessionChanged += (s, i) => l_Changes.Add(i);
			l_Mgr.CurrentSession[0].TrackName = "A";

			l_Mgr.Add(0);
			l_Mgr.CurrentSession[1].TrackName = "B";
			l_Mgr.MoveDown(0);
			Assert.Equal("B", l_Mgr.CurrentSession[0].TrackName);
			Assert.Equal("A", l_Mgr.CurrentTrack.TrackName);
			l_Mgr.MoveUp(1);
			Assert.Equal("A", l_Mgr.CurrentSession[0].TrackName);
			l_Mgr.Remove(0);
			Assert.Equal("B", l_Mgr.CurrentTrack.TrackName);
			l_Mgr.Remove(0);
			Assert.Equal(1, l_Mgr.CurrentSession.Tracks);
			Assert.Equal(new int[] { 1, 1, 0, 0, 0 }, l_Changes.ToArray());
		}

		[Fact]
		public void TimedPlaylistAdvancesAndStopsAtTheEnd()
		{
			OnWindowThread(TimedPlaylist);
		}

		private static void TimedPlaylist()
		{
			DeviceLessGenerator l_Gen = new DeviceLessGenerator();
			SessionManager l_Mgr = new SessionManager(l_Gen);
			l_Mgr.CurrentSession[0].TrackTime = 0.3;
			l_Mgr.Add(0);
			l_Mgr.CurrentSession[1].TrackTime = 0.4;
			l_Mgr.LoadTrack(0);
			List<int> l_Tracks = new List<int>();
			l_Mgr.OnTrackChanged += (s, i) => l_Tracks.Add(i);
			Assert.Equal(0.4, l_Mgr.TimeUntilEnd);
			Assert.Equal(0.7, l_Mgr.TotalTime, 9);

			int l_Ticks = 0;
			l_Mgr.OnTimerTick += (s, t) => l_Ticks++;
			l_Mgr.TrackTimeEnabled = true;
			l_Gen.Started();
			// Time that passes before the message loop runs is not taken off the track.
			System.Threading.Thread.Sleep(400);
			Assert.True(PumpUntil(() => l_Ticks > 0));
			Assert.Empty(l_Tracks);
			Assert.True(PumpUntil(() => l_Tracks.Count > 0));
			Assert.Equal(1, l_Mgr.CurrentTrackIndex);
			Assert.Equal(0.4, l_Gen.TrackTime);
			Assert.True(PumpUntil(() => !l_Gen.IsStreaming));
			Assert.Equal(new int[] { 1 }, l_Tracks.ToArray());
			Assert.Equal(0, l_Mgr.TimeLeft);
		}
	}
}
