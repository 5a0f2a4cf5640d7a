using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolvoTra.DisplayControls;
using SolvoTra.Forms;
using SolvoTra.Protocol;
using SolvoTra.Settings;
using SolvoTra.SignalGenerator;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>The program's own jobs, each through MainApp and its main window as a user does them.</summary>
	public class MainAppTests
	{
		static T Field<T>(object Owner, string Name)
		{
			return Program.Field<T>(Owner, Name);
		}

		static ListView Playlist(Program p)
		{
			return Field<ListView>(p.Window<SessionManagerForm>(), "PlaylistListView");
		}

		static void Click(Program p, string Name)
		{
			p.UI(() => Field<Button>(p.Window<SessionManagerForm>(), Name).PerformClick());
		}

		[Fact]
		public void StartShowsManualControlAndSessionManagerInsideTheMainWindow()
		{
			using (Program p = new Program())
			{
				Assert.True(p.UI(() => p.Window<ManualControlForm>()?.Visible == true && p.Window<SessionManagerForm>()?.Visible == true));
			}
		}

		// Started with a session file (Explorer's "open with"), the program loads it and plays it as a timed playlist.
		[Fact]
		public void StartedWithASessionFileItLoadsAndPlaysIt()
		{
			Session session = new Session(2);
			session[0].TrackName = "From the file";
			session[0][0].BF = 750;
			string file = Path.Combine(Path.GetTempPath(), "MainAppTests " + Guid.NewGuid().ToString("N") + ".SmrtStm2");
			File.WriteAllBytes(file, session.Serialize());
			try
			{
				using (Program p = new Program(file))
				{
					Assert.True(p.UI(() => p.App.SigGen.IsStreaming && Field<CheckBox>(p.Window<SessionManagerForm>(), "PlaylistEnablecheckBox").Checked));
					Assert.Equal("From the file", p.UI(() => Playlist(p).Items[0].Text));
					Assert.Equal(750, p.UI(() => (double)p.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void DebugWindowShowsDebugOutput()
		{
			using (Program p = new Program())
			{
				DebugForm debug = null;
				p.Menu(MainForm.MenuOptions.Debug);
				Program.Until(() => (debug = p.Window<DebugForm>()) != null);
				try
				{
					Trace.WriteLine("MainAppTests debug line");
					Assert.Contains("MainAppTests debug line", p.UI(() => Field<RichTextBox>(debug, "DebugBox").Text));
				}
				finally
				{
					p.UI(() => debug.Close());
				}
			}
		}

		// Trace written on another thread (as the sound and socket threads do) while the window's thread writes too.
		[Fact]
		public void DebugWindowTakesTraceFromTwoThreadsAtOnce()
		{
			using (Program p = new Program())
			{
				DebugForm debug = null;
				p.Menu(MainForm.MenuOptions.Debug);
				Program.Until(() => (debug = p.Window<DebugForm>()) != null);
				Action write = () => { for (int i = 0; i < 200; i++) Trace.WriteLine("MainAppTests line " + i); };
				System.Threading.Thread other = new System.Threading.Thread(() => write());
				other.Start();
				IAsyncResult ui = p.Post(write);
				Assert.True(other.Join(20000) && ui.AsyncWaitHandle.WaitOne(20000), "the writers hang");
				Assert.Equal(400, p.UI(() => Field<RichTextBox>(debug, "DebugBox").Lines.Count(l => l.StartsWith("MainAppTests line "))));
				p.UI(() => debug.Close());
			}
		}

		// OK writes SolvoTra.settings beside the program, and the next start plays at the sample rate chosen.
		[Fact]
		public void SettingsOkWritesTheSettingsFileThatTheNextStartReads()
		{
			string file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Configuration.FileName);
			byte[] saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
			try
			{
				int rate;
				using (Program p = new Program())
				{
					rate = p.App.SigGen.SamplesPerSecond == 22050 ? 48000 : 22050;
					p.Menu(MainForm.MenuOptions.Settings);
					Form settings = null;
					Program.Until(() => (settings = Program.Dialogs("Settings").FirstOrDefault()) != null);
					settings.Invoke((Action)delegate
					{
						Field<ComboBox>(settings, "SampleRateComboBox").SelectedItem = rate;
						Field<Button>(settings, "OkBtn").PerformClick();
					});
					Program.Until(() => !Program.Dialogs("Settings").Any());
				}
				using (Program next = new Program())
					Assert.Equal(rate, next.App.SigGen.SamplesPerSecond);
			}
			finally
			{
				if (saved == null)
					File.Delete(file);
				else
					File.WriteAllBytes(file, saved);
			}
		}

		[Fact]
		public void AboutShowsTheVersion()
		{
			using (Program p = new Program())
			{
				p.Menu(MainForm.MenuOptions.About);
				Form about = null;
				Program.Until(() => (about = Program.Dialogs("About SolvoTra").FirstOrDefault()) != null);
				string text = (string)about.Invoke((Func<string>)(() => string.Join(" ", about.Controls.Cast<Control>().Select(c => c.Text))));
				Program.Answer("About SolvoTra", DialogResult.OK);
				Assert.Contains("Version " + Versions.CurrentVersion, text);
			}
		}

		// Session > Exit closes the main window: MainApp is disposed, so the sound device is no longer fed. Closing a
		// main window ends every message loop of its application domain, so this copy runs in a domain of its own.
		[Fact]
		public void ExitStopsTheSoundAndDisposesTheProgram()
		{
			AppDomain domain = Program.Domain("exit");
			try
			{
				domain.DoCallBack(Exit);
				Assert.Null(domain.GetData("failed"));
				Assert.True((bool)domain.GetData("closed"));
				Assert.True((long)domain.GetData("played before") > 0);
				Assert.Equal(0L, (long)domain.GetData("played after"));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		static void Exit()
		{
			string played = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("WINMM_STUB_OUT", played);
			try
			{
				Program p = new Program();
				p.Menu(MainForm.MenuOptions.StartStream);
				Func<long> length = () => new FileInfo(played).Length;
				Program.Until(() => length() > 0);
				long start = length();
				System.Threading.Thread.Sleep(1000);
				AppDomain.CurrentDomain.SetData("played before", length() - start);
				ToolStripMenuItem session = (ToolStripMenuItem)p.UI(() => p.Main.MainMenuStrip.Items[0]);
				p.Main.BeginInvoke((Action)delegate { session.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "E&xit").PerformClick(); });
				Program.Until(() => p.Main.IsDisposed);
				AppDomain.CurrentDomain.SetData("closed", true);
				// What the device held when it was closed has played by now.
				System.Threading.Thread.Sleep(500);
				start = length();
				System.Threading.Thread.Sleep(1000);
				AppDomain.CurrentDomain.SetData("played after", length() - start);
			}
			catch (Exception e)
			{
				AppDomain.CurrentDomain.SetData("failed", e.ToString());
			}
			finally
			{
				Environment.SetEnvironmentVariable("WINMM_STUB_OUT", null);
				File.Delete(played);
			}
		}

		// While playing, Manual Control's display of an active slow modulation shows where the modulation is.
		[Fact]
		public void IndicatorsMoveWhilePlaying()
		{
			using (Program p = new Program())
			{
				ManualControlForm manual = p.Window<ManualControlForm>();
				SoundPatternDisplay display = Field<SoundPatternDisplay>(manual, "Left_Primary_Amplitude_Modulation_Display");
				p.UI(() =>
				{
					Field<CheckBox>(manual, "Left_PAM_Active_CB").Checked = true;
					Field<NumericUpDown>(Field<SignalValueDisplay>(manual, "Left_PAM_MF_UD"), "m_Editor").Value = 1;
				});
				p.Menu(MainForm.MenuOptions.StartStream);
				HashSet<double> shown = new HashSet<double>();
				Program.Until(() => shown.Add(p.UI(() => display.Indicator)) && shown.Count > 3);
			}
		}

		[Fact]
		public void NewSessionReplacesThePlaylistWithOneTrack()
		{
			using (Program p = new Program())
			{
				Click(p, "AddTrackBTN");
				Assert.Equal(2, p.UI(() => Playlist(p).Items.Count));
				p.Menu(MainForm.MenuOptions.NewSession);
				Program.Until(() => p.UI(() => Playlist(p).Items.Count == 1 && p.App.SessionMgr.CurrentSession.Tracks == 1));
			}
		}

		// The Track Time box sets the track's time and restarts its countdown.
		[Fact]
		public void TrackTimeBoxSetsTheTimeLeft()
		{
			using (Program p = new Program())
			{
				p.UI(() => Field<ValidNumericUpDown>(p.Window<SessionManagerForm>(), "TrackTimeUD").Value = 42);
				Assert.Equal(42, p.UI(() => p.App.SigGen.TrackTime));
				Assert.Equal(42, p.UI(() => p.App.SessionMgr.TimeLeft));
			}
		}

		// A value set in Manual Control goes into the track only through "Commit changes in track".
		[Fact]
		public void CommitPutsManualControlChangesIntoTheTrack()
		{
			using (Program p = new Program())
			{
				ManualControlForm manual = p.Window<ManualControlForm>();
				p.UI(() => Field<NumericUpDown>(Field<SignalValueDisplay>(manual, "Left_Base_Frequency_UD"), "m_Editor").Value = 750);
				Assert.Equal(600, p.UI(() => p.App.SessionMgr.CurrentTrack[0].BF));
				Click(p, "UpdateTrackBTN");
				Assert.Equal(750, p.UI(() => p.App.SessionMgr.CurrentTrack[0].BF));
			}
		}

		[Fact]
		public void ChoosingATrackInThePlaylistLoadsIt()
		{
			using (Program p = new Program())
			{
				Session session = new Session(2);
				session.AddTrack(0, 1);
				session[1][0].BF = 750;
				p.UI(() => p.App.SessionMgr.Load(session));
				p.UI(() => Playlist(p).Items[1].Selected = true);
				Assert.Equal(1, p.UI(() => p.App.SessionMgr.CurrentTrackIndex));
				Assert.Equal(750, p.UI(() => (double)p.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency));
			}
		}

		// The playlist's label edit renames the track.
		[Fact]
		public void LabelEditRenamesTheTrack()
		{
			using (Program p = new Program())
			{
				p.UI(() => Program.Call(Playlist(p), "OnAfterLabelEdit", new LabelEditEventArgs(0, "Renamed")));
				Assert.Equal("Renamed", p.UI(() => p.App.SessionMgr.CurrentTrack.TrackName));
			}
		}

		// A cancelled edit (no label) keeps the track's name.
		[Fact]
		public void ACancelledLabelEditKeepsTheName()
		{
			using (Program p = new Program())
			{
				string name = p.UI(() => p.App.SessionMgr.CurrentTrack.TrackName);
				p.UI(() => Program.Call(Playlist(p), "OnAfterLabelEdit", new LabelEditEventArgs(0)));
				Assert.Equal(name, p.UI(() => p.App.SessionMgr.CurrentTrack.TrackName));
			}
		}

		// With the playlist enabled, +10 adds ten seconds to the time left in the track.
		[Fact]
		public void PlusTenAddsTenSecondsToTheTimedPlaylist()
		{
			using (Program p = new Program())
			{
				double left = p.UI(() => p.App.SessionMgr.TimeLeft);
				p.UI(() => Field<CheckBox>(p.Window<SessionManagerForm>(), "PlaylistEnablecheckBox").Checked = true);
				Click(p, "PlusTenBTN");
				Assert.Equal(left + 10, p.UI(() => p.App.SessionMgr.TimeLeft));
				Assert.Equal(TimeSpan.FromSeconds(left + 10).ToString(), p.UI(() => Field<Label>(p.Window<SessionManagerForm>(), "TimeLeftLabel").Text));
			}
		}

		// Clicking a pattern display, then a shape in its menu, gives the generator that shape; no track takes it
		// before Commit, not even the one the playing track was copied from.
		[Fact]
		public void PatternMenuGivesTheGeneratorItsShapeAndNoTrack()
		{
			using (Program p = new Program())
			{
				Click(p, "AddTrackBTN");
				Assert.Equal(1, p.UI(() => p.App.SessionMgr.CurrentTrackIndex));
				SoundPatternDisplay display = Field<SoundPatternDisplay>(p.Window<ManualControlForm>(), "Left_Base_Pattern_Display");
				p.UI(() =>
				{
					Program.Call(display, "OnClick", EventArgs.Empty);
					display.ContextMenu.MenuItems.Cast<MenuItem>().Single(i => i.Text == "Square").PerformClick();
				});
				double[] pattern = p.UI(() => p.App.SigGen.GeneratorInfo[0].Base_Pattern.Pattern);
				// the default sine is at 0.71 there
				Assert.Equal(1, pattern[pattern.Length / 8]);
				Assert.Equal(-1, pattern[pattern.Length * 5 / 8]);
				Assert.Equal(Math.Sin(Math.PI / 4), p.UI(() => p.App.SessionMgr.CurrentSession[0][0].BF_Pattern[pattern.Length / 8]), 9);
				Assert.Equal(Math.Sin(Math.PI / 4), p.UI(() => p.App.SessionMgr.CurrentSession[1][0].BF_Pattern[pattern.Length / 8]), 9);
			}
		}

		// Session Manager closed and opened again from the Window menu shows the playing track, which plays on as it was.
		[Fact]
		public void AReopenedSessionManagerKeepsThePlayingTrack()
		{
			using (Program p = new Program())
			{
				Session session = new Session(2);
				session.AddTrack(0, 1);
				session[1][0].BF = 750;
				session[1].TrackTime = 60;
				p.UI(() => p.App.SessionMgr.Load(session));
				p.UI(() => Playlist(p).Items[1].Selected = true);
				p.Menu(MainForm.MenuOptions.StartStream);
				p.UI(() =>
				{
					p.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency.Value = 800;
					p.App.SessionMgr.TimeLeft = 30;
					p.Window<SessionManagerForm>().Close();
				});
				p.Menu(MainForm.MenuOptions.SessionManager);
				Program.Until(() => p.Window<SessionManagerForm>() != null);
				Assert.Equal(1, p.UI(() => p.App.SessionMgr.CurrentTrackIndex));
				Assert.Equal(1, p.UI(() => Playlist(p).SelectedItems[0].Index));
				Assert.Equal(800, p.UI(() => (double)p.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency));
				Assert.Equal(60, p.UI(() => Field<ValidNumericUpDown>(p.Window<SessionManagerForm>(), "TrackTimeUD").Value));
				Assert.Equal(30, p.UI(() => p.App.SessionMgr.TimeLeft));
			}
		}
	}
}
