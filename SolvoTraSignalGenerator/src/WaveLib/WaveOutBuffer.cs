using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace SolvoTra.SignalGenerator.WaveLib
{
	/// <summary>
	/// A playback buffer for a wave-out device.
	/// </summary>
	public class WaveOutBuffer : IDisposable
	{
		#region Attributes
		private WaveNative.WaveHdr m_Header;
		private byte[] m_HeaderData;
		private GCHandle m_HeaderHandle;
		private GCHandle m_HeaderDataHandle;
		private WaveOut m_AssociatedDevice;
		private bool m_Playing = false;
		private AutoResetEvent m_PlayEvent;
		public int bufferid;
		#endregion Attributes

		public bool Play()
		{
			lock (this)
			{
				int res = 0;
				// Reset before writing so WaitFor waits for the completion of this write, not an
				// earlier one.
				m_PlayEvent.Reset();
				try
				{
					res = WaveNative.waveOutWrite(m_AssociatedDevice, ref m_Header, Marshal.SizeOf(m_Header));
				} 
				catch (Exception e)
				{
					Debug.WriteLine("Waveout - " + e.Message);
				}
				// Counts as playing only when waveOutWrite returned 0; otherwise WaitFor does not
				// block.
				m_Playing = (res == WaveNative.MMSYSERR_NOERROR);
				return m_Playing;
			}
		}

		/// <summary>
		/// Waveout callback.
		/// </summary>
		internal static void WaveOutProc(IntPtr hdrvr, int uMsg, int dwUser, ref WaveNative.WaveHdr wavhdr, int dwParam2)
		{
			// Only the done message is handled, and exceptions are caught so none escape into the
			// native callback.
			if (uMsg == WaveNative.MM_WOM_DONE)
			{
				try
				{
					// dwUser holds the GCHandle to this buffer set in the constructor, which
					// recovers the object here.
					GCHandle h = (GCHandle)wavhdr.dwUser;
					WaveOutBuffer buf = (WaveOutBuffer)h.Target;
					buf.OnCompleted();
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.Message);
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="waveout">Device the buffer is played on</param>
		/// <param name="Size">Buffer size in bytes</param>
		public WaveOutBuffer(WaveOut waveout, int Size)
		{
			m_PlayEvent = new AutoResetEvent(false);
			m_AssociatedDevice = waveout;
			m_HeaderHandle = GCHandle.Alloc(m_Header, GCHandleType.Pinned);
			m_Header.dwUser = (IntPtr)GCHandle.Alloc(this);
			
			m_HeaderData = new byte[Size];
			// Pinned so the device can read the data through lpData while the buffer plays.
			m_HeaderDataHandle = GCHandle.Alloc(m_HeaderData, GCHandleType.Pinned);
			m_Header.lpData = m_HeaderDataHandle.AddrOfPinnedObject();

			m_Header.dwBufferLength = Size;
		}

		public void OnCompleted()
		{
			m_PlayEvent.Set();
			m_Playing = false;
		}

		public void WaitFor()
		{
			// When the buffer is not playing, this only yields the thread and returns.
			if (m_Playing)
			{
				m_PlayEvent.WaitOne();
			} 
			else 
				Thread.Sleep(0);
		}

		/// <summary>
		/// Prepares the header for playback.
		/// </summary>
		/// <returns>True on success</returns>
		public bool PrepareHeader()
		{
			int hr = WaveNative.waveOutPrepareHeader(m_AssociatedDevice, ref m_Header, Marshal.SizeOf(m_Header));
			return hr == WaveNative.MMSYSERR_NOERROR;
		}

		/// <summary>
		/// Releases the prepared header.
		/// </summary>
		/// <returns>True on success</returns>
		public bool UnprepareHeader()
		{
			int hr = WaveNative.waveOutUnprepareHeader(m_AssociatedDevice, ref m_Header, Marshal.SizeOf(m_Header));
			return hr == WaveNative.MMSYSERR_NOERROR;
		}

		/// <summary>
		/// Deconstructor.
		/// </summary>
		~WaveOutBuffer()
		{
			Dispose();
		}

		/// <summary>
		/// Cleans up the buffer.
		/// </summary>
		public void Dispose()
		{
			// lpData is cleared after the first pass, so a second Dispose or the finalizer does
			// not unprepare and free again.
			if (m_Header.lpData != IntPtr.Zero) 
			{
				WaveNative.waveOutUnprepareHeader(m_AssociatedDevice, ref m_Header, Marshal.SizeOf(m_Header));
				m_HeaderHandle.Free();
				// Also the handle in dwUser that the callback finds this buffer by, so it can be collected.
				((GCHandle)m_Header.dwUser).Free();
				m_Header.lpData = IntPtr.Zero;
			}

			if (m_HeaderDataHandle.IsAllocated) 
			{
				m_HeaderDataHandle.Free();
			}
			m_PlayEvent.Close();
			
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The Size of this buffer.
		/// </summary>
		public int Size
		{
			get
			{
				return m_Header.dwBufferLength;
			}
		}

		/// <summary>
		/// The Sample Buffer.
		/// </summary>
		public byte[] DataBuffer
		{
			get
			{
				return m_HeaderData;
			}
		}

	}
}
