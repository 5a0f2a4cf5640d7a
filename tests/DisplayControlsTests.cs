using System.Linq;
using System.Windows.Forms;
using SolvoTra.DisplayControls;
using SolvoTra.SignalGenerator;
using Xunit;

namespace SolvoTra.Tests
{
	public class DisplayControlsTests
	{
		[Fact]
		public void AnEditLandsInTheSignalValueAndIsRaisedInItsUnitsButARefreshRaisesNothing()
		{
			SignalValue volume = new SignalValue(0.0, 1.0, 0.5, 0.0, 1.0, 0.0, false, false, null);
			using (SignalValueDisplay display = new SignalValueDisplay())
			{
				display.Factor = 100;
				display.Value = volume;
				display.AutoUpdate = false;
				NumericUpDown editor = display.Controls.OfType<NumericUpDown>().Single();
				Assert.Equal(50m, editor.Value);

				double raised = double.NaN;
				int count = 0;
				display.OnValueChanged += (s, v) => { raised = v; count++; };

				editor.Value = 60;
				Assert.Equal(0.6, (double)volume, 9);
				Assert.Equal(0.6, raised, 9);

				volume.Value = 0.2;
				display.UpdateValues();
				Assert.Equal(20m, editor.Value);
				Assert.Equal(1, count);
				Assert.Equal(0.2, (double)volume, 9);
			}
		}

		[Fact]
		public void AResizedPatternDisplayReleasesTheBuffersOfItsOldSize()
		{
			using (SoundPatternDisplay display = new SoundPatternDisplay())
			{
				System.Drawing.Image old = Program.Field<System.Drawing.Image>(display, "OffScreenImage");
				display.Size = new System.Drawing.Size(200, 90);
				Assert.Throws<System.ArgumentException>(() => old.Width);
			}
		}

		[Fact]
		public void ADragInChangePerSecondModeMovesByAStepOfTheValuesRange()
		{
			SignalValue volume = new SignalValue(0.0, 1.0, 0.5, 0.0, 1.0, 0.0, false, false, null);
			using (SignalValueDisplay display = new SignalValueDisplay())
			{
				display.Factor = 100;
				display.Value = volume;
				Program.Field<ContextMenuStrip>(display, "m_ModeMenu").Items[1].PerformClick();
				// the user drags the editor 4 pixels up: each pixel is a 400th of -100..100 (%/s)
				NumericUpDown editor = display.Controls.OfType<NumericUpDown>().Single();
				Program.Call(editor, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 100, 0));
				Program.Call(editor, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 96, 0));
				Assert.Equal(0.02, volume.ChangePerSecond, 9);
			}
		}
	}
}
