/*
 * Sends a product certification request to a web service and returns a request object right away;
 * its Status and counts are filled in later, when the response arrives. It also saves and checks a
 * per-app local auth value. ProductCertify puts the inputs into a CertifyState and starts the
 * OnCertifying coroutine on the singleton that Awake stores. The web callback then maps the JSON
 * errorCode: "0" means success, "101109" means restricted, and any other code means failed. A
 * transport error or a body that isn't a JSON object means network down. The auth value is stored
 * under the prefix plus the app ID, and CheckAuthWithAppID compares it with the value computed for
 * "enabled".
 */
namespace DraveRix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using DraveRix.MiniJSON;

    using UnityEngine;

    public class ARContentAuthManager : MonoBehaviour
    {
        /// <summary>
        /// Handle given to the caller, who polls Status. UsedCount and TotalCount stay empty
        /// strings unless the outcome is success or restricted.
        /// </summary>
        public class CertifyRequest
        {
            public ProductCertifyState Status;
            public string AppID;
            public string UsedCount = string.Empty;
            public string TotalCount = string.Empty;

            public CertifyRequest(string appID)
            {
                AppID = appID;
            }
        }

        /// <summary>
        /// Carries the inputs and the caller's request into the coroutine and its callback closure,
        /// so both write to the same request.
        /// </summary>
        private class CertifyState
        {
            public CertifyRequest Request;
            public String AppID;
            public String CertifyCode;
        }

        public const string Auth_Setting_Save_Key_Pref = "VeldeTorAppAuth";

        private const string Certify_Response_Error_Code_Key = "errorCode";
        private const string Certify_Response_Result_Key = "result";
        private const string Certify_Response_Error_Message_Key = "errorMessage";
        private const string Certify_Response_Used_Count = "usedCount";
        private const string Certify_Response_Total_Count = "totalCount";

        private const string Certify_Successed_Code = "0";
        private const string Certify_Restricted_Code = "101109";
        /// <summary>
        /// Seconds passed to WebRequest as its timeout.
        /// </summary>
        private const float Certify_Timeout = 10f;

        private bool m_IsCertifying;

        #region static datas

        private static ARContentAuthManager s_Instance;
        /// <summary>
        /// Returns null when no instance has run Awake, and logs that only when debug errors are
        /// enabled.
        /// </summary>
        public static ARContentAuthManager Instance
        {
            get
            {
                if (s_Instance == null && Config.EnableDebugError())
                    Debug.LogError("[Unity] Can't found ARContentAuthManager");
                return s_Instance;
            }
        }

        #endregion

        #region unity function
        void Awake()
        {
            // The most recent Awake replaces any earlier instance.
            s_Instance = this;
        }

        #endregion

        /// <summary>
        /// Instance is dereferenced without a check, so an ARContentAuthManager must have run Awake
        /// first. StartCoroutine runs OnCertifying up to its first yield, so Status is already
        /// ProductCertifying when this returns.
        /// </summary>
        public static CertifyRequest ProductCertify(string appID, string certifyCode)
        {
            CertifyState state = new CertifyState();
            state.AppID = appID;
            state.CertifyCode = certifyCode;
            state.Request = new CertifyRequest(appID);
            Instance.StartCoroutine(Instance.OnCertifying(state));
            return state.Request;
        }

        /// <summary>
        /// Sets the status and issues the request, then ends at once with yield break. The outcome
        /// arrives only through the callback below.
        /// </summary>
        private IEnumerator OnCertifying(CertifyState state)
        {
            state.Request.Status = ProductCertifyState.ProductCertifying;
            WebServiceManager.Instance.WebRequest(
                WebAPI.ComposeProductCertifyURL(state.AppID, state.CertifyCode, NativeUIPlugin.GetDeviceID()),
                null, new EventHandler((sender, args) =>
            {
                WebServiceManager.WebRespondEventArgs e = args as WebServiceManager.WebRespondEventArgs;
                // A null Error only means the transport succeeded; the body may still fail to
                // parse.
                if (e.Error == null)
                {
                    Dictionary<string, object> tivi;
                    tivi = Json.Deserialize(e.Text) as Dictionary<string, object>;
                    // A body that doesn't deserialize to a JSON object is reported like a network
                    // failure.
                    if (tivi == null)
                    {
                        state.Request.Status = ProductCertifyState.ProductCertifyNetworkDown;
                        if (Config.EnableDebugError())
                            Debug.LogError(String.Format("[Unity] Product certify unknown error - deserialize : {0}", e.Text));
                    }
                    else
                    {
                        // The code is compared through ToString, so a JSON number 0 and the string
                        // "0" both match.
                        if (tivi[Certify_Response_Error_Code_Key].ToString() == Certify_Successed_Code)
                        {
                            Dictionary<string, object> count;
                            count = tivi[Certify_Response_Result_Key] as Dictionary<string, object>;
                            state.Request.Status = ProductCertifyState.ProductCertifySuccessed;
                            // Only string values survive the "as string" cast; a count of any
                            // other JSON type becomes null.
                            state.Request.UsedCount = count[Certify_Response_Used_Count] as string;
                            state.Request.TotalCount = count[Certify_Response_Total_Count] as string;
                            if (Config.EnableDebugLog())
                                Debug.Log(String.Format("[Unity] Product certify successed, used:{0} - total:{1}", state.Request.UsedCount, state.Request.TotalCount));
                        }
                        else if (tivi[Certify_Response_Error_Code_Key].ToString() == Certify_Restricted_Code)
                        {
                            // A restricted response may carry its counts under errorMessage or
                            // under result, and errorMessage wins. If neither holds an object,
                            // both counts become "0".
                            Dictionary<string, object> count = null;
                            if (tivi.ContainsKey(Certify_Response_Error_Message_Key))
                                count = tivi[Certify_Response_Error_Message_Key] as Dictionary<string, object>;
                            else if (tivi.ContainsKey(Certify_Response_Result_Key))
                                count = tivi[Certify_Response_Result_Key] as Dictionary<string, object>;
    
                            state.Request.Status = ProductCertifyState.ProductCertifyRestricted;
                            state.Request.UsedCount = count != null ? count[Certify_Response_Used_Count] as string : "0";
                            state.Request.TotalCount = count != null ? count[Certify_Response_Total_Count] as string : "0";
                            if (Config.EnableDebugLog())
                                Debug.Log(String.Format("[Unity] Product certify restricted, used:{0} - total:{1}", state.Request.UsedCount, state.Request.TotalCount));
                        }
                        else
                        {
                            // Any other error code leaves the counts at their initial empty
                            // strings.
                            state.Request.Status = ProductCertifyState.ProductCertifyFailed;
                            if (Config.EnableDebugLog())
                                Debug.Log(String.Format("[Unity] Product certify failed, errorCode:{0}", tivi[Certify_Response_Error_Code_Key] as string));
                        }

                    }
                }
                else
                {
                    state.Request.Status = ProductCertifyState.ProductCertifyNetworkDown;
                    if (Config.EnableDebugError())
                        Debug.LogError(String.Format("[Unity] Product certify network down: {0}", e.Text));
                }
            }), Certify_Timeout);
            yield break;
        }

        /// <summary>
        /// True only when the stored value equals the value computed with authEnable true. A value
        /// saved by UpdateAuthSetting(appID, false) gives false.
        /// </summary>
        public static bool CheckAuthWithAppID(string appID)
        {
            return GetAuthSettingString(appID, true) == InfoCache.ReadInfo(GenAuthSettingSaveKey(appID), true);
        }

        public static void UpdateAuthSetting(string appID, bool enable)
        {
            InfoCache.SaveInfo(GenAuthSettingSaveKey(appID), GetAuthSettingString(appID, enable), true);
        }

        /// <summary>
        /// For example, appID "abc" gives the key "VeldeTorAppAuthabc".
        /// </summary>
        private static string GenAuthSettingSaveKey(string appID)
        {
            return Auth_Setting_Save_Key_Pref + appID;
        }

        /// <summary>
        /// Hashes the flag text plus the app ID, turns the hash into base64-decodable digits, XORs
        /// the bytes with the key bytes and re-encodes them. The result depends only on appID and
        /// authEnable, which is why CheckAuthWithAppID can recompute it and compare.
        /// </summary>
        private static string GetAuthSettingString(string appID, bool authEnable)
        {
            // The uint cast removes any minus sign, leaving only decimal digits, which are all
            // valid base64 characters.
            string hashCombine = ((uint)((authEnable ? "True" : "False") + appID).GetHashCode()).ToString();
            string secrectKey = "AUTHKEYPLACEHOLD";

            // Pads the length to a multiple of 4 by repeating the string's own leading characters.
            // For "1234567890" (10 chars), i runs 2 and 3 and appends '3' then '4', giving 12
            // chars and 9 decoded bytes. When the length is already a multiple of 4, the i != 0
            // test skips the loop.
            for (int i = hashCombine.Length % 4; i < 4 && i != 0; i++)
            {
                hashCombine += hashCombine[i % hashCombine.Length];
            }

            byte[] data = Convert.FromBase64String(hashCombine);
            byte[] key = Convert.FromBase64String(secrectKey);
            for (int i = 0; i < data.Length; i++)
            {
                // Each data byte is XORed with the key byte at the same position.
                data[i] = (byte)(data[i] ^ key[i % secrectKey.Length]);
            }

            return Convert.ToBase64String(data);
        }
    }
}
