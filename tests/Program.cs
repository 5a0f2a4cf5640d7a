using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SolvoTra.Tests
{
	/// <summary>
	/// One copy of the program as Main builds it: MainApp and its main window, on a UI thread of its own that runs
	/// the window's message loop (Application.Run). A copy is alone in its application domain, as the program is alone
	/// in its process: closing its main window ends the message loops of its whole domain (Application.Exit), and
	/// Mono's WinForms keeps one X connection, one synchronization context and one list of open windows a domain.
	/// A test of one copy makes it in the tests' domain, one at a time; copies that run together are each started in
	/// a domain of their own (Start) and reached through remoting.
	/// </summary>
	public class Program : MarshalByRefObject, IDisposable
	{
		public MainApp App;
		public MainForm Main;
		private Thread m_Thread;
		private List<IAsyncResult> m_Clicks = new List<IAsyncResult>();

		/// <summary>Starts a copy, with a session file as its argument when File is given.</summary>
		public Program(string File = null)
		{
			ManualResetEvent loaded = new ManualResetEvent(false);
			Exception failed = null;
			m_Thread = new Thread(() =>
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
			m_Thread.IsBackground = true;
			m_Thread.SetApartmentState(ApartmentState.STA);
			m_Thread.Start();
			if (!loaded.WaitOne(60000))
				throw new TimeoutException("the main window did not open");
			if (failed != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failed).Throw();
		}

		/// <summary>
		/// Posts f to the copy's UI thread, to run there as a message of its own does: not under the test thread's
		/// context (xunit's SynchronizationContext would flow into it, and the program takes the current one).
		/// </summary>
		public IAsyncResult Post(Delegate f)
		{
			using (ExecutionContext.SuppressFlow())
				return Main.BeginInvoke(f);
		}

		/// <summary>Runs f on the copy's UI thread.</summary>
		public T UI<T>(Func<T> f)
		{
			return Main.InvokeRequired ? (T)Main.EndInvoke(Post(f)) : f();
		}

		public void UI(Action f)
		{
			UI(() => { f(); return true; });
		}

		/// <summary>Waits until Condition holds (read on the caller's thread; accessors run their reads through UI).</summary>
		public static void Until(Func<bool> Condition, int Seconds = 20)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!Condition())
			{
				if (watch.Elapsed.TotalSeconds > Seconds)
					throw new TimeoutException("timed out");
				Thread.Sleep(50);
			}
		}

		/// <summary>Clicks the main window's menu item that raises Option. Posted: a dialog it opens does not block.</summary>
		public void Menu(MainForm.MenuOptions Option)
		{
			m_Clicks.Add(Post((Action)delegate
			{
				Item(Option).PerformClick();
			}));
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

		/// <summary>
		/// A new application domain, set up as the tests' own. libgdiplus hands a token only to the first domain that
		/// starts it, and Image.Dispose frees nothing in a domain without one: so the tests' domain, alone as the
		/// program's is, starts it before any other.
		/// </summary>
		public static AppDomain Domain(string Name)
		{
			new System.Drawing.Bitmap(1, 1).Dispose();
			return AppDomain.CreateDomain(Name, null, AppDomain.CurrentDomain.SetupInformation);
		}

		/// <summary>A copy of type T made in an application domain of its own, with the constructor's arguments.</summary>
		public static T Start<T>(params object[] Args) where T : Program
		{
			AppDomain domain = Domain(typeof(T).Name);
			return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName, false, BindingFlags.Default, null, Args, null, null);
		}

		/// <summary>Lives as long as the copy; remoting would drop it after minutes without a call.</summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>The user quits: Session > Exit closes the main window, and the copy's loop ends.</summary>
		public virtual void Dispose()
		{
			// a dialog's loop that has not yet returned would take the quit that closing the main window posts, and the
			// copy's own loop would never end
			foreach (IAsyncResult click in m_Clicks)
				click.AsyncWaitHandle.WaitOne(10000);
			// clicked again while a dialog that just closed still runs its loop, where a click on the disabled main
			// window is lost
			for (int i = 0; !m_Thread.Join(i == 0 ? 0 : 1000); i++)
			{
				if (i == 30)
					throw new TimeoutException("the program did not end");
				try
				{
					Post((Action)delegate { Field<ToolStripMenuItem>(Main, "ExitItem").PerformClick(); });
				}
				catch (InvalidOperationException) { } // the window has gone meanwhile
			}
		}
	}
}
