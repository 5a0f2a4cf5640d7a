using System;
using System.Linq;
using System.Windows.Forms;
using SolvoTra.DisplayControls;
using SolvoTra.DisplayControls.DisplayControls;
using SolvoTra.Forms;
using Xunit;

namespace SolvoTra.Tests
{
	// As MainAppTests, in its collection: the program on the test's thread, its main window closed at the end. A copy
	// of Program stays open, and MainAppTests' close (Application.Exit) would dispose it, whose Disposed handler calls
	// Application.Exit again, until the stack overflows.
	[Collection("MainApp")]
	public class ManualControlTests
	{
		// The program as Main builds it; its main window's Load opens Manual Control.
		static MainForm Start(out MainApp app)
		{
			app = new MainApp();
			MainForm form = Program.Field<MainForm>(app, "m_MainForm");
			form.Show();
			Application.DoEvents();
			return form;
		}

		[Fact]
		public void ANumberTypedIntoAValueBoxReachesTheGeneratorAsTyped()
		{
			MainApp app;
			MainForm form = Start(out app);
			try
			{
				SignalValueDisplay display = Program.Field<SignalValueDisplay>(form.MdiChildren.OfType<ManualControlForm>().Single(), "Left_Base_Frequency_UD");
				NumericUpDown editor = Program.Field<NumericUpDown>(display, "m_Editor");
				TextBox box = editor.Controls.OfType<TextBox>().Single();
				// what the user types over the selected value, key by key, before leaving the box
				box.SelectAll();
				foreach (char key in "440")
					box.SelectedText = key.ToString();
				Program.Call(editor, "OnLeave", EventArgs.Empty);
				Assert.Equal(440, app.SigGen.GeneratorInfo[0].Base_Pattern.Frequency.Value);
			}
			finally
			{
				form.Close();
			}
		}

		[Fact]
		public void AReopenedManualControlShowsTheLoadedTrack()
		{
			MainApp app;
			MainForm form = Start(out app);
			try
			{
				app.SessionMgr.CurrentTrack[0].BFM_Act = true;
				app.SessionMgr.LoadTrack(0);
				form.MdiChildren.OfType<ManualControlForm>().Single().Close();
				Program.Call(app, "m_MainForm_OnMenuOptionClicked", form, MainForm.MenuOptions.ManualControl);
				Application.DoEvents();
				ManualControlForm manual = form.MdiChildren.OfType<ManualControlForm>().Single();
				Assert.True(Program.Field<CheckBox>(manual, "Left_BFM_Active_CB").Checked);
				Assert.Same(app.SigGen.GeneratorInfo[0].Frequency_Modulation, Program.Field<SoundPatternDisplay>(manual, "Left_Base_Frequency_Modulation_Display").DisplayedSoundPattern);
			}
			finally
			{
				form.Close();
			}
		}
	}
}
