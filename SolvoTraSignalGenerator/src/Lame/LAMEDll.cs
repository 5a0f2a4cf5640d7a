/*
 * Declares MPEG channel modes and a serializable struct that groups the sample rate, mode byte,
 * bitrate and encoding method for LAME encoding.
 */
using System;

namespace SolvoTra.SignalGenerator.Lame
{
    public enum MpegMode : uint 
    { 
        STEREO        = 0,
        JOINT_STEREO  = 1,
        DUAL_CHANNEL  = 2,
        MONO          = 3,
        NOT_SET       = 4,
        MAX_INDICATOR = 5
    };

    [Serializable]
    public struct ACC
    {
        public uint dwSampleRate;      /* 44.1kHz for example          */
        /// <summary>
        /// The mode is stored as a byte, while MpegMode is based on uint, so its values need a cast
        /// to go in here.
        /// </summary>
        public byte byMode;            /* STEREO, JOINT_STEREO, MONO   */
        public ushort wBitrate;        /* 64, 96, 128, 192[kbit/sec]   */
        public byte byEncodingMethod;
	};
}
