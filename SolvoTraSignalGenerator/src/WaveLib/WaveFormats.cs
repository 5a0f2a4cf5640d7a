namespace SolvoTra.SignalGenerator.WaveLib
{
    // Wave audio formats.
    public enum WaveFormats
    {
        /// <summary>
        /// These values are WAVE format tags, so they must not change.
        /// </summary>
        Pcm   = 0x0001, // Integer PCM
        Float = 0x0003, // IEEE-754 floating point
    }
}
