namespace SolvoTra.SignalGenerator.Exporters
{
	using System.Threading;
	using System.IO;

	/// <summary>
	/// Exporter that produces Wave files
	/// </summary>
	public class WaveExporter : SolvoTra.SignalGenerator.Exporters.Exporter
	{

		private string m_Filename = "";

		private System.IO.FileStream m_WaveFile;
		private System.IO.BinaryWriter m_Writer;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Filename">Filename to use for export</param>
		/// <param name="WF">WaveFormat</param>
		/// <param name="Parent">SignalGenerator parent</param>
		public WaveExporter(string Filename, SolvoTra.SignalGenerator.WaveLib.WaveFormat WF, SignalGenerator Parent, Session session) :
			base(WF, Parent, session)
		{
			m_Filename = Filename;
		} 

		/// <summary>
		/// Write one wave file per track of the session
		/// </summary>
		protected override void Export()
		{
			// Samples are written as 16-bit shorts, so the header must declare 16 bits whatever
			// the passed format held.
			m_WF.wBitsPerSample = 16;

			Exporting();

			for(int t=0; t<m_Session.Tracks; t++)
			{
				// Each track goes to its own file named base.track.ext beside the chosen file, for
				// example C:\out\test.wav with track Tone gives C:\out\test.Tone.wav.
				string track = this.m_Session[t].TrackName;

				//Strip a .wav extension from the track name
				if(track.ToLower().EndsWith(".wav"))
				{
					// The check ignores case, so "Tone.WAV" also becomes "Tone".
					track = track.Remove(track.Length-4,4);
				}

				//Keep the track name to a single file name part
				track = FileNamePart(track);

				//Generate the file name
				string fname = Path.GetDirectoryName(m_Filename) + "\\" + Path.GetFileNameWithoutExtension(this.m_Filename) + 
					"." + track + Path.GetExtension(m_Filename);
				// Counts the data bytes written, used afterwards to patch the sizes in the header.
				int Datalen = 0;


				// FileMode.Create replaces any existing file of the same name.
				m_WaveFile = new System.IO.FileStream( fname, System.IO.FileMode.Create);
				m_Writer = new System.IO.BinaryWriter(m_WaveFile);

				// Header and parameters
				WriteRIFFStart();
				m_Parent.Load(m_Session[t]);
				// Number of sample frames, truncated; for example 2.5 s at 44100 Hz gives 110250
				// frames.
				int frames = (int)(m_Session[t].TrackTime * m_WF.nSamplesPerSec);
				for (int cnt = 0; cnt < frames; cnt++)
				{
					// Advances the generator so GeneratorInfo holds the values for the next frame.
					this.Step();

					// Do all channels
					for (int channel = 0; channel < m_WF.nChannels; channel++)
					{
						// One value per channel; the cast to short runs unchecked, so values
						// outside the short range wrap.
						short s = (short)m_Parent.GeneratorInfo[channel];

						m_Writer.Write(s);
						// Adds 2 bytes per channel sample at 16 bits.
						Datalen += m_WF.wBitsPerSample / 8;
					}

					// Compute completion percentage
					ExportComplete((byte)((long)cnt*100/frames),"Exporting: " + fname );
				}

				// Fill in remaining header
				WriteRIFFEnd(Datalen);

				// Close file	
				m_Writer.Close();
				m_Writer = null;
				m_WaveFile = null;
			}
			Thread.Sleep(1000);
			ExportComplete();
		}

		/// <summary>
		/// Replace characters that are not allowed in a file name.
		/// </summary>
		/// <param name="name">Name to convert</param>
		/// <returns>The name with invalid characters replaced by '_'</returns>
		private static string FileNamePart(string name)
		{
			// For example "a/b" becomes "a_b", so the track name cannot change the directory of
			// the file.
			char[] invalid = Path.GetInvalidFileNameChars();
			char[] chars = name.ToCharArray();
			for(int i=0; i<chars.Length; i++)
			{
				if(System.Array.IndexOf(invalid, chars[i]) >= 0)
					chars[i] = '_';
			}
			return new string(chars);
		}

		/// <summary>
		/// Write Wave file beginning information.
		/// </summary>
		private void WriteRIFFStart()
		{
			// RIFF signature and WAVE format tag
			char[] RIFF = new char[] { 'R', 'I', 'F', 'F' };
			char[] WAVE = new char[] { 'W', 'A', 'V', 'E' };

			// fmt tag of the wave format chunk
			char[] fmt = new char[] { 'f', 'm', 't', ' ' };

			// data chunk tag
			char[] data = new char[] { 'd', 'a', 't', 'a' };
			short wFormatTag = (short)WaveLib.WaveFormats.Pcm;
			int mmioFMTSize = 16;
			int mmioDATASize = 0;
			short blockAlign = 0;

			// Calculate block align
			if (8 == m_WF.wBitsPerSample && 1 == m_WF.nChannels)
				blockAlign = 1;
			else if (8 == m_WF.wBitsPerSample && 2 == m_WF.nChannels || 16 == m_WF.wBitsPerSample && 1 == m_WF.nChannels) 
				blockAlign = 2;
			else if (16 == m_WF.wBitsPerSample && 2 == m_WF.nChannels)
				blockAlign = 4;
			else if (32 == m_WF.wBitsPerSample && 2 == m_WF.nChannels)
				blockAlign = 8;

			// Write start fields
			m_Writer.Write(RIFF);
			// RIFF size is written as 0 here and patched by WriteRIFFEnd once the data length is
			// known.
			m_Writer.Write(mmioDATASize);
			m_Writer.Write(WAVE);
			m_Writer.Write(fmt);
			m_Writer.Write(mmioFMTSize);
			// Format section
			m_Writer.Write(wFormatTag);
			m_Writer.Write(m_WF.nChannels);
			m_Writer.Write(m_WF.nSamplesPerSec);
			m_Writer.Write(m_WF.nSamplesPerSec * m_WF.nChannels * m_WF.wBitsPerSample / 8);
			m_Writer.Write(blockAlign);
			m_Writer.Write(m_WF.wBitsPerSample);
			// Data chunk header
			m_Writer.Write(data);
			// Data chunk length placeholder at offset 40, also patched by WriteRIFFEnd.
			m_Writer.Write(0);
		}

		/// <summary>
		/// Write the last section of the file, setting the appropriate length of data.
		/// </summary>
		/// <param name="DataLength">Size of the data section</param>
		private void WriteRIFFEnd(int DataLength)
		{
			// Write RIFF chunk length
			m_Writer.Seek(4, System.IO.SeekOrigin.Begin);
			// The RIFF size counts everything after its own field: 4 for WAVE, 24 for the fmt
			// chunk and 8 for the data header, so 1000 data bytes give 1036.
			m_Writer.Write(DataLength + 36);

			// Write Data Length
			m_Writer.Seek(40, System.IO.SeekOrigin.Begin);
			// Offset 40 is 12 bytes of RIFF header, 24 of fmt chunk and the 4-byte data tag.
			m_Writer.Write(DataLength);
		}

	}
}
