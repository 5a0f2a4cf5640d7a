/*
 * Encodes every track of a session into its own MP3 file using the Lame_encDll encoder. Export
 * walks the tracks and derives one file name per track. For each track it opens an encoder stream
 * with InitMp3, steps the generator frame by frame, and feeds each channel's 16-bit sample to
 * Write. It then flushes and releases the encoder with CloseMp3 before closing the file. Write
 * holds bytes in a fixed-size input buffer sized from the encoder's report, so the encoder gets
 * whole chunks until the final partial flush. Buffers, handle and writer are rebuilt per track, so
 * InitMp3 must run before the first Write and CloseMp3 before the writer is closed.
 */
using System;
using System.IO;
using System.Threading;
using SolvoTra.SignalGenerator.Lame;

namespace SolvoTra.SignalGenerator.Exporters
{
    class Mp3Exporter : Exporter
    {
		FileStream m_Mp3File;
		BinaryWriter m_Writer;
		/// <summary>
		/// Cleared by InitMp3 and set by CloseMp3, so one encoder stream is flushed and closed at
		/// most once.
		/// </summary>
		bool closed;

		/// <summary>
		/// The encoder is told 16 bits per sample at the output rate and channel count, which
		/// matches the short values Export writes.
		/// </summary>
		BE_CONFIG m_Mp3Config; 

		// Encoder variables
		uint m_hLameStream;

		// Variables
		uint m_InputSamples;
		/// <summary>
		/// beInitStream fills this in, along with m_InputSamples and m_hLameStream; m_OutBuffer is
		/// allocated to this size.
		/// </summary>
		uint m_OutBufferSize;
		byte[] m_InBuffer;
		/// <summary>
		/// Bytes waiting in m_InBuffer, zero when empty; when Write returns it is always below
		/// m_InBuffer.Length, because a full buffer is encoded at once.
		/// </summary>
		int m_InBufferPos;
		byte[] m_OutBuffer;

		string m_Filename = "";
 
		public Mp3Exporter(string Filename,
						   SolvoTra.SignalGenerator.WaveLib.WaveFormat WF,
						   SignalGenerator Parent,
						   Session session) : base(WF, Parent, session) 
        {
			m_Filename = Filename;
			// Initialize the MP3 exporter with a 128kbit/s CBR rate
			m_Mp3Config = new BE_CONFIG(new WaveLib.WaveFormat(WF.nSamplesPerSec,
									16, WF.nChannels), 128);
		}

		/// <summary>
		/// Example: with a 4608-byte chunk and 2-byte writes, the first call stores 2 bytes through
		/// the last branch. Later calls top up through the first branch, and the 2304th write fills
		/// the buffer, encodes it and resets the position.
		/// </summary>
		private void Write(byte[] buffer, int index, int count)
		{
			int todo = 0;
			uint outSize = 0;
			while (count > 0)
			{
				// fill buffer
				if (m_InBufferPos > 0)
				{
					todo = Math.Min(count, m_InBuffer.Length - m_InBufferPos);

					Buffer.BlockCopy(buffer, index, m_InBuffer, m_InBufferPos, todo);
					m_InBufferPos += todo;
					index += todo;
					count -= todo;

					if (m_InBufferPos >= m_InBuffer.Length)
					{
						m_InBufferPos = 0;

						uint err = Lame_encDll.EncodeChunk(m_hLameStream, m_InBuffer, m_OutBuffer, ref outSize);
						if (err == Lame_encDll.BE_ERR_SUCCESSFUL)
						{
							if (outSize > 0)
								m_Writer.Write(m_OutBuffer, 0, (int)outSize);
						}
						else
							throw new ApplicationException(string.Format(
								"Lame_encDll.EncodeChunk failed with the error code {0}", err));
					}
				}
				else if (count >= m_InBuffer.Length)
				{
					// A whole chunk is encoded straight from the caller's array, skipping the
					// copy; this is reached only when nothing is pending, so byte order is kept.
					uint err = Lame_encDll.EncodeChunk(m_hLameStream, buffer, index, (uint)m_InBuffer.Length, m_OutBuffer, ref outSize);
					if (err == Lame_encDll.BE_ERR_SUCCESSFUL)
					{
						if (outSize > 0)
							m_Writer.Write(m_OutBuffer, 0, (int)outSize);
					}
					else
						throw new ApplicationException(string.Format(
							"Lame_encDll.EncodeChunk failed with the error code {0}", err));
						
					count -= m_InBuffer.Length;
					index += m_InBuffer.Length;
				}
				else
				{
					// Fewer bytes than a chunk with an empty buffer: they wait here for later
					// calls or for CloseMp3.
					Buffer.BlockCopy(buffer, index, m_InBuffer, 0, count);
					m_InBufferPos = count;
					index += count;
					count = 0;
				}
			}
		}
	
		private static string ToFileNamePart(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return name;
		}

		private void InitMp3()
		{
			// Init the MP3 Stream 
			uint err = Lame_encDll.beInitStream(m_Mp3Config, ref m_InputSamples, ref m_OutBufferSize, ref m_hLameStream);
			if (err != Lame_encDll.BE_ERR_SUCCESSFUL)
				throw new ApplicationException( 
					string.Format("Lame_encDll.beInitStream failed with the error code {0}", err));

			// Prepare the buffers...
			closed = false;
			// m_InputSamples counts 16-bit samples, so the byte buffer is twice that long.
			m_InBuffer = new byte[m_InputSamples * sizeof(short)];	// Read buffer
			m_InBufferPos = 0;
			m_OutBuffer = new byte[m_OutBufferSize];
		}

		private void CloseMp3()
		{
			if (!closed)
			{
				try
				{
					uint err;
					uint dwWrite = 0;

					// write last buffer
					if (m_InBufferPos > 0)
					{
						// Pending bytes go out as a short last chunk before beDeinitStream returns
						// the encoder's remaining output; a failed code here only skips the write.
						err = Lame_encDll.EncodeChunk(m_hLameStream, m_InBuffer, 0, (uint)m_InBufferPos, m_OutBuffer, ref dwWrite);
						if ((err == Lame_encDll.BE_ERR_SUCCESSFUL) && (dwWrite > 0))
							m_Writer.Write(m_OutBuffer, 0, (int)dwWrite);
					}

					dwWrite = 0;
					err = Lame_encDll.beDeinitStream(m_hLameStream, m_OutBuffer, ref dwWrite);
					if ((err == Lame_encDll.BE_ERR_SUCCESSFUL) && (dwWrite > 0))
						m_Writer.Write(m_OutBuffer, 0, (int)dwWrite);
				}
				finally
				{
					// The handle is released even when a flush write throws.
					Lame_encDll.beCloseStream(m_hLameStream);
				}
			}
			closed = true;
		}

        protected override void Export()
        {
            Exporting();

            for (int t = 0; t < m_Session.Tracks; t++)
            {
				string TrackName = m_Session[t].TrackName;
				// The ".wav" suffix is matched regardless of case and stripped before invalid
				// file-name characters become underscores.
				if (TrackName.ToLower().EndsWith(".wav"))
					TrackName = TrackName.Remove(TrackName.Length - 4, 4);
				TrackName = ToFileNamePart(TrackName);
				// Example: m_Filename C:\out\mix.mp3 with track Intro.wav gives
				// C:\out\mix.Intro.mp3.
				string NewFileName = 
					Path.GetDirectoryName(m_Filename) + "\\" +
					Path.GetFileNameWithoutExtension(m_Filename) +
					"." + TrackName + Path.GetExtension(m_Filename);

				InitMp3();
                m_Mp3File = new FileStream(NewFileName, FileMode.Create);
                m_Writer = new BinaryWriter(m_Mp3File);

                m_Parent.Load(m_Session[t]);
                
                // TrackTime seconds times the sample rate; for example, 120 s at 44100 Hz gives
                // 5,292,000 frames.
                long Samples = (int)(m_Session[t].TrackTime * m_WF.nSamplesPerSec);
                for (long s = 0; s < Samples; s++)
                {
                    Step();
                    for (int c = 0; c < m_WF.nChannels; c++)
                    {
                        short Sample = (short)m_Parent.GeneratorInfo[c];

						// BitConverter gives the two bytes in the machine's byte order, and
						// channels are interleaved frame by frame.
						Write(BitConverter.GetBytes(Sample), 0, 2);
					}
                    // The percentage runs from 0 to 99 within a track because s stays below
                    // Samples; a zero-length track never reaches this division.
                    ExportComplete((byte)((s * 100) / Samples), "Exporting: " + NewFileName);
                }

                // Must precede m_Writer.Close, since it writes the final frames through m_Writer.
                CloseMp3();
								
                m_Writer.Close();
                m_Writer = null;
                m_Mp3File = null;
            }

            Thread.Sleep(1000);
            ExportComplete();
        }
    }
}
