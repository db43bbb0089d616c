// Stand-in for the iFly MSC speech library: the error-code check that logs a failed call.
namespace IFlySDK
{
    public static class MSPLOG
    {
        /// <summary>
        /// True when errorCode is 0 (success); otherwise logs the call's tag with the code and
        /// returns false.
        /// </summary>
        public static bool Debug(string tag, int errorCode)
        {
            if (errorCode == MSCDLL.MSP_SUCCESS)
            {
                return true;
            }
            UnityEngine.Debug.Log("[MSC] " + tag + " failed, error " + errorCode);
            return false;
        }
    }
}
