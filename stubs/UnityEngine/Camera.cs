// Stand-in for the Unity engine: Camera. No rendering; it keeps its settings, projects points with a real
// perspective projection (Unity's default 60 degree field of view) from its transform, and Render() clears
// its target texture.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private const float FieldOfView = 60f;
        private static readonly Color s_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);

        public float nearClipPlane { get; } = 0.3f;
        public int cullingMask { get; set; } = -1;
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

        /// <summary>The enabled cameras, in scene order.</summary>
        public static Camera[] allCameras
        {
            get { return Live().ToArray(); }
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

        private int pixelWidth { get { return Math.Max(1, targetTexture != null ? targetTexture.width : Screen.width); } }
        private int pixelHeight { get { return Math.Max(1, targetTexture != null ? targetTexture.height : Screen.height); } }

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
            cullingMask = other.cullingMask;
            targetTexture = other.targetTexture;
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

        /// <summary>Nothing is drawn; a target texture is cleared to the background colour.</summary>
        public void Render()
        {
            RenderTexture target = targetTexture;
            if (target == null)
            {
                return;
            }
            Rendering.PixelOps.Fill(target.PixelBuffer(true), s_BackgroundColor);
        }

        // --- projection ---

        private Vector3 CamPosition { get { return transform != null ? transform.position : Vector3.zero; } }
        private Quaternion CamRotation { get { return transform != null ? transform.rotation : Quaternion.identity; } }

        /// <summary>Half height and half width of the view at distance z along the view axis.</summary>
        private void HalfExtents(float z, out float halfW, out float halfH)
        {
            halfH = (float)Math.Tan(FieldOfView * 0.5 * Math.PI / 180.0) * z;
            halfW = halfH * pixelWidth / pixelHeight;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfW, halfH;
            HalfExtents(position.z, out halfW, out halfH);
            Vector3 local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            return CamPosition + CamRotation * local;
        }

        private Vector3 WorldToViewportPoint(Vector3 position)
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

        private Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        private Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        private Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, (origin - CamPosition).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
