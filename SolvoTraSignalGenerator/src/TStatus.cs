/*
 * Builds a periodic on/off envelope between 0 and 1 from four timing values and the inherited step
 * counter. Each cycle has four periods in order: off, a linear rise over TAtt, on, and a linear
 * fall over the inherited ChangeTime. All durations are in seconds and are turned into whole
 * sample steps. TOffset shifts where the cycle starts. Changes to TOff or TOn also update
 * TOffset's upper limit. The explicit double conversion gives the envelope value for the current
 * step.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;

namespace SolvoTra.SignalGenerator
{
    public class TStatus:Stepable
    {
        private enum TStatuses { None, TOff, TOn, TAtt, TPreOff };

        SignalValue m_TOff, m_TAtt, m_TOn, m_TOffset;

        public SignalValue TOff { get { return m_TOff; } }
        public SignalValue TAtt { get { return m_TAtt; } }
        public SignalValue TOn { get { return m_TOn; } }
        public SignalValue TOffset { get { return m_TOffset; } }

        protected uint TOffSteps { get { return (uint)Math.Round(TOff * SamplesPerSecond); } }
        protected uint TAttSteps { get { return (uint)Math.Round(TAtt * SamplesPerSecond); } }
        /// <summary>
        /// TAtt is capped at TOn, so this counts only the part of TOn left after the attack. For
        /// example, TOn 2 s, TAtt 0.5 s and 1000 samples/s give 1500 steps.
        /// </summary>
        protected uint TOnSteps { get { return (uint)Math.Round((TOn - TAtt) * SamplesPerSecond); } }
        protected uint TPreOffSteps { get { return (uint)Math.Round(ChangeTime * SamplesPerSecond); } }
        protected uint TotalSteps { get { return TOffSteps + TAttSteps + TOnSteps + TPreOffSteps; } }

        protected override void Reset()
        {
            base.Reset();
        }

        public static explicit operator double(TStatus st)
        {
            return st.GetValue();
        }



        public TStatus(Stepable p_Parent) : base(p_Parent) 
        {
            m_TOff = new SignalValue(0.0, 600.0, 0.0, 0.0, 600.0, 0.0, false, false, this);

            m_TOn = new SignalValue(0.0, 600.0, 0.1, 0.0, 600.0, 0.0, false, false, this);

            m_TAtt = new SignalValue(0.0, m_TOn, 0.1, 0.0, m_TOn, 0.0, false, false, this);

            m_TOffset = new SignalValue(0.0, m_TOff + m_TOn, 0, 0.0, m_TOff + m_TOn, 0.0, false, false, this);

            TAtt.MaxValue = TOn;

            m_TOff.OnValueChanged += new SignalValue.ValueChangedDlg(m_TOn_TOff_OnValueChanged);
            m_TOn.OnValueChanged += new SignalValue.ValueChangedDlg(m_TOn_TOff_OnValueChanged);
        }

        /// <summary>
        /// Keeps TOffset's upper bound at TOff + TOn, so the offset can never move further than one
        /// off-plus-on span.
        /// </summary>
        void m_TOn_TOff_OnValueChanged(SignalValue sender)
        {
            m_TOffset.Max = m_TOff + m_TOn;
        }

        private double GetValue()
        {
            // If either duration is zero or negative, there is no cycle, and the output stays
            // fully on.
            if (TOff <= 0 || TOn <= 0)
                return 1.0;
            
            // Steps past the last full cycle are wrapped back to the start of the cycle; TOffset
            // shifts the cycle, which then runs that many seconds ahead.
            uint StepInDefinition = (uint)((StepCount + (ulong)Math.Round(TOffset * SamplesPerSecond)) % TotalSteps);

            //Off period
            if (StepInDefinition < TOffSteps)
                return 0.0;
            // Each subtraction makes the position relative to the start of the next period.
            StepInDefinition -= TOffSteps;

            //Attack period
            if (StepInDefinition < TAttSteps)
                return 1.0 - ((TAttSteps - StepInDefinition) / Math.Round(TAtt * SamplesPerSecond));
            StepInDefinition -= TAttSteps;

            //On period
            if (StepInDefinition < TOnSteps)
                return 1.0;
            StepInDefinition -= TOnSteps;

            //Pre-off period
            if (StepInDefinition < TPreOffSteps)
                return (TPreOffSteps - StepInDefinition) / Math.Round(ChangeTime * SamplesPerSecond);

            return 1.0;
        }

    }
}
