using System;

namespace SolvoTra.SignalGenerator
{
	/// <summary>
	/// This class can generate sounds only with Pulse Code Modulation (PCM) format.
	/// </summary>
	public class SignalGenerator: Stepable, IDisposable
	{
		private WaveLib.WaveOut m_Waveout;
		private GeneratorInformation [] m_GeneratorInfo;
		private IndicatorsInformation [] m_IndicatorsInfo;
		private double [] m_Prev_Volume;
		private WaveLib.WaveFormat m_WF;
		private int m_DeviceID;
		/// <summary>
		/// The default track length is 120 seconds. Load overwrites it and Save copies it back to
		/// the Track.
		/// </summary>
		private double m_TrackTime = 120;
		/// <summary>
		/// The ChangeTime reported to Stepable is 0.01.
		/// </summary>
		private double m_ChangeTime = 0.01;
		private bool m_IsStreaming;
		private Exporters.WaveExporter m_WaveExporter;
		private Exporters.Mp3Exporter m_Mp3Exporter;
		private System.Windows.Forms.Timer StopBufferTimer;
		private ExternalDevices.ET312 m_ET312 = SolvoTra.ExternalDevices.ET312.GetET312Controller();
		private bool m_Disposed;
		private ulong m_StepCount;

		public event StreamEvent SoundStreamStarted;
		public event StreamEvent SoundStreamStopped;
		public delegate void LoadingTrackDlg();
		public event LoadingTrackDlg OnLoadingTrack;
		public delegate void TrackLoadedDlg(Track Trk);
		public event TrackLoadedDlg OnTrackLoaded;
		public delegate void NewExporterDlg(Exporters.Exporter exporter);
		public event NewExporterDlg OnNewExporter;


		public bool IsStreaming { get { return m_IsStreaming; } }
		public override int Channels { get {return m_WF.nChannels;} }
		public override int SamplesPerSecond { get {return m_WF.nSamplesPerSec;} }
		public override double ChangeTime { get {return m_ChangeTime;} }
		public override ulong StepCount { get { return m_StepCount; } }
		public double TrackTime { get { return m_TrackTime; } set { m_TrackTime = value; } }
		public ExternalDevices.ET312 ET312Controller { get { return m_ET312; } }
		public GeneratorInformation [] GeneratorInfo { get{ return m_GeneratorInfo; } }
		public IndicatorsInformation [] IndicatorsInfo { get{ return m_IndicatorsInfo; } }
		public WaveLib.WaveFormat Format { get { return m_WF; } }

		protected void LoadingTrack()
		{
			if(OnLoadingTrack != null)
				OnLoadingTrack();
		}
	
		protected void TrackLoaded(Track Trk)
		{
			if(OnTrackLoaded != null)
				OnTrackLoaded(Trk);
		}

		protected void NewExporter(Exporters.Exporter exporter)
		{
			if(OnNewExporter != null)
				OnNewExporter(exporter);
		}

		/// <summary>
		/// Raises the SoundStreamStarted event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		protected virtual void OnSoundStreamStarted(SignalGenerator sender)
		{
			m_IsStreaming = true;
			if (SoundStreamStarted != null)
				SoundStreamStarted(sender);
		}

		/// <summary>
		/// Raises the SoundStreamStopped event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		protected virtual void OnSoundStreamStopped(SignalGenerator sender)
		{
			m_IsStreaming = false;
			if (SoundStreamStopped != null)
				SoundStreamStopped(sender);
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="SignalGenerator"/> class.
		/// </summary>
		/// <param name="SG">A <see cref="SignalGenerator"/> that can contain 
		/// the preferences.</param>
		/// <param name="exporter">A <b>SolvoTra.SignalGenerator.Exporters.Exporter</b>.</param>
		public SignalGenerator(SignalGenerator SG, Exporters.Exporter exporter)
			: this(SG)
		{
			// The exporter advances this generator through its own OnStep events, so it renders
			// without using the device callback.
			exporter.OnStep +=new Exporters.Exporter.ExporterActionDlg(exporter_OnStep);
		}

		private void exporter_OnStep(Exporters.Exporter sender)
		{
			Step();
		}

		internal void StepOnce()
		{
			Step();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SignalGenerator"/> class.
		/// </summary>
		/// <param name="SG">A <see cref="SignalGenerator"/> that can contain 
		/// the preferences.</param>
		public SignalGenerator(SignalGenerator SG)
		{
			// The copy takes only the format and the device id from SG. Channel settings and track
			// time start fresh, and a new WaveOut is opened on the same device.
			m_Disposed = false;
			m_WF = SG.m_WF;
			m_DeviceID = SG.m_DeviceID;
			InitializeWaveout();
			InitializeStopBufferTimer();
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="SignalGenerator"/> class.
		/// </summary>
		/// <param name="WF">A <see cref="WaveLib.WaveFormat"/> that specifies the 
		/// data format of the sound output.</param>
		/// <param name="DeviceID">A DeviceID that specifies the device to open.</param>
		/// <remarks>
		/// The number of generators will be equal to the number of channels 
		/// specified in the WaveFormat. 
		/// </remarks>
		public SignalGenerator(WaveLib.WaveFormat WF, int DeviceID)
		{
			m_Disposed = false;
			m_WF = WF;
			m_DeviceID = DeviceID;
			InitializeWaveout();
			InitializeStopBufferTimer();
		}

		private void InitializeStopBufferTimer()
		{
			StopBufferTimer = new System.Windows.Forms.Timer();
			// 300 ms gives the faded Volume time to reach zero before the device is stopped.
			StopBufferTimer.Interval = 300;
			StopBufferTimer.Enabled = false;
			StopBufferTimer.Tick +=new System.EventHandler(StopApplicationSoundBuffer);
		}

		private void InitializeWaveout()
		{
			// The arrays are sized from nChannels. Save and Load reject any Track whose SubTracks
			// count differs from this.
			m_Waveout= new WaveLib.WaveOut(m_DeviceID, m_WF, 1, 3);
			m_Waveout.OnFillBufferEvent += new WaveLib.WaveOut.FillBufferRequestDelegate(OnFillBufferEvent);
			m_GeneratorInfo = new GeneratorInformation[m_WF.nChannels];
			m_IndicatorsInfo = new IndicatorsInformation[m_WF.nChannels];
			for(int i=0; i < m_WF.nChannels; ++i)
			{
				m_GeneratorInfo[i] = new GeneratorInformation(this);
				m_IndicatorsInfo[i] = new IndicatorsInformation();
			}
		}

		/// <summary>
		/// The destructor.
		/// </summary>
		~SignalGenerator()
		{
			// Releases nothing: the device has a finalizer of its own, and the stop timer and the
			// ET312 controller (the one every generator shares, the exporters' copies too) are
			// managed objects that only Dispose touches.
		}


		/// <summary>
		/// Gets a bool that indicates whether this object is Disposed.
		/// </summary>
		/// <value>A bool indicating whether this object is Disposed.</value>
		public bool Disposed
		{
			get
			{
				return m_Disposed;
			}
		}

		/// <summary>
		/// Saves the track properties.
		/// </summary>
		/// <param name="Trk">A <see cref="SignalGenerator.Track"/> to save.</param>
		/// <returns>
		/// This returns <b>true</b> if the track were successefully saved.
		/// </returns>
		/// <remarks>
		/// The number of STracks in the Track must be equal to the number of
		/// GenerationInformation's that the Generator have.
		/// </remarks>		
		public bool Save(Track Trk)
		{
			// A channel-count mismatch returns false before anything is written to the track.
			if(Trk.SubTracks != m_GeneratorInfo.Length)
				return false;
			Trk.TrackTime = m_TrackTime;
			for(int i=0; i<m_GeneratorInfo.Length; ++i)
			{
				Trk[i].BF = m_GeneratorInfo[i].Base_Pattern.Frequency;
				Trk[i].BFC = m_GeneratorInfo[i].Base_Pattern.Frequency.ChangePerSecond;
				Trk[i].Vol = m_GeneratorInfo[i].Volume;
				Trk[i].VolC = m_GeneratorInfo[i].Volume.ChangePerSecond;
				Trk[i].TOn = m_GeneratorInfo[i].TState.TOn;
				Trk[i].TOff =m_GeneratorInfo[i].TState.TOff;
				Trk[i].TAtt = m_GeneratorInfo[i].TState.TAtt;
				Trk[i].BF_Pattern = m_GeneratorInfo[i].Base_Pattern.Pattern;
				Trk[i].BFM_Pattern = m_GeneratorInfo[i].Frequency_Modulation.Pattern;
				Trk[i].BFM_PS = m_GeneratorInfo[i].Frequency_Modulation.PhaseShift;
				Trk[i].BFM_Act = m_GeneratorInfo[i].Frequency_Modulation.Active;
				Trk[i].BFM_MF = m_GeneratorInfo[i].Frequency_Modulation.Frequency;
				Trk[i].BFM_MFC = m_GeneratorInfo[i].Frequency_Modulation.Frequency.ChangePerSecond;
				Trk[i].BFM_MD = m_GeneratorInfo[i].Frequency_Modulation.Depth;
				Trk[i].BFM_MDC = m_GeneratorInfo[i].Frequency_Modulation.Depth.ChangePerSecond;
				Trk[i].PAM_Pattern = m_GeneratorInfo[i].Primary_Amplitude.Pattern;
				Trk[i].PAM_PS = m_GeneratorInfo[i].Primary_Amplitude.PhaseShift;
				Trk[i].PAM_Act = m_GeneratorInfo[i].Primary_Amplitude.Active;
				Trk[i].PAM_MF = m_GeneratorInfo[i].Primary_Amplitude.Frequency;
				Trk[i].PAM_MFC = m_GeneratorInfo[i].Primary_Amplitude.Frequency.ChangePerSecond;
				Trk[i].PAM_MD = m_GeneratorInfo[i].Primary_Amplitude.Depth;
				Trk[i].PAM_MDC = m_GeneratorInfo[i].Primary_Amplitude.Depth.ChangePerSecond;
				Trk[i].SAM_Pattern = m_GeneratorInfo[i].Secondary_Amplitude.Pattern;
				Trk[i].SAM_PS = m_GeneratorInfo[i].Secondary_Amplitude.PhaseShift;
				Trk[i].SAM_Act = m_GeneratorInfo[i].Secondary_Amplitude.Active;
				Trk[i].SAM_MF = m_GeneratorInfo[i].Secondary_Amplitude.Frequency;
				Trk[i].SAM_MFC = m_GeneratorInfo[i].Secondary_Amplitude.Frequency.ChangePerSecond;
				Trk[i].SAM_MD = m_GeneratorInfo[i].Secondary_Amplitude.Depth;
				Trk[i].SAM_MDC = m_GeneratorInfo[i].Secondary_Amplitude.Depth.ChangePerSecond;
			}
			return true;
		}

		/// <summary>
		/// Loads a track's properties.
		/// </summary>
		/// <param name="Trk">A <see cref="SignalGenerator.Track"/> to load.</param>
		/// <returns>
		/// This returns <b>true</b> if the track were successefully loaded.
		/// </returns>
		/// <remarks>
		/// The number of STracks in the Track must be equal to the number of
		/// GenerationInformation's that the Generator have.
		/// </remarks>		
		public bool Load(Track Trk)
		{
			LoadingTrack();
			// OnLoadingTrack has already fired by this point, even when this check returns false.
			if(Trk.SubTracks != m_GeneratorInfo.Length)
				return false;
			m_TrackTime = Trk.TrackTime;
			// Loading holds the same lock as the buffer fill, so the device callback never renders
			// a half-loaded track.
			lock(m_GeneratorInfo)
			{
				Reset();
				for(int i=0; i<m_GeneratorInfo.Length; ++i)
				{
					//Base_Pattern
					m_GeneratorInfo[i].Base_Pattern.Active = true;
					// Each pattern is built against a reference value: 6000 for the base, the
					// track's base frequency for frequency modulation, and 100 for both amplitude
					// modulations.
					m_GeneratorInfo[i].Base_Pattern.UpdatePattern(Trk[i].BF_Pattern, 6000);
					// Change limits are reset before Value is assigned, so the stored value is
					// applied without being rate-limited by the previous settings.
					m_GeneratorInfo[i].Base_Pattern.Frequency.ResetMinMaxChange();
					m_GeneratorInfo[i].Base_Pattern.Frequency.Value = Trk[i].BF;
					m_GeneratorInfo[i].Base_Pattern.Frequency.ChangePerSecond = Trk[i].BFC;
					//Volume
					m_GeneratorInfo[i].Volume.ResetMinMaxChange();
					// ForcedValue is used for Volume, while the other parameters use Value.
					m_GeneratorInfo[i].Volume.ForcedValue = Trk[i].Vol;
					m_GeneratorInfo[i].Volume.ChangePerSecond = Trk[i].VolC;
					//TState
					m_GeneratorInfo[i].TState.TOff.ResetMinMaxChange();
					m_GeneratorInfo[i].TState.TOff.Value = Trk[i].TOff;
					m_GeneratorInfo[i].TState.TOn.ResetMinMaxChange();
					m_GeneratorInfo[i].TState.TOn.Value = Trk[i].TOn;
					m_GeneratorInfo[i].TState.TAtt.ResetMinMaxChange();
					m_GeneratorInfo[i].TState.TAtt.Value = Trk[i].TAtt;
					// Setting MaxChange to Max lets TOffset jump straight back to 0.
					m_GeneratorInfo[i].TState.TOffset.MaxChange = m_GeneratorInfo[i].TState.TOffset.Max;
					m_GeneratorInfo[i].TState.TOffset.Value = 0;

					//Frequency_Modulation
					m_GeneratorInfo[i].Frequency_Modulation.Active =
						Trk[i].BFM_Act;
					m_GeneratorInfo[i].Frequency_Modulation.UpdatePattern(
						Trk[i].BFM_Pattern, Trk[i].BF);
					m_GeneratorInfo[i].Frequency_Modulation.Frequency.ResetMinMaxChange();
					m_GeneratorInfo[i].Frequency_Modulation.Frequency.Value = 
						Trk[i].BFM_MF;
					m_GeneratorInfo[i].Frequency_Modulation.Frequency.ChangePerSecond =
						Trk[i].BFM_MFC;
					m_GeneratorInfo[i].Frequency_Modulation.Depth.ResetMinMaxChange();
					m_GeneratorInfo[i].Frequency_Modulation.Depth.Value = 
						Trk[i].BFM_MD;
					m_GeneratorInfo[i].Frequency_Modulation.Depth.ChangePerSecond = 
						Trk[i].BFM_MDC;
					m_GeneratorInfo[i].Frequency_Modulation.PhaseShift = Trk[i].BFM_PS;
					//Primary_Amplitude
					m_GeneratorInfo[i].Primary_Amplitude.Active = 
						Trk[i].PAM_Act;
					m_GeneratorInfo[i].Primary_Amplitude.UpdatePattern(
						Trk[i].PAM_Pattern, 100);
					m_GeneratorInfo[i].Primary_Amplitude.Frequency.ResetMinMaxChange();
					m_GeneratorInfo[i].Primary_Amplitude.Frequency.Value = 
						Trk[i].PAM_MF;
					m_GeneratorInfo[i].Primary_Amplitude.Frequency.ChangePerSecond = 
						Trk[i].PAM_MFC;
					m_GeneratorInfo[i].Primary_Amplitude.Depth.ResetMinMaxChange();
					m_GeneratorInfo[i].Primary_Amplitude.Depth.Value = 
						Trk[i].PAM_MD;
					m_GeneratorInfo[i].Primary_Amplitude.Depth.ChangePerSecond = 
						Trk[i].PAM_MDC;
					m_GeneratorInfo[i].Primary_Amplitude.PhaseShift = Trk[i].PAM_PS;
					//Secondary_Amplitude
					m_GeneratorInfo[i].Secondary_Amplitude.Active = Trk[i].SAM_Act;
					m_GeneratorInfo[i].Secondary_Amplitude.UpdatePattern(
						Trk[i].SAM_Pattern, 100);
					m_GeneratorInfo[i].Secondary_Amplitude.Frequency.ResetMinMaxChange();
					m_GeneratorInfo[i].Secondary_Amplitude.Frequency.Value =
						Trk[i].SAM_MF;
					m_GeneratorInfo[i].Secondary_Amplitude.Frequency.ChangePerSecond =
						Trk[i].SAM_MFC;
					m_GeneratorInfo[i].Secondary_Amplitude.Depth.ResetMinMaxChange();
					m_GeneratorInfo[i].Secondary_Amplitude.Depth.Value = Trk[i].SAM_MD;
					m_GeneratorInfo[i].Secondary_Amplitude.Depth.ChangePerSecond =
						Trk[i].SAM_MDC;
					m_GeneratorInfo[i].Secondary_Amplitude.PhaseShift = Trk[i].SAM_PS;
				}
			}
			TrackLoaded(Trk);
			return true;
		}

		/// <summary>
		/// Starts a sound buffer.
		/// </summary>
		/// <returns>Returns true if a buffer is started.</returns>
		public bool StartSoundStream()
		{
			if (m_Waveout != null && !m_Waveout.Disposed)
			{
				// This empty lock only waits for any Load or buffer fill in progress to finish
				// before playback starts.
				lock(m_GeneratorInfo)
				{
				}
				// A start while a stop fades ends that stop first, so its timer tick does not stop
				// the new stream.
				if(StopBufferTimer.Enabled)
					StopApplicationSoundBuffer(StopBufferTimer, EventArgs.Empty);
				// Calling this again while already streaming does not restart the device, but it
				// still returns true.
				if(!IsStreaming)
				{
					m_Waveout.Start();
					OnSoundStreamStarted(this);
				}
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// Stops a sound buffer. The buffer must be running.
		/// </summary>
		/// <returns>Returns true if the buffer is stoped.</returns>	
		public bool StopSoundStream()
		{
			if(m_Waveout != null && !m_Waveout.Disposed)
			{
				// A stop already fading keeps the volumes it saved before the fade.
				if(StopBufferTimer.Enabled)
					return true;
				//Fade out the sound before stoping.
				m_Prev_Volume = new double[Channels];
				for(int i=0; i<Channels; ++i)
				{
					m_Prev_Volume[i] = m_GeneratorInfo[i].Volume;
					m_GeneratorInfo[i].Volume.ResetMinMaxChange();
					m_GeneratorInfo[i].Volume.Value = 0;
				}
				// The device is stopped later from the timer tick, not here. IsStreaming stays
				// true until that tick.
				StopBufferTimer.Enabled = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Resets the Generator to its default values.
		/// </summary>
		public void ResetToDefault()
		{
			for(int i=0; i<m_GeneratorInfo.Length; ++i)
			{
				//Volume
				m_GeneratorInfo[i].Volume.Value = 0.5;
				m_GeneratorInfo[i].Volume.ChangePerSecond = 0;
				//Base_Pattern
				m_GeneratorInfo[i].Base_Pattern.Frequency.Value = 600;
				m_GeneratorInfo[i].Base_Pattern.Frequency.ChangePerSecond = 0;
				//Frequency_Modulation
				m_GeneratorInfo[i].Frequency_Modulation.Active = false;
				m_GeneratorInfo[i].Frequency_Modulation.Depth.Value = 0;
				m_GeneratorInfo[i].Frequency_Modulation.Frequency.Value = 0;
				m_GeneratorInfo[i].Frequency_Modulation.PhaseShift = 0;
				//Primary_Amplitude
				m_GeneratorInfo[i].Primary_Amplitude.Active = false;
				m_GeneratorInfo[i].Primary_Amplitude.Depth.Value = 0;
				m_GeneratorInfo[i].Primary_Amplitude.Frequency.Value = 0;
				m_GeneratorInfo[i].Primary_Amplitude.PhaseShift = 0;
				//Secondary_Amplitude
				m_GeneratorInfo[i].Secondary_Amplitude.Active = false;
				m_GeneratorInfo[i].Secondary_Amplitude.Depth.Value = 0;
				m_GeneratorInfo[i].Secondary_Amplitude.Frequency.Value = 0;
				m_GeneratorInfo[i].Secondary_Amplitude.PhaseShift = 0;
			}
		}

		/// <summary>
		/// Export the current generated sound to a Wav file.
		/// </summary>
		/// <param name="Filename">Filename where to save the Wav file.</param>
		/// <param name="session">The current used session.</param>
		public void ExportWave(string Filename, Session session)
		{
			m_WaveExporter = new Exporters.WaveExporter(Filename, m_WF, this, session);
			NewExporter(m_WaveExporter);
			m_WaveExporter.Execute();
		}

		/// <summary>
		/// Export the current generated sound to a Mp3 file.
		/// </summary>
		/// <param name="Filename">Filename where to save the mp3 file.</param>
		/// <param name="session">The current used session.</param>
		public void ExportMp3(string Filename, Session session)
		{
			m_Mp3Exporter = new Exporters.Mp3Exporter(Filename, m_WF, this, session);
			NewExporter(m_Mp3Exporter);
			m_Mp3Exporter.Execute();
		}

		private void UpdateIndicators()
		{
			for(int i=0;i<m_GeneratorInfo.Length;++i)
			{
				// Indicators are shown only for modulations slower than 2 Hz and are scaled by
				// 100. Faster or inactive ones show 0.
				if(m_GeneratorInfo[i].Frequency_Modulation.Active &&
					m_GeneratorInfo[i].Frequency_Modulation.Frequency < 2)
					m_IndicatorsInfo[i].Frequency_Modulation_Indicator = 
						m_GeneratorInfo[i].Frequency_Modulation.Indicator*100;
				else
					m_IndicatorsInfo[i].Frequency_Modulation_Indicator = 0;

				if(m_GeneratorInfo[i].Primary_Amplitude.Active &&
					m_GeneratorInfo[i].Primary_Amplitude.Frequency < 2)
					m_IndicatorsInfo[i].Primary_Amplitude_Indicator =
						m_GeneratorInfo[i].Primary_Amplitude.Indicator*100;
				else
					m_IndicatorsInfo[i].Primary_Amplitude_Indicator = 0;

				if(m_GeneratorInfo[i].Secondary_Amplitude.Active &&
					m_GeneratorInfo[i].Secondary_Amplitude.Frequency < 2)
					m_IndicatorsInfo[i].Secondary_Amplitude_Indicator =
						m_GeneratorInfo[i].Secondary_Amplitude.Indicator*100;
				else
					m_IndicatorsInfo[i].Secondary_Amplitude_Indicator = 0;
			}
		}

		/// <summary>
		/// Resets all indicators to their starting values,
		/// index 0.
		/// </summary>
		public void ResetIndicators()
		{
			for(int i=0;i<m_GeneratorInfo.Length;++i)
			{
				m_IndicatorsInfo[i].Frequency_Modulation_Indicator = 0;
				m_IndicatorsInfo[i].Primary_Amplitude_Indicator = 0;
				m_IndicatorsInfo[i].Secondary_Amplitude_Indicator = 0;
			}
		}

		private void FillBuffer8Bit(WaveLib.WaveOutBuffer Buffer)
		{
			// Buffer.Size is split into frames of one sample per channel. Each frame takes exactly
			// one Step().
			int Frames = Buffer.Size / this.Channels;

			for(uint i = 0; i < Frames; ++i)
			{
				Step();
				for(int j=0; j < this.Channels; ++j)
					Buffer.DataBuffer[(i*this.Channels)+j] = (byte)m_GeneratorInfo[j];
			}
		}

		private void FillBuffer16Bit(WaveLib.WaveOutBuffer Buffer)
		{
			// Samples are rendered into a short array and then block-copied into the pinned byte
			// buffer. The element count is the byte length divided by 2.
			short[] buffer = new short[Buffer.DataBuffer.Length / System.Runtime.InteropServices.Marshal.SizeOf(typeof(Int16))];
			int Frames = buffer.Length / this.Channels;

			for(uint i = 0; i < Frames; ++i)
			{
				Step();
				for(int j=0; j < this.Channels; ++j)
					buffer[(i*this.Channels)+j] = (short)m_GeneratorInfo[j];
			}
			IntPtr ptr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(Buffer.DataBuffer, 0);
			System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, buffer.Length);
		}

		private void FillBuffer32Bit(WaveLib.WaveOutBuffer Buffer)
		{
			// Same scheme as the 16-bit path, with 4 bytes per sample.
			int[] buffer = new int[Buffer.DataBuffer.Length / System.Runtime.InteropServices.Marshal.SizeOf(typeof(Int32))];
			int Frames = buffer.Length / this.Channels;

			for(uint i = 0; i < Frames; ++i)
			{
				Step();
				for(int j=0; j < this.Channels; ++j)
					buffer[(i*this.Channels)+j] = (int)m_GeneratorInfo[j];
			}
			IntPtr ptr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(Buffer.DataBuffer, 0);
			System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, buffer.Length);
		}

		private void StopApplicationSoundBuffer(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Timer tmr = (System.Windows.Forms.Timer) sender;
			// The timer is disabled first so it fires once per stop request.
			tmr.Enabled = false;
			m_Waveout.Stop();
			for(int i=0; i<Channels; ++i)
			{
				// ForcedValue restores the pre-fade volume at once, ready for the next start.
				m_GeneratorInfo[i].Volume.ForcedValue = m_Prev_Volume[i];
			}
			OnSoundStreamStopped(this);
		}

		private void OnFillBufferEvent(WaveLib.WaveOutBuffer Buffer)
		{
			// Rendering runs under the same lock as Load. Only 8, 16 and 32 bits per sample are
			// supported.
			lock(m_GeneratorInfo)
			{
				switch(m_WF.wBitsPerSample)
				{
					case 8: FillBuffer8Bit(Buffer); break;
					case 16: FillBuffer16Bit(Buffer); break;
					case 32: FillBuffer32Bit(Buffer); break;
					default: throw new Exception(this + " - Invalid bits per sample.");
				}
			}
			// Indicators are refreshed after each filled buffer, outside the lock.
			UpdateIndicators();
		}

		/// <summary>
		/// Release all resources.
		/// </summary>
		public void Dispose()
		{
			if(!m_Disposed)
			{
				// This starts the fade, but the device is disposed on the next line, before the
				// timer tick that would stop it; the timer goes with it, so that tick never comes.
				StopSoundStream();

				m_Waveout.Dispose();
				StopBufferTimer.Dispose();
				
				SoundStreamStarted = null;
				SoundStreamStopped = null;
				OnLoadingTrack = null;
				OnTrackLoaded = null;

				m_ET312.Dispose();
			}
			// The flag is set even on repeated calls, so Dispose is idempotent.
			m_Disposed = true;
		}

		override protected void Reset()
		{
			// The step counter and indicators are cleared before the base class resets its own
			// state.
			m_StepCount = 0;
			ResetIndicators();
			base.Reset();
		}

		override protected void Step()
		{
			// The counter is incremented before the base step, so StepCount equals the number of
			// steps taken since the last Reset.
			++m_StepCount;
			base.Step();
		}
	}
}
