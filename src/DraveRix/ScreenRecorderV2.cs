using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Screen recording into the path the native side gives; the recording itself is Capture's.
    /// The video quality set here applies to every recording.
    /// </summary>
    public class ScreenRecorderV2 : MonoBehaviour
    {
        private static ScreenRecorderV2 s_Instance;
        public static ScreenRecorderV2 Instance
        {
            get
            {
                return s_Instance;
            }
        }

        /// <summary>
        /// The quality text last sent by the native side, handed to the encoder as it is.
        /// </summary>
        public static string VideoQuality { get; private set; } = string.Empty;

        void Awake()
        {
            s_Instance = this;
        }

        public static void SetVideoQuality(string quality)
        {
            VideoQuality = quality;
            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Video quality : " + quality);
            }
        }

        /// <summary>
        /// Records into the path the native side gives; a path that cannot be written is
        /// reported to the native side as a failed start.
        /// </summary>
        public void StartRecord(string title, string ieID, bool noWatermark, string bundleMsg)
        {
            Capture.Instance.StartCapturing(NativeUIPlugin.GetScreenRecordPath(string.Empty), title, ieID, noWatermark, bundleMsg);
        }

        public void StopRecord()
        {
            Capture.Instance.StopCapturing();
        }
    }
}
