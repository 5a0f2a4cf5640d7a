using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvoTra.DisplayControls;
using SolvoTra.Forms;
using SolvoTra.Network.Forms;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using SolvoTra.Stubs.Server;
using Xunit;

namespace SolvoTra.Tests
{
	[Collection("Online")]
	public class SharedSessionTests
	{
		private readonly OnlineServer m_Online;

		public SharedSessionTests(OnlineServer online)
		{
			m_Online = online;
		}

		/// <summary>ann serves a session that bob has joined.</summary>
		private static void Joined(OnlineProgram ann, OnlineProgram bob, string session)
		{
			ann.Do((p, name) => p.Mod.CreateSession(0, name, ""), session);
			Program.Until(() => ann.Session != null && bob.Sessions.Any(s => s.StartsWith(session + " ")));
			bob.Do((p, id) => p.Mod.Join(0, id, null), ann.ActiveSession);
			Program.Until(() => bob.Session != null && ann.Users.Count == 2);
		}

		[Fact]
		public void SessionsAreListedCreatedWithAPasswordAndJoinedAndAWrongPasswordIsRefused()
		{
			using (OnlineProgram ann = OnlineProgram.LoggedIn(m_Online, "sann"))
			using (OnlineProgram bob = OnlineProgram.LoggedIn(m_Online, "sbob"))
			{
				ann.Do(p => p.Mod.CreateSession(0, "locked", "key"));
				Program.Until(() => ann.Session != null && bob.Sessions.Contains("locked - (1) - Served by sann"));
				long id = ann.ActiveSession;
				Assert.True(ann.Serving);
				Assert.True(bob.Run((p, i) => p.Mod.GetSharedSessionData(i).PasswordNeeded, id));

				bob.Do((p, i) => p.Mod.Join(0, i, "nokey"), id);
				bob.Reply("Shared Session Module", DialogResult.OK);
				bob.Do((p, i) => p.Mod.Join(0, i, "key"), id);
				Program.Until(() => bob.Session != null && ann.Users.Contains("sbob(0)[]") && ann.Sessions.Contains("locked - (2) - Served by sann"));
				Assert.False(bob.Serving);
				Assert.Equal(new[] { "sann(0)[]", "sbob(0)[]" }, bob.Users);
				Assert.Equal("Session - locked", bob.Run(p => p.Session.Text));
			}
		}

		[Fact]
		public void AnOpenSessionIsJoinedFromTheListAndAnAISessionDrivesItsCreator()
		{
			using (OnlineProgram cat = OnlineProgram.LoggedIn(m_Online, "scat"))
			using (OnlineProgram dan = OnlineProgram.LoggedIn(m_Online, "sdan"))
			{
				cat.Do(p => p.Mod.CreateSession(0, "open", ""));
				Program.Until(() => cat.Session != null && dan.Sessions.Contains("open - (1) - Served by scat"));
				// a double-click on the session in the network window
				dan.Do((p, id) => Program.Call(p.Network, "SessionSelected", p.Mod.GetSharedSessionData(id)), cat.ActiveSession);
				Program.Until(() => dan.Session != null && cat.Users.Count == 2);
			}
			SharedSessionsModule module = m_Online.Server.Modules.OfType<SharedSessionsModule>().Single();
			module.AIInterval = 200;
			using (OnlineProgram eve = OnlineProgram.LoggedIn(m_Online, "seve"))
			{
				eve.Do(p => p.Mod.CreateAISession(0, "robot", ""));
				Program.Until(() => eve.Session != null && eve.Sessions.Contains("robot - (1) - Served by AI"));
				Assert.False(eve.Serving);
				Assert.Equal("Remote controlled", eve.Run(p => p.App.SessionMgr.CurrentTrack.TrackName));
				Program.Until(() => eve.Run(p => p.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency.Value) != 600);
			}
			module.AIInterval = 3000;
		}

		/// <summary>Each value a generator takes from its controls.</summary>
		private static List<string> Settings(SignalGenerator.SignalGenerator gen)
		{
			List<string> values = new List<string>();
			foreach (GeneratorInformation info in gen.GeneratorInfo)
			{
				foreach (SignalValue v in new[] { info.Base_Pattern.Frequency, info.Volume, info.TState.TOn, info.TState.TOff, info.TState.TAtt, info.TState.TOffset })
					values.Add(v.Value + "/" + v.ChangePerSecond);
				foreach (SoundPattern p in new[] { info.Base_Pattern, info.Frequency_Modulation, info.Primary_Amplitude, info.Secondary_Amplitude })
					values.Add(p.Active + " " + p.Depth.Value + "/" + p.Depth.ChangePerSecond + " " + p.Frequency.Value + "/" + p.Frequency.ChangePerSecond
						+ " " + p.PhaseShift + " " + string.Join(",", p.Pattern));
			}
			return values;
		}

		private static IEnumerable<T> All<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T)
					yield return (T)c;
				foreach (T inner in All<T>(c))
					yield return inner;
			}
		}

		[Fact]
		public void TheServingUsersTrackAndEachManualControlChangeDriveTheJoinedGenerator()
		{
			using (OnlineProgram fay = OnlineProgram.LoggedIn(m_Online, "sfay"))
			using (OnlineProgram gus = OnlineProgram.LoggedIn(m_Online, "sgus"))
			{
				Joined(fay, gus, "drive");
				fay.Do(p =>
				{
					p.App.SessionMgr.CurrentTrack[0].BF = 321;
					p.App.SessionMgr.CurrentTrack[1].TOff = 0.7;
					p.App.SessionMgr.LoadTrack(0);
				});
				Program.Until(() => gus.Run(p => p.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency.Value == 321 && p.App.SigGen.GeneratorInfo[1].TState.TOff.Value == 0.7));
				Assert.Equal("Remote controlled", gus.Run(p => p.App.SessionMgr.CurrentTrack.TrackName));
				List<string> loaded = gus.Run(p => Settings(p.App.SigGen));

				// what the user types or clicks into every control of Manual Control
				fay.Do(f =>
				{
					foreach (SignalValueDisplay display in All<SignalValueDisplay>(f.Manual))
					{
						NumericUpDown editor = Program.Field<NumericUpDown>(display, "m_Editor");
						editor.Value = Math.Round(editor.Minimum + (editor.Maximum - editor.Minimum) * 0.3m, editor.DecimalPlaces);
						TrackComponent change;
						if (!Enum.TryParse(display.AssociatedTrackComponent + "_Change", out change))
							continue;
						ToolStripItemCollection modes = Program.Field<ContextMenuStrip>(display, "m_ModeMenu").Items;
						modes[1].PerformClick();
						editor.Value = 0.5m;
						modes[0].PerformClick();
					}
					foreach (CheckBox active in All<CheckBox>(f.Manual).Where(c => c.Name.EndsWith("_Active_CB")))
						active.Checked = !active.Checked;
					foreach (HScrollBar phase in All<HScrollBar>(f.Manual))
						phase.Value = 25;
					foreach (GeneratorInformation info in f.App.SigGen.GeneratorInfo)
						foreach (SoundPattern p in new[] { info.Base_Pattern, info.Frequency_Modulation, info.Primary_Amplitude, info.Secondary_Amplitude })
							p.SetAsSaw();
				});
				Assert.Contains(TrackComponent.TOffset, fay.Run(p => All<SignalValueDisplay>(p.Manual).Select(d => d.AssociatedTrackComponent).ToList()));
				Program.Until(() => gus.Run(p => Settings(p.App.SigGen)).SequenceEqual(fay.Run(p => Settings(p.App.SigGen))));
				List<string> now = gus.Run(p => Settings(p.App.SigGen));
				Assert.All(Enumerable.Range(0, now.Count), i => Assert.NotEqual(loaded[i], now[i]));
			}
		}

		[Fact]
		public void StartAndStopAreRelayedWithTheAskedConfirmationAndTheEmergencyStopStops()
		{
			using (OnlineProgram hal = OnlineProgram.LoggedIn(m_Online, "shal"))
			using (OnlineProgram ivy = OnlineProgram.LoggedIn(m_Online, "sivy", true))
			{
				Joined(hal, ivy, "stream");
				hal.Menu(MainForm.MenuOptions.StartStream);
				ivy.Reply("Requesting approval.", DialogResult.OK);
				Program.Until(() => ivy.Streaming);
				hal.Menu(MainForm.MenuOptions.StopStream);
				Program.Until(() => !ivy.Streaming && !hal.Streaming);

				hal.Menu(MainForm.MenuOptions.StartStream);
				ivy.Reply("Requesting approval.", DialogResult.OK);
				Program.Until(() => ivy.Streaming);
				// the joined user's emergency stop stops its own sound, the serving user's everyone's
				ivy.Do(p => p.Control<Button>("EmergencyStopBtn").PerformClick());
				Program.Until(() => !ivy.Streaming);
				Assert.True(hal.Streaming);
				ivy.Menu(MainForm.MenuOptions.StartStream);
				Program.Until(() => ivy.Streaming);
				hal.Do(p => p.Control<Button>("EmergencyStopBtn").PerformClick());
				Program.Until(() => !ivy.Streaming && !hal.Streaming);
			}
		}

		[Fact]
		public void ChatPrivateMessagesSubjectRatingStatusAndAttributesAreShownOnTheOtherSide()
		{
			using (OnlineProgram jon = OnlineProgram.LoggedIn(m_Online, "sjon"))
			using (OnlineProgram kim = OnlineProgram.LoggedIn(m_Online, "skim"))
			{
				Joined(jon, kim, "talk");
				kim.Do(p => p.Control<TextBox>("MessageTB").Text = "hi all" + Environment.NewLine);
				Program.Until(() => jon.SessionChat.Contains("hi all") && kim.SessionChat.Contains("hi all"));
				// what a double-click on a user sends with the typed text
				jon.Do((p, to) =>
				{
					ChatMessage pm = new ChatMessage(null, to);
					pm.AddPart(new ChatMessagePart("just you", Color.Black));
					p.Mod.SendMessage(0, p.Mod.ActiveSession, pm);
				}, kim.Run(p => p.App.NetSup.Me));
				Program.Until(() => kim.SessionChat.Contains("just you") && jon.SessionChat.Contains("just you"));
				// the subject the serving user typed after a double-click on it
				jon.Do(p => Program.Call(p.Session, "Subject", "slow waves"));
				Program.Until(() => kim.Run(p => p.Control<TextBox>("SubjectTB").Text) == "slow waves");

				kim.Do(p =>
				{
					p.Control<TrackBar>("RateTB").Value = 7;
					p.Control<Button>("RateTrackBtn").PerformClick();
					TrackBar status = p.Control<TrackBar>("StatusTrackBar");
					status.Value = 42;
					Program.Call(p.Session, "StatusTrackBar_MouseUp", status, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					p.Control<CheckBox>("EdgingCB").Checked = true;
					p.Control<CheckBox>("WiredCB").Checked = true;
					p.Control<CheckBox>("CamCB").Checked = true;
					p.Control<RadioButton>("StereoStimRB").Checked = true;
				});
				Program.Until(() => jon.SessionChat.Contains("skim rated the track 7") && jon.Users.Contains("skim(42)[Edging, On Cam, StereoStim, Wired]"));
				kim.Do(p => p.Control<Button>("PeakedBtn").PerformClick());
				Program.Until(() => jon.Users.Contains("skim(42)[On Cam, Peaked, StereoStim, Wired]"));
			}
		}

		[Fact]
		public void ControlsAreTakenAndHandedOverAndAUserIsKicked()
		{
			using (OnlineProgram lou = OnlineProgram.LoggedIn(m_Online, "slou"))
			using (OnlineProgram max = OnlineProgram.LoggedIn(m_Online, "smax"))
			{
				Joined(lou, max, "controls");
				Assert.True(max.Run(p => Program.Field<bool>(p.Manual, "m_ControlsLocked")));
				max.UserMenu("smax", "OnTakeControls_Click");
				Program.Until(() => max.Serving && !lou.Serving && lou.Sessions.Contains("controls - (2) - Served by smax"));
				Assert.False(max.Run(p => Program.Field<bool>(p.Manual, "m_ControlsLocked")));
				max.UserMenu("slou", "OnHandOverControls_Click");
				Program.Until(() => lou.Serving && !max.Serving && max.Sessions.Contains("controls - (2) - Served by slou"));
				lou.UserMenu("smax", "OnKick_Click");
				Program.Until(() => max.Session == null && !max.InSession && lou.Users.Count == 1);
			}
		}

		[Fact]
		public void ClosingTheSessionWindowLeavesAndDisconnectingClosesIt()
		{
			using (OnlineProgram ned = OnlineProgram.LoggedIn(m_Online, "sned"))
			using (OnlineProgram oda = OnlineProgram.LoggedIn(m_Online, "soda"))
			using (OnlineProgram pia = OnlineProgram.LoggedIn(m_Online, "spia"))
			{
				Joined(ned, oda, "leave");
				pia.Do((p, id) => p.Mod.Join(0, id, null), ned.ActiveSession);
				Program.Until(() => pia.Session != null && ned.Users.Count == 3);
				oda.Do(p => p.Session.Close());
				Program.Until(() => !oda.InSession && ned.Users.Count == 2 && pia.Users.Count == 2);
				// the closed window no longer hangs on the manager's events
				Assert.Null(oda.Run(p => Program.Field<Delegate>(p.Mod, "OnAnotherUserStateChanged")));
				// a kick of the user who has left, told after the part
				m_Online.Tell("sned", SharedSessions.ModuleID, SharedSessions.UserMessages.AnotherUserKicked, ned.ActiveSession, m_Online.OnlineUserID("soda"));
				pia.Dispose();
				Program.Until(() => ned.Users.Count == 1);
				ned.Do(p => p.Session.Close());
				Program.Until(() => !oda.Sessions.Any(s => s.StartsWith("leave ")));
			}
		}
	}
}
