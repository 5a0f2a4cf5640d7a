using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvoTra.Forms;
using SolvoTra.SignalGenerator;
using Xunit;

namespace SolvoTra.Tests
{
	// MainApp's windows end the program's message loops when closed, so these run alone.
	[CollectionDefinition("MainApp", DisableParallelization = true)]
	public class MainAppCollection { }

	[Collection("MainApp")]
	public class MainAppTests
	{
		static object Private(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		static void Call(object owner, string name, params object[] args)
		{
			owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}

		// Builds the program as Main does and shows its main window, whose Load opens the two
		// standing windows.
		static MainForm Start(out MainApp app)
		{
			app = new MainApp();
			MainForm form = (MainForm)Private(app, "m_MainForm");
			form.Show();
			Application.DoEvents();
			return form;
		}

		[Fact]
		public void StartShowsManualControlAndSessionManagerInsideTheMainWindow()
		{
			MainApp app;
			MainForm form = Start(out app);
			try
			{
				Assert.True(form.IsMdiContainer);
				Assert.Contains(form.MdiChildren, f => f is ManualControlForm && f.Visible);
				Assert.Contains(form.MdiChildren, f => f is SessionManagerForm && f.Visible);
				Assert.NotNull(app.Config);
				Assert.Same(app.SigGen, app.SessionMgr.SigGen);
				Assert.NotNull(app.NetSup);
			}
			finally
			{
				form.Close();
			}
		}

		[Fact]
		public void MainWindowTakesFormsAndStateFromASocketThread()
		{
			MainApp app;
			MainForm form = Start(out app);
			bool check = Control.CheckForIllegalCrossThreadCalls;
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				Form child = new Form();
				Exception thrown = null;
				Thread socket = new Thread(() =>
				{
					try
					{
						form.Connected = true;
						form.SoundStreamActive = true;
						form.AddForm(child);
					}
					catch (Exception e) { thrown = e; }
				});
				socket.Start();
				socket.Join();
				for (int i = 0; i < 50 && !form.MdiChildren.Contains(child); i++)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Assert.Null(thrown);
				Assert.Contains(child, form.MdiChildren);
				Assert.True(child.Visible);
				MenuStrip menu = form.MainMenuStrip;
				ToolStripItem[] items = menu.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).ToArray();
				Assert.False(items.First(i => i.Text == "&Connect").Enabled);
				Assert.True(items.First(i => i.Text == "&Disconnect").Enabled);
				Assert.False(items.First(i => i.Text == "&Start").Enabled);
				Assert.True(items.First(i => i.Text == "S&top").Enabled);
			}
			finally
			{
				Control.CheckForIllegalCrossThreadCalls = check;
				form.Close();
			}
		}

		[Fact]
		public void RemoteTOffsetReachesTheGeneratorAndACancelledRenameKeepsTheTrackName()
		{
			MainApp app;
			MainForm form = Start(out app);
			try
			{
				// Before the receiver had a TOffset case, this threw and dropped the connection.
				double max = app.SigGen.GeneratorInfo[1].TState.TOffset.Max;
				Call(app, "SessionMod_OnTrackChanged", null, 0UL, 0L, TrackComponent.TOffset, 1, max / 2);
				Assert.Equal(max / 2, app.SigGen.GeneratorInfo[1].TState.TOffset.Value);

				SessionManagerForm smf = form.MdiChildren.OfType<SessionManagerForm>().Single();
				string name = app.SessionMgr.CurrentTrack.TrackName;
				Call(smf, "PlaylistListView_AfterLabelEdit", null, new LabelEditEventArgs(0));
				Assert.NotNull(name);
				Assert.Equal(name, app.SessionMgr.CurrentTrack.TrackName);
			}
			finally
			{
				form.Close();
			}
		}
	}
}
