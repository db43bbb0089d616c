/*
 * Drives the main camera from the gyroscope so an image target's content stays in view when no
 * marker is tracked; in ARKit mode it places the target object in front of the camera instead.
 * EnableUntrackingMode picks plane or model mode from the project content and starts a transition
 * coroutine. That coroutine builds the target pose on a dummy transform and moves the camera
 * toward it. The plane coroutine sets m_PlaneTrackModeOn when its transition ends, and the model
 * one sets m_ModelTrackModeOn before its transition; LateUpdate then keeps the camera following
 * every frame. Plane mode puts the camera above the target looking down, at a height set by the
 * configured screen proportion. Model mode turns the camera with the device attitude,
 * heading-corrected by m_CalibrationRot, at a distance that fits the object; Start must run before
 * EnableUntrackingMode, since it creates the dummy transform and the touch controller.
 */
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// 无图追踪模块
    /// </summary>
    public class UntrackingModeManager : MonoBehaviour
    {
        /// <summary>
        /// GetBestMode returns Plane for video-only content or when the project asks for its asset
        /// bundle to be centred on screen, and Model otherwise.
        /// </summary>
        public enum NoMarkerTrackingType
        {
            Model = 0,
            Plane = 1                    //地面
        }
        #region PRIVATE

        /// <summary>
        /// Taken from Camera.main in Start; its transform is written directly in both modes.
        /// </summary>
        private Camera m_ARCamera = null;
        /// <summary>
        /// Both mode flags gate the per-frame updates in LateUpdate and are cleared by
        /// ResetUntrackMode.
        /// </summary>
        private bool m_ModelTrackModeOn = false;
        private bool m_PlaneTrackModeOn = false;
        /// <summary>
        /// Set once in Start. Without a gyroscope LateUpdate never moves the camera, though the
        /// transition coroutines still run.
        /// </summary>
        private bool m_GyroAvailable = false;
        /// <summary>
        /// Skips the plane transition once; OnPlaneUntracking clears it when it finishes.
        /// </summary>
        private bool m_FocusPlaneImmediately = false;
        /// <summary>
        /// Makes the model transition's first step use full weight; Change2ARkitMode and
        /// Change2UntrackMode always set it.
        /// </summary>
        private bool m_FocusModelImmediately = false;
        /// <summary>
        /// Kept so WaitFromPlaneToModelMode can stop exactly the plane coroutine it replaces.
        /// </summary>
        private System.Collections.IEnumerator m_PlaneUntracking = null;

        /// <summary>
        /// Inverse of the dummy pose's heading, applied in front of the gyro rotation so model mode
        /// starts facing along world forward (+z).
        /// </summary>
        private Quaternion m_CalibrationRot = new Quaternion();
        /// <summary>
        /// Chosen from Screen.orientation once, in Start via CheckGyroSupport. It is placed in
        /// front of the gyro attitude to turn it into a world rotation for that screen orientation.
        /// </summary>
        private Quaternion m_FixedRot = new Quaternion();
        /// <summary>
        /// Scratch transform that holds the computed target pose before the camera is set or lerped
        /// to it.
        /// </summary>
        private GameObject m_DummyCamera = null;
        /// <summary>
        /// The image target's transform. Plane-mode poses are built on its axes, and ARKit mode
        /// moves it directly.
        /// </summary>
        private Transform m_ObservedObject = null;

        private ImageTargetController m_ImageTargetController;
        private SPPConfig m_SppConfig;

        private TouchControl m_TouchController;

        /// <summary>
        /// Set from gravity by CheckOrientation, not from Screen.orientation. It is used only in
        /// plane mode, to pick the camera's up axis and the image's width and height.
        /// </summary>
        private ScreenOrientation m_CurOrientation = ScreenOrientation.Portrait;
        /// <summary>
        /// The quaternion with x, y and w at 0 and z at 1 is a 180° rotation about the z axis.
        /// </summary>
        private Quaternion m_RightToLeftRot = new Quaternion(0, 0, 1, 0);

        /// <summary>
        /// When false, the model-mode forward and the plane-mode up axis are reversed, and the
        /// portrait cases in CheckOrientation are swapped.
        /// </summary>
        private bool m_IsBackCamera = true;                     //是否使用后置摄像头

        /// <summary>
        /// Copied from the target's localScale.x when untracking is enabled. It is the object size
        /// in the distance maths and the uniform scale restored in ResetPosition.
        /// </summary>
        private float m_ObjectNormalizedSize = 1f;  //初始化元素的规一化尺寸

        /// <summary>
        /// When true, LateUpdate leaves the camera alone and the model transition moves the target
        /// object instead of the camera.
        /// </summary>
        private bool m_IsARKitMode = false;

        private static UntrackingModeManager s_Instance;
        #endregion

        #region PUBLIC
        /// <summary>
        /// Logs when no instance has woken and error logging is on, but still returns null.
        /// </summary>
        public static UntrackingModeManager Instance
        {
            get
            {
                if (s_Instance == null && Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] Can't found UntrackingModeManager");
                }
                return s_Instance;
            }
        }
        #endregion

        #region MonoBehaviour Method
        void Awake()
        {
            s_Instance = this;
        }

        /// <summary>
        /// The dummy transform must exist before the two calculations that use it. The calibration
        /// taken here from the start-up attitude is recomputed whenever a model transition or
        /// ResetPosition runs.
        /// </summary>
        void Start()
        {
            m_ARCamera = Camera.main;
            m_TouchController = gameObject.AddComponent<TouchControl>();

            m_DummyCamera = new GameObject("DummyCamera");
            CheckGyroSupport();
            CalculateTargetRotationWithModel(m_DummyCamera.transform);
            m_CalibrationRot = CalculateCalibrationRotation(m_DummyCamera.transform);
        }

        /// <summary>
        /// Runs after Update and the frame's coroutines, so the pose written here is the one
        /// rendered.
        /// </summary>
        void LateUpdate()
        {
            //AR模式 且为Plane无图追踪 才调用
            if (m_GyroAvailable && m_PlaneTrackModeOn && !m_IsARKitMode)
            {
                CheckOrientation();
                CalculateTargetRotationWithPlane(m_DummyCamera.transform);
                CalculateTargetPositionWithPlane(m_DummyCamera.transform);

                // Each frame closes 15% of the remaining gap to the recomputed plane pose: a 1 m
                // gap becomes 0.85 m, then about 0.72 m.
                m_ARCamera.transform.position = Vector3.Lerp(m_ARCamera.transform.position, m_DummyCamera.transform.position, 0.15f);
                m_ARCamera.transform.rotation = Quaternion.Lerp(m_ARCamera.transform.rotation, m_DummyCamera.transform.rotation, 0.15f);                //防抖动
            }

            //AR模式 且为Model无图追踪 才调用
            if (m_GyroAvailable && m_ModelTrackModeOn && !m_IsARKitMode)
            {
                CalculateTargetRotationWithModel(m_DummyCamera.transform);
                // In model mode only the rotation follows the device, with no easing. The position
                // stays where the transition or ResetPosition left it, and the calibration is the
                // one saved at that time.
                m_ARCamera.transform.rotation = m_CalibrationRot * m_DummyCamera.transform.rotation;
            }
        }
        #endregion

        #region PRIVATE Method
        bool CheckGyroSupport()
        {
            // Input.gyro is enabled, and m_FixedRot chosen, only when the device reports a
            // gyroscope.
            m_GyroAvailable = SystemInfo.supportsGyroscope;
            if (m_GyroAvailable)
            {
                Input.gyro.enabled = true;
                SetupFixedRot();
            }
            return m_GyroAvailable;
        }

        void SetupFixedRot()
        {
            // Unknown and any other value get the same rotation as Portrait.
            switch (Screen.orientation)
            {
                case ScreenOrientation.LandscapeLeft:
                    m_FixedRot = Quaternion.Euler(90, 90, 0);
                    break;
                case ScreenOrientation.LandscapeRight:
                    m_FixedRot = Quaternion.Euler(90, 270, 0);
                    break;
                case ScreenOrientation.Portrait:
                    m_FixedRot = Quaternion.Euler(90, 180, 0);
                    break;
                case ScreenOrientation.PortraitUpsideDown:
                    m_FixedRot = Quaternion.Euler(90, 0, 0);
                    break;
                case ScreenOrientation.Unknown:
                    m_FixedRot = Quaternion.Euler(90, 180, 0);
                    break;
                default:
                    m_FixedRot = Quaternion.Euler(90, 180, 0);
                    break;
            }
        }

        /// <summary>
        /// Video-only content always gets Plane; otherwise the project's
        /// AssetBundleCenterOnScreenEnable flag decides between Plane and Model.
        /// </summary>
        NoMarkerTrackingType GetBestMode(SPPProject_Ver0_0_1 sppProject)
        {
            if (OnlyHavePlaneWidget(sppProject))
            {
                return NoMarkerTrackingType.Plane;
            }
            return sppProject.AssetBundleCenterOnScreenEnable ? NoMarkerTrackingType.Plane : NoMarkerTrackingType.Model;
        }

        bool OnlyHavePlaneWidget(SPPProject_Ver0_0_1 sppProject)
        {
            // Starts true, so a project with no chapters or no nodes counts as plane-only. The
            // break leaves only the inner loop; later chapters are still visited but cannot set
            // the result back to true.
            bool isOnlyPlane = true;
            foreach (var chapter in sppProject.Chapters)
            {
                foreach (var node in chapter.Nodes)
                {
                    // 只有视频，且子控件也只有视频才为true
                    if (node is SPPVideo_Ver0_0_1)
                    {
                        if (!OnlyHavePlaneWidget(node))
                        {
                            isOnlyPlane = false;
                            break;
                        }
                    }
                    else
                    {
                        isOnlyPlane = false;
                        break;
                    }
                }
            }
            return isOnlyPlane;
        }

        /// <summary>
        /// Checks only the node's direct sub-nodes; an empty list counts as video-only.
        /// </summary>
        bool OnlyHavePlaneWidget(SPPNode_Ver0_0_1 node)
        {
            bool isOnlyPlane = true;
            foreach (var n in node.SubNodes)
            {
                if (!(n is SPPVideo_Ver0_0_1))
                {
                    isOnlyPlane = false;
                    break;
                }
            }
            return isOnlyPlane;
        }

        void CheckOrientation()
        {
            // A z gravity component beyond 0.9 means the device lies nearly flat and x and y are
            // too small to tell the orientation, so the previous m_CurOrientation is kept.
            if (Mathf.Abs(Input.gyro.gravity.z) > 0.9f)
            {
                //方向传感器失灵：往左倾斜灵敏，往右倾斜不灵敏
                //Do nothing.
                return;
            }

            ScreenOrientation ori = ScreenOrientation.Unknown;
            // The larger of the x and y gravity components picks landscape or portrait, and its
            // sign picks the side. Gravity (0.7, -0.3, 0.6) passes the flat check, |x| beats |y|
            // and x is positive, giving LandscapeRight.
            if (Mathf.Abs(Input.gyro.gravity.x) > Mathf.Abs(Input.gyro.gravity.y))
            {
                if (Input.gyro.gravity.x > 0)
                {
                    ori = ScreenOrientation.LandscapeRight;
                }
                else
                {
                    ori = ScreenOrientation.LandscapeLeft;
                }
            }
            else if (Input.gyro.gravity.y > 0)
            {
                // The front camera swaps the two portrait cases.
                ori = m_IsBackCamera ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
            }
            else
            {
                ori = m_IsBackCamera ? ScreenOrientation.Portrait : ScreenOrientation.PortraitUpsideDown;
            }

            m_CurOrientation = ori;
        }

        /// <summary>
        /// The dummy gets the gyro attitude turned by m_RightToLeftRot and then by m_FixedRot.
        /// </summary>
        void CalculateTargetRotationWithModel(Transform target)
        {
            if (m_IsBackCamera)
            {
                // & RightToLeftRot is from right hand to left hand
                target.transform.rotation = m_FixedRot * (Input.gyro.attitude * m_RightToLeftRot);
            }
            else
            {
                target.transform.rotation = m_FixedRot * (Input.gyro.attitude * m_RightToLeftRot);
                // For the front camera the same rotation is turned to face the opposite way while
                // keeping its up vector.
                Vector3 forward = -target.transform.forward;
                target.transform.rotation = Quaternion.LookRotation(forward, target.transform.up);
            }
        }

        /// <summary>
        /// Puts the target behind a point half the object's size up its up axis, at the distance
        /// where the object fills 85% of the limiting screen dimension. In landscape (width greater
        /// than height) that is the height. It reads target.forward, so the rotation must be set
        /// first.
        /// </summary>
        void CalculateTargetPositionWithModel(Transform target)
        {
            target.position = m_ObservedObject.position
                + m_ObservedObject.up * m_ObjectNormalizedSize * 0.5f
                - target.forward * CalCamDistance(m_ObjectNormalizedSize, Screen.width > Screen.height, 0.85f);
        }

        /// <summary>
        /// Looks along the object's negative up axis, down onto it, and uses the axis chosen from
        /// m_CurOrientation as the camera's up vector.
        /// </summary>
        void CalculateTargetRotationWithPlane(Transform target)
        {
            Vector3 downDir = Vector3.zero;
            switch (m_CurOrientation)
            {
                case ScreenOrientation.LandscapeLeft:
                    downDir = -m_ObservedObject.right;
                    break;
                case ScreenOrientation.LandscapeRight:
                    downDir = m_ObservedObject.right;
                    break;
                case ScreenOrientation.Portrait:
                    downDir = m_ObservedObject.forward;
                    break;
                case ScreenOrientation.PortraitUpsideDown:
                    downDir = -m_ObservedObject.forward;
                    break;
            }
            if (!m_IsBackCamera)
            {
                // The front camera reverses that axis.
                downDir *= -1f;
            }
            target.rotation = Quaternion.LookRotation(- m_ObservedObject.up, downDir);
        }

        void CalculateTargetPositionWithPlane(Transform target)
        {
            // In landscape the image's x and y sizes are swapped, so imgWidth runs along the
            // screen's width.
            bool isPortrait = m_CurOrientation == ScreenOrientation.Portrait || m_CurOrientation == ScreenOrientation.PortraitUpsideDown;
            float imgWidth = isPortrait ? m_ImageTargetController.Size.x : m_ImageTargetController.Size.y;
            float imgHeight = isPortrait ? m_ImageTargetController.Size.y : m_ImageTargetController.Size.x;

            // maxProp and minProp split the proportion value between the image's long and short
            // sides by its aspect ratio, and dividing by the screen's pixel size turns them into
            // screen fractions. Example: a 2 by 1 image in portrait, value 540, screen 1080 by
            // 1920: maxProp 540 gives widthProp 0.5, and minProp 270 gives heightProp about 0.14.
            float maxProp = imgWidth > imgHeight ? m_SppConfig.Project_Ver0_0_1.MarkerScreenProportionValue : m_SppConfig.Project_Ver0_0_1.MarkerScreenProportionValue * imgWidth / imgHeight;
            float widthProp = maxProp / Screen.width;
            float minProp = imgWidth > imgHeight ? m_SppConfig.Project_Ver0_0_1.MarkerScreenProportionValue * imgHeight / imgWidth : m_SppConfig.Project_Ver0_0_1.MarkerScreenProportionValue;
            float heightProp = minProp / Screen.height;
            // The side with the larger fraction sets the size. With type other than 1 it is
            // divided by that fraction clamped to 0–1 (2 / 0.5 = 4 in the example, with width
            // limiting); with type 1 the value itself is the divisor.
            float dist = CalCamDistance((widthProp > heightProp ? imgWidth : imgHeight) / (m_SppConfig.Project_Ver0_0_1.MarkerScreenProportionType == 1 ? m_SppConfig.Project_Ver0_0_1.MarkerScreenProportionValue : Mathf.Clamp01(Mathf.Max(widthProp, heightProp))), heightProp > widthProp, 1f);

            // The camera sits straight above the image along its up axis.
            target.position = m_ObservedObject.position + m_ObservedObject.up * dist;
        }

        /// <summary>
        /// Viewport points one unit in front of the camera give the frustum's world width or height
        /// at depth 1. Because that extent grows linearly with depth, the size divided by it is the
        /// depth where the object spans screenHoldRate of the screen. Example: size 1, rate 0.85
        /// and a height of about 1.155 at depth 1 (60° vertical field of view) give about 1.02.
        /// </summary>
        float CalCamDistance(float objectSize, bool heightIsPrimary, float screenHoldRate = 1f)
        {
            if (heightIsPrimary)
            {
                return objectSize 
                    / screenHoldRate 
                    / Vector3.Distance(m_ARCamera.ViewportToWorldPoint(new Vector3(0.5f, 0, 1.0f))
                    , m_ARCamera.ViewportToWorldPoint(new Vector3(0.5f, 1, 1.0f)));
            }
            else
            {
                return objectSize 
                    / screenHoldRate 
                    / Vector3.Distance(m_ARCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, 1.0f))
                    , m_ARCamera.ViewportToWorldPoint(new Vector3(1, 0.5f, 1.0f)));
            }
        }

        /// <summary>
        /// Keeps only the heading: the forward vector flattened onto the horizontal plane defines a
        /// yaw whose inverse cancels it. A pose facing 30° right of +z gives a 30° turn back to the
        /// left.
        /// </summary>
        Quaternion CalculateCalibrationRotation(Transform target)
        {
            return Quaternion.Inverse(Quaternion.LookRotation(
                Vector3.ProjectOnPlane(target.forward, Vector3.up).normalized,
                Vector3.up));
        }

        System.Collections.IEnumerator OnPlaneUntracking()
        {
            m_DummyCamera.transform.position = m_ARCamera.transform.position;
            m_DummyCamera.transform.rotation = m_ARCamera.transform.rotation;

            // The target pose is computed once here and is not updated during the transition.
            CheckOrientation();
            CalculateTargetRotationWithPlane(m_DummyCamera.transform);
            CalculateTargetPositionWithPlane(m_DummyCamera.transform);

            if (!m_FocusPlaneImmediately)
            {
                float process = 0;
                // The weight grows by half the frame time, so the transition takes about 2
                // seconds. Because each step lerps from the current pose, the camera starts slowly
                // and speeds up near the end.
                while (process < 1)
                {
                    m_ARCamera.transform.position = Vector3.Lerp(m_ARCamera.transform.position, m_DummyCamera.transform.position, process);
                    m_ARCamera.transform.rotation = Quaternion.Lerp(m_ARCamera.transform.rotation, m_DummyCamera.transform.rotation, process);
                    process += Time.deltaTime * 0.5f;
                    yield return 0;
                }
            }
            // The final snap covers any remaining gap; only after it does LateUpdate take over
            // through m_PlaneTrackModeOn.
            m_ARCamera.transform.position = m_DummyCamera.transform.position;
            m_ARCamera.transform.rotation = m_DummyCamera.transform.rotation;
            m_FocusPlaneImmediately = false;
            m_PlaneTrackModeOn = true;
        }

        //无图追踪：跟随相机
        System.Collections.IEnumerator OnModelUntracking()
        {
            // The camera's forward is saved before the camera is reset to 1.5 units above the
            // origin looking straight down; ARKit mode uses the saved direction to place the
            // object.
            Transform cam_transform = m_ARCamera.transform;
            Vector3 camera_front = cam_transform.forward;

            cam_transform.position = new Vector3(0, 1.5f, 0);
            cam_transform.rotation = Quaternion.Euler(90, 0, 0);

            // No placement happens while the image target is still downloading.
            while (m_ImageTargetController.IsDownloading)
            {
                yield return 0;
            }

            // Set before the transition, so with a gyro and ARKit mode off, LateUpdate also sets
            // the camera rotation every frame while the loop below runs.
            m_ModelTrackModeOn = true;

            // With immediate focus the first step lerps all the way, so the transition ends at once.
            float process = m_FocusModelImmediately ? 1 : 0;
            if (m_IsARKitMode)
            {
                while (process <= 1)
                {
                    //ARKit 模式下的无图追踪
                    m_ObservedObject.localScale = new Vector3(m_ObjectNormalizedSize, m_ObjectNormalizedSize, m_ObjectNormalizedSize);
                    // The object goes twice its size ahead along the saved forward and half its
                    // size lower: size 1, camera at (0, 1.5, 0) and forward (0, 0, 1) give (0, 1,
                    // 2).
                    Vector3 model_pos = cam_transform.position + camera_front * m_ObservedObject.localScale.x * 2f - new Vector3(0, m_ObservedObject.localScale.y / 2f, 0);
                    Vector3 modle_pos_y0 = new Vector3(model_pos.x, 0f, model_pos.z);
                    Vector3 cam_position_y0 = new Vector3(cam_transform.position.x, 0f, cam_transform.position.z);
                    Vector3 model_cam_dir = modle_pos_y0 - cam_position_y0;
                    Quaternion model_qua = Quaternion.identity;
                    // The heading uses only the horizontal offset from camera to object. When that
                    // offset is zero, as for a forward pointing straight up or down, identity is
                    // used, since LookRotation needs a non-zero direction.
                    if (model_cam_dir != Vector3.zero)
                    {
                        model_qua = Quaternion.LookRotation(model_cam_dir, Vector3.up);
                    }

                    m_ObservedObject.position = Vector3.Lerp(m_ObservedObject.position, model_pos, process);
                    m_ObservedObject.rotation = Quaternion.Slerp(m_ObservedObject.rotation, model_qua, process);
                    // At 0.8 per second the transition ends after about 1.25 seconds.
                    process += Time.deltaTime * 0.8f;
                    yield return 0;
                }
            }
            else
            {
                while (process <= 1)
                {
                    // Each step recomputes the full model pose from the current attitude and
                    // resets the calibration, so the heading is measured from this moment. The
                    // position step reads the corrected forward, so this order is needed.
                    CalculateTargetRotationWithModel(m_DummyCamera.transform);
                    m_CalibrationRot = CalculateCalibrationRotation(m_DummyCamera.transform);
                    m_DummyCamera.transform.rotation = m_CalibrationRot * m_DummyCamera.transform.rotation;
                    CalculateTargetPositionWithModel(m_DummyCamera.transform);

                    m_ARCamera.transform.position = Vector3.Lerp(m_ARCamera.transform.position, m_DummyCamera.transform.position, process);
                    m_ARCamera.transform.rotation = Quaternion.Lerp(m_ARCamera.transform.rotation, m_DummyCamera.transform.rotation, process);
                    process += Time.deltaTime * 0.8f;
                    yield return 0;
                }
            }
            // Touch interaction starts only after the transition, on the image target's transform
            // with the project's drag, scale and rotate settings.
            m_TouchController.TurnOn(m_ImageTargetController.transform, m_SppConfig.Project_Ver0_0_1.InteractionDraggable, m_SppConfig.Project_Ver0_0_1.InteractionScalable, m_SppConfig.Project_Ver0_0_1.InteractionRotatable, m_IsARKitMode);
        }


        System.Collections.IEnumerator WaitFromPlaneToModelMode()
        {
            // wait for ImageTarget loaded before start model untracking tracking
            while (m_ImageTargetController.GetImageTargetState() != ImageTargetState.Loaded)
            {
                yield return 0;
            }
            // Stopping the saved enumerator ends the plane transition if it is still running;
            // clearing the flag stops LateUpdate's plane updates either way.
            StopCoroutine(m_PlaneUntracking);
            m_PlaneTrackModeOn = false;

            StartCoroutine(OnModelUntracking());
        }

        void ResetUntrackMode()
        {
            m_ModelTrackModeOn = false;
            m_PlaneTrackModeOn = false;

            // Stops every coroutine of this component, including any transition or pending mode
            // switch.
            StopAllCoroutines();
        }

        System.Collections.IEnumerator StopTracking()
        {
            // Both are set in Start, so a call before Start does nothing.
            if (m_TouchController == null || m_ARCamera == null)
            {
                yield break;
            }

            // 关闭触摸操作
            m_TouchController.TurnOff();
            // 重置相机位置
            m_ARCamera.transform.localPosition = Vector3.zero;
            // Together with the line above, this returns the camera to its parent's origin and
            // orientation.
            m_ARCamera.transform.localRotation = Quaternion.identity;
            ResetUntrackMode();

            yield return 0;
        }

        #endregion

        /// <summary>
        /// Always resets first, so a null controller leaves untracking off. With GyroDisable set,
        /// only touch interaction is turned on and the camera is not moved. Otherwise plane content
        /// starts the plane transition, and model content whose target is still Preparing or
        /// Downloading shows plane mode until WaitFromPlaneToModelMode switches.
        /// </summary>
        public void EnableUntrackingMode(ImageTargetController controller, bool focusImmediately)
        {
            ResetUntrackMode();
            if (controller == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] ImageTarget is null, can't enable untracking mode");
                }
                return;
            }
            m_ImageTargetController = controller;
            m_SppConfig = controller.Pattern.ContentConfig;
            m_FocusPlaneImmediately = focusImmediately;
            m_FocusModelImmediately = focusImmediately;

            m_ObservedObject = m_ImageTargetController.transform;
            // Only the x scale is read; ResetPosition later restores it on all three axes.
            m_ObjectNormalizedSize = m_ObservedObject.localScale.x;

            m_TouchController.TurnOff();
            if (m_SppConfig.Project_Ver0_0_1.GyroDisable)
            {
                m_TouchController.TurnOn(m_ObservedObject,
                    m_SppConfig.Project_Ver0_0_1.InteractionDraggable,
                    m_SppConfig.Project_Ver0_0_1.InteractionScalable,
                    m_SppConfig.Project_Ver0_0_1.InteractionRotatable,
                    false);
                return;
            }
            if (GetBestMode(m_SppConfig.Project_Ver0_0_1) == NoMarkerTrackingType.Plane)
            {
                StartCoroutine(OnPlaneUntracking());
            }
            else
            {
                var state = m_ImageTargetController.GetImageTargetState();
                if (state == ImageTargetState.Preparing || state == ImageTargetState.Downloading)
                {
                    // The enumerator is stored so the switch can stop this coroutine later.
                    StartCoroutine(m_PlaneUntracking = OnPlaneUntracking());
                    StartCoroutine(WaitFromPlaneToModelMode());
                }
                else
                {
                    StartCoroutine(OnModelUntracking());
                }
            }
        }

        /// <summary>
        /// The flags are set even when there is no target yet. The transition started here places
        /// the object at full weight in its first step.
        /// </summary>
        public void Change2ARkitMode()
        {
            m_IsARKitMode = true;
            m_FocusModelImmediately = true;
            if (m_ImageTargetController == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] untrack Target is null, can't enable ARkit mode");
                }
                return;
            }
            StartCoroutine(OnModelUntracking());
        }

        /// <summary>
        /// Same as Change2ARkitMode, but the model transition moves the camera instead of the
        /// object.
        /// </summary>
        public void Change2UntrackMode()
        {
            m_IsARKitMode = false;
            m_FocusModelImmediately = true;
            if (m_ImageTargetController == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] untrack Target is null, can't enable ARkit mode");
                }
                return;
            }
            StartCoroutine(OnModelUntracking());
        }

        public void DisableUntrackingMode()
        {
            // Runs as a coroutine; StopTracking ends by stopping all coroutines of this component.
            StartCoroutine(StopTracking());
        }

        /// <summary>
        /// 重置所有标签的位置
        /// </summary>
        public void ResetPosition()
        {
            // Does nothing in plane mode. In model mode it repeats the model transition's
            // placement at full weight in one step.
            if (m_ObservedObject == null)
            {
                return;
            }
            if (m_ModelTrackModeOn)
            {
                if (m_IsARKitMode)
                {
                    Transform cam_transform = m_ARCamera.transform;
                    Vector3 camera_front = cam_transform.forward;
                    m_ObservedObject.localScale = new Vector3(m_ObjectNormalizedSize, m_ObjectNormalizedSize, m_ObjectNormalizedSize);
                    Vector3 model_pos = cam_transform.position + camera_front * m_ObservedObject.localScale.x * 2f - new Vector3(0, m_ObservedObject.localScale.y / 2f, 0);
                    Vector3 modle_pos_y0 = new Vector3(model_pos.x, 0f, model_pos.z);
                    Vector3 cam_position_y0 = new Vector3(cam_transform.position.x, 0f, cam_transform.position.z);
                    Vector3 model_cam_dir = modle_pos_y0 - cam_position_y0;
                    Quaternion model_qua = Quaternion.identity;
                    if (model_cam_dir != Vector3.zero)
                    {
                        model_qua = Quaternion.LookRotation(model_cam_dir, Vector3.up);
                    }
                    m_ObservedObject.position = model_pos;
                    m_ObservedObject.rotation = model_qua;
                }
                else
                {
                    m_ObservedObject.localScale = new Vector3(m_ObjectNormalizedSize, m_ObjectNormalizedSize, m_ObjectNormalizedSize);
                    // XY targets get a -90° turn about x; XZ and any other value get identity.
                    switch (m_SppConfig.Project_Ver0_0_1.MarkerOrientation)
                    {
                        case MarkerOrientation.XZ:
                            m_ObservedObject.localRotation = Quaternion.identity;
                            break;
                        case MarkerOrientation.XY:
                            m_ObservedObject.localRotation = Quaternion.Euler(-90, 0, 0);
                            break;
                        default:
                            m_ObservedObject.localRotation = Quaternion.identity;
                            break;
                    }

                    // Same order as in the transition: rotation, calibration, then position, which
                    // reads the corrected forward.
                    CalculateTargetRotationWithModel(m_DummyCamera.transform);
                    m_CalibrationRot = CalculateCalibrationRotation(m_DummyCamera.transform);
                    m_DummyCamera.transform.rotation = m_CalibrationRot * m_DummyCamera.transform.rotation;
                    CalculateTargetPositionWithModel(m_DummyCamera.transform);

                    m_ARCamera.transform.rotation = m_DummyCamera.transform.rotation;
                    m_ARCamera.transform.position = m_DummyCamera.transform.position;
                }
            }
        }

        /// <summary>
        /// In model mode ResetPosition reapplies the pose with the new camera side at once; plane
        /// mode picks it up on the next LateUpdate.
        /// </summary>
        public void ChangeCamera(bool useBack)
        {
            m_IsBackCamera = useBack;
            ResetPosition();
        }

        public enum NoMarkerRotAndScale
        {
            AutoRotAndScale = 0,
            AutoRotation = 1,
            AutoScale = 2,
            Fixed = 3
        }
    }
}
