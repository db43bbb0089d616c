using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Saves the screen as a PNG under persistentDataPath/Screenshots.
    /// </summary>
    public class ScreenshotManager : MonoBehaviour
    {
        private const string Screenshot_Folder_Name = "Screenshots";

        private static ScreenshotManager s_Instance;
        public static ScreenshotManager Instance
        {
            get
            {
                return s_Instance;
            }
        }

        void Awake()
        {
            s_Instance = this;
        }

        /// <summary>
        /// Reads the screen at the end of the current frame, writes it, then calls back with the
        /// file path and the picture's width and height.
        /// </summary>
        public void CaptureScreenshot(Action<string, int, int> callback)
        {
            StartCoroutine(CaptureAtEndOfFrame(callback));
        }

        private IEnumerator CaptureAtEndOfFrame(Action<string, int, int> callback)
        {
            // Waits until the frame is drawn, so the picture holds all of it.
            yield return new WaitForEndOfFrame();

            int width = Screen.width;
            int height = Screen.height;
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();
            byte[] png = tex.EncodeToPNG();
            Destroy(tex);

            string folder = Path.Combine(Application.persistentDataPath, Screenshot_Folder_Name);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Screenshot_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".png");
            File.WriteAllBytes(path, png);
            if (Config.EnableDebugLog())
            {
                Debug.Log(string.Format("[Unity] Screenshot saved : {0} ({1}x{2})", path, width, height));
            }

            callback(path, width, height);
        }
    }
}
