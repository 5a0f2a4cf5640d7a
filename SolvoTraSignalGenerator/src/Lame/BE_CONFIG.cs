using System;
using System.Runtime.InteropServices;

namespace SolvoTra.SignalGenerator.Lame
{
	/// <summary>
	/// lame_enc's encoder configuration (BE_CONFIG with its LHV1 member), packed to 1 byte:
	/// 331 bytes in all.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class BE_CONFIG
	{
		public const uint BE_CONFIG_LAME = 256;

		public uint dwConfig = BE_CONFIG_LAME;
		// LHV1
		public uint dwStructVersion = 1;
		public uint dwStructSize;
		public uint dwSampleRate;
		public uint dwReSampleRate;
		public MpegMode nMode;
		public uint dwBitrate;
		public uint dwMaxBitrate;
		public int nPreset = -1;
		public uint dwMpegVersion;
		public uint dwPsyModel;
		public uint dwEmphasis;
		public int bPrivate;
		public int bCRC;
		public int bCopyright;
		public int bOriginal;
		public int bWriteVBRHeader;
		public int bEnableVBR;
		public int nVBRQuality;
		public uint dwVbrAbr_bps;
		public int nVbrMethod;
		public int bNoRes;
		public int bStrictIso;
		public ushort nQuality;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 237)]
		public byte[] btReserved = new byte[237];

		/// <summary>
		/// A constant bit rate configuration for 16-bit PCM in the given format.
		/// </summary>
		/// <param name="format">Format of the input samples.</param>
		/// <param name="MpeBitRate">Bit rate in kbit/s.</param>
		public BE_CONFIG(WaveLib.WaveFormat format, uint MpeBitRate)
		{
			dwStructSize = (uint)Marshal.SizeOf(typeof(BE_CONFIG));
			dwSampleRate = (uint)format.nSamplesPerSec;
			nMode = format.nChannels == 1 ? MpegMode.MONO : MpegMode.JOINT_STEREO;
			dwBitrate = MpeBitRate;
			dwMaxBitrate = MpeBitRate;
			// MPEG-1 covers 32000 Hz and up, MPEG-2 the lower rates.
			dwMpegVersion = (uint)(format.nSamplesPerSec >= 32000 ? 1 : 0);
			bOriginal = 1;
		}
	}
}
