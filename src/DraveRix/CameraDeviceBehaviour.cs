/*
 * Keeps a singleton camera device whose front or back camera can be switched at runtime on iOS and
 * Android. ChangeCameraDevice only records one pending switch in EvenList. A coroutine started in
 * Awake checks the list once a second and performs the close, retype, open sequence. Every device
 * start result is forwarded to the native UI.
 */
using EasyAR;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    public class CameraDeviceBehaviour : CameraDeviceBaseBehaviour
    {
        internal class OpenCameraHandle
        {
            internal DeviceType type;
            internal bool ShouldOpen = true;
        }

        private static CameraDeviceBehaviour s_Instance;
        /// <summary>
        /// Holds at most one pending switch, because ChangeCameraDevice refuses to add while an
        /// entry exists.
        /// </summary>
        private List<OpenCameraHandle> EvenList = new List<OpenCameraHandle>();

        public static CameraDeviceBehaviour Instance
        {
            get
            {
                if (s_Instance == null && Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] Can't found CameraDeviceBehaviour");
                }
                return s_Instance;
            }
        }

        void Awake()
        {
            s_Instance = this;
            DeviceStart += OnCameraDeviceStart;

            // Polling loop that lives as long as this behaviour.
            StartCoroutine(ChangeCameraStream());
        }

        private void OnCameraDeviceStart(DeviceAbstractBehaviour arg1, bool arg2)
        {
            NativeUIPlugin.SendCameraDeviceStartStatus(arg2);
        }

        public void ChangeCameraDevice(DeviceType deviceType)
        {
            // On editor and desktop players the call does nothing.
            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            if (CameraDeviceType == deviceType)
            {
                if (Config.EnableDebugWarning())
                {
                    Debug.LogWarning("[Unity] Change camera device type but current is same as target type");
                }
                return;
            }

            // A request made while another is still pending is dropped, not queued.
            if (EvenList.Count > 0) return;

            EvenList.Add(new OpenCameraHandle() {
                type = deviceType,
                ShouldOpen = true
            });
            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Change camera device type to " + deviceType);
            }
        }

        private IEnumerator ChangeCameraStream()
        {
            while (true)
            {
                // A switch takes effect within about one second of the request.
                yield return new WaitForSeconds(1);
                if (EvenList.Count > 0)
                {
                    var action = EvenList[0];
                    // The camera is closed before its type is changed and then reopened; the entry
                    // is removed only after OpenAndStart returns.
                    Close();
                    CameraDeviceType = action.type;
                    OpenAndStart();
                    EvenList.Remove(action);
                }
            }
        }
    }
}
