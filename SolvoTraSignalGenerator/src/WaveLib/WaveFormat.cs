using System.Runtime.InteropServices;

namespace SolvoTra.SignalGenerator.WaveLib
{
	/// <summary>
	/// The WAVEFORMATEX layout of a PCM format, passed to waveOutOpen and written into WAV headers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	public class WaveFormat
	{
		public short wFormatTag;
		public short nChannels;
		public int nSamplesPerSec;
		public int nAvgBytesPerSec;
		public short nBlockAlign;
		public short wBitsPerSample;
		public short cbSize;

		public WaveFormat(int rate, int bits, int channels)
		{
			wFormatTag = (short)WaveFormats.Pcm;
			nChannels = (short)channels;
			nSamplesPerSec = rate;
			wBitsPerSample = (short)bits;
			cbSize = 0;
			nBlockAlign = (short)(channels * (bits / 8));
			nAvgBytesPerSec = nSamplesPerSec * nBlockAlign;
		}

		public WaveFormat(WaveFormat wf)
		{
			wFormatTag = wf.wFormatTag;
			nChannels = wf.nChannels;
			nSamplesPerSec = wf.nSamplesPerSec;
			nAvgBytesPerSec = wf.nAvgBytesPerSec;
			nBlockAlign = wf.nBlockAlign;
			wBitsPerSample = wf.wBitsPerSample;
			cbSize = wf.cbSize;
		}
	}
}
