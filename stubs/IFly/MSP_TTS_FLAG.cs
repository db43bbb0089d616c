// Stand-in for the iFly MSC speech library: the synthesis audio status flags that QTTSAudioGet reports.
namespace IFlySDK
{
    public enum MSP_TTS_FLAG : int
    {
        MSP_TTS_FLAG_STILL_HAVE_DATA = 1,
        MSP_TTS_FLAG_DATA_END = 2,
    }
}
