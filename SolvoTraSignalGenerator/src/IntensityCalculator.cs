/*
 * Estimates each output channel's strength over a track by stepping a generator of its own through
 * the track sample by sample and averaging the absolute output per channel, scaled by twice that
 * channel's base pattern force.
 */
using System;

namespace SolvoTra.SignalGenerator
{
    public class IntensityCalculator
    {
        SignalGenerator m_Parent;

        public IntensityCalculator(SignalGenerator Parent)
        {
            m_Parent = new SignalGenerator(Parent);
        }

        public IntensityCalculator()
        {
            m_Parent = new SignalGenerator(new SolvoTra.SignalGenerator.WaveLib.WaveFormat(11025, 8, 2), 0);
        }

        public double[] Calculate(Track Trk)
        {
            int WaveLength = (int)(Trk.TrackTime * m_Parent.Format.nSamplesPerSec);
            double[] Result = new double[m_Parent.Format.nChannels];
            for (int channel = 0; channel < m_Parent.Format.nChannels; channel++)
            {
                Result[channel] = 0;
                m_Parent.Load(Trk);
                // The track is reloaded per channel so every channel is measured from the start;
                // e.g. 2 s at 11025 per second with 2 channels gives 22050 samples and 11025 steps
                // each.
                for (int Sample = 0; Sample < WaveLength / m_Parent.Format.nChannels; Sample++)
                {
                    m_Parent.StepOnce();
                    Result[channel] += Math.Abs((double)m_Parent.GeneratorInfo[channel]);
                }
                Result[channel] = Result[channel] / (WaveLength / m_Parent.Format.nChannels) * 2 / m_Parent.GeneratorInfo[channel].Base_Pattern.Force;
            }

            return Result;
        }
    }
}
