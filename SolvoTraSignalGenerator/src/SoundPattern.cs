/*
 * A looping wavetable stepped once per output sample: each Step advances a fractional position by
 * StepSize, and the explicit double conversion reads the entry at that position plus the phase
 * offset, wrapped to the table length. The stepping frequency can be modulated by another
 * SoundPattern's current value times its Depth. Preset methods overwrite the table in place,
 * UpdatePattern swaps in a cloned table, and both raise OnChangeEvent. Setting Active to false
 * rewinds the position through Reset.
 */
using System;

namespace SolvoTra.SignalGenerator
{
	public class SoundPattern:Stepable
	{
		private double[]		m_SoundPattern;
		private bool			m_Active=false;
		private SignalValue		m_Frequency;
		private SignalValue		m_Depth;
		private double			m_PhaseShift;
		private int				m_LastIndexRequested;
		private double			m_LastStep=0.0;
		private SoundPattern	m_ExternalModulation=null;
		public delegate void ChangeDelegate(SoundPattern sender);
		public event ChangeDelegate OnChangeEvent;
		
		protected void OnChange(SoundPattern sender)
		{
			if (OnChangeEvent!=null)
				OnChangeEvent(sender);
		}

		public bool Active
		{
			get{return m_Active;}
			set
			{
				// Only switching off rewinds; switching on resumes from the current position.
				if (!value) Reset();
				m_Active=value;
			}
		}
		public ushort PatternLength{get{return (ushort)m_SoundPattern.Length;}}
		public double ActualFrequency
		{
			get

			{
				// With a modulator present and active, e.g. Frequency 600, modulator Depth 50 and
				// modulator value 0.5 give 625; reading the modulator's value also moves its
				// LastIndexRequested.
				double result=Frequency;
				if (m_ExternalModulation!=null)
					if (m_ExternalModulation.Active)
						result +=m_ExternalModulation.Depth*(double)m_ExternalModulation;
				return result;
			}
		}
		public SignalValue Frequency{get{return m_Frequency;}}
		public SignalValue Depth{get{return m_Depth;}}
		public ushort LastIndexRequested
		{
			get
			{
				if (m_LastIndexRequested<0)
					throw new Exception("LastIndexRequested is invalid at this time.");
				return (ushort)m_LastIndexRequested;
			}
		}
		public double Indicator
		{
			get
			{
				double result;
				lock (this)
				{
					// The fraction of the table reached by the last read, from 0 up to just under
					// 1.
					result=(double)m_LastIndexRequested/m_SoundPattern.Length;
				}
				return result;
			}
		}
		public double PhaseShift
		{
			get{return m_PhaseShift;}
			set
			{
				// Written as a negated range test so NaN is rejected too.
				if (!(value>=0.0 && value<=1.0))
					throw new System.ArgumentOutOfRangeException("m_PhaseShift",value,"m_PhaseShift must be between 0 and 1.");
				m_PhaseShift=value;
			}
		}
		public double[] Pattern
		{
			get
			{
				// Returns a copy, so callers cannot alter the live table through it.
				double[] result=new double[m_SoundPattern.Length];
				for (int i=0;i<m_SoundPattern.Length;i++)
					result[i]=m_SoundPattern[i];
				return result;
			}
		}
		public double Force
		{
			get
			{
				// The mean absolute entry, e.g. 1 for a ±1 square and about 0.64 for a sine; an
				// empty table gives NaN.
				double result=0.0;
				for (int i=0;i<m_SoundPattern.Length;i++)
					result+=Math.Abs(m_SoundPattern[i]);
				result/=m_SoundPattern.Length;
				return result;
			}
		}

		public double this[ushort index]
		{
			get
			{
				if (index>=m_SoundPattern.Length)
					throw new System.ArgumentOutOfRangeException("index","out of range.");
				// Every read through the indexer, including the sample conversion, updates the
				// index behind LastIndexRequested and Indicator.
				m_LastIndexRequested=index;
				return m_SoundPattern[index];
			}
		}
		public SoundPattern ExternalModulation{set{m_ExternalModulation=value;}}
		/// <summary>
		/// Table entries advanced per output sample: length 256 at 11025 samples per second and 600
		/// Hz gives 256 / 18.375 ≈ 13.9; a zero frequency gives 0 and the output holds still.
		/// </summary>
		private double StepSize{get{return m_SoundPattern.Length/(SamplesPerSecond/ActualFrequency);}}
		private double Value
		{
			get
			{
				// The position grows without wrapping, so the modulo keeps the index in range:
				// length 256, position 300.4, PhaseShift 0.25 gives 364.4, rounded 364, then index
				// 108.
				ushort index=(ushort)System.Math.Round(System.Math.Round(m_LastStep+m_PhaseShift*PatternLength)%m_SoundPattern.Length);
				return this[index];
			}
		}
		#region Constructor

		public SoundPattern(Stepable p_Parent,ushort PatternSize, double Max_Depth,double ChangeTime):base(p_Parent)
		{
			m_Frequency=new SignalValue(0,6000,600,0,6000,0,false,true,this);
			m_Depth=new SignalValue(-Max_Depth,Max_Depth,0,-Max_Depth,Max_Depth,0,false,true,this);
			// The table starts all zero until a preset or UpdatePattern fills it.
			m_SoundPattern=new double[PatternSize];
		}
		public SoundPattern(Stepable p_Parent,double[] Pattern, double Max_Depth,double ChangeTime):base(p_Parent)
		{
			m_Frequency=new SignalValue(0,6000,600,0,6000,0,false,true,this);
			m_Depth=new SignalValue(-Max_Depth,Max_Depth,0,-Max_Depth,Max_Depth,0,false,true,this);
			// Keeps the caller's array itself, so later changes to it alter this table, unlike
			// UpdatePattern, which clones.
			m_SoundPattern=Pattern;
		}
		#endregion Constructor

		#region Patterns' Manipulations

		public void UpdatePattern(double[] Pattern,double Max_Depth)
		{
			// The depth limit is set before the table is swapped, so listeners see both changes
			// together.
			m_Depth.Max=Max_Depth;
			m_SoundPattern=(double[])Pattern.Clone();
			OnChange(this);
		}

		public void UpdatePattern(double[] Pattern)
		{
			m_SoundPattern=(double[])Pattern.Clone();
			OnChange(this);
		}
		public bool LoadFromFile()
		{
			return false;
		}
		public bool SaveToFile()
		{
			return false;
		}

		#endregion Patterns' Manipulations

		#region Preset Patterns

		public void SetAsSine()
		{
			for (int i=0;i<m_SoundPattern.Length;i++)
				m_SoundPattern[i]=Math.Sin(2*Math.PI*((double)i/m_SoundPattern.Length));
			OnChange(this);
		}
		public void SetAsSaw()
		{
			for (int i=0;i<m_SoundPattern.Length;i++)
				m_SoundPattern[i]=((double)i/m_SoundPattern.Length)*2-1;
			OnChange(this);
		}
		public void SetAsSquare()
		{
			for (int i=2;i<m_SoundPattern.Length-2;i++)
				if (i<m_SoundPattern.Length/2) m_SoundPattern[i]=1;
				else m_SoundPattern[i]=-1;
			// Edges are softened after the fill: length 8 ends as 0, 0.5, 1, 0.5, 0, -0.5, -0.5,
			// 0.
			m_SoundPattern[0]=0;
			m_SoundPattern[1]=0.5;
			m_SoundPattern[(m_SoundPattern.Length/2) - 1]=0.5;
			m_SoundPattern[m_SoundPattern.Length/2]=0;
			m_SoundPattern[(m_SoundPattern.Length/2) + 1]=-0.5;
			m_SoundPattern[m_SoundPattern.Length - 2]= -0.5;
			m_SoundPattern[m_SoundPattern.Length - 1]=0;
			OnChange(this);
		}
		public void SetAsBiPolar()
		{
			for (int i=0;i<m_SoundPattern.Length;i++)
			{
				m_SoundPattern[i]=0;
				// A positive pulse from n/6 to n/3 and a negative one from 2n/3 to 5n/6, with ±0.5
				// at the pulse edges; length 12 gives 0.5, 1, 0.5 at indices 2 to 4.
				if ((i>=(m_SoundPattern.Length/6.0)) && (i<=(m_SoundPattern.Length*(1.0/3.0)))) m_SoundPattern[i]=1;
				if ((i>=(m_SoundPattern.Length*(2.0/3.0))) && (i<=(m_SoundPattern.Length*(5.0/6.0)))) m_SoundPattern[i]=-1;
			}
			//Transition
			m_SoundPattern[(int)Math.Round(m_SoundPattern.Length*(1.0/6.0))]=0.5;
			m_SoundPattern[(int)Math.Round(m_SoundPattern.Length*(1.0/3.0))]=0.5;
			m_SoundPattern[(int)Math.Round(m_SoundPattern.Length*(2.0/3.0))]=-0.5;
			m_SoundPattern[(int)Math.Round(m_SoundPattern.Length*(5.0/6.0))]=-0.5;
			OnChange(this);
		}
		public void SetAsUniPolar()
		{
			for (int i=0;i<m_SoundPattern.Length;i++)
			{
				m_SoundPattern[i]=0;
				// The same positive pulse as SetAsBiPolar with no negative half.
				if ((i>=(m_SoundPattern.Length/6.0)) && (i<=(m_SoundPattern.Length*(1.0/3.0)))) m_SoundPattern[i]=1;
			}
			//Transition
			m_SoundPattern[(int)Math.Round(m_SoundPattern.Length*(1.0/6.0))]=0.5;
			m_SoundPattern[(int)Math.Round(m_SoundPattern.Length*(1.0/3.0))]=0.5;
			OnChange(this);
		}
		public void SetAsSineSquare(double PercentSine)
		{
			if (PercentSine>1 || PercentSine<0)
				throw new System.ArgumentOutOfRangeException("PercentSine","out of range.");
			// The first and last entries are skipped and keep their old values; PercentSine 1
			// gives a pure sine and 0 a ±1 square, e.g. 0.5 at the quarter point gives 0.5 + 0.5 =
			// 1.
			for (int i=1;i<m_SoundPattern.Length-1;i++)
			{
				m_SoundPattern[i]=Math.Sin(2*Math.PI*((double)i/m_SoundPattern.Length))*PercentSine;
				if (i<m_SoundPattern.Length/2) m_SoundPattern[i]+=1*(1-PercentSine);
				else m_SoundPattern[i]+=-1*(1-PercentSine);
			}
			OnChange(this);
		}
		#endregion Preset Patterns

		#region Object's Overrides

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public override bool Equals(object obj)
		{
			// A double[] is matched element by element against the table; anything else falls back
			// to the base comparison.
			if (obj is double[])
			{
				double[] Candidate=(double[])obj;
				if (Candidate.Length!=m_SoundPattern.Length)
					return false;
				for(int i=0;i<m_SoundPattern.Length;i++)
					if (Candidate[i]!=m_SoundPattern[i])
						return false;
				return true;
			}
			else
				return base.Equals(obj);
		}

		#endregion Object's Overrides

		#region Stepable Methods

		protected override void Reset()
		{
			m_LastStep=0;
			base.Reset();
		}

		protected override void Step()
		{
			// The position advances before the base step runs.
			m_LastStep+=StepSize;
			base.Step();
		}
		#endregion Stepable Methods

		public static explicit operator double(SoundPattern sp)
		{
			return sp.Value;
		}
	}

}
