/*
 * Calls static methods of one Android Java class, named inside the helpers, so Unity code can
 * notify the native UI and query device, file and analytics data. Every public method is a
 * one-line wrapper over one of two private helpers: one for calls that return nothing, one
 * returning a value of type T. Both create and dispose a fresh AndroidJavaClass per call and log
 * and swallow any exception, so a failure shows up only as a default return value. Numbers and
 * enums are mostly converted to strings before crossing over. On Start, a coroutine tells the Java
 * side that the player has loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace DraveRix
{
    /// <summary>
    /// 原生UI插件
    /// </summary>
    public class NativeUIPlugin : MonoBehaviour
    {
        /// <summary>
        /// CallJavaClassStatic
        /// </summary>
        /// <param name="method">Method.</param>
        /// <param name="args">Arguments.</param>
        private static void CallJavaClassStatic(string method, params object[] args)
        {
            string javaClassName = "cn.easyar.veldetor.plugin.UIPlugin";
            try
            {
                // The method name must match the Java static method exactly, including case. The
                // args are passed in order, so their count and types must fit the Java signature.
                // The using block releases the class reference after each call, so nothing is
                // cached between calls.
                using (AndroidJavaClass androidClass = new AndroidJavaClass(javaClassName))
                {
                    androidClass.CallStatic(method, args);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("CallJavaClassStatic Error : " + e.ToString());
            }
        }

        /// <summary>
        /// Returns default(T) when the call throws: 0 for int and null for string. Callers cannot
        /// tell a failed call from a genuine 0 or null result.
        /// </summary>
        private static T CallJavaClassStatic<T>(string method, params object[] args)
        {
            string javaClassName = "cn.easyar.veldetor.plugin.UIPlugin";
            T t = default(T);
            try
            {
                using (AndroidJavaClass androidClass = new AndroidJavaClass(javaClassName))
                {
                    t = androidClass.CallStatic<T>(method, args);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("CallJavaClassStatic Error : " + e.ToString());
            }
            return t;
        }

        public static void ARTargetFound()
        {
            CallJavaClassStatic("arTargetFound");
        }

        /// <summary>
        /// Each ieID overload goes to a distinct Java method with a "Meta" suffix. The Java side
        /// therefore receives either no arguments or one string, never an overload choice.
        /// </summary>
        public static void ARTargetFound(string ieID)
        {
            CallJavaClassStatic("arTargetFoundMeta", ieID);
        }

        public static void ARTargetLost()
        {
            CallJavaClassStatic("arTargetLost");
        }

        public static void ARTargetLost(string ieID)
        {
            CallJavaClassStatic("arTargetLostMeta", ieID);
        }


        public static void ARTargetLostEnableUntrackingMode()
        {
            CallJavaClassStatic("arTargetLostEnableUntrackingMode");
        }

        public static void ARTargetLostEnableUntrackingMode(string ieID)
        {
            CallJavaClassStatic("arTargetLostEnableUntrackingModeMeta", ieID);
        }


        public static void SharePhotoDone()
        {
            CallJavaClassStatic("sharePhotoDone");
        }

        public static void BackKeyPressed()
        {
            CallJavaClassStatic("backKeyPressed");
        }

        public static void BackspaceKeyPressed()
        {
            CallJavaClassStatic("backspaceKeyPressed");
        }

        public static void NumberKeyPressed(int n)
        {
            // The number is sent as decimal text, so 7 arrives as "7" and the Java method takes a
            // String.
            CallJavaClassStatic("numberKeyPressed", n.ToString());
        }

        public static void ShowMessage(UIMessage msg)
        {
            // Sends the enum's underlying integer as text. Reordering or renumbering UIMessage
            // changes what the Java side receives.
            CallJavaClassStatic("showMessage", ((int)msg).ToString());
        }

        public static void OpenInAppBrowser(string url)
        {
            CallJavaClassStatic("openInAppBrowser", url);
        }

        public static void OpenOtherApp(string url, string downloadURL)
        {
            CallJavaClassStatic("openOtherApp", url, downloadURL);
        }

        /// <summary>
        /// 获取CPU个数
        /// </summary>
        /// <returns>CPU个数</returns>
        public static int GetCPUCores()
        {
            // A failed call yields 0 here and in GetCPUMaxFreq, which looks the same as a real
            // zero.
            return CallJavaClassStatic<int>("getCPUCores");
        }

        /// <summary>
        /// 获取CPU最大频率
        /// </summary>
        /// <returns></returns>
        public static int GetCPUMaxFreq()
        {        
            return CallJavaClassStatic<int>("getCPUMaxFreq");
        }

        /// <summary>
        /// 获取设备机型
        /// </summary>
        /// <returns></returns>
        public static string GetPhoneModel()
        {
            return CallJavaClassStatic<string>("getPhoneModel");
        }

        /// <summary>
        /// 获取APP版本名
        /// </summary>
        /// <returns></returns>
        public static string GetVersionName()
        {
            return CallJavaClassStatic<string>("getVersionName");
        }

        /// <summary>
        /// 获取APP版本code
        /// </summary>
        /// <returns></returns>
        public static string GetVersionCode()
        {               
            return CallJavaClassStatic<string>("getVersionCode");
        }

        /// <summary>
        /// 获取渠道名
        /// </summary>
        /// <returns></returns>
        public static string GetChannelName()
        {                      
            return CallJavaClassStatic<string>("getChannelName");
        }

        public static void HideNativeUI()
        {
            CallJavaClassStatic("hideNativeUI");
        }

        public static void ShowNativeUI()
        {
            CallJavaClassStatic("showNativeUI");
        }

        /// <summary>
        /// 保存照片信息，用以分享微博和识别数
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="arName">Ar name.</param>
        public static void SavePhotoInformation(string path,string width,string height,string arName,string ieId,string meta)
        {
            // All six values pass as strings in this order, which must match the Java method's
            // parameter order. Width and height arrive as text, not numbers.
            CallJavaClassStatic("savePhotoInformation", path, width, height, arName, ieId, meta);
        }

		public static void SaveInviteNumber(string inviteNum, string arName)
		{
			CallJavaClassStatic("saveInviteNumber", inviteNum, arName);
		}

        /// <summary>
        /// 进入二维码扫描
        /// </summary>
        public static void EnterBarCodeScanMode()
        {
            CallJavaClassStatic("enterBarCodeScanMode");
        }
        /// <summary>
        /// 通知原生，产品验证状态发生变化
        /// </summary>
        public static void ProductCertifyStatusChanged(ProductCertifyState status, string info)
        {
            // Uses the same enum-to-integer-text conversion as ShowMessage, so the values of
            // ProductCertifyState must stay stable. The Java method name differs from this
            // wrapper's name.
            CallJavaClassStatic("productVerifyStateChanged", ((int)status).ToString(), info);
        }

        /// <summary>
        /// 开始屏幕录制失败
        /// </summary>
        public static void StartScreenRecordFailed(string msgCode)
        {
            // This Java method name is capitalised, unlike the others, and must be kept exactly as
            // written.
            CallJavaClassStatic("CaptureFailed", msgCode);
        }

        /// <summary>
        /// 打电话
        /// </summary>
        public static void DialPhoneNumber(string phoneNumber)
        {
            CallJavaClassStatic("dialPhoneNumber", phoneNumber);
        }

        /// <summary>
        /// 发送摄像机朝向
        /// </summary>
        public static void SendCurCameraDeviceType(bool isBack)
        {
            // The facing is sent as the text "Back" or "NotBack", not as a boolean.
            CallJavaClassStatic("curCameraDeviceType", isBack ? "Back" : "NotBack");
        }

        /// <summary>
        /// 发送摄像机是否打开成功
        /// </summary>
        public static void SendCameraDeviceStartStatus(bool isSuccessed)
        {
            // Unlike most wrappers here, this passes the bool unconverted, so the Java method must
            // accept a boolean parameter.
            CallJavaClassStatic("cameraDeviceStartStatus", isSuccessed);
        }

        /// <summary>
        /// 发送缓存大小
        /// </summary>
        public static void SendCacheSize(long cacheSize)
        {
            // The long is sent as decimal text, so large sizes keep every digit.
            CallJavaClassStatic("showCacheSize", cacheSize.ToString());            
        }

        /// <summary>
        /// 获取设备ID
        /// </summary>
        public static string GetDeviceID()
        {            
            return CallJavaClassStatic<string>("getDeviceId");
        }

        /// <summary>
        /// 发送点击事件
        /// </summary>
        public static void SendClickEvent(string eventID, string label, string attributes, string counter, string accumulation)
        {
            // Every analytics field crosses as a string. Callers format counters, timestamps and
            // durations before calling, here and in SendDurationEvent.
            CallJavaClassStatic("eventClick", eventID, label, attributes, counter, accumulation);
        }

        /// <summary>
        /// 发送持续性事件
        /// </summary>
        public static void SendDurationEvent(string eventID, string label, string attributes, string primaryKey,
                                            string timestamp, string durations)
        {
            CallJavaClassStatic("eventDuration", eventID, label, attributes, primaryKey, timestamp, durations);
        }

        public static void SendPresentAlbum()
        {
            CallJavaClassStatic("presentAlbum");
        }

        public static string GetLocalizeText(string key)
        {            
            // Returns null if the call fails, so callers need their own fallback text.
            return CallJavaClassStatic<string>("getLocalText", key);
        }

        public static void SendCloudStart()
        {
            // Three independent Java calls. This class keeps no state between them, so pairing
            // start, respond and stop is left to callers.
            CallJavaClassStatic("startNetworkStateJudgment");
        }

        public static void SendCloudRespond()
        {
            CallJavaClassStatic("updateNetworkStateJudgment");
        }

        public static void SendCloudStop()
        {
            CallJavaClassStatic("stopNetworkStateJudgment");
        }

        public static string SearchFileState(string fileID)
        {
            // Returns the raw state text, which SPNativeFileManager maps to its NativeFileState
            // values.
            return CallJavaClassStatic<string>("searchFileState", fileID);
        }

        public static void StartDownloadFile(string json)
        {
            // The JSON passes through unchanged; SPNativeFileManager sends its FileJson here.
            CallJavaClassStatic("startDownloadFile", json);
        }

        public static string GetFileDownloadProgress(string fileID)
        {
            return CallJavaClassStatic<string>("getFileDownloadProgress", fileID);
        }

        public static string GetFilePath(string fileID)
        {
            return CallJavaClassStatic<string>("getFilePath", fileID);
        }

        public static void UnityUsingFileAdd(string fileID)
        {
            // This class keeps no count of adds and deletes. Pairing this call with
            // UnityUsingFileDel is left to callers such as SPNativeFileManager.
            CallJavaClassStatic("unityUsingFileAdd", fileID);
        }

        public static void UnityUsingFileDel(string fileId)
        {
            CallJavaClassStatic("unityUsingFileDel", fileId);
        }

        public static string NativeGetIeIdFilesArrayWithIeId(string IeID)
        {
            return CallJavaClassStatic<string>("nativeGetIeIdFilesArrayWithIeId", IeID);
        }

        public static void NativeUpdataIeIdFiles(string ieID, string fileJson)
        {
            CallJavaClassStatic("nativeUpdataIeIdFiles", ieID, fileJson);
        }

        public static void UnityDownLoadProgressCallBack(string ieID, string progress)
        {
            CallJavaClassStatic("unityDownLoadProgressCallBack", ieID, progress);
        }

        public static void UnityDownLoadCompletedCallBack(string ieID, string isSuccessed)
        {
            // The success flag is already text, so callers must supply the exact string the Java
            // side expects. The same holds for the build-completed callback.
            CallJavaClassStatic("unityDownLoadCompletedCallBack", ieID, isSuccessed);
        }

        public static void UnityBuildCompletedCallBack(string ieID, string isSuccessed)
        {
            CallJavaClassStatic("unityBuildCompletedCallBack", ieID, isSuccessed);
        }

        public static string GetScreenRecordPath(string msg)
        {
            // A null is replaced with an empty string, so the Java method receives a string
            // argument rather than null.
            if (msg == null)
            {
                msg = string.Empty;
            }
            return CallJavaClassStatic<string>("getScreenRecordPath", msg);
        }

        public static void ShowBundlePrompt(string tag, string ieID, string message)
        {
            CallJavaClassStatic("showBundlePrompt", tag, ieID, message);
        }

        public static void BundleShare(string tag, string title, string content,
            string thumbUrl, string message)
        {
            CallJavaClassStatic("bundleShare", tag, title, content, thumbUrl, message);
        }

        IEnumerator UnityPlayerLoaded()
        {
            // In Unity, yielding an int does not wait that many frames; any such value resumes on
            // the next frame. The notification therefore goes out one frame after Start.
            yield return 30;
            CallJavaClassStatic("unityPlayerLoaded");
        }

        // Use this for initialization
        void Start()
        {
            // Unity stops this coroutine if the object is destroyed or deactivated before it
            // resumes, and then the loaded notification is never sent.
            StartCoroutine(UnityPlayerLoaded());
        }
    }
}
