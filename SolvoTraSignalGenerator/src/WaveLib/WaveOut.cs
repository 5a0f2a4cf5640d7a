/*
 * Plays audio through the Windows waveOut API on a background thread that cycles a ring of
 * buffers: it waits until the current buffer is free, lets OnFillBufferEvent subscribers fill it,
 * queues it for playback and moves to the next. Start creates that thread, which opens the device
 * and allocates the buffers itself; Stop only sets a flag the loop checks, and Dispose aborts the
 * thread. The device handle and buffers belong to the running thread and are released in its
 * finally block.
 */
using System;
using System.Threading;
using Debug = System.Diagnostics.Debug;

namespace SolvoTra.SignalGenerator.WaveLib
{
	public class WaveOut : IDisposable
	{
		/// <summary>
		/// Zero until the thread opens the device, and reset to zero once the thread closes it.
		/// </summary>
		private IntPtr m_WaveOut = IntPtr.Zero;
		public bool Disposed { get { return m_Disposed; } }

		public static implicit operator IntPtr(WaveOut wo)
		{
			return wo.Handle;
		}

		public IntPtr Handle
		{
			get { return m_WaveOut; }
		}

		public static int DeviceCount
		{
			get { return WaveNative.waveOutGetNumDevs(); }
		}

		public delegate void FillBufferRequestDelegate(WaveOutBuffer Buffer);
		public event FillBufferRequestDelegate OnFillBufferEvent;
		private WaveOutBuffer[] m_Buffers;
		private WaveFormat m_BuffersWaveFormat;
		private int m_CurrentBuffer;
		private int m_Buffer_Length_In_Tenth_Of_A_Seconds;
		private int m_BufferCount;
		private Thread m_Thread;
		private bool m_Disposed;
		private bool m_Terminated;
		protected void OnFillBuffer(WaveOutBuffer Buffer)
		{
			if (OnFillBufferEvent != null)
			{
				try
				{
					// Handler exceptions are written to debug output and dropped, so the buffer is
					// still queued with whatever it holds.
					OnFillBufferEvent(Buffer);
				}
				catch (Exception e)
				{
					System.Diagnostics.Debug.WriteLine (e.Message);
				}
			}
		}

		private int NextBuffer()
		{
			// Wraps around the ring, e.g. with 3 buffers: 0, 1, 2, 0.
			return (m_CurrentBuffer + 1) % m_Buffers.Length;
		}

		private int m_Device = -1;

		/// <summary>
		/// Held in a field so the delegate stays alive while native code holds the callback.
		/// </summary>
		private WaveNative.WaveDelegate m_BufferProc = new WaveNative.WaveDelegate(WaveOutBuffer.WaveOutProc);

		private void ThreadProc(object Stopping)
		{
			if (Stopping != null)
				((Thread)Stopping).Join();
			// E.g. 22050 average bytes per second and 5 tenths gives 2205 × 5 = 11025 bytes, half
			// a second per buffer.
			int BufferByteSize = m_BuffersWaveFormat.nAvgBytesPerSec / 10 * m_Buffer_Length_In_Tenth_Of_A_Seconds;
			AllocateBuffers(BufferByteSize, m_BufferCount);
			// A device that cannot be opened, or a buffer it cannot prepare, plays nothing: the thread closes what it opened and ends.
			if (!Initialize(m_Device))
				m_Terminated = true;
			try
			{
				// A thread replaced by a later Start stops looping even without termination.
				while (m_Thread == Thread.CurrentThread && !m_Terminated)
				{
					// Find buffer to fill
					m_Buffers[m_CurrentBuffer].WaitFor();
					// A stream terminated while waiting fills nothing more: its stopped event may have loaded a track already.
					if (m_Terminated)
						break;
					OnFillBuffer(m_Buffers[m_CurrentBuffer]);
					m_Buffers[m_CurrentBuffer].Play();
					m_CurrentBuffer = NextBuffer();
				}
			}
			finally
			{
				// Also when Dispose aborts the thread: the device is closed and the buffers freed.
				WaveNative.waveOutReset(m_WaveOut);
				WaveNative.waveOutClose(m_WaveOut);
				FreeBuffers();
				m_WaveOut = IntPtr.Zero;
			}
			Debug.WriteLine("Waveout thread - Ending.");
		}

		private void AllocateBuffers(int BufferSize, int BufferCount)
		{
			m_Buffers = new WaveOutBuffer[BufferCount];
			for (int i = 0; i < BufferCount; i++)
			{
				m_Buffers[i] = new WaveOutBuffer(this, BufferSize);
				m_Buffers[i].bufferid = i;
			}
		}

		private void FreeBuffers()
		{
			for (int i = 0; i < m_Buffers.Length; i++)
			{
				// Headers are unprepared before each buffer is disposed, matching their
				// preparation after the device opened.
				m_Buffers[i].UnprepareHeader();
				m_Buffers[i].Dispose();
			}
		}

		private bool Initialize(int DeviceID)
		{
			int result = WaveNative.waveOutOpen(out m_WaveOut, DeviceID, m_BuffersWaveFormat, m_BufferProc, 0, WaveNative.CALLBACK_FUNCTION);
			if (result != WaveNative.MMSYSERR_NOERROR)
			{
				return false;
			}

			// Header must be prepared after waveOutOpen() call
			for (int i = 0; i < m_Buffers.Length; i++)
			{
				if (!m_Buffers[i].PrepareHeader()) return false;
			}
			int vol;
			WaveNative.waveOutGetVolume(m_WaveOut,out vol);

			return true;
		}

		/// <summary>
		/// Only stores the settings; nothing is opened or allocated until Start.
		/// </summary>
		public WaveOut(int Device, WaveFormat BuffersWaveFormat, int Buffer_Length_In_Tenth_Of_A_Seconds, int BufferCount)
		{
			m_Disposed = false;
			m_BuffersWaveFormat = BuffersWaveFormat;
			m_Buffer_Length_In_Tenth_Of_A_Seconds = Buffer_Length_In_Tenth_Of_A_Seconds;
			m_BufferCount = BufferCount;
			m_Device = Device;
		}


		~WaveOut()
		{
			Dispose();
		}

		public void Dispose()
		{
			m_Disposed = true;
			if (m_Thread != null)
			{
				try
				{
					// A never-started thread holds no device, so it is only dropped.
					if (m_Thread.ThreadState != ThreadState.Unstarted)
					{
						m_Thread.Abort();
						m_Thread.Join();
					}
				}
				finally
				{
					m_Thread = null;
				}
			}
			GC.SuppressFinalize(this);
		}

		public bool Streaming
		{
			// False as soon as Stop is called, even while the thread is still finishing its last
			// buffer.
			get { return m_Thread != null && m_Thread.IsAlive && !m_Terminated; }
		}

		public void Start()
		{
			if (!Streaming)
			{
				// A stopped thread may still wait for its last buffer: the new one starts once it has closed its device.
				Thread l_Stopping = m_Thread;
				m_Terminated = false;
				m_Thread = new Thread(new ParameterizedThreadStart(ThreadProc));
				m_Thread.IsBackground = true;
				m_Thread.Start(l_Stopping);
			}
		}

		public void Stop()
		{
			// The thread notices the flag only after its current wait ends.
			m_Terminated = true;
		}
	}
}
