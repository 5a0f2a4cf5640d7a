using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SolvoTra.SignalGenerator;
using SolvoTra.SignalGenerator.WaveLib;
using Xunit;

namespace SolvoTra.Tests
{
	// Runs alone: the stream test keeps time and pumps WinForms messages.
	[CollectionDefinition("SoundOutput", DisableParallelization = true)]
	public class SoundOutputCollection { }

	// Sound out through the native stand-ins (stubs/winmm, stubs/lame_enc), which the test process
	// finds through LD_LIBRARY_PATH (.ci/run, README).
	[Collection("SoundOutput")]
	public class SoundOutputTests
	{
		private static bool WaitUntil(Func<bool> Condition)
		{
			Stopwatch l_Watch = Stopwatch.StartNew();
			while (!Condition() && l_Watch.ElapsedMilliseconds < 5000)
				Thread.Sleep(10);
			return Condition();
		}

		// The last 50 ms of 8000 Hz 16-bit stereo samples are all zero.
		private static bool EndsInSilence(string Played)
		{
			byte[] l_Bytes = File.ReadAllBytes(Played);
			if (l_Bytes.Length < 1600)
				return false;
			for (int i = l_Bytes.Length - 1600; i < l_Bytes.Length; i++)
				if (l_Bytes[i] != 0)
					return false;
			return true;
		}

		// Zero crossings of one channel of 16-bit stereo samples.
		private static int Crossings(short[] Samples, int Channel, int FirstFrame, int Frames)
		{
			int l_Count = 0;
			for (int i = FirstFrame + 1; i < FirstFrame + Frames; i++)
				if ((Samples[2 * i + Channel] < 0) != (Samples[2 * i - 2 + Channel] < 0))
					l_Count++;
			return l_Count;
		}

		[Fact]
		public void StreamPlaysTheLoadedToneAndStopsWithAFadeToSilence()
		{
			string l_Played = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("WINMM_STUB_OUT", l_Played);
			try
			{
				SignalGenerator.SignalGenerator l_Gen = new SignalGenerator.SignalGenerator(new WaveFormat(8000, 16, 2), -1);
				Track l_Track = new Track(2);
				l_Track[0].BF = 1000;
				l_Track[0].Vol = 1;
				Assert.True(l_Gen.Load(l_Track));
				Assert.True(l_Gen.StartSoundStream());
				// A few 0.1 s buffers (3200 bytes) play.
				Assert.True(WaitUntil(() => new FileInfo(l_Played).Length >= 3 * 3200));
				// Stop on a thread of its own with a message queue, as the window's thread: the stop timer
				// is a WinForms timer, which ticks on the thread that started it while that thread runs
				// messages. They run once the fade has played: the device first plays the 0.3 s filled
				// before Stop, and on a busy machine the 300 ms timer can come before the faded buffers.
				bool l_Streaming = false, l_Faded = false, l_Stopped = false;
				Thread l_Window = new Thread(() =>
				{
					Application.DoEvents();
					l_Gen.StopSoundStream();
					l_Streaming = l_Gen.IsStreaming;
					l_Faded = WaitUntil(() => EndsInSilence(l_Played));
					l_Stopped = WaitUntil(() => { Application.DoEvents(); return !l_Gen.IsStreaming; });
				});
				l_Window.Start();
				l_Window.Join();
				Assert.True(l_Streaming);
				Assert.True(l_Faded);
				Assert.True(l_Stopped);
				// The device closes once the buffer it plays is done: the played data stops growing.
				long l_Length;
				do { l_Length = new FileInfo(l_Played).Length; Thread.Sleep(250); }
				while (new FileInfo(l_Played).Length != l_Length);

				byte[] l_Bytes = File.ReadAllBytes(l_Played);
				short[] l_Samples = new short[l_Bytes.Length / 2];
				Buffer.BlockCopy(l_Bytes, 0, l_Samples, 0, l_Samples.Length * 2);
				int l_Frames = l_Samples.Length / 2;
				// Played in real time: three buffers before Stop, then up to 0.4 s after it.
				Assert.InRange(l_Frames, 8000 * 6 / 10, 8000 * 2);
				// The first 0.1 s: 1000 Hz at full volume on the left, the default 600 Hz at half on the right.
				Assert.InRange(Crossings(l_Samples, 0, 0, 800), 199, 201);
				Assert.InRange(Crossings(l_Samples, 1, 0, 800), 119, 121);
				short l_Left = 0, l_Right = 0;
				for (int i = 0; i < 800; i++)
				{
					l_Left = Math.Max(l_Left, l_Samples[2 * i]);
					l_Right = Math.Max(l_Right, l_Samples[2 * i + 1]);
				}
				Assert.InRange(l_Left, (short)32700, short.MaxValue);
				Assert.InRange(l_Right, (short)16300, (short)16400);
			}
			finally
			{
				Environment.SetEnvironmentVariable("WINMM_STUB_OUT", null);
				File.Delete(l_Played);
			}
		}

		[Fact]
		public void AfterAStopTheReloadedTrackHasNotRun()
		{
			SignalGenerator.SignalGenerator l_Gen = new SignalGenerator.SignalGenerator(new WaveFormat(8000, 16, 2), -1);
			Track l_Track = new Track(2);
			l_Track[0].Vol = 0.2;
			l_Track[0].VolC = 0.4 / 3;
			Assert.True(l_Gen.Load(l_Track));
			// as the session manager's window does on the stopped event
			l_Gen.SoundStreamStopped += s => l_Gen.Load(l_Track);
			Assert.True(l_Gen.StartSoundStream());
			Thread.Sleep(300);
			// Stopped on a thread with a message queue, as in the first test.
			Thread l_Window = new Thread(() =>
			{
				Application.DoEvents();
				l_Gen.StopSoundStream();
				WaitUntil(() => { Application.DoEvents(); return !l_Gen.IsStreaming; });
			});
			l_Window.Start();
			l_Window.Join();
			// the stream thread's last buffer ends
			Thread.Sleep(300);
			Assert.Equal(0.2, l_Gen.GeneratorInfo[0].Volume.Value, 9);
		}

		[Fact]
		public void ADeviceThatCannotBeOpenedIsNotFed()
		{
			// Device 3 is not there (the stand-in has one), as a device kept in the settings may be gone since.
			SignalGenerator.SignalGenerator l_Gen = new SignalGenerator.SignalGenerator(new WaveFormat(8000, 16, 2), 3);
			l_Gen.StartSoundStream();
			Thread.Sleep(500);
			Assert.Equal(0UL, l_Gen.StepCount);
		}

		[Fact]
		public void ADeviceDisposedWhilePlayingIsClosed()
		{
			WaveOut l_Out = new WaveOut(-1, new WaveFormat(8000, 16, 2), 1, 3);
			l_Out.Start();
			Assert.True(WaitUntil(() => l_Out.Handle != IntPtr.Zero));
			l_Out.Dispose();
			Assert.Equal(IntPtr.Zero, l_Out.Handle);
		}

		// Seconds of a stream of MPEG-1 Layer III frames at 128 kbit/s and 44100 Hz; every frame is checked.
		private static double Mp3Seconds(byte[] File)
		{
			int l_Pos = 0, l_Frames = 0;
			while (l_Pos + 4 <= File.Length)
			{
				Assert.Equal(0xFF, File[l_Pos]);
				Assert.Equal(0xFA, File[l_Pos + 1] & 0xFE);     // frame sync, MPEG-1, Layer III
				Assert.Equal(9, File[l_Pos + 2] >> 4);           // 128 kbit/s
				Assert.Equal(0, (File[l_Pos + 2] >> 2) & 3);     // 44100 Hz
				l_Pos += 144 * 128000 / 44100 + ((File[l_Pos + 2] >> 1) & 1);
				l_Frames++;
			}
			Assert.Equal(File.Length, l_Pos);
			return l_Frames * 1152 / 44100.0;
		}

		[Fact]
		public void Mp3ExportWritesAnMpegStreamPerTrackLastingTheTrackTime()
		{
			string l_Dir = Path.Combine(Path.GetTempPath(), "SoundOutputTests" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(l_Dir);
			try
			{
				SignalGenerator.SignalGenerator l_Gen = new SignalGenerator.SignalGenerator(new WaveFormat(44100, 16, 2), -1);
				Session l_Session = new Session(2);
				l_Session[0].TrackName = "Short";
				l_Session[0].TrackTime = 0.5;
				Track l_Track = new Track(2);
				l_Track.TrackName = "Long";
				l_Track.TrackTime = 1.2;
				l_Session.AddTrack(l_Track);
				ManualResetEvent l_Done = new ManualResetEvent(false);
				l_Gen.OnNewExporter += e => e.OnExportComplete += s => l_Done.Set();
				l_Gen.ExportMp3(Path.Combine(l_Dir, "test.mp3"), l_Session);
				Assert.True(l_Done.WaitOne(30000));

				Assert.Equal(2, Directory.GetFiles(l_Dir).Length);
				// LAME's encoder delay and the last frame's padding add up to about 0.05 s.
				Assert.InRange(Mp3Seconds(File.ReadAllBytes(Path.Combine(l_Dir, "test.Short.mp3"))), 0.5, 0.58);
				Assert.InRange(Mp3Seconds(File.ReadAllBytes(Path.Combine(l_Dir, "test.Long.mp3"))), 1.2, 1.28);
			}
			finally
			{
				Directory.Delete(l_Dir, true);
			}
		}
	}
}
