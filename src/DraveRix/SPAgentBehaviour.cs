/*
 * Bridges PlayMaker scripts to the AR scene and the native app layer. It exposes scene, touch and
 * device state as properties, and native actions as Impl and Tmpl methods. Init must run first: it
 * stores the marker size and the IeID and AppID that SeriesBeenLoadedBefore needs, and it
 * subscribes to ARSceneManager's status, reset and camera events. It also wires native messages
 * into ShareSuccess, BrushColor, BrushWidth and paint clearing. Event handlers update cached
 * values (SceneStatus, ResetARFlag, CameraDeivce) that scripts poll, while the touch, finger,
 * gravity and shadow properties read or write Unity state directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ZenbeRio;

namespace DraveRix
{
	/*
	 * Implements ISPInteractive so PlayMaker scripts can query the AR scene state and trigger native actions
	 */
	public class SPAgentBehaviour : MonoBehaviour, ISPInteractive
	{
		/// <summary>
		/// Null until Init copies them from InfoForSetup; SeriesBeenLoadedBefore passes them to
		/// LoadingRecord as they stand.
		/// </summary>
		string m_IeID = null;
		string m_AppID = null;
		/// <summary>
		/// Cached copy that changes only through the SceneStatus setter, so it reflects
		/// ARSceneManager as of the last Init or status-change event.
		/// </summary>
		SceneState m_SceneStatus;

		/// ---- Part 0 : for AR setup ---- ///
		/// Set Marker Size, IeID and AppID
		public class InfoForSetup
		{
			public Vector2 MarkerSize;
			public string IeID;
			public string AppID;
		}

		public void Init(InfoForSetup info)
		{
			ARSceneManager.ARSceneStatusChangedEvent += OnSceneStatusChanged;
			ARSceneManager.ResetARContentEvent += OnResetARContent;
			ARSceneManager.ChangeCameraEvent += OnCameraChanged;
			
			// Assigning the property to itself runs the private setter, which ignores the value
			// and copies ARSceneManager.Instance's current state, so the cache is filled before
			// any status event arrives.
			SceneStatus = SceneStatus;
			
			MarkerSize = info.MarkerSize;
			
			m_IeID = info.IeID;
			m_AppID = info.AppID;

			// Native callbacks feed polled properties; a share result lands in ShareSuccess, which
			// ShareBundleMessageTmpl sets back to false before each share.
			NativeMessageReceiver.ShareCallbackEvent += (object sender, NativeMessageReceiver.ShareCallbackEventArgs args) => {
				ShareSuccess = args.isSuccessed;
			};

			NativeMessageReceiver.SetBrushColorEvent += (object sender, NativeMessageReceiver.SetBrushColorEventArgs args) => {
				BrushColor = args.brushColor;
			};

			NativeMessageReceiver.SetBrushWidthEvent += (object sender, NativeMessageReceiver.SetBrushWidthEventArgs args) => {
				BrushWidth = args.brushWidth;
			};

			NativeMessageReceiver.ClearPaintEvent += (object sender, System.EventArgs EventArgs) => {
				DoClearPaint ();
			};
		}
		private Transform paintTransform = null;

		public void setPaintObjectTransform(Transform tf) {
			paintTransform = tf;
		}

		/// <summary>
		/// Does nothing until setPaintObjectTransform has supplied a transform whose object carries
		/// a PlayMakerFSM. SendMessage then calls SendEvent("ClearPaint") on that object's
		/// components, and DontRequireReceiver means no error is raised when nothing handles it.
		/// </summary>
		public void DoClearPaint() {
			if (paintTransform != null) {
				PlayMakerFSM painter = paintTransform.GetComponent<PlayMakerFSM> ();
				if (painter != null) {
					painter.SendMessage ("SendEvent", "ClearPaint", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		public bool SeriesBeenLoadedBefore
		{
			get {
				return LoadingRecord.SeriesBeenLoadedBefore(m_IeID, m_AppID);
			}
		}
		
		void OnSceneStatusChanged(object sender, ARSceneManager.ARSceneStatusChangedEventArgs e)
		{
			// Same self-assignment as in Init: the event arguments go unused and the state is read
			// again from ARSceneManager.
			SceneStatus = SceneStatus;
		}
		
		/// ----- Part 1 : existing component ----- ///
		/// Get AR Status from ARSceneManager
		public SceneState SceneStatus {
			get {
				return m_SceneStatus;
			}
			
			private set {
				// Any ARSceneManager state not listed falls to default, which keeps the previously
				// cached value.
				switch (ARSceneManager.Instance.SceneStatus)
				{
				case ARSceneManager.SceneState.Init:
					m_SceneStatus = SceneState.Init;
					break;
				case ARSceneManager.SceneState.Found:
					m_SceneStatus = SceneState.Found;
					break;
				case ARSceneManager.SceneState.Untracking:
					m_SceneStatus = SceneState.Untracking;
					break;
				case ARSceneManager.SceneState.BarCodeScanning:
					m_SceneStatus = SceneState.BarCodeScanning;
					break;
				default:
					break;
				}
			}
		}

		// Camera Device
		public string CameraDeivce { get; private set; }
		void OnCameraChanged (object sender, ARSceneManager.ChangeCameraEventArgs e) {
			CameraDeivce = e.Device.ToString ();
		}
		
		/// Get Touch Status
		public ZenbeRio.TouchState TouchStatus {
			get {	
				// Folds the gestures into fewer states: TwoWait counts as NoTouch, TwoRotate as
				// TwoMove, and any unlisted gesture as NoTouch.
				switch (TouchControl.CurGesture)
				{
				case TouchControl.GestureControl.NoTouch:
				case TouchControl.GestureControl.TwoWait:
					return TouchState.NoTouch;
					
				case TouchControl.GestureControl.OneMove:
					return TouchState.OneMove;
					
				case TouchControl.GestureControl.TwoMove:
				case TouchControl.GestureControl.TwoRotate:
					return TouchState.TwoMove;
					
				case TouchControl.GestureControl.TwoScale:
					return TouchState.TwoScale;
					
				case TouchControl.GestureControl.OutOfControl:
					return TouchState.OutOfControl;
					
				default:
					return TouchState.NoTouch;
				} 
			}
		}

		// Finger Position
		public Vector2 FingerOnePos {
			get {
				// Screen position in pixels of the first touch, or Vector2.zero when no finger is
				// down; FingerTwoPos does the same for the second touch.
				if (Input.touchCount >= 1)
				{
					return Input.GetTouch(0).position;
				} 
				else
				{
					return Vector2.zero;
				}
			}
		}
		
		public Vector2 FingerTwoPos {
			get {
				if (Input.touchCount >= 2)
				{
					return Input.GetTouch(1).position;
				} 
				else
				{
					return Vector2.zero;
				}
			}
		}

		/// <summary>
		/// Counts ARSceneManager reset events and is never cleared here, so scripts detect a reset
		/// by comparing it with the value they last read.
		/// </summary>
		public uint ResetARFlag { get; private set; }	// just for detecting

		void OnResetARContent (object sender, System.EventArgs e) {
			ResetARFlag++;
		}

		public Vector2 MarkerSize { get; private set; }

		/// <summary>
		/// Physics.gravity is global, so a change here affects every rigidbody in the scene, not
		/// just this object's.
		/// </summary>
		public Vector3 Gravity {
			get {
				return Physics.gravity;
			}
			set {
				Physics.gravity = value;
			}
		}

		/// <summary>
		/// Reads and writes the global quality setting, which applies to all cameras.
		/// </summary>
		public float ShadowDistance {
			get {
				return QualitySettings.shadowDistance;
			}
			set {
				QualitySettings.shadowDistance = value;
			}
		}
		
		/// ----- Part 2 : basic function ----- ///
		/// Open other app
		[Obsolete]
		private string m_AppURL = string.Empty;
		[Obsolete]
		private string m_DownloadURL = string.Empty;

		[Obsolete ("use JumpToOtherAppWithLastThreeSplitImpl instead")]
		public void SetAppURLImpl(string appURL)
		{
			m_AppURL = appURL;
		}
		
		[Obsolete ("use JumpToOtherAppWithLastThreeSplitImpl instead")]
		public void SetDownloadURLImpl(string downloadURL)
		{
			m_DownloadURL = downloadURL;
		}
		
		/// <summary>
		/// Opens with the URLs stored by the two setters and then clears both, so each stored pair
		/// serves one jump.
		/// </summary>
		[Obsolete ("use JumpToOtherAppWithLastThreeSplitImpl instead")]
		public void JumpToOtherAppImpl()
		{
			NativeUIPlugin.OpenOtherApp(m_AppURL, m_DownloadURL);
			
			m_AppURL = string.Empty;
			m_DownloadURL = string.Empty;
		}

		public void JumpToOtherAppWithLastThreeSplitImpl(string info)
		{
			// The last three characters of info are taken as the separator that ends each field.
			// For "app###dl###", IndexOf first finds 3, giving "app"; from 6 it finds 8, giving
			// "dl"; startIndex then reaches 11, the length, and the loop ends. Only the first two
			// fields are used.
			try 
			{
				string lastThreeSplit = info.Substring(info.Length - 3 , 3);
				List<string> fields = new List<string>();
				int startIndex = 0, splitIndex = 0;
				while(startIndex < info.Length ) {
					splitIndex = info.IndexOf(lastThreeSplit, startIndex);
					fields.Add(info.Substring(startIndex, splitIndex - startIndex));
					startIndex = splitIndex + 3;
				}
				
				NativeUIPlugin.OpenOtherApp(fields[0], fields[1]);
			}
			catch (Exception e)
			{
				// Input shorter than three characters, fewer than two fields, an IndexOf that
				// returns -1, or a plugin failure all end here. The error is logged only when
				// Config.EnableDebugError() allows it and is otherwise dropped.
				if (Config.EnableDebugError())
				{
					Debug.LogError("[Unity] Jump to other app error: " + e.ToString());
				}
			}
		}
		
		/// UI Relational : Display and Hide
		public void ShowUIImpl()
		{
			NativeUIPlugin.ShowNativeUI();
		}
		
		public void HideUIImpl()
		{
			NativeUIPlugin.HideNativeUI();
		}

		/// Dial PhoneNumber
		public void DialPhoneNumberImpl(string phoneNumber)
		{
			NativeUIPlugin.DialPhoneNumber(phoneNumber);
		}

		public string SysLanguage
		{
			get
			{
				return Application.systemLanguage.ToString();
			}
		}
		
		// Screen orentation
		public string ScrOrientation
		{
			get
			{
				return Screen.orientation.ToString();
			}
		}

		/// Open Web Page
		public void OpenURLImpl(string url)
		{
			NativeUIPlugin.OpenInAppBrowser(url);
		}

		/// ----- Part 3 : tmplAction ----- ///
		/// ----- BI Interface ----- 
		public void SendClickEventWithLastThreeSplitImpl(string meta)
		{
			// Same split as JumpToOtherAppWithLastThreeSplitImpl; meta must yield at least five
			// fields, otherwise indexing throws and the catch handles it.
			try {
				string lastThreeSplit = meta.Substring(meta.Length - 3 , 3);
				List<string> fields = new List<string>();
				int startIndex = 0, splitIndex = 0;
				while(startIndex < meta.Length ) {
					splitIndex = meta.IndexOf(lastThreeSplit, startIndex);
					fields.Add(meta.Substring(startIndex, splitIndex - startIndex));
					startIndex = splitIndex + 3;
				}
				NativeUIPlugin.SendClickEvent (fields[0], fields[1], fields[2], fields[3], fields[4]);
			}
			catch (Exception e)
			{
				if (Config.EnableDebugError())
				{
					Debug.LogError("[Unity] Send click event error: " + e.ToString());
				}
			}
		}

		public void SendDurationEventWithLastThreeSplitImpl(string meta)
		{
			// Same split again, here needing at least six fields.
			try {
				string lastThreeSplit = meta.Substring(meta.Length - 3 , 3);
				List<string> fields = new List<string>();
				int startIndex = 0, splitIndex = 0;
				while(startIndex < meta.Length ) {
					splitIndex = meta.IndexOf(lastThreeSplit, startIndex);
					fields.Add(meta.Substring(startIndex, splitIndex - startIndex));
					startIndex = splitIndex + 3;
				}
				NativeUIPlugin.SendDurationEvent (fields[0], fields[1], fields[2], fields[3], fields[4], fields[5]);
			}
			catch (Exception e)
			{
				if (Config.EnableDebugError())
				{
					Debug.LogError("[Unity] Send duration event error: " + e.ToString());
				}
			}
		}
		
		/// ----- Screenshot ----- ///
		public void ResetARContentImpl ()
		{
			ARSceneManager.ResetARContent ();
		}
		
		public void DismissARContentImpl ()
		{
			ARSceneManager.DismissAR ();
		}
		
		/// Picture photo
		public void TakePhotoImpl ()
		{
			ARSceneManager.CaptureScreenshot ();
		}
		
		/// Start Capture
		public void StartCaptureImpl ()
		{
			ARSceneManager.StartScreenRecording (true);
		}
		
		/// Stop Capture
		public void StopCaptureImpl ()
		{
			ARSceneManager.StopScreenRecording ();
		}
		
		/// Change Camera
		public void ChangeCameraImpl ()
		{
			ARSceneManager.ChangeCamera ();
		}
		
		/// Present Album
		public void PresentAlbumImpl ()
		{
			ARSceneManager.PresentAlbum ();
		}

		/// Setup message box UI
		public string Tag { get; set; }
		public string Message { get; set; }
		/// <summary>
		/// Tag and Message must be set beforehand; they are passed as they stand and are not
		/// cleared afterwards.
		/// </summary>
		public void ShowBundleMessageTmpl () {
			ARSceneManager.ShowBundleMessage (Tag, Message);
		}

		// SHARE DATA
		public string ShareTag { get; set; }
		public string ShareUrl { get; set; }
		public string ShareTitle { get; set; }
		public string ShareContent { get; set;}
		public string ShareThumbUrl { get; set ;} 
		public bool ShareSuccess { get; private set; }
		
		// SHARE DATA APPLICATION INTERFACE
		public void ShareBundleMessageTmpl () {
			// Cleared before the native call, so a poller reads false until the share callback
			// wired in Init reports the outcome.
			ShareSuccess = false;
			NativeUIPlugin.BundleShare(ShareTag, ShareTitle, ShareContent, ShareThumbUrl, ShareUrl);
		}

		public Color BrushColor {
			get { 
				return _BrushColor;
			} set {
				_BrushColor = value;
			}
		}
		/// <summary>
		/// Red and 1.0 are the defaults until a native brush message or a script sets these
		/// properties.
		/// </summary>
		private Color _BrushColor = Color.red;

		public float BrushWidth {
			get { 
				return _BrushWidth;
			} set {
				_BrushWidth = value;
			}
		}
		private float _BrushWidth = 1.0f;

		public void SetARKitPanel(GameObject prefab) {
			// With no ARSceneManager instance, the prefab is ignored.
			if (ARSceneManager.Instance == null) {
				return;
			}
			ARSceneManager.Instance.SetARKitPanel(prefab);
		}

		// Device ID
		public string DeviceID {
			get { return NativeUIPlugin.GetDeviceID(); }
		}
		
		void OnDestroy()
		{
			// Removes the three ARSceneManager handlers added in Init, so those events stop
			// calling into a destroyed component.
			ARSceneManager.ARSceneStatusChangedEvent -= OnSceneStatusChanged;
			ARSceneManager.ResetARContentEvent -= OnResetARContent;
			ARSceneManager.ChangeCameraEvent -= OnCameraChanged;
		}
	}
}
