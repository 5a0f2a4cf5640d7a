/*
 * Names the adjustable parameters of a track. These cover the base frequency, the envelope timing
 * values, and volume. They also cover one base-frequency modulator and two amplitude modulators,
 * each with its own active, depth, frequency, pattern and phase-shift entries. Entries ending in
 * _Change sit next to the value they belong to.
 */
using System;

namespace SolvoTra.SignalGenerator
{
    [Serializable]
    public enum TrackComponent
    {
        BaseFrequency,
        BaseFrequency_Pattern,
        BaseFrequency_Change,
        
        /// <summary>
        /// These timing entries have the same names as the TOn, TOff, TAtt and TOffset properties
        /// of TStatus.
        /// </summary>
        TOn,
        TOff,
        TAtt,
        TOffset,
        
        Volume,
        Volume_Change,
        
        BaseFrequencyModulation_Active,
        
        BaseFrequencyModulation_ModulationDepth,
        BaseFrequencyModulation_ModulationDepth_Change,
        
        BaseFrequencyModulation_ModulationFrequency,
        BaseFrequencyModulation_ModulationFrequency_Change,
        BaseFrequencyModulation_Pattern,
        BaseFrequencyModulation_PhaseShift,
        
        PrimaryAmplitudeModulation_Active,
        
        PrimaryAmplitudeModulation_ModulationDepth,
        PrimaryAmplitudeModulation_ModulationDepth_Change,
        PrimaryAmplitudeModulation_ModulationFrequency,
        
        PrimaryAmplitudeModulation_ModulationFrequency_Change,
        PrimaryAmplitudeModulation_Pattern,
        PrimaryAmplitudeModulation_PhaseShift,
        
        SecondaryAmplitudeModulation_Active,
        
        SecondaryAmplitudeModulation_ModulationDepth,
        SecondaryAmplitudeModulation_ModulationDepth_Change,
        SecondaryAmplitudeModulation_ModulationFrequency,
   
        SecondaryAmplitudeModulation_ModulationFrequency_Change,
        SecondaryAmplitudeModulation_Pattern,
        SecondaryAmplitudeModulation_PhaseShift
    }
}
