using System;
using System.Linq;
using System.Windows.Forms;
using SolvoTra.DisplayControls.DisplayControls;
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
	}
}
