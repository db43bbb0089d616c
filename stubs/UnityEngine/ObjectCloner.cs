// Stand-in for the Unity engine: what Instantiate does. A GameObject tree is copied with its components
// and their serialized field values (public or [SerializeField], Unity-serializable types); references
// into the copied tree point at the copies; ISerializationCallbackReceiver runs on both sides.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (ReferenceEquals(source, null))
            {
                return original.CloneAsset();
            }

            List<Component> sourceComponents = new List<Component>();
            source.CollectComponents(typeof(Component), sourceComponents, true, true);
            foreach (Component c in sourceComponents)
            {
                BeforeSerialize(c);
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new ReferenceComparer());
            GameObject copy = CopyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (Component c in sourceComponents)
            {
                Object target;
                if (map.TryGetValue(c, out target))
                {
                    CopyComponent(c, (Component)target, map);
                }
            }
            foreach (Component c in sourceComponents)
            {
                Object target;
                if (map.TryGetValue(c, out target))
                {
                    AfterDeserialize((Component)target);
                }
            }

            if (parent != null)
            {
                copy.transform.SetParentRaw(parent);
            }
            if (setPose)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            UnityPlayer.RefreshActivation(copy);
            return map[original];
        }

        internal static void BeforeSerialize(Component c)
        {
            ISerializationCallbackReceiver receiver = c as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                try
                {
                    receiver.OnBeforeSerialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void AfterDeserialize(Component c)
        {
            ISerializationCallbackReceiver receiver = c as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                try
                {
                    receiver.OnAfterDeserialize();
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
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            if (parent != null)
            {
                copy.transform.SetParentRaw(parent.transform);
            }
            foreach (Component c in source.m_Components)
            {
                if (c.m_Destroyed)
                {
                    continue;
                }
                map[c] = c is Transform ? copy.transform : copy.CreateComponent(c.GetType());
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
                bool standIn = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (standIn)
                    {
                        // The stand-ins' own state is copied whole (shared data, like Unity's shared assets).
                        f.SetValue(target, CopyStandInValue(f.GetValue(source), map));
                    }
                    else if (IsSerializedField(f))
                    {
                        f.SetValue(target, CloneValue(f.GetValue(source), f.FieldType, map, 0));
                    }
                }
            }
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
            {
                return false;
            }
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(type.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsGenericType)
            {
                return false;
            }
            if (type.IsValueType)
            {
                return true;
            }
            return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsSerializableElement(Type type)
        {
            return !type.IsArray && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(type);
        }

        private static object CloneValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type valueType = value.GetType();
            if (valueType.IsPrimitive || valueType.IsEnum || value is string || valueType.IsValueType)
            {
                return value;
            }
            if (valueType.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(valueType.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(CloneValue(source.GetValue(i), valueType.GetElementType(), map, depth), i);
                }
                return copy;
            }
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(valueType);
                Type element = valueType.GetGenericArguments()[0];
                foreach (object item in source)
                {
                    copy.Add(CloneValue(item, element, map, depth));
                }
                return copy;
            }
            if (depth >= 10 || !valueType.IsDefined(typeof(SerializableAttribute), false))
            {
                return null;
            }
            // A [Serializable] class: a new instance holding copies of its serialized fields.
            object instance = CreateInstance(valueType);
            for (Type t = valueType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (IsSerializedField(f))
                    {
                        f.SetValue(instance, CloneValue(f.GetValue(value), f.FieldType, map, depth + 1));
                    }
                }
            }
            return instance;
        }

        internal static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object CopyStandInValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                return null;
            }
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
                        copy.SetValue(CopyStandInValue(item, map), i);
                    }
                }
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyStandInValue(item, map));
                }
                return copy;
            }
            return value;
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object x, Object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
