using System;
using System.Runtime.InteropServices;

namespace SolvoTra.SignalGenerator.WaveLib
{
	/// <summary>
	/// The winmm.dll waveOut functions, as WaveOut and WaveOutBuffer call them.
	/// </summary>
	internal class WaveNative
	{
		public const int MMSYSERR_NOERROR = 0;
		public const int MM_WOM_DONE = 0x3BD;
		public const int CALLBACK_FUNCTION = 0x00030000;

		public delegate void WaveDelegate(IntPtr hdrvr, int uMsg, int dwUser, ref WaveHdr wavhdr, int dwParam2);

		[StructLayout(LayoutKind.Sequential)]
		public struct WaveHdr
		{
			public IntPtr lpData;
			public int dwBufferLength;
			public int dwBytesRecorded;
			public IntPtr dwUser;
			public int dwFlags;
			public int dwLoops;
			public IntPtr lpNext;
			public IntPtr reserved;
		}

		private const string mmdll = "winmm.dll";

		[DllImport(mmdll)]
		public static extern int waveOutGetNumDevs();
		[DllImport(mmdll)]
		public static extern int waveOutOpen(out IntPtr hWaveOut, int uDeviceID, WaveFormat lpFormat, WaveDelegate dwCallback, int dwInstance, int dwFlags);
		[DllImport(mmdll)]
		public static extern int waveOutReset(IntPtr hWaveOut);
		[DllImport(mmdll)]
		public static extern int waveOutClose(IntPtr hWaveOut);
		[DllImport(mmdll)]
		public static extern int waveOutGetVolume(IntPtr hWaveOut, out int dwVolume);
		[DllImport(mmdll)]
		public static extern int waveOutPrepareHeader(IntPtr hWaveOut, ref WaveHdr lpWaveOutHdr, int uSize);
		[DllImport(mmdll)]
		public static extern int waveOutUnprepareHeader(IntPtr hWaveOut, ref WaveHdr lpWaveOutHdr, int uSize);
		[DllImport(mmdll)]
		public static extern int waveOutWrite(IntPtr hWaveOut, ref WaveHdr lpWaveOutHdr, int uSize);
	}
}
