// Stand-in for the Unity engine: Physics (gravity setting, Raycast against box colliders), Collider,
// BoxCollider, Rigidbody, RaycastHit. No simulation runs.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The entry distance along the ray (param of origin + s * direction) in local space, or false.</summary>
        internal abstract bool RaycastLocal(Vector3 origin, Vector3 direction, out float s, out Vector3 normal);
    }

    public class BoxCollider : Collider
    {
        /// <summary>
        /// Center and size stay private here, while Unity's BoxCollider exposes them as settable
        /// center and size properties.
        /// </summary>
        private Vector3 m_Center = new Vector3(0f, 0f, 0f);
        private Vector3 m_Size = new Vector3(1f, 1f, 1f);

        /// <summary>Like Unity, a box added beside a mesh takes the mesh's bounds.</summary>
        internal override void OnAttached()
        {
            MeshFilter filter = gameObject.GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                FitTo(filter.sharedMesh.vertices);
            }
        }

        private void FitTo(Vector3[] vertices)
        {
            if (vertices.Length == 0)
            {
                return;
            }
            Vector3 min = vertices[0];
            Vector3 max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            m_Center = (min + max) * 0.5f;
            m_Size = max - min;
        }

        internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float s, out Vector3 normal)
        {
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] c = { m_Center.x, m_Center.y, m_Center.z };
            float[] h = { Math.Abs(m_Size.x) * 0.5f, Math.Abs(m_Size.y) * 0.5f, Math.Abs(m_Size.z) * 0.5f };
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            int axis = 0;
            float sign = -1f;
            s = 0f;
            normal = new Vector3(0f, 0f, 0f);
            for (int i = 0; i < 3; i++)
            {
                float lo = c[i] - h[i];
                float hi = c[i] + h[i];
                if (d[i] == 0f)
                {
                    if (o[i] < lo || o[i] > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o[i]) / d[i];
                float t2 = (hi - o[i]) / d[i];
                float entrySign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    entrySign = 1f;
                }
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                    sign = entrySign;
                }
                far = Math.Min(far, t2);
                if (near > far)
                {
                    return false;
                }
            }
            // A ray starting inside the box does not hit it.
            if (float.IsNegativeInfinity(near) || near < 0f)
            {
                return false;
            }
            s = near;
            normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
            return true;
        }
    }

    /// <summary>
    /// Rigidbody has no members here, while Unity's carries mass, velocity and the other body state
    /// its simulation uses.
    /// </summary>
    public class Rigidbody : Component
    {
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.GetComponentInParent<Rigidbody>() : null; }
        }

        /// <summary>The rigidbody's transform when one is attached, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null)
                {
                    return body.transform;
                }
                return collider != null ? collider.transform : null;
            }
        }

        /// <summary>-1: only mesh colliders report triangles, and there are none here.</summary>
        public int triangleIndex
        {
            get { return -1; }
        }

        public Vector3 barycentricCoordinate { get; }
        public Vector2 textureCoord { get; }
        public Vector2 textureCoord2 { get; }
        public Vector2 lightmapCoord { get; }
    }

    public static class Physics
    {
        /// <summary>
        /// Only stored here; nothing reads it to move a body, whereas Unity's simulation applies it
        /// to non-kinematic rigidbodies.
        /// </summary>
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>The nearest enabled collider of an active object along the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Vector3 origin = ray.origin;
            Vector3 dir = ray.direction;
            float len = (float)Math.Sqrt(dir.x * dir.x + dir.y * dir.y + dir.z * dir.z);
            if (len == 0f)
            {
                return false;
            }
            dir = dir * (1f / len);
            bool hit = false;
            float best = float.PositiveInfinity;
            // Every collider is tested whatever its layer, while Unity's Raycast without a layer
            // mask skips objects on the Ignore Raycast layer.
            foreach (Object o in UnityPlayer.FindSceneObjects(typeof(Collider)))
            {
                Collider col = (Collider)o;
                if (!col.enabled)
                {
                    continue;
                }
                Transform t = col.transform;
                Vector3 localOrigin = t.InverseTransformPoint(origin);
                Vector3 localDir = t.InverseTransformPoint(origin + dir) - localOrigin;
                float s;
                Vector3 localNormal;
                // Local and world points share the ray parameter, and dir has unit length.
                if (col.RaycastLocal(localOrigin, localDir, out s, out localNormal) && s < best)
                {
                    best = s;
                    hit = true;
                    hitInfo = new RaycastHit();
                    hitInfo.point = origin + dir * s;
                    hitInfo.normal = t.TransformDirection(localNormal);
                    hitInfo.distance = s;
                    hitInfo.collider = col;
                }
            }
            return hit;
        }
    }
}
