/*
 * Builds a two-channel Session from a Phaser text file, or returns null when the file is not one
 * it recognises. Import reads every line into memory and checks the version on the fourth line. It
 * counts the entries under "[Playlist]" to size the session. It then walks the "[Templates]"
 * section up to "[EOF]": a blank line moves to the next track, and a "Template->Field=Value" line
 * sets one value on the left (index 0) or right (index 1) sub-track. Output level, cycle duration
 * and cycle count are collected per track in arrays. They are combined into track time and volume
 * change only after every line is read.
 */
using System;
using System.IO;
using System.Collections;

namespace SolvoTra.SignalGenerator.Importers
{
	/// <summary>
	/// Summary description for PhaserImporter.
	/// </summary>
	public class PhaserImporter : Importer
	{
		private Stream m_PhaserStream;
		public PhaserImporter(Stream PhaserStream)
		{
			m_PhaserStream = PhaserStream;
		}

		/// <summary>
		/// Empty values count as zero; any other text goes to double.Parse, whose exceptions reach
		/// Import's catch.
		/// </summary>
		private double StringToDouble(string str)
		{
			if (str == "")
				return 0.0;
			else
				// Phaser files write a decimal point, whatever the culture the program runs under.
				return double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
		}

		public Session Import(string SessionName, string Username)
		{
			// Two sub-tracks per track: fields ending in Left go to index 0, fields ending in
			// Right to index 1.
			Session RetVal = new Session(2);
			RetVal.Creation_DateTime	= DateTime.Now;
			RetVal.Modification_DateTime= DateTime.Now;
			RetVal.Creator_Username		= Username;
			RetVal.Session_Name			= SessionName;

			int i = 0;
			int Count = 0;

			// The stream is read to its end but left open.
			StreamReader reader = new StreamReader(m_PhaserStream);
			ArrayList StreamArray = new ArrayList();
			while (reader.Peek() > -1)
				StreamArray.Add(reader.ReadLine());

			// The version is the fourth line; a shorter file is no Phaser file either.
			if (StreamArray.Count < 4 ||
				(string)StreamArray[3] != "Phaser 3.0.010820" &&
				(string)StreamArray[3] != "Phaser 3.0.010420 [RC 2]" &&
				(string)StreamArray[3] != "Phaser 3.0.020202" &&
				(string)StreamArray[3] != "Phaser 3.0.001212 [RC 1]" &&
				(string)StreamArray[3] != "Phaser 3.0.001110 [beta 2]")
			{
				return null;
			}

			while ((i < StreamArray.Count) && ((string)StreamArray[i] != "[Playlist]"))
				i++;
			if (i >= StreamArray.Count)
				return null;

			i++;
			// Each non-blank line after "[Playlist]", up to the first blank line, counts as one
			// track; with none the result is null.
			while ((i < StreamArray.Count) && ((string)StreamArray[i] != ""))
			{
				Count++;
				i++;
			}
			if (Count == 0)
				return null;

			while ((i < StreamArray.Count) && ((string)StreamArray[i] != "[Templates]"))
				i++;
			if (i >= StreamArray.Count)
				return null;

			i++;
			// Tracks are added until the session holds one per playlist entry.
			while (RetVal.Tracks < Count)
				RetVal.AddTrack(0, 1);

			double[] OLs = new double[Count];
			double[] DoCs = new double[Count];
			double[] Nocs = new double[Count];

			int Track = 0;
			// for each element...
			while ((i < StreamArray.Count) &&
				   ((string)StreamArray[i] != "[EOF]"))
			{
				// A blank line advances the track index; a line whose "->" is missing or at
				// position zero is skipped with no effect.
				int location = ((string)StreamArray[i]).IndexOf("->");
				if ((string)StreamArray[i] == "")
				{
					Track++;
					i++;
				}
				else
				{
					if (location > 0)
					{
						// The template name before "->" is not used; only the field and value
						// after it matter.
						string Template = ((string)StreamArray[i]).Substring(0, location);
						string items = ((string)StreamArray[i]).Substring(location + 2,
							((string)StreamArray[i]).Length - (location + 2));
						int pos = items.IndexOf("=");
						string field = items.Substring(0, pos);
						string val = items.Substring(pos + 1, items.Length - (pos + 1));
						try
						{
							switch (field)
							{
								case "Frequency Left":
									RetVal[Track][0].BF = StringToDouble(val);
									break;
								case "Frequency Right":
									RetVal[Track][1].BF = StringToDouble(val);
									break;
								// Only the exact text "0" leaves modulation off. A negative
								// frequency is stored as its magnitude with a phase shift of 0.5;
								// for example, "-4" gives MF 4, PS 0.5 and the flag set.
								case "(AM) Mod.-Freq. Left":
									if (val != "0")
										RetVal[Track][0].PAM_Act = true;
									double LPAMMF = StringToDouble(val);
									if (LPAMMF < 0)
									{
										LPAMMF = Math.Abs(LPAMMF);
										RetVal[Track][0].PAM_PS = 0.5;
									}
									RetVal[Track][0].PAM_MF = LPAMMF;
									break;
								case "(AM) Mod.-Freq. Right":
									if (val != "0")
										RetVal[Track][1].PAM_Act = true;
									double RPAMMF = StringToDouble(val);
									if (RPAMMF < 0)
									{
										RPAMMF = Math.Abs(RPAMMF);
										RetVal[Track][1].PAM_PS = 0.5;
									}
									RetVal[Track][1].PAM_MF = RPAMMF;
									break;
								case "(AM) Mod.-Depth Left":
									RetVal[Track][0].PAM_MD = StringToDouble(val);
									break;
								case "(AM) Mod.-Depth Right":
									RetVal[Track][1].PAM_MD = StringToDouble(val);
									break;
								case "(FM) Mod.-Freq. Left":
									if (val != "0")
										RetVal[Track][0].BFM_Act = true;

									double LBFMMF = StringToDouble(val);
									if (LBFMMF < 0)
									{
										LBFMMF = System.Math.Abs(LBFMMF);
										RetVal[Track][0].BFM_PS = 0.5;
									}
									RetVal[Track][0].BFM_MF = LBFMMF;
									break;
								case "(FM) Mod.-Freq. Right":
									if (val != "0")
										RetVal[Track][1].BFM_Act = true;

									double RBFMMF = StringToDouble(val);
									if (RBFMMF < 0)
									{
										RBFMMF = Math.Abs(RBFMMF);
										RetVal[Track][1].BFM_PS = 0.5;
									}
									RetVal[Track][1].BFM_MF = RBFMMF;
									break;
								case "(FM) +/- Dev. Left":
									RetVal[Track][0].BFM_MD = StringToDouble(val);
									break;
								case "(FM) +/- Dev. Right":
									RetVal[Track][1].BFM_MD = StringToDouble(val);
									break;
								// On time is held at 0.1 or more and applied to both channels.
								case "Ton":
									double Ton = StringToDouble(val);
									if (Ton < 0.1)
										Ton = 0.1;

									RetVal[Track][0].TOn = Ton;
									RetVal[Track][1].TOn = Ton;
									break;
								case "Toff":
									RetVal[Track][0].TOff = StringToDouble(val);
									RetVal[Track][1].TOff = StringToDouble(val);
									break;
								// Negative attack times become zero and apply to both channels.
								case "Tatt":
									double Tatt = StringToDouble(val);
									if (Tatt < 0)
										Tatt = 0;

									RetVal[Track][0].TAtt = Tatt;
									RetVal[Track][1].TAtt = Tatt;
									break;
								// Amplitude and output level are in percent, so 75 becomes 0.75.
								case "Starting Amplitude":
									RetVal[Track][1].Vol = StringToDouble(val) / 100;
									RetVal[Track][0].Vol = StringToDouble(val) / 100;
									break;
								case "Output Level":
									OLs[Track] = StringToDouble(val) / 100;
									break;
								case "Duration of Cycle":
									DoCs[Track] = StringToDouble(val);
									break;
								case "Number of Cycles":
									Nocs[Track] = StringToDouble(val);
									break;
								// Each pulse mode builds a fresh pattern for both channels; an
								// unknown mode makes the whole import return null.
								case "PulseMode":
									switch (val)
									{
										case "Sine":
											SoundPattern Sine = new SoundPattern(null, 360, 0, .1);
											Sine.SetAsSine();
											RetVal[Track][0].BF_Pattern = Sine.Pattern;
											RetVal[Track][1].BF_Pattern = Sine.Pattern;
											break;
										case "bPulse":
											SoundPattern BiPolar = new SoundPattern(null, 360, 0, .1);
											BiPolar.SetAsBiPolar();
											RetVal[Track][0].BF_Pattern = BiPolar.Pattern;
											RetVal[Track][1].BF_Pattern = BiPolar.Pattern;
											break;
										case "uPulse":
											SoundPattern UniPolar = new SoundPattern(null, 360, 0, .1);
											UniPolar.SetAsUniPolar();
											RetVal[Track][0].BF_Pattern = UniPolar.Pattern;
											RetVal[Track][1].BF_Pattern = UniPolar.Pattern;
											break;
										default:
											return null;
									}
									break;
								case "Left":
									if (val == "0")
										RetVal[Track][0].TOff = 0;
									break;
								case "Right":
									if (val == "0")
										RetVal[Track][1].TOff = 0;
									break;
								// Sample rate is accepted but ignored.
								case "SampleRate":
									break;
								case "Filename":
									RetVal[Track].TrackName = val;
									break;
								// An unrecognised field rejects the whole file with null, not just
								// that line.
								default:
									return null;
							}
						}
						catch (Exception)
						{
							// A failure while applying a field is reported with the file's 1-based
							// line number.
							throw new Exception("Error parsing line " + (i+1).ToString());
						}
					}
					i++;
				}
			}

			for (int x=0; x < Count; x++)
			{
				// Example: a 60 s cycle repeated 5 times gives 300 s.
				RetVal[x].TrackTime = DoCs[x] * Nocs[x];

				// Rate per second that moves Vol to the output level over the track; for example,
				// 0.5 to 0.8 over 300 s gives 0.001. A zero track time gives an infinite or NaN
				// rate instead of an exception, since this is floating-point division.
				RetVal[x][0].VolC = (OLs[x] - RetVal[x][0].Vol) / RetVal[x].TrackTime;
				RetVal[x][1].VolC = (OLs[x] - RetVal[x][1].Vol) / RetVal[x].TrackTime;

				// The modulation patterns are always sine, whatever the pulse mode set for
				// BF_Pattern.
				SoundPattern Sine = new SoundPattern(null, 360, 0, .1);
				Sine.SetAsSine();
				RetVal[x][0].BFM_Pattern = Sine.Pattern;
				RetVal[x][1].BFM_Pattern = Sine.Pattern;
				RetVal[x][0].PAM_Pattern = Sine.Pattern;
				RetVal[x][1].PAM_Pattern = Sine.Pattern;
				RetVal[x][0].SAM_Pattern = Sine.Pattern;
				RetVal[x][1].SAM_Pattern = Sine.Pattern;
			}

			return RetVal;
		}
	}
}
