using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using SolvoTra.SignalGenerator;
using SolvoTra.SignalGenerator.Exporters;
using SolvoTra.SignalGenerator.WaveLib;
using Xunit;

namespace SolvoTra.Tests
{
	public class SignalGeneratorTests
	{
		// Drives a generator the way the exporters do: its own copy of the generator, one Step per frame.
		class Stepper : Exporter
		{
			public Stepper(int rate) : this(new SignalGenerator.SignalGenerator(new WaveFormat(rate, 16, 2), 0)) { }
			Stepper(SignalGenerator.SignalGenerator sg) : base(sg.Format, sg, new Session(2)) { }
			protected override void Export() { }
			public SignalGenerator.SignalGenerator Gen { get { return m_Parent; } }
			public GeneratorInformation this[int channel] { get { return m_Parent.GeneratorInfo[channel]; } }
			public void Steps(int n) { for (int i = 0; i < n; i++) Step(); }
		}

		static Track Tone(double bf, double vol)
		{
			Track t = new Track(2);
			t[0].BF = bf;
			t[0].Vol = vol;
			t[1].Vol = 0;
			return t;
		}

		[Fact]
		public void LoadedToneSoundsAtItsFrequencyAndVolume()
		{
			Stepper s = new Stepper(8000);
			Assert.True(s.Gen.Load(Tone(1000, 0.5)));
			s.Steps(2); // 1000 Hz at 8000 Hz: a quarter period, the peak
			Assert.Equal(16384, (short)s[0]);
			Assert.Equal(192, (byte)s[0]);
			Assert.Equal(0.5, (double)s[0], 3);
			Assert.Equal(128, (byte)s[1]);
			s.Steps(4);
			Assert.Equal(-16384, (short)s[0]);
		}

		[Fact]
		public void GateIsOffThenFadesInStaysOnAndFadesOut()
		{
			Stepper s = new Stepper(1000);
			Track t = Tone(250, 1);
			t[0].TOff = 0.2; t[0].TOn = 0.5; t[0].TAtt = 0.1;
			s.Gen.Load(t);
			TStatus gate = s[0].TState;
			double[] at = new double[711];
			for (int i = 1; i <= 710; i++) { s.Steps(1); at[i] = (double)gate; }
			Assert.Equal(0, at[1]); Assert.Equal(0, at[199]);
			Assert.Equal(0.5, at[250], 6); Assert.Equal(1, at[300]); Assert.Equal(1, at[699]);
			Assert.Equal(0.5, at[705], 6);
			Assert.Equal(0, at[710]);
			Assert.Equal(0, (short)s[0]);
			// A TOffset of 0.2 s starts the cycle that far in: the fade-in is half done at step 50.
			s.Gen.Load(t);
			gate.TOffset.Value = 0.2;
			s.Steps(50);
			Assert.Equal(0.5, (double)gate, 6);
		}

		[Fact]
		public void FrequencyModulationMovesTheBaseToneByItsDepth()
		{
			Stepper s = new Stepper(1000);
			Track t = Tone(100, 1);
			t[0].BFM_Act = true; t[0].BFM_MD = 100; t[0].BFM_MF = 1;
			t[0].BFM_Pattern = new double[360];
			for (int i = 0; i < 360; i++) t[0].BFM_Pattern[i] = 1;
			s.Gen.Load(t);
			s.Steps(1); // 200 Hz at 1000 Hz: 72 degrees per step instead of 36
			Assert.Equal((short)Math.Round(32767 * Math.Sin(72 * Math.PI / 180)), (short)s[0]);
			// Switching a modulation off restarts its phase and leaves its values as they are.
			t[0].BFM_MFC = 1000;
			s.Gen.Load(t);
			s[0].Frequency_Modulation.Active = false;
			Assert.Equal(1, (double)s[0].Frequency_Modulation.Frequency);
		}

		[Fact]
		public void SignalValueKeepsBoundsRampsAndFollowsItsLiveMax()
		{
			Stepper s = new Stepper(1000);
			GeneratorInformation gi = s[0];
			gi.TState.TOn.Value = 700;
			Assert.Equal(600, (double)gi.TState.TOn);
			gi.TState.TOn.Value = double.NaN;
			Assert.Equal(600, (double)gi.TState.TOn);
			// TAtt is bounded by TOn's current value, and TOffset's range follows TOff + TOn.
			gi.TState.TOn.Value = 2;
			gi.TState.TAtt.Value = 0.5;
			Assert.Equal(0.5, (double)gi.TState.TAtt);
			gi.TState.TOn.Value = 0.3;
			Assert.Equal(0.3, (double)gi.TState.TAtt);
			Assert.Equal(0.3, gi.TState.TOffset.Max);
			// A ramp drifts the value each sample and stops at the bound.
			gi.Volume.ForcedValue = 0.2;
			gi.Volume.ChangePerSecond = 0.5;
			s.Steps(1000);
			Assert.Equal(0.7, (double)gi.Volume, 9);
			s.Steps(1000);
			Assert.Equal(1, (double)gi.Volume);
			// Stopping fades the output to silence within ChangeTime (10 steps here), and Load applies at once.
			Track t = Tone(125, 1);
			s.Gen.Load(t);
			s.Steps(1);
			s.Gen.StopSoundStream();
			Assert.Equal(0, (double)gi.Volume);
			s.Steps(1);
			Assert.NotEqual(0, (short)gi);
			s.Steps(9);
			Assert.Equal(0, (short)gi);
			t[0].TOn = 2; t[0].TAtt = 0.5;
			s.Gen.Load(t);
			s.Gen.Save(t);
			Assert.Equal(0.5, t[0].TAtt);
			Assert.Equal(1, t[0].Vol);
		}

		[Fact]
		public void SessionXmlSavedUnderACommaCultureLoadsUnderAPointCulture()
		{
			Track t = Tone(1000.5, 0.25);
			t.TrackTime = 2.5;
			Session s = new Session(t);
			s.Creation_DateTime = new DateTime(2026, 12, 24, 18, 30, 0);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Session session;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				XmlNode node = s.GetNode();
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				session = new Session(node);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(s.Creation_DateTime, session.Creation_DateTime);
			Track loaded = session[0];
			Assert.Equal(2.5, loaded.TrackTime);
			Assert.Equal(1000.5, loaded[0].BF);
			Assert.Equal(0.25, loaded[0].Vol);
			// A sub-track without patterns saves, and loads with the default sine.
			Assert.Equal(360, new SubTrack(new SubTrack().GetNode()).BF_Pattern.Length);
		}

		[Fact]
		public void IntensityOfADefaultSineTrackIsOne()
		{
			Track t = new Track(2);
			t.TrackTime = 1;
			double[] result = new IntensityCalculator().Calculate(t);
			Assert.Equal(1.0, result[0], 2);
			Assert.Equal(1.0, result[1], 2);
		}

		[Fact]
		public void WaveExportWritesOneSixteenBitFilePerTrack()
		{
			// The generator plays 8 bits; the export is 16 bits whatever the device format.
			SignalGenerator.SignalGenerator sg = new SignalGenerator.SignalGenerator(new WaveFormat(8000, 8, 2), 0);
			Track t = Tone(1000, 1);
			t.TrackName = "Tone";
			t.TrackTime = 0.05;
			ManualResetEvent done = new ManualResetEvent(false);
			sg.OnNewExporter += e => e.OnExportComplete += x => done.Set();
			string dir = Path.Combine(Path.GetTempPath(), "sgtest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				sg.ExportWave(Path.Combine(dir, "out.wav"), new Session(t));
				Assert.True(done.WaitOne(20000));
				byte[] f = File.ReadAllBytes(Path.Combine(dir, "out.Tone.wav"));
				Assert.Equal(44 + 400 * 4, f.Length);
				Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(f, 0, 4));
				Assert.Equal(f.Length - 8, BitConverter.ToInt32(f, 4));
				Assert.Equal("WAVEfmt ", System.Text.Encoding.ASCII.GetString(f, 8, 8));
				Assert.Equal(2, BitConverter.ToInt16(f, 22));
				Assert.Equal(8000, BitConverter.ToInt32(f, 24));
				Assert.Equal(32000, BitConverter.ToInt32(f, 28));
				Assert.Equal(4, BitConverter.ToInt16(f, 32));
				Assert.Equal(16, BitConverter.ToInt16(f, 34));
				Assert.Equal(1600, BitConverter.ToInt32(f, 40));
				// Frame 1 is the peak of the 1000 Hz tone on the left, silence on the right.
				Assert.Equal(23170, BitConverter.ToInt16(f, 44));
				Assert.Equal(32767, BitConverter.ToInt16(f, 48));
				Assert.Equal(0, BitConverter.ToInt16(f, 50));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
