using System;

namespace SolvoTra.SignalGenerator
{
	/// <summary>
	/// A value kept between Min and Max (or the live value of MaxValue). An assignment moves it
	/// by at most MaxChange at once, and each step drifts it by ChangePerSecond.
	/// </summary>
	public class SignalValue:Stepable
	{
		public delegate void ValueChangedDlg(SignalValue sender);
		public event ValueChangedDlg OnValueChanged;

		private object m_Lock = new object();
		private double m_Min;
		private double m_Max;
		private SignalValue m_MaxValue;
		// m_Value is what readers see; m_Target is where a MaxChange-limited assignment is heading.
		private double m_Value;
		private double m_Target;
		// m_Output is the audible copy: when smoothed it glides to m_Value, crossing the whole
		// range in ChangeTime, so a jump of the value does not click.
		private double m_Output;
		private double m_Range;
		private bool m_Smooth;
		private double m_MaxChange = double.PositiveInfinity;
		private double m_ChangePerSecond;

		/// <param name="p_Flag">Passed as false by every caller; not used.</param>
		public SignalValue(double p_Min, double p_Max, double p_Value, double p_MinLimit, double p_MaxLimit,
			double p_ChangePerSecond, bool p_Flag, bool p_Smooth, Stepable p_Parent):base(p_Parent)
		{
			m_Min = p_Min;
			m_Max = p_Max;
			m_Range = p_MaxLimit - p_MinLimit;
			m_Smooth = p_Smooth;
			m_Value = m_Target = m_Output = Clamp(p_Value);
			ChangePerSecond = p_ChangePerSecond;
		}

		private double Hi { get { return m_MaxValue != null ? (double)m_MaxValue : m_Max; } }

		private double Clamp(double v)
		{
			return Math.Min(Hi, Math.Max(m_Min, v));
		}

		private static double Approach(double from, double to, double maxChange)
		{
			if (Math.Abs(to - from) <= maxChange)
				return to;
			return from + Math.Sign(to - from) * maxChange;
		}

		private static bool Finite(double v)
		{
			return !double.IsNaN(v) && !double.IsInfinity(v);
		}

		protected void ValueChanged()
		{
			if (OnValueChanged != null)
				OnValueChanged(this);
		}

		public double Value
		{
			get { lock (m_Lock) { return Clamp(m_Value); } }
			set
			{
				if (!Finite(value))
					return;
				double before, after;
				lock (m_Lock)
				{
					before = Clamp(m_Value);
					m_Target = Clamp(value);
					m_Value = Approach(before, m_Target, m_MaxChange);
					if (!m_Smooth)
						m_Output = m_Value;
					after = Clamp(m_Value);
				}
				if (after != before)
					ValueChanged();
			}
		}

		/// <summary>
		/// Sets the value and its audible output at once, without MaxChange or smoothing.
		/// </summary>
		public double ForcedValue
		{
			get { return Value; }
			set
			{
				if (!Finite(value))
					return;
				double before, after;
				lock (m_Lock)
				{
					before = Clamp(m_Value);
					m_Value = m_Target = m_Output = Clamp(value);
					after = m_Value;
				}
				if (after != before)
					ValueChanged();
			}
		}

		/// <summary>
		/// The audible value: it follows Value, gliding when the value was built smoothed.
		/// </summary>
		internal double Output
		{
			get { lock (m_Lock) { return m_Smooth ? Math.Min(Hi, Math.Max(m_Min, m_Output)) : Clamp(m_Value); } }
		}

		public double Min
		{
			get { return m_Min; }
			set { lock (m_Lock) { m_Min = value; } }
		}

		/// <summary>
		/// The upper bound: the live value of MaxValue when one is set, otherwise the stored Max.
		/// </summary>
		public double Max
		{
			get { return Hi; }
			set { lock (m_Lock) { m_Max = value; } }
		}

		/// <summary>
		/// Another SignalValue whose current value is the upper bound of this one.
		/// </summary>
		public SignalValue MaxValue
		{
			get { return m_MaxValue; }
			set { lock (m_Lock) { m_MaxValue = value; } }
		}

		public double MaxChange
		{
			get { return m_MaxChange; }
			set { lock (m_Lock) { m_MaxChange = Math.Abs(value); } }
		}

		public double ChangePerSecond
		{
			get { return m_ChangePerSecond; }
			set { lock (m_Lock) { m_ChangePerSecond = Finite(value) ? value : 0; } }
		}

		/// <summary>
		/// Lifts the change limit, so the next assignment applies at once. Min and Max stay.
		/// </summary>
		public void ResetMinMaxChange()
		{
			lock (m_Lock)
			{
				m_MaxChange = double.PositiveInfinity;
			}
		}

		protected override void Step()
		{
			double before, after;
			lock (m_Lock)
			{
				before = Clamp(m_Value);
				if (m_Target != m_Value)
					m_Value = Approach(m_Value, m_Target, m_MaxChange);
				if (m_ChangePerSecond != 0 && SamplesPerSecond > 0)
				{
					double d = m_ChangePerSecond / SamplesPerSecond;
					m_Target = Clamp(m_Target + d);
					m_Value = Clamp(m_Value + d);
				}
				after = Clamp(m_Value);
				if (m_Smooth && m_Output != after)
				{
					double steps = Math.Round(ChangeTime * SamplesPerSecond);
					m_Output = Approach(m_Output, after, steps >= 1 && m_Range > 0 ? m_Range / steps : double.PositiveInfinity);
				}
			}
			if (after != before)
				ValueChanged();
			base.Step();
		}

		protected override void Reset()
		{
			double before, after;
			lock (m_Lock)
			{
				before = Clamp(m_Value);
				m_Value = m_Target;
				m_Output = after = Clamp(m_Value);
			}
			if (after != before)
				ValueChanged();
			base.Reset();
		}

		public static implicit operator double(SignalValue sv)
		{
			return sv.Value;
		}
	}
}
