/*
 * Audio sample status codes; each nonzero value except the last is a single bit.
 */
namespace IFlySDK
{
    public enum AudioStatus : int
    {
        ISR_AUDIO_SAMPLE_INIT = 0,
        ISR_AUDIO_SAMPLE_FIRST = 1,
        ISR_AUDIO_SAMPLE_CONTINUE = 2,
        ISR_AUDIO_SAMPLE_LAST = 4,
        ISR_AUDIO_SAMPLE_SUPPRESSED = 8,
        ISR_AUDIO_SAMPLE_LOST = 16,
        ISR_AUDIO_SAMPLE_NEW_CHUNK = 32,
        ISR_AUDIO_SAMPLE_END_CHUNK = 64,
        /// <summary>
        /// Equals 127, all the flags above combined, so it can be used as a mask.
        /// </summary>
        ISR_AUDIO_SAMPLE_VALIDBITS = 127,
    }
}
