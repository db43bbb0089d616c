// Stand-in for the Unity engine: Camera. No rendering; it keeps its settings, projects points with a real
// perspective (or orthographic) projection from its transform, and Render() clears its target texture.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in Live())
                {
                    if (c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        /// <summary>The enabled cameras, by depth (stable for equal depths).</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> live = Live();
                return live.OrderBy(c => c.depth).ToArray();
            }
        }

        /// <summary>Enabled cameras on active scene objects, in scene order.</summary>
        private static List<Camera> Live()
        {
            List<Camera> live = new List<Camera>();
            foreach (Camera c in FindObjectsOfType<Camera>())
            {
                if (c.isActiveAndEnabled)
                {
                    live.Add(c);
                }
            }
            return live;
        }

        public int pixelWidth
        {
            get { return Math.Max(1, (int)(rect.width * TargetWidth)); }
        }

        public int pixelHeight
        {
            get { return Math.Max(1, (int)(rect.height * TargetHeight)); }
        }

        private int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>Width over height of the pixel rect unless set.</summary>
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; }
            set { m_Aspect = value; }
        }

        public void ResetAspect()
        {
            m_Aspect = -1f;
        }

        /// <summary>
        /// Takes the other camera's settings, its world position and rotation, and its layer.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null)
            {
                Debug.LogError("Camera.CopyFrom: other camera is null");
                return;
            }
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            rect = other.rect;
            targetTexture = other.targetTexture;
            m_Aspect = other.m_Aspect;
            if (transform != null && other.transform != null)
            {
                transform.position = other.transform.position;
                transform.rotation = other.transform.rotation;
            }
            if (gameObject != null && other.gameObject != null)
            {
                gameObject.layer = other.gameObject.layer;
            }
        }

        /// <summary>
        /// Nothing is drawn; a target texture is cleared to the background colour when the clear
        /// flags ask for it (the skybox counts as the background colour).
        /// </summary>
        public void Render()
        {
            RenderTexture target = targetTexture;
            if (target == null)
            {
                return;
            }
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox)
            {
                Rendering.PixelOps.Fill(target.PixelBuffer(true), backgroundColor);
            }
        }

        // --- projection ---

        private Vector3 CamPosition { get { return transform != null ? transform.position : Vector3.zero; } }
        private Quaternion CamRotation { get { return transform != null ? transform.rotation : Quaternion.identity; } }

        /// <summary>Half height and half width of the view at distance z along the view axis.</summary>
        private void HalfExtents(float z, out float halfW, out float halfH)
        {
            halfH = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0) * z;
            halfW = halfH * aspect;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfW, halfH;
            HalfExtents(position.z, out halfW, out halfH);
            Vector3 local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            return CamPosition + CamRotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(CamRotation) * (position - CamPosition);
            float halfW, halfH;
            HalfExtents(local.z, out halfW, out halfH);
            float vx = halfW == 0f ? 0.5f : local.x / halfW * 0.5f + 0.5f;
            float vy = halfH == 0f ? 0.5f : local.y / halfH * 0.5f + 0.5f;
            return new Vector3(vx, vy, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            float px = rect.x * TargetWidth;
            float py = rect.y * TargetHeight;
            return new Vector3((position.x - px) / pixelWidth, (position.y - py) / pixelHeight, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            float px = rect.x * TargetWidth;
            float py = rect.y * TargetHeight;
            return new Vector3(px + position.x * pixelWidth, py + position.y * pixelHeight, position.z);
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? CamRotation * new Vector3(0f, 0f, 1f) : origin - CamPosition;
            return new Ray(origin, direction.normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
