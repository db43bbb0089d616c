/*
 * Receives string messages addressed to this component's public methods and turns each into a
 * raise of a matching static C# event, so listeners anywhere can subscribe without holding a
 * reference to the receiver. Most handlers check that the event has subscribers and then raise it.
 * Parameterless events pass null EventArgs; the rest wrap the message, sometimes after parsing it,
 * as the brush colour and width handlers do. A few methods skip events and call VideoPlay,
 * ScreenRecorderV2 or the EasyAR builder directly. Because the events are static, a subscriber
 * stays attached until it removes itself, whichever receiver instance raised them.
 */
using System;
using UnityEngine;

namespace DraveRix
{
	/// <summary>
	/// Native消息接收.原生-->Unity
	/// </summary>
    public class NativeMessageReceiver : MonoBehaviour
	{
        /// <summary>
        /// Carries a colour already parsed by hexToColor, so handlers never see the raw hex text.
        /// </summary>
        public class SetBrushColorEventArgs : EventArgs
        {
            public Color brushColor;
        }

        public class SetBrushWidthEventArgs : EventArgs
        {
            public float brushWidth;
        }

        /// <summary>
        /// True only when the message text was exactly "successed"; see BundleShareCallback.
        /// </summary>
        public class ShareCallbackEventArgs:EventArgs
        {
            public bool isSuccessed;
        }

		public class UsingSDKEventArgs : EventArgs
		{
			public string SDK;
		}

		public class SubmitInvitationCodeEventArgs : EventArgs
		{
			public string InvitationCode;
		}

		public class ShowARImmediatelyEventArgs : EventArgs
		{
            public string InvitationCode;
		}

		public class SubmitIeIDEventArgs : EventArgs
		{
			public string IeID;
			/// <summary>
			/// A string holding "true" or "false", not a bool, so handlers compare text.
			/// </summary>
			public string IsShowAR;
		}

		public class StartCaptureEventArgs : EventArgs
		{
			public string Path;
			/// <summary>
			/// Defaults to false. Only StartCapture and StartCaptureNew set it to true; the
			/// UnWatermark variants leave it unset.
			/// </summary>
			public bool IsWithWaterMarker;
		}

		// 调用共通处理逻辑
		public void CommonMessage(string msg) 
		{                   
			// Only logs the message; no event is raised.
			Debug.Log ("Got Message from native side : " + msg); 
		}

		/// <summary>
		/// Raised with null EventArgs, like every parameterless event in this class, so handlers
		/// must not read the args.
		/// </summary>
		public static event EventHandler PausePreviewEvent;
		public void PausePreview(string msg)
		{
			if (PausePreviewEvent != null) {
				PausePreviewEvent (this, null);
			}
		}

		public static event EventHandler ResumePreviewEvent;
		public void ResumePreview(string msg)
		{
			if (ResumePreviewEvent != null) {
				ResumePreviewEvent (this, null);
			}
		}

		/// <summary>
		/// Accepts the message and does nothing; no event exists for it.
		/// </summary>
		public void ToggleFlash(string msg)
		{
		}

        public static event EventHandler<SubmitInvitationCodeEventArgs> SubmitInvitationCodeEvent;
        public void SubmitInvitationCode(string msg)
		{
			// A null message is dropped silently even when subscribers exist, while an empty
			// string still passes through. UsingSDK, ShowARImmediately and the IeID handlers
			// follow the same rule.
			if (msg != null && SubmitInvitationCodeEvent != null) {
                SubmitInvitationCodeEvent(this, new SubmitInvitationCodeEventArgs{ InvitationCode = msg});
			}
		}

        public static event EventHandler<ShowARImmediatelyEventArgs> ShowARImmediatelyEvent;
        public void ShowARImmediately(string msg)
        {
            if (msg != null && ShowARImmediatelyEvent != null)
            {
                // Puts the message in an InvitationCode field, the same field name
                // SubmitInvitationCode uses.
                ShowARImmediatelyEvent(this, new ShowARImmediatelyEventArgs{ InvitationCode = msg});
            }
        }

		public static event EventHandler ResetARContentEvent;
		public void ResetContent(string msg)
		{
			if (ResetARContentEvent != null) {
				ResetARContentEvent (this, null);
			}
		}

		public static event EventHandler DismissARContentEvent;
		public void DismissAR(string msg)
		{
			if (DismissARContentEvent != null) {
				DismissARContentEvent (this, null);
			}
		}

		public static event EventHandler TakePhotoEvent;
		public void TakePhoto(string msg)
		{
			if (TakePhotoEvent != null) {
				TakePhotoEvent (this, null);
			}
		}

        public static event EventHandler<UsingSDKEventArgs> UsingSDKEvent;
		public void UsingSDK(string msg)
		{
			if (msg != null && UsingSDKEvent != null) {
				UsingSDKEvent (this, new UsingSDKEventArgs{ SDK = msg });
			}
		}
			
		public static event EventHandler EnableBarCodeScanEvent;
		public void EnableBarCodeScan()
		{
			if (EnableBarCodeScanEvent != null) {
				EnableBarCodeScanEvent (this, null);
			}
		}

		public static event EventHandler QuitBarCodeScanModeEvent;
		public void QuitBarCodeScanMode()
		{
			if (QuitBarCodeScanModeEvent != null) {
				QuitBarCodeScanModeEvent (this, null);
			}
		}

		public void RecordingVideoQuality(string msg)
		{
			// Passes the raw text on unparsed; ScreenRecorderV2 decides what the quality value
			// means.
			ScreenRecorderV2.SetVideoQuality (msg);
		}

		/// <summary>
		/// Shared by StartCapture and StartUnWatermarkCapture; only IsWithWaterMarker tells the two
		/// apart. Path is passed on even when null.
		/// </summary>
		public static event EventHandler<StartCaptureEventArgs> StartCaptureEvent;
		public void StartCapture(string path)
		{
			if (StartCaptureEvent!=null) {
				StartCaptureEvent.Invoke (this, new StartCaptureEventArgs(){
					IsWithWaterMarker = true,
					Path = path
				});
			}
		}

		public static event EventHandler StopCaptureEvent;
		public void StopCapture()
		{
			if (StopCaptureEvent != null) {
				StopCaptureEvent.Invoke (this, null);
			}
		}

		/// <summary>
		/// A second capture channel, raised by StartCaptureNew and StartUnWatermarkCaptureNew.
		/// Handlers of StartCaptureEvent do not see these raises.
		/// </summary>
		public static event EventHandler<StartCaptureEventArgs> StartCaptureEventNew;
		public void StartCaptureNew(string path)
		{
			if (StartCaptureEventNew!=null) {
				StartCaptureEventNew.Invoke (this, new StartCaptureEventArgs()
					{
						IsWithWaterMarker = true,
						Path = path
					});
			}
		}


        public void StartUnWatermarkCaptureNew(string path)
        {
            if (StartCaptureEventNew != null)
            {
                // The initializer sets only Path, so IsWithWaterMarker keeps its default of false.
                StartCaptureEventNew.Invoke(this, new StartCaptureEventArgs()
                    {

                        Path = path
                    });
            }
        }

		public static event EventHandler StopCaptureEventNew;
		public void StopCaptureNew()
		{
			if (StopCaptureEventNew != null) {
				StopCaptureEventNew.Invoke (this, null);
			}
		}

		public static event EventHandler PauseCaptureEventNew;
		public void PauseCaptureNew()
		{
			if (PauseCaptureEventNew != null) {
				PauseCaptureEventNew.Invoke (this, null);
			}
		}

		public static event EventHandler ResumeCaptureEventNew;
		public void ResumeCaptureNew()
		{
			if (ResumeCaptureEventNew != null) {
				ResumeCaptureEventNew.Invoke (this, null);
			}
		}

		public void StartPlayVideo(string path)
		{
			// VideoPlay.Instance must exist before this message arrives, since nothing checks it
			// for null. The same holds for StopPlayVideo and SetPlayerVolume.
			VideoPlay.Instance.StartPlay (path, "VideoQuad");
		}

		public void StopPlayVideo()
		{
			VideoPlay.Instance.StopPlay ();
		}

        public void SetPlayerVolume(string value)
        {
            VideoPlay.Instance.SetPlayerVolume(value);
        }

        public static event EventHandler ChangeCameraEvent;
		public void ChangeCamera()
		{
			if (ChangeCameraEvent != null) {
				ChangeCameraEvent(this, null);
			}
		}

        public static event EventHandler QueryCacheSizeEvent;

        public void GetCacheSize()
        {
            if (QueryCacheSizeEvent != null)
            {
                QueryCacheSizeEvent(this, null);
            }
        }

        public static event EventHandler ClearCacheEvent;
        public void ClearCache()
        {
            if (ClearCacheEvent != null)
            {
                ClearCacheEvent(this, null);
            }
        }

        /// <summary>
        /// Standby and start-working are separate events, so a listener tracking the scene state
        /// subscribes to both.
        /// </summary>
        public static event EventHandler SceneStandbyEvent;
        public static event EventHandler SceneStartWorkingEvent;
        public void SceneStandby()
        {
            if (SceneStandbyEvent != null)
            {
                SceneStandbyEvent(this, null);
            }
        }

        public void SceneStartWorking()
        {
            if (SceneStartWorkingEvent != null)
            {
                SceneStartWorkingEvent(this, null);
            }
        }

        public static event EventHandler OpenCameraBlurEvent;
        public static event EventHandler CloseCameraBlurEvent;
        public void OpenCameraBlur()
        {
            if (OpenCameraBlurEvent != null)
            {
                OpenCameraBlurEvent(this, null);
            }
        }

        public void CloseCameraBlur()
        {
            if (CloseCameraBlurEvent != null)
            {
                CloseCameraBlurEvent(this, null);
            }
        }

        public static event EventHandler EnableCameraBackgroundEvent;
        public static event EventHandler DisableCameraBackgroundEvent;
        public void EnableCameraBackground()
        {
            if (EnableCameraBackgroundEvent != null)
            {
                EnableCameraBackgroundEvent(this, null);
            }
        }

        public void DisableCameraBackground()
        {
            if (DisableCameraBackgroundEvent != null)
            {
                DisableCameraBackgroundEvent(this, null);
            }
        }

        public static event EventHandler<SubmitIeIDEventArgs> SubmitIeIDEvent;
        public void LoadSceneWithIeID(string msg)
        {
            if (msg != null && SubmitIeIDEvent != null)
            {
                // Shares SubmitIeIDEvent with ShowARWithIeID. IsShowAR is "false" here and "true"
                // there, and that string is the only difference between the two raises.
                SubmitIeIDEvent(this, new SubmitIeIDEventArgs { IeID = msg, IsShowAR = "false" });
            }
        }

        public void ShowARWithIeID(string msg)
        {
            if (msg != null && SubmitIeIDEvent != null)
            {
                SubmitIeIDEvent(this, new SubmitIeIDEventArgs { IeID = msg, IsShowAR = "true" });
            }
        }
			
		/// <summary>
		/// 开始录制视频
		/// </summary>
		/// <param name="path">Path.</param>
		public void StartUnWatermarkCapture(string path)
		{
            // Only Path is set, so this raise on StartCaptureEvent carries IsWithWaterMarker as
            // false.
            if (StartCaptureEvent != null)
            {
                StartCaptureEvent.Invoke(this, new StartCaptureEventArgs()
                    {

                        Path = path
                    });
            }
		}

        public static event EventHandler<ShareCallbackEventArgs> ShareCallbackEvent;
        // 分享并跳转返回兴趣点使用 
        public void BundleShareCallback(string msg)
        {
            if(ShareCallbackEvent != null)
            {
                bool isSuccessed;
                // The comparison is ordinal and case-sensitive, so "Successed", an empty string or
                // null all give false.
                if (msg == "successed")
                    isSuccessed = true;
                else isSuccessed = false;
                ShareCallbackEvent(this, new ShareCallbackEventArgs { isSuccessed = isSuccessed });
            }
        }

        // 调用打开摄像头
        public void StartCamera()
        {
            Debug.Log("-----StartCamera-----");
            // Starts the camera directly through the EasyAR builder, which must already have an
            // instance.
            EasyAR.ARBuilder.Instance.Start();
        }

        public static event EventHandler<SetBrushColorEventArgs> SetBrushColorEvent;
        public void SetBrushColor(string hexColor)
        {
            if (SetBrushColorEvent != null)
            {
                // The colour is parsed only when someone listens. A malformed hex string throws
                // here, and no event is raised.
                Color color = hexToColor(hexColor);
                SetBrushColorEvent(this, new SetBrushColorEventArgs { brushColor = color });
            }
        }

        public static event EventHandler<SetBrushWidthEventArgs> SetBrushWidthEvent;
        public void SetBrushWidth(string strWidth)
        {
            if (SetBrushWidthEvent != null)
            {
                // float.Parse reads a dot decimal in any culture and throws on text it cannot read.
                // The exception reaches the native caller and no event is raised.
                float width = float.Parse(strWidth, System.Globalization.CultureInfo.InvariantCulture);
                SetBrushWidthEvent(this, new SetBrushWidthEventArgs { brushWidth = width });
            }
        }

        /// <summary>
        /// Removes every "0x" and "#", then reads the first six hex digits as red, green and blue.
        /// An eight-digit string also supplies alpha; otherwise alpha is 255. Example: "#FF8000"
        /// becomes "FF8000", giving r=255, g=128, b=0, a=255; "0x00FF0080" gives r=0, g=255, b=0,
        /// a=128. Fewer than six digits make Substring throw, a seventh lone digit is ignored, and
        /// a null string throws at Replace.
        /// </summary>
        public static Color hexToColor(string hex)
        {
            hex = hex.Replace("0x", "");
            hex = hex.Replace("#", "");
            byte a = 255;
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            }
            // Color32 converts implicitly to Color by dividing each byte by 255, so 128 becomes
            // about 0.502.
            return new Color32(r, g, b, a);
        }

        public static event EventHandler ClearPaintEvent;
        public void ClearPaint(string msg)
        {
            if (ClearPaintEvent != null)
            {
                ClearPaintEvent(this, null);
            }
        }
    }
}
