using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>
	/// One copy of the program as Main builds it: MainApp and its main window, on a UI thread of its own that runs
	/// the window's message loop (Application.Run). A copy is hidden at the end, never closed: closing a main window
	/// exits the message loops of the whole process (Application.Exit), which would close the other copies too.
	/// </summary>
	public class Program : IDisposable
	{
		public MainApp App;
		public MainForm Main;

		/// <summary>Starts a copy, with a session file as its argument when File is given.</summary>
		public Program(string File = null)
		{
			ManualResetEvent loaded = new ManualResetEvent(false);
			Exception failed = null;
			Thread ui = new Thread(() =>
			{
				try
				{
					App = File == null ? new MainApp() : new MainApp(File);
					Main = Field<MainForm>(App, "m_MainForm");
					// after MainApp's own Load, which opens Manual Control and Session Manager, and once the loop runs:
					// under Mono, Load comes while the handle is made, before the window knows its thread, and until
					// then Invoke runs on the caller's thread
					Main.Load += (s, e) => Main.BeginInvoke((Action)(() => loaded.Set()));
				}
				catch (Exception e)
				{
					failed = e;
					loaded.Set();
					return;
				}
				Application.Run(Main);
			});
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Assert.True(loaded.WaitOne(60000), "the main window did not open");
			if (failed != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failed).Throw();
		}

		/// <summary>Runs f on the copy's UI thread.</summary>
		public T UI<T>(Func<T> f)
		{
			return (T)Main.Invoke(f);
		}

		public void UI(Action f)
		{
			Main.Invoke(f);
		}

		/// <summary>Waits until Condition holds (read on the test's thread; accessors run their reads through UI).</summary>
		public static void Until(Func<bool> Condition, int Seconds = 20)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!Condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < Seconds, "timed out");
				Thread.Sleep(50);
			}
		}

		/// <summary>Clicks the main window's menu item that raises Option. Posted: a dialog it opens does not block.</summary>
		public void Menu(MainForm.MenuOptions Option)
		{
			Main.BeginInvoke((Action)delegate
			{
				Item(Option).PerformClick();
			});
		}

		/// <summary>The main window's menu item that raises Option (UI thread).</summary>
		public ToolStripMenuItem Item(MainForm.MenuOptions Option)
		{
			return Main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
				.Single(i => Equals(i.Tag, Option));
		}

		/// <summary>The first open window of type T inside the main window, or null.</summary>
		public T Window<T>() where T : Form
		{
			return UI(() => Main.MdiChildren.OfType<T>().FirstOrDefault());
		}

		/// <summary>Open dialogs and message boxes with this caption, whichever thread shows them.</summary>
		public static List<Form> Dialogs(string Caption)
		{
			lock (Application.OpenForms)
				return Application.OpenForms.Cast<Form>().Where(f => f.Text == Caption && f.Modal).ToList();
		}

		/// <summary>Waits for the dialog with this caption and closes it with Result, as its button does.</summary>
		public static void Answer(string Caption, DialogResult Result)
		{
			Form dialog = null;
			Until(() => (dialog = Dialogs(Caption).FirstOrDefault()) != null);
			dialog.BeginInvoke((Action)delegate { dialog.DialogResult = Result; });
			Until(() => !Dialogs(Caption).Contains(dialog));
		}

		public static T Field<T>(object Owner, string Name)
		{
			return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
		}

		public static object Call(object Owner, string Name, params object[] Args)
		{
			return Owner.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Owner, Args);
		}

		/// <summary>Stops the sound, disconnects through the menu and hides the window.</summary>
		public virtual void Dispose()
		{
			UI(() =>
			{
				if (App.SigGen.IsStreaming)
					App.SigGen.StopSoundStream();
				if (Item(MainForm.MenuOptions.Disconnect).Enabled)
					Item(MainForm.MenuOptions.Disconnect).PerformClick();
			});
			Until(() => UI(() => !App.SigGen.IsStreaming && !App.NetSup.LoggedIn && !Main.MdiChildren.Any(f => f.GetType().Namespace == "SolvoTra.Network.Forms")));
			UI(() => Main.Hide());
		}
	}
}
