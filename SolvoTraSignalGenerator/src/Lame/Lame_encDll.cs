using System;
using System.Runtime.InteropServices;

namespace SolvoTra.SignalGenerator.Lame
{
	/// <summary>
	/// The lame_enc.dll functions Mp3Exporter calls. Input is 16-bit PCM.
	/// </summary>
	public class Lame_encDll
	{
		public const uint BE_ERR_SUCCESSFUL = 0;

		private const string dll = "lame_enc.dll";

		[DllImport(dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint beInitStream(BE_CONFIG pbeConfig, ref uint dwSamples, ref uint dwBufferSize, ref uint phbeStream);

		[DllImport(dll, CallingConvention = CallingConvention.Cdecl)]
		private static extern uint beEncodeChunk(uint hbeStream, uint nSamples, IntPtr pSamples, [In, Out] byte[] pOutput, ref uint pdwOutput);

		[DllImport(dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint beDeinitStream(uint hbeStream, [In, Out] byte[] pOutput, ref uint pdwOutput);

		[DllImport(dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint beCloseStream(uint hbeStream);

		/// <summary>
		/// Encodes the whole buffer of 16-bit samples.
		/// </summary>
		public static uint EncodeChunk(uint hbeStream, byte[] buffer, byte[] pOutput, ref uint pdwOutput)
		{
			return EncodeChunk(hbeStream, buffer, 0, (uint)buffer.Length, pOutput, ref pdwOutput);
		}

		/// <summary>
		/// Encodes nBytes bytes of 16-bit samples starting at buffer[index].
		/// </summary>
		public static uint EncodeChunk(uint hbeStream, byte[] buffer, int index, uint nBytes, byte[] pOutput, ref uint pdwOutput)
		{
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				IntPtr ptr = Marshal.UnsafeAddrOfPinnedArrayElement(buffer, index);
				return beEncodeChunk(hbeStream, nBytes / 2, ptr, pOutput, ref pdwOutput);
			}
			finally
			{
				handle.Free();
			}
		}
	}
}
