// Stand-in for the Unity engine: GameObject (components, activation, find, messages, primitives).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        /// <summary>
        /// Quad is the only member, so its value is 0 here, while in Unity it is 5, after Sphere,
        /// Capsule, Cylinder, Cube and Plane.
        /// </summary>
        Quad
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_ActiveSelf = true;
        /// <summary>True for prefab templates (Resources, asset bundles): never part of the running scene.</summary>
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            Transform t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            transform = t;
            if (!asset)
            {
                UnityPlayer.Register(this);
            }
        }

        public Transform transform { get; private set; }

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = transform.parent;
                if (parent == null)
                {
                    return !m_IsAsset;
                }
                return parent.gameObject.activeInHierarchy;
            }
        }

        internal bool IsInScene
        {
            get { return !IsAssetTree && !m_Destroyed; }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            UnityPlayer.RefreshActivation(this);
        }

        /// <summary>Sets activeSelf without messages (copies under construction).</summary>
        internal void SetActiveSilently(bool value)
        {
            m_ActiveSelf = value;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type) == null)
                {
                    AddComponent(req.m_Type);
                }
            }
            Component c = CreateComponent(componentType);
            UnityPlayer.OnComponentAdded(c);
            return c;
        }

        /// <summary>Creates and attaches a component without running any of its messages.</summary>
        internal Component CreateComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            c.OnAttached();
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectComponents(typeof(T), list, true, includeInactive);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectComponents(typeof(T), list, true, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            Transform t = transform;
            while (t != null)
            {
                if (t.gameObject.activeInHierarchy || IsAssetTree)
                {
                    Component c = t.gameObject.GetComponent(typeof(T));
                    if (c != null)
                    {
                        return (T)(object)c;
                    }
                }
                t = t.parent;
            }
            return default(T);
        }

        private bool IsAssetTree
        {
            get { return transform.root.gameObject.m_IsAsset; }
        }

        internal void CollectComponents<T>(Type type, List<T> list, bool recursive, bool includeInactive)
        {
            // Templates are never active; lookups inside them still see their components.
            if (!includeInactive && !activeInHierarchy && !IsAssetTree)
            {
                return;
            }
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    list.Add((T)(object)c);
                }
            }
            if (recursive)
            {
                foreach (Transform child in transform.m_Children)
                {
                    child.gameObject.CollectComponents(type, list, true, includeInactive);
                }
            }
        }

        // ---- Unity 4 shortcut properties ----

        public AudioSource audio
        {
            get { return GetComponent<AudioSource>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = UnityPlayer.SendMessageTo(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- static ----

        /// <summary>The first active GameObject of the scene with that name.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in UnityPlayer.SceneGameObjects())
            {
                // The name is compared whole, so a name containing '/' only matches an object with
                // that exact name, while Unity reads it as a path down the hierarchy.
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>A unit quad (mesh, renderer, a box collider fitted to the mesh); no rendering happens here.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
            mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            mesh.triangles = new int[] { 0, 3, 1, 3, 0, 2 };
            go.AddComponent<MeshFilter>().mesh = mesh;
            // The renderer gets no material here, while Unity's primitives come with the default
            // material.
            go.AddComponent<MeshRenderer>();
            // Unity gives a quad primitive a MeshCollider, while this stub adds a BoxCollider
            // sized to the mesh.
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
