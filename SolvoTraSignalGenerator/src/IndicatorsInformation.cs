namespace SolvoTra.SignalGenerator
{
	/// <summary>
	/// Position of each modulation pattern of one channel, in percent of its period.
	/// </summary>
	public class IndicatorsInformation
	{
		public double Frequency_Modulation_Indicator;
		public double Primary_Amplitude_Indicator;
		public double Secondary_Amplitude_Indicator;
	}
}
