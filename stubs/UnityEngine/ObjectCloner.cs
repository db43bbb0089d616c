// Stand-in for the Unity engine: what Instantiate does. A GameObject tree is copied with its components
// and their serialized field values (public or [SerializeField], Unity-serializable types); references
// into the copied tree point at the copies; ISerializationCallbackReceiver runs on both sides.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, bool setPose, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject;
            if (source == null)
            {
                return original.CloneAsset();
            }

            List<Component> sourceComponents = new List<Component>();
            source.CollectComponents(typeof(Component), sourceComponents, true, true);
            foreach (Component c in sourceComponents)
            {
                BeforeSerialize(c);
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (Component c in sourceComponents)
            {
                CopyComponent(c, (Component)map[c], map);
            }
            foreach (Component c in sourceComponents)
            {
                AfterDeserialize((Component)map[c]);
            }

            if (setPose)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            UnityPlayer.RefreshActivation(copy);
            return copy;
        }

        private static void BeforeSerialize(Component c)
        {
            Serialization(c, r => r.OnBeforeSerialize());
        }

        internal static void AfterDeserialize(Component c)
        {
            Serialization(c, r => r.OnAfterDeserialize());
        }

        // A serialization callback of the component, if it has them; an exception is logged as Unity does.
        private static void Serialization(Component c, Action<ISerializationCallbackReceiver> callback)
        {
            ISerializationCallbackReceiver receiver = c as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                try
                {
                    callback(receiver);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static GameObject CopyTree(GameObject source, GameObject parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.SetActiveSilently(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            if (parent != null)
            {
                copy.transform.SetParentRaw(parent.transform);
            }
            foreach (Component c in source.m_Components)
            {
                if (!c.m_Destroyed)
                {
                    map[c] = c is Transform ? copy.transform : copy.CreateComponent(c.GetType());
                }
            }
            foreach (Transform child in source.transform.m_Children)
            {
                CopyTree(child.gameObject, copy, map);
            }
            return copy;
        }

        private static void CopyComponent(Component source, Component target, Dictionary<Object, Object> map)
        {
            Transform st = source as Transform;
            if (st != null)
            {
                Transform tt = (Transform)target;
                tt.localPosition = st.localPosition;
                tt.localRotation = st.localRotation;
                tt.localScale = st.localScale;
                return;
            }
            Behaviour sb = source as Behaviour;
            if (sb != null)
            {
                ((Behaviour)target).SetEnabledSilently(sb.enabled);
            }
            Assembly engine = typeof(Object).Assembly;
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                // The stand-ins' own state is copied whole (shared data, like Unity's shared assets).
                bool standIn = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (standIn || IsSerializedField(f))
                    {
                        f.SetValue(target, CopyValue(f.GetValue(source), map));
                    }
                }
            }
        }

        private static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            // Any non-generic struct counts as serialized below, while Unity serializes a user
            // struct only when it is marked [Serializable]; a field holding a [Serializable] class
            // is never copied here, where Unity copies its members into a new instance.
            Type type = f.FieldType;
            // An array of any rank passes once its element type qualifies, so a multidimensional
            // field such as int[,] is copied here, though Unity serializes only one-dimensional
            // arrays.
            if (type.IsArray)
            {
                type = type.GetElementType();
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                type = type.GetGenericArguments()[0];
            }
            // Plain values and engine objects; src declares no [Serializable] classes.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && !type.IsGenericType);
        }

        /// <summary>A field value for the copy: references into the tree point at the copies; arrays and lists are new.</summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length && copy.Rank == 1; i++)
                {
                    object item = copy.GetValue(i);
                    if (item is Object)
                    {
                        copy.SetValue(CopyValue(item, map), i);
                    }
                }
                return copy;
            }
            if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
