using System;

namespace SolvoTra.SignalGenerator
{
	/// <summary>
	/// One output channel: the base pattern, frequency modulated by Frequency_Modulation, shaped
	/// by the two amplitude modulations, the TState gate and the Volume. Casting it gives the
	/// channel's sample at the current step, scaled to the cast's bit depth.
	/// </summary>
	public class GeneratorInformation:Stepable
	{
		private SoundPattern m_Base_Pattern;
		private SoundPattern m_Frequency_Modulation;
		private SoundPattern m_Primary_Amplitude;
		private SoundPattern m_Secondary_Amplitude;
		private TStatus m_TState;
		private SignalValue m_Volume;

		public SoundPattern Base_Pattern { get { return m_Base_Pattern; } }
		public SoundPattern Frequency_Modulation { get { return m_Frequency_Modulation; } }
		public SoundPattern Primary_Amplitude { get { return m_Primary_Amplitude; } }
		public SoundPattern Secondary_Amplitude { get { return m_Secondary_Amplitude; } }
		public TStatus TState { get { return m_TState; } }
		public SignalValue Volume { get { return m_Volume; } }

		public GeneratorInformation(Stepable p_Parent):base(p_Parent)
		{
			// The reference values match Load: 6000 for the base, the default base frequency
			// for frequency modulation and 100 (percent) for both amplitude modulations.
			m_Base_Pattern = new SoundPattern(this, 360, 6000, ChangeTime);
			m_Base_Pattern.SetAsSine();
			m_Base_Pattern.Active = true;
			m_Frequency_Modulation = new SoundPattern(this, 360, 600, ChangeTime);
			m_Frequency_Modulation.SetAsSine();
			m_Primary_Amplitude = new SoundPattern(this, 360, 100, ChangeTime);
			m_Primary_Amplitude.SetAsSine();
			m_Secondary_Amplitude = new SoundPattern(this, 360, 100, ChangeTime);
			m_Secondary_Amplitude.SetAsSine();
			m_TState = new TStatus(this);
			m_Volume = new SignalValue(0.0, 1.0, 0.5, 0.0, 1.0, 0.0, false, true, this);
			// The frequency modulation moves the base pattern's frequency (depth in Hz).
			m_Base_Pattern.ExternalModulation = m_Frequency_Modulation;
		}

		/// <summary>
		/// Depth is in percent: 0 leaves the signal alone, 100 swings it between silence and full,
		/// and a negative depth inverts the modulation's phase. The factor stays within 0..1.
		/// </summary>
		private static double AmplitudeModulation(SoundPattern p)
		{
			double depth = p.Depth / 100.0;
			return 1 - Math.Abs(depth) * (1 - Math.Sign(depth) * (double)p) / 2;
		}

		/// <summary>
		/// The sample at the current step, between -1 and 1.
		/// </summary>
		private double Sample
		{
			get
			{
				double s = (double)m_Base_Pattern * m_Volume.Output * (double)m_TState;
				if (m_Primary_Amplitude.Active)
					s *= AmplitudeModulation(m_Primary_Amplitude);
				if (m_Secondary_Amplitude.Active)
					s *= AmplitudeModulation(m_Secondary_Amplitude);
				return Math.Max(-1.0, Math.Min(1.0, s));
			}
		}

		public static explicit operator double(GeneratorInformation gi)
		{
			return gi.Sample;
		}

		/// <summary>
		/// 8-bit PCM is unsigned: 128 is silence.
		/// </summary>
		public static explicit operator byte(GeneratorInformation gi)
		{
			return (byte)Math.Round(128 + 127 * gi.Sample);
		}

		public static explicit operator short(GeneratorInformation gi)
		{
			return (short)Math.Round(short.MaxValue * gi.Sample);
		}

		public static explicit operator int(GeneratorInformation gi)
		{
			return (int)Math.Round(int.MaxValue * gi.Sample);
		}
	}
}
