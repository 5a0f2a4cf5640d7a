using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvoTra.DisplayControls.DisplayControls;
using SolvoTra.Forms;
using SolvoTra.Network.Forms;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using SolvoTra.Stubs.Server;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>
	/// One copy of the program as Main builds it (MainApp and its main window, on the online tests' UI thread),
	/// connected through its Connect menu option with its own user.
	/// </summary>
	public class OnlineProgram : IDisposable
	{
		private readonly OnlineServer m_Online;
		public MainApp App;
		public MainForm Main;

		public OnlineProgram(OnlineServer online, string name, bool confirmStreaming = false)
		{
			m_Online = online;
			online.Server.AddAccount(name, name + "pw", "");
			online.UI(() =>
			{
				App = new MainApp();
				App.Config.Username = name;
				App.Config.Password = name + "pw";
				App.Config.ConfirmOnlineStreaming = confirmStreaming;
				Main = Desktop.Field<MainForm>(App, "m_MainForm");
				Main.Show();
				Menu(MainForm.MenuOptions.Connect);
			});
			online.Until(() => App.NetSup.LoggedIn && Network != null);
		}

		public SharedSessionsManager Mod
		{
			get { return App.NetSup.SessionMod; }
		}

		public static object Call(object owner, string name, params object[] args)
		{
			return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}

		public void Menu(MainForm.MenuOptions option)
		{
			Call(App, "m_MainForm_OnMenuOptionClicked", Main, option);
		}

		/// <summary>The open windows inside the main window (UI thread).</summary>
		public NetSupportForm Network
		{
			get { return Main.MdiChildren.OfType<NetSupportForm>().FirstOrDefault(); }
		}

		public SharedSessionForm Session
		{
			get { return Main.MdiChildren.OfType<SharedSessionForm>().FirstOrDefault(); }
		}

		public ManualControlForm Manual
		{
			get { return Main.MdiChildren.OfType<ManualControlForm>().Single(); }
		}

		/// <summary>The network window's shared sessions, as listed (UI thread).</summary>
		public List<string> Sessions
		{
			get { return Desktop.Field<TreeNode>(Network, "m_SharedSessionsTN").Nodes.Cast<TreeNode>().Select(n => n.Text).ToList(); }
		}

		public T Control<T>(string name)
		{
			return Desktop.Field<T>(Session, name);
		}

		/// <summary>The session window's users, each as "name(state)[attribute, ...]" (UI thread).</summary>
		public List<string> Users
		{
			get
			{
				return Control<TreeView>("UsersTV").Nodes.Cast<TreeNode>()
					.Select(n => n.Text + "[" + string.Join(", ", n.Nodes.Cast<TreeNode>().Select(c => c.Text)) + "]").ToList();
			}
		}

		public string Chat
		{
			get { return Control<RichTextBox>("ChatlogRTB").Text; }
		}

		/// <summary>Selects a user in the session window's list, then clicks a menu item's handler.</summary>
		public void UserMenu(string user, string handler)
		{
			TreeView users = Control<TreeView>("UsersTV");
			users.SelectedNode = users.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(user + "("));
			Call(Session, handler, null, EventArgs.Empty);
		}

		/// <summary>Open message boxes with this caption, whichever thread shows them.</summary>
		public static List<Form> Boxes(string caption)
		{
			lock (Application.OpenForms)
				return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Text == caption).ToList();
		}

		/// <summary>Disconnects through the menu: the windows close, with no error box on the way.</summary>
		public void Dispose()
		{
			m_Online.UI(() => Menu(MainForm.MenuOptions.Disconnect));
			Func<bool> done = () => !App.NetSup.LoggedIn && Session == null;
			for (int i = 0; i < 300; i++)
			{
				System.Threading.Thread.Sleep(50);
				Assert.Empty(Boxes("Network support"));
				IAsyncResult closed = Main.BeginInvoke(done);
				if (i > 20 && closed.AsyncWaitHandle.WaitOne(1000) && (bool)Main.EndInvoke(closed))
					break;
			}
			Assert.True(m_Online.UI(done));
			m_Online.UI(() => Main.Hide());
		}
	}

	[Collection("Online")]
	public class SharedSessionTests
	{
		private readonly OnlineServer m_Online;

		public SharedSessionTests(OnlineServer online)
		{
			m_Online = online;
		}

		/// <summary>Answers the message box the client shows with this caption.</summary>
		private void Answer(string caption, DialogResult result)
		{
			List<Form> boxes = new List<Form>();
			for (int i = 0; i < 200 && boxes.Count == 0; i++)
			{
				System.Threading.Thread.Sleep(50);
				boxes = OnlineProgram.Boxes(caption);
			}
			Assert.NotEmpty(boxes);
			boxes[0].BeginInvoke((Action)delegate { boxes[0].DialogResult = result; });
			for (int i = 0; i < 200 && OnlineProgram.Boxes(caption).Contains(boxes[0]); i++)
				System.Threading.Thread.Sleep(50);
		}

		/// <summary>ann serves a session that bob has joined.</summary>
		private void Joined(OnlineProgram ann, OnlineProgram bob, string session)
		{
			ann.Mod.CreateSession(0, session, "");
			m_Online.Until(() => ann.Session != null && bob.Sessions.Any(s => s.StartsWith(session + " ")));
			bob.Mod.Join(0, ann.Mod.ActiveSession, null);
			m_Online.Until(() => bob.Session != null && ann.Users.Count == 2);
		}

		[Fact]
		public void SessionsAreListedCreatedWithAPasswordAndJoinedAndAWrongPasswordIsRefused()
		{
			using (OnlineProgram ann = new OnlineProgram(m_Online, "sann"))
			using (OnlineProgram bob = new OnlineProgram(m_Online, "sbob"))
			{
				ann.Mod.CreateSession(0, "locked", "key");
				m_Online.Until(() => ann.Session != null && bob.Sessions.Contains("locked - (1) - Served by sann"));
				long id = ann.Mod.ActiveSession;
				Assert.True(ann.Mod.Serving);
				Assert.True(bob.Mod.GetSharedSessionData(id).PasswordNeeded);

				bob.Mod.Join(0, id, "nokey");
				Answer("Shared Session Module", DialogResult.OK);
				bob.Mod.Join(0, id, "key");
				m_Online.Until(() => bob.Session != null && ann.Users.Contains("sbob(0)[]") && ann.Sessions.Contains("locked - (2) - Served by sann"));
				Assert.False(bob.Mod.Serving);
				Assert.Equal(new[] { "sann(0)[]", "sbob(0)[]" }, m_Online.UI(() => bob.Users));
				Assert.Equal("Session - locked", m_Online.UI(() => bob.Session.Text));
			}
		}

		[Fact]
		public void AnOpenSessionIsJoinedFromTheListAndAnAISessionDrivesItsCreator()
		{
			using (OnlineProgram cat = new OnlineProgram(m_Online, "scat"))
			using (OnlineProgram dan = new OnlineProgram(m_Online, "sdan"))
			{
				cat.Mod.CreateSession(0, "open", "");
				m_Online.Until(() => cat.Session != null && dan.Sessions.Contains("open - (1) - Served by scat"));
				// a double-click on the session in the network window
				m_Online.UI(() => OnlineProgram.Call(dan.Network, "SessionSelected", dan.Mod.GetSharedSessionData(cat.Mod.ActiveSession)));
				m_Online.Until(() => dan.Session != null && cat.Users.Count == 2);
			}
			SharedSessionsModule module = m_Online.Server.Modules.OfType<SharedSessionsModule>().Single();
			module.AIInterval = 200;
			using (OnlineProgram eve = new OnlineProgram(m_Online, "seve"))
			{
				eve.Mod.CreateAISession(0, "robot", "");
				m_Online.Until(() => eve.Session != null && eve.Sessions.Contains("robot - (1) - Served by AI"));
				Assert.False(eve.Mod.Serving);
				Assert.Equal("Remote controlled", eve.App.SessionMgr.CurrentTrack.TrackName);
				m_Online.Until(() => eve.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency.Value != 600);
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
			using (OnlineProgram fay = new OnlineProgram(m_Online, "sfay"))
			using (OnlineProgram gus = new OnlineProgram(m_Online, "sgus"))
			{
				Joined(fay, gus, "drive");
				m_Online.UI(() =>
				{
					fay.App.SessionMgr.CurrentTrack[0].BF = 321;
					fay.App.SessionMgr.CurrentTrack[1].TOff = 0.7;
					fay.App.SessionMgr.LoadTrack(0);
				});
				m_Online.Until(() => gus.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency.Value == 321 && gus.App.SigGen.GeneratorInfo[1].TState.TOff.Value == 0.7);
				Assert.Equal("Remote controlled", gus.App.SessionMgr.CurrentTrack.TrackName);
				List<string> loaded = Settings(gus.App.SigGen);

				// what the user types or clicks into every control of Manual Control
				m_Online.UI(() =>
				{
					foreach (SignalValueDisplay display in All<SignalValueDisplay>(fay.Manual))
					{
						NumericUpDown editor = Desktop.Field<NumericUpDown>(display, "m_Editor");
						editor.Value = Math.Round(editor.Minimum + (editor.Maximum - editor.Minimum) * 0.3m, editor.DecimalPlaces);
						TrackComponent change;
						if (!Enum.TryParse(display.AssociatedTrackComponent + "_Change", out change))
							continue;
						ToolStripItemCollection modes = Desktop.Field<ContextMenuStrip>(display, "m_ModeMenu").Items;
						modes[1].PerformClick();
						editor.Value = 0.5m;
						modes[0].PerformClick();
					}
					foreach (CheckBox active in All<CheckBox>(fay.Manual).Where(c => c.Name.EndsWith("_Active_CB")))
						active.Checked = !active.Checked;
					foreach (HScrollBar phase in All<HScrollBar>(fay.Manual))
						phase.Value = 25;
					foreach (GeneratorInformation info in fay.App.SigGen.GeneratorInfo)
						foreach (SoundPattern p in new[] { info.Base_Pattern, info.Frequency_Modulation, info.Primary_Amplitude, info.Secondary_Amplitude })
							p.SetAsSaw();
				});
				Assert.Contains(TrackComponent.TOffset, m_Online.UI(() => All<SignalValueDisplay>(fay.Manual).Select(d => d.AssociatedTrackComponent).ToList()));
				m_Online.Until(() => Settings(gus.App.SigGen).SequenceEqual(Settings(fay.App.SigGen)));
				List<string> now = Settings(gus.App.SigGen);
				Assert.All(Enumerable.Range(0, now.Count), i => Assert.NotEqual(loaded[i], now[i]));
			}
		}

		[Fact]
		public void StartAndStopAreRelayedWithTheAskedConfirmationAndTheEmergencyStopStops()
		{
			using (OnlineProgram hal = new OnlineProgram(m_Online, "shal"))
			using (OnlineProgram ivy = new OnlineProgram(m_Online, "sivy", true))
			{
				Joined(hal, ivy, "stream");
				m_Online.UI(() => hal.Menu(MainForm.MenuOptions.StartStream));
				Answer("Requesting approval.", DialogResult.OK);
				m_Online.Until(() => ivy.App.SigGen.IsStreaming);
				m_Online.UI(() => hal.Menu(MainForm.MenuOptions.StopStream));
				m_Online.Until(() => !ivy.App.SigGen.IsStreaming && !hal.App.SigGen.IsStreaming);

				m_Online.UI(() => hal.Menu(MainForm.MenuOptions.StartStream));
				Answer("Requesting approval.", DialogResult.OK);
				m_Online.Until(() => ivy.App.SigGen.IsStreaming);
				// the joined user's emergency stop stops its own sound, the serving user's everyone's
				m_Online.UI(() => ivy.Control<Button>("EmergencyStopBtn").PerformClick());
				m_Online.Until(() => !ivy.App.SigGen.IsStreaming);
				Assert.True(hal.App.SigGen.IsStreaming);
				m_Online.UI(() => ivy.Menu(MainForm.MenuOptions.StartStream));
				m_Online.Until(() => ivy.App.SigGen.IsStreaming);
				m_Online.UI(() => hal.Control<Button>("EmergencyStopBtn").PerformClick());
				m_Online.Until(() => !ivy.App.SigGen.IsStreaming && !hal.App.SigGen.IsStreaming);
			}
		}

		[Fact]
		public void ChatPrivateMessagesSubjectRatingStatusAndAttributesAreShownOnTheOtherSide()
		{
			using (OnlineProgram jon = new OnlineProgram(m_Online, "sjon"))
			using (OnlineProgram kim = new OnlineProgram(m_Online, "skim"))
			{
				Joined(jon, kim, "talk");
				m_Online.UI(() => kim.Control<TextBox>("MessageTB").Text = "hi all" + Environment.NewLine);
				m_Online.Until(() => jon.Chat.Contains("hi all") && kim.Chat.Contains("hi all"));
				// what a double-click on a user sends with the typed text
				ChatMessage pm = new ChatMessage(null, kim.App.NetSup.Me);
				pm.AddPart(new ChatMessagePart("just you", Color.Black));
				jon.Mod.SendMessage(0, jon.Mod.ActiveSession, pm);
				m_Online.Until(() => kim.Chat.Contains("just you") && jon.Chat.Contains("just you"));
				// the subject the serving user typed after a double-click on it
				m_Online.UI(() => OnlineProgram.Call(jon.Session, "Subject", "slow waves"));
				m_Online.Until(() => kim.Control<TextBox>("SubjectTB").Text == "slow waves");

				m_Online.UI(() =>
				{
					kim.Control<TrackBar>("RateTB").Value = 7;
					kim.Control<Button>("RateTrackBtn").PerformClick();
					TrackBar status = kim.Control<TrackBar>("StatusTrackBar");
					status.Value = 42;
					OnlineProgram.Call(kim.Session, "StatusTrackBar_MouseUp", status, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					kim.Control<CheckBox>("EdgingCB").Checked = true;
					kim.Control<CheckBox>("WiredCB").Checked = true;
					kim.Control<CheckBox>("CamCB").Checked = true;
					kim.Control<RadioButton>("StereoStimRB").Checked = true;
				});
				m_Online.Until(() => jon.Chat.Contains("skim rated the track 7") && jon.Users.Contains("skim(42)[Edging, On Cam, StereoStim, Wired]"));
				m_Online.UI(() => kim.Control<Button>("PeakedBtn").PerformClick());
				m_Online.Until(() => jon.Users.Contains("skim(42)[On Cam, Peaked, StereoStim, Wired]"));
			}
		}

		[Fact]
		public void ControlsAreTakenAndHandedOverAndAUserIsKicked()
		{
			using (OnlineProgram lou = new OnlineProgram(m_Online, "slou"))
			using (OnlineProgram max = new OnlineProgram(m_Online, "smax"))
			{
				Joined(lou, max, "controls");
				Assert.True(m_Online.UI(() => Desktop.Field<bool>(max.Manual, "m_ControlsLocked")));
				m_Online.UI(() => max.UserMenu("smax", "OnTakeControls_Click"));
				m_Online.Until(() => max.Mod.Serving && !lou.Mod.Serving && lou.Sessions.Contains("controls - (2) - Served by smax"));
				Assert.False(m_Online.UI(() => Desktop.Field<bool>(max.Manual, "m_ControlsLocked")));
				m_Online.UI(() => max.UserMenu("slou", "Onhandoverthecontrols_Click"));
				m_Online.Until(() => lou.Mod.Serving && !max.Mod.Serving && max.Sessions.Contains("controls - (2) - Served by slou"));
				m_Online.UI(() => lou.UserMenu("smax", "OnKick_Click"));
				m_Online.Until(() => max.Session == null && !max.Mod.InSession && lou.Users.Count == 1);
			}
		}

		[Fact]
		public void ClosingTheSessionWindowLeavesAndDisconnectingClosesIt()
		{
			using (OnlineProgram ned = new OnlineProgram(m_Online, "sned"))
			using (OnlineProgram oda = new OnlineProgram(m_Online, "soda"))
			using (OnlineProgram pia = new OnlineProgram(m_Online, "spia"))
			{
				Joined(ned, oda, "leave");
				pia.Mod.Join(0, ned.Mod.ActiveSession, null);
				m_Online.Until(() => pia.Session != null && ned.Users.Count == 3);
				m_Online.UI(() => oda.Session.Close());
				m_Online.Until(() => !oda.Mod.InSession && ned.Users.Count == 2 && pia.Users.Count == 2);
				pia.Dispose();
				m_Online.Until(() => ned.Users.Count == 1);
				m_Online.UI(() => ned.Session.Close());
				m_Online.Until(() => !oda.Sessions.Any(s => s.StartsWith("leave ")));
			}
		}
	}
}
