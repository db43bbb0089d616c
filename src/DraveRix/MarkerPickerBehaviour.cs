/*
 * Renders the main camera's current frame into a texture, then redraws it through a pick shader
 * that takes four world-space corner points, leaving the result in RenderTex. Capture renders once
 * at the end of the next frame, and StartSync repeats that every frame until StopSync. Each start
 * or stop clears IsValid, which turns true after a full render. A hidden child camera does both
 * passes: it copies the main camera and renders the scene into m_RT, then draws a screen-filling
 * quad on layer 31 into m_DestRT.
 */
using ZenbeRio;

using System.Collections;

using UnityEngine;

namespace DraveRix
{
    // This is a common marker picker component.
    // It can work on any Unity project platform.
    // This file depends on some shader.
    public class MarkerPickerBehaviour : MonoBehaviour, IMarkerPick
    {
        private static readonly string Camera_Name = "MarkerPicker";
        private static readonly string Pick_Shader_Name = "DraveRix/ARMarkerPick";
        private static readonly string Pick_Shader_Main_Texture_Name = "_MainTex";
        private static readonly string Pick_Shader_Left_Top_Pos_Name = "_LeftTopWorldPos";
        private static readonly string Pick_Shader_Right_Top_Pos_Name = "_RightTopWorldPos";
        private static readonly string Pick_Shader_Left_Bottom_Pos_Name = "_LeftBottomWorldPos";
        private static readonly string Pick_Shader_Right_Bottom_Pos_Name = "_RightBottomWorldPos";

        /// <summary>
        /// m_RT holds the raw camera image the shader samples; m_DestRT holds the shader output
        /// exposed through Tex and RenderTex.
        /// </summary>
        private RenderTexture m_RT;
        private RenderTexture m_DestRT;
        private Camera m_Cam;
        private GameObject m_RenderQuad;
        private Material m_PickMat;

        private bool m_Inited = false;

        private Vector4 m_LeftTop;
        private Vector4 m_RightTop;
        private Vector4 m_LeftBottom;
        private Vector4 m_RightBottom;

        public Texture Tex { get { return m_DestRT; } }

        public RenderTexture RenderTex { get { return m_DestRT; } }

        /// <summary>
        /// Each corner setter fixes w at 1 so the point is a homogeneous position; the corners
        /// reach the shader as colors.
        /// </summary>
        public Vector3 LeftTop
        {
            set { m_LeftTop = value; m_LeftTop.w = 1.0f; }
        }
        public Vector3 LeftBottom
        {
            set { m_LeftBottom = value; m_LeftBottom.w = 1.0f; }
        }
        public Vector3 RightTop
        {
            set { m_RightTop = value; m_RightTop.w = 1.0f; }
        }
        public Vector3 RightBottom
        {
            set { m_RightBottom = value; m_RightBottom.w = 1.0f; }
        }

        public bool IsValid { get; private set; }
        public bool UseBuffer { get; set;  }

        private void Awake()
        {
            // Both textures take the screen size at Awake and are not resized later.
            m_RT = new RenderTexture(Screen.width, Screen.height, 30);
            m_DestRT = new RenderTexture(Screen.width, Screen.height, 30);

            var camObj = new GameObject(Camera_Name);
            camObj.transform.SetParent(transform);
            camObj.transform.localPosition = Vector3.zero;
            camObj.transform.localRotation = Quaternion.identity;
            camObj.transform.localScale = Vector3.one;
            m_Cam = camObj.AddComponent<Camera>();
            // Disabled so the camera draws only on the explicit Render calls in RenderAtEnd.
            m_Cam.enabled = false;
            
            m_RenderQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            m_RenderQuad.SetActive(false);
            // Layer 31 is the only layer pass 2 renders, and the quad stays inactive outside that
            // pass so pass 1 never sees it.
            m_RenderQuad.layer = 31;
            m_RenderQuad.transform.SetParent(m_Cam.transform);
            var render = m_RenderQuad.GetComponent<Renderer>();
            render.material = new Material(Shader.Find(Pick_Shader_Name));
            render.material.SetTexture(Pick_Shader_Main_Texture_Name, m_RT);

            // The material instance is kept so OnDestroy can destroy it along with the two
            // textures.
            m_PickMat = render.material;
        }
        private void OnDestroy()
        {
            if (m_RT != null)
            {
                Destroy(m_RT);
            }
            if (m_DestRT != null)
            {
                Destroy(m_DestRT);
            }
            if (m_PickMat != null)
            {
                Destroy(m_PickMat);
            }
        }

        public void CaptureImpl()
        {
            Reset();
            StartCoroutine(RenderAtEnd(false));
        }

        public void StartSyncImpl()
        {
            Reset();
            StartCoroutine(RenderAtEnd(true));
        }

        public void StopSyncImpl()
        {
            Reset();
        }

        private void Reset()
        {
            IsValid = false;
            // Stopping all coroutines ends any running capture loop before a new one starts, so at
            // most one runs at a time.
            StopAllCoroutines();
        }

        private IEnumerator RenderAtEnd(bool continuity)
        {
            do
            {
                // Runs after the frame has rendered, so the copied camera state is that frame's.
                yield return new WaitForEndOfFrame();
                // CopyFrom runs on every pass, also matching the main camera's transform and
                // restoring its culling mask, which pass 2 left at layer 31 only.
                m_Cam.CopyFrom(Camera.main);
                if (!m_Inited)
                {
                    // Quad sizing needs the copied camera settings, so it happens on the first
                    // render rather than in Awake, and only once.
                    SetupRenderQuad();
                    m_Inited = true;
                }
                // Pass 1 renders the main camera's view into m_RT, which the pick material
                // samples. Pass 2 renders the quad through the shader into m_DestRT.
                m_Cam.targetTexture = m_RT;
                m_Cam.Render();
                m_PickMat.SetColor(Pick_Shader_Left_Top_Pos_Name, m_LeftTop);
                m_PickMat.SetColor(Pick_Shader_Right_Top_Pos_Name, m_RightTop);
                m_PickMat.SetColor(Pick_Shader_Left_Bottom_Pos_Name, m_LeftBottom);
                m_PickMat.SetColor(Pick_Shader_Right_Bottom_Pos_Name, m_RightBottom);
                // For pass 2 the culling mask is set so this camera sees only layer 31.
                m_Cam.cullingMask = int.MinValue;
                m_Cam.targetTexture = m_DestRT;
                m_RenderQuad.SetActive(true);
                m_Cam.Render();
                m_RenderQuad.SetActive(false);
                IsValid = true;
            }
            while (continuity);
        }

        private void SetupRenderQuad()
        {
            // The screen corners at the near plane give the view's width and height at that depth;
            // scaling the unit quad to them there makes it fill the view exactly.
            var pointLeftBottom = m_Cam.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, m_Cam.nearClipPlane));
            var pointLeftTop = m_Cam.ScreenToWorldPoint(new Vector3(0.0f, Screen.height, m_Cam.nearClipPlane));
            var pointRightBottom = m_Cam.ScreenToWorldPoint(new Vector3(Screen.width, 0.0f, m_Cam.nearClipPlane));
            var width = Vector3.Distance(pointLeftBottom, pointRightBottom);
            var height = Vector3.Distance(pointLeftTop, pointLeftBottom);
            m_RenderQuad.transform.localPosition = new Vector3(0.0f, 0.0f, m_Cam.nearClipPlane);
            m_RenderQuad.transform.localRotation = Quaternion.identity;
            m_RenderQuad.transform.localScale = new Vector3(width, height, 1.0f);
        }
    }
}
