using System;
using System.Collections.Generic;

namespace SolvoTra.SignalGenerator
{
	/// <summary>
	/// Base of every part of the generator. A Step() or Reset() reaches every child, and the
	/// children read SamplesPerSecond, ChangeTime and StepCount from their parent.
	/// </summary>
	public abstract class Stepable
	{
		public delegate void StepableActionDlg(Stepable sender);
		public event StepableActionDlg OnReset;

		private Stepable m_Parent;
		private List<Stepable> m_Children = new List<Stepable>();

		protected Stepable()
		{
		}

		/// <summary>
		/// The parent may be null: such a Stepable is never stepped and reads 0 for the timing
		/// values.
		/// </summary>
		protected Stepable(Stepable p_Parent)
		{
			m_Parent = p_Parent;
			if (p_Parent != null)
				p_Parent.m_Children.Add(this);
		}

		public virtual int Channels { get { return m_Parent != null ? m_Parent.Channels : 0; } }
		public virtual int SamplesPerSecond { get { return m_Parent != null ? m_Parent.SamplesPerSecond : 0; } }
		public virtual double ChangeTime { get { return m_Parent != null ? m_Parent.ChangeTime : 0.0; } }
		public virtual ulong StepCount { get { return m_Parent != null ? m_Parent.StepCount : 0; } }

		protected virtual void Step()
		{
			for (int i = 0; i < m_Children.Count; i++)
				m_Children[i].Step();
		}

		protected virtual void Reset()
		{
			for (int i = 0; i < m_Children.Count; i++)
				m_Children[i].Reset();
			if (OnReset != null)
				OnReset(this);
		}
	}
}
