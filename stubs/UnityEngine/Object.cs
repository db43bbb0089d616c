// Stand-in for the Unity engine: UnityEngine.Object (null-on-destroy, Destroy, Instantiate, FindObjectOfType)
// and HideFlags. No real engine runs here; the player loop lives in UnityPlayer.cs.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideInHierarchy = 1,
        HideAndDontSave = 61
    }

    public class Object
    {
        private string m_Name = string.Empty;
        internal bool m_Destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            // A destroyed object equals null, like the == operator.
            if (other == null)
            {
                return m_Destroyed;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(Object x, Object y)
        {
            // Two destroyed objects are still only equal to themselves, like Unity.
            if (ReferenceEquals(y, null))
            {
                return ReferenceEquals(x, null) || x.m_Destroyed;
            }
            if (ReferenceEquals(x, null))
            {
                return y.m_Destroyed;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.m_Destroyed;
        }

        // ---- destroy ----

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                UnityPlayer.ScheduleDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            UnityPlayer.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            UnityPlayer.DestroyNow(obj);
        }

        // ---- instantiate ----

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, true, position, rotation);
        }

        /// <summary>A plain copy of a non-scene object (asset); GameObjects are copied by ObjectCloner.</summary>
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_Destroyed = false;
            return copy;
        }

        // ---- find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in UnityPlayer.FindSceneObjects(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in UnityPlayer.FindSceneObjects(typeof(T)))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }
    }
}
