/*
 * Wraps the scanner base behaviour as a scene singleton that hands out one-shot scan requests.
 * GetScanCode starts scanning and queues a callback bound to a new ScanRequest, which the caller
 * polls through IsDone. The first text message from any AR camera behaviour subscribed in Start
 * completes every queued request with that string and stops scanning. Instance is assigned in
 * Awake, so GetScanCode depends on that having run.
 */
using EasyAR;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;

namespace DraveRix
{
    public class BarCodeScanner : QRCodeScannerBaseBehaviour
    {

        /// <summary>
        /// Handle polled by the caller; Code stays null until a scanned message arrives.
        /// </summary>
        public class ScanRequest
        {
            public bool IsDone { get; private set; }
            public string Code;

            public ScanRequest()
            {
                IsDone = false;
            }

            public void Done()
            {
                IsDone = true;
            }
        }

        private class ScanState
        {
            public ScanRequest Request;
        }

        private Queue<Action<string>> m_Requests = new Queue<Action<string>>();

        private static BarCodeScanner s_Instance = null;
        public static BarCodeScanner Instance
        {
            get
            {
                if (s_Instance == null && Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] Can't found BarCodeScanner");
                }
                return s_Instance;
            }
        }

        void Awake()
        {
            s_Instance = this;
        }

        new void Start()
        {
            base.Start();

            foreach (var cameraBehaviour in ARBuilder.Instance.ARCameraBehaviours)
            {
                cameraBehaviour.TextMessage += BarCodeScanner_BarCodeUpdate;
            }
        }

        public static ScanRequest GetScanCode()
        {
            var state = new ScanState();
            state.Request = new ScanRequest();
            // If StartScan returns false, the request is marked done at once with Code null, yet
            // its callback is still queued below.
            if (!Instance.StartScan())
            {
                state.Request.Done();
            }
            Instance.m_Requests.Enqueue(delegate (string code)
            {
                state.Request.Code = code;
                state.Request.Done();
            });

            return state.Request;
        }

        void BarCodeScanner_BarCodeUpdate(ARCameraBaseBehaviour arg1, string arg2)
        {
            // Drains the whole queue, so several pending requests all receive this same code
            // before scanning stops.
            while (m_Requests.Count != 0)
            {
                m_Requests.Dequeue()(arg2);
            }
            this.StopScan();
        }
    }
}
