/*
 * Runs web requests as coroutines and passes the outcome to a callback. WebRequest starts OnQuery,
 * which sends a GET, or a POST when a form is given, and waits with or without a timeout. It then
 * calls back with a WebRespondEventArgs that holds either the text and bytes or an error message.
 * The WWW object is disposed only after it completes, so a request that timed out keeps running
 * until it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    public class WebServiceManager : MonoBehaviour
    {
        private static WebServiceManager s_Instance;

        public static WebServiceManager Instance
        {
            get
            {
                if (s_Instance == null && Config.EnableDebugError()) { Debug.LogError("Can't found WebServiceManager"); }
                return s_Instance;
            }
        }

        void Awake()
        {
            s_Instance = this;
        }

        /// <summary>
        /// timeout is in seconds, and a negative value waits with no limit. The callback's sender
        /// is this manager, and its args are a WebRespondEventArgs.
        /// </summary>
        public void WebRequest(string url, WWWForm form, EventHandler callback, float timeout = -1f)
        {
            StartCoroutine(OnQuery(url, form, callback, timeout));
        }


        public class WebRespondEventArgs : EventArgs
        {
            public string Error;
            public string Text;
            public byte[] Bytes;
        }

        IEnumerator OnQuery(string url, WWWForm form, EventHandler callback, float timeout)
        {
            if (Config.EnableDebugLog()) { Debug.Log("[Unity] Send Web request : " + url); }

            WWW www;
            if (form == null)
            {
                www = new WWW(url);
            }
            else
            {
                www = new WWW(url, form);
            }

            // Counts down by scaled frame time, so the timer follows Time.timeScale. Example: a
            // timeout of 2 at 60 frames per second allows about 120 frames, while a timeout of 0
            // skips the loop, so an unfinished request is reported as timed out at once.
            if (timeout >= 0)
            {
                float timer = timeout;
                while (!www.isDone && timer > 0)
                {
                    timer -= Time.deltaTime;
                    yield return 0;
                }
            }
            else
            {
                yield return www;
            }


            // Still running here means the timer ran out; Error reads "Timeout : " followed by the
            // timeout value.
            if (!www.isDone)
            {
                if (Config.EnableDebugError()) { Debug.LogError(string.Format("[Unity] Web request timeout {0} : \n{1}", timeout, url)); }
                if (callback != null)
                {
                    callback(this, new WebRespondEventArgs()
                    {
                        Error = "Timeout : " + timeout
                    });
                }
            }
            else if (www.error == null)
            {
                if (Config.EnableDebugLog()) { Debug.Log(string.Format("[Unity] Received web response : {0}\nError : {1} - Bytes length : {2}\n - Text: {3}", url, www.error, www.bytes.Length, www.text)); }
                if (callback != null)
                {
                    // On success Error is null, and Text and Bytes carry the response.
                    callback(this, new WebRespondEventArgs()
                    {
                        Error = www.error,
                        Text = www.text,
                        Bytes = www.bytes,
                    });
                }
            }
            else
            {
                if (Config.EnableDebugError()) { Debug.LogError(string.Format("[Unity] Received web response : {0}\nError : {1}", url, www.error)); }
                if (callback != null)
                {
                    // On failure only Error is set; Text and Bytes stay null.
                    callback(this, new WebRespondEventArgs()
                    {
                        Error = www.error,
                    });
                }
            }

            // Disposal waits in its own coroutine because a request that timed out may still be in
            // flight.
            StartCoroutine(DisposeWWW(www));
        }

        /// <summary>
        /// Checks each frame until the request finishes, then releases it.
        /// </summary>
        IEnumerator DisposeWWW(WWW www)
        {
            while (!www.isDone)
            {
                yield return 0;
            }
            www.Dispose();
        }
    }
}
