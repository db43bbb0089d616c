using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Screen recording into the path the native side gives; the recording itself is Capture's.
    /// The video quality set here applies to every recording. Created on first use when the scene
    /// holds none.
    /// </summary>
    public class ScreenRecorderV2 : MonoBehaviour
    {
        private static string s_VideoQuality = string.Empty;

        private static ScreenRecorderV2 s_Instance;
        public static ScreenRecorderV2 Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    GameObject obj = new GameObject("ScreenRecorderV2");
                    s_Instance = obj.AddComponent<ScreenRecorderV2>();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// The quality text last sent by the native side, handed to the encoder as it is.
        /// </summary>
        public static string VideoQuality
        {
            get
            {
                return s_VideoQuality;
            }
        }

        void Awake()
        {
            s_Instance = this;
        }

        public static void SetVideoQuality(string quality)
        {
            s_VideoQuality = quality;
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
