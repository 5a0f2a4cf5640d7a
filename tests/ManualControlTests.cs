using System;
using System.Linq;
using System.Windows.Forms;
using SolvoTra.DisplayControls;
using SolvoTra.Forms;
using Xunit;

namespace SolvoTra.Tests
{
	public class ManualControlTests
	{
		[Fact]
		public void ANumberTypedIntoAValueBoxReachesTheGeneratorAsTyped()
		{
			using (Program p = new Program())
			{
				p.UI(() =>
				{
					SignalValueDisplay display = Program.Field<SignalValueDisplay>(p.Window<ManualControlForm>(), "Left_Base_Frequency_UD");
					NumericUpDown editor = Program.Field<NumericUpDown>(display, "m_Editor");
					TextBox box = editor.Controls.OfType<TextBox>().Single();
					// what the user types over the selected value, key by key, before leaving the box
					box.SelectAll();
					foreach (char key in "440")
						box.SelectedText = key.ToString();
					Program.Call(editor, "OnLeave", EventArgs.Empty);
				});
				Assert.Equal(440, p.App.SigGen.GeneratorInfo[0].Base_Pattern.Frequency.Value);
			}
		}

		[Fact]
		public void AReopenedManualControlShowsTheLoadedTrack()
		{
			using (Program p = new Program())
			{
				p.UI(() =>
				{
					p.App.SessionMgr.CurrentTrack[0].BFM_Act = true;
					p.App.SessionMgr.LoadTrack(0);
					p.Window<ManualControlForm>().Close();
				});
				p.Menu(MainForm.MenuOptions.ManualControl);
				Program.Until(() => p.Window<ManualControlForm>() != null);
				p.UI(() =>
				{
					ManualControlForm manual = p.Window<ManualControlForm>();
					Assert.True(Program.Field<CheckBox>(manual, "Left_BFM_Active_CB").Checked);
					Assert.Same(p.App.SigGen.GeneratorInfo[0].Frequency_Modulation, Program.Field<SoundPatternDisplay>(manual, "Left_Base_Frequency_Modulation_Display").DisplayedSoundPattern);
				});
			}
		}

		[Fact]
		public void AManualControlSetWithNoGeneratorTakesATrackChange()
		{
			using (Program p = new Program())
			{
				p.UI(() =>
				{
					p.Window<ManualControlForm>().SigGen = null;
					p.App.SessionMgr.LoadTrack(0);
				});
			}
		}
	}
}
