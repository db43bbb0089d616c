// Stand-in for the Unity engine: the stand-in's own prefab form (plain JSON), read into a GameObject
// template that is not part of the scene (Instantiate makes live copies). Form:
//   {"name": "...", "active": true, "components": [ {"type": "Full.Type.Name", "fields": {..},
//     "variables": {..}, "components": {..}, "textures": {..}, "audioClips": {..}} ], "children": [ .. ]}
// "fields" fill public / [SerializeField] fields (or settable properties): strings, numbers, bools, enums
// (name or number), structs and [Serializable] classes as objects ({"x":..}, {"r":..}), arrays and lists.
// A GameObject/Component value is a path below the prefab root ("" is the root, "A/B" a child), with
// ":TypeName" to pick a component (default: the field's type, or Transform). A Texture2D value is
// "base64:<png/jpg bytes>" or a Resources path; an AudioClip value is "base64:<16-bit PCM WAV>" or a
// Resources path. "variables" / "components" / "textures" / "audioClips" fill the name/value lists of
// the serialized middleware classes (variableNames/variableList, componentNames/componentList, ...),
// as Unity's serializer would; then OnAfterDeserialize() runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class PrefabJson
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class Pending
        {
            public Component Component;
            public JsonElement Data;
        }

        /// <summary>Reads a template tree (not in the scene, no script messages) from JSON text.</summary>
        public static GameObject Read(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                List<Pending> pending = new List<Pending>();
                GameObject root = ReadNode(doc.RootElement, null, pending);
                foreach (Pending p in pending)
                {
                    Fill(p.Component, p.Data, root.transform);
                }
                foreach (Pending p in pending)
                {
                    ObjectCloner.AfterDeserialize(p.Component);
                }
                return root;
            }
        }

        private static GameObject ReadNode(JsonElement node, GameObject parent, List<Pending> pending)
        {
            GameObject go = new GameObject(GetString(node, "name") ?? "GameObject", true);
            JsonElement value;
            if (node.TryGetProperty("active", out value) && value.ValueKind == JsonValueKind.False)
            {
                go.SetActiveSilently(false);
            }
            if (node.TryGetProperty("tag", out value) && value.ValueKind == JsonValueKind.String)
            {
                go.tag = value.GetString();
            }
            if (node.TryGetProperty("layer", out value) && value.ValueKind == JsonValueKind.Number)
            {
                go.layer = value.GetInt32();
            }
            if (parent != null)
            {
                go.transform.SetParentRaw(parent.transform);
            }
            if (node.TryGetProperty("components", out value) && value.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement entry in value.EnumerateArray())
                {
                    string typeName = GetString(entry, "type");
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogWarning("The referenced script (" + typeName + ") on this Behaviour is missing!");
                        continue;
                    }
                    Component c = type == typeof(Transform) ? go.transform : go.CreateComponent(type);
                    pending.Add(new Pending { Component = c, Data = entry.Clone() });
                }
            }
            if (node.TryGetProperty("children", out value) && value.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement child in value.EnumerateArray())
                {
                    ReadNode(child, go, pending);
                }
            }
            return go;
        }

        private static string GetString(JsonElement node, string name)
        {
            JsonElement value;
            if (node.ValueKind == JsonValueKind.Object && node.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString();
            }
            return null;
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name, false);
                if (t != null)
                {
                    return t;
                }
            }
            // A short name is accepted when it is unique.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, x => x != null);
                }
                foreach (Type t in types)
                {
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t))
                    {
                        found = t;
                    }
                }
            }
            return found;
        }

        // ---- filling a component ----

        private static void Fill(Component c, JsonElement data, Transform root)
        {
            JsonElement value;
            if (data.TryGetProperty("fields", out value) && value.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty field in value.EnumerateObject())
                {
                    try
                    {
                        SetMember(c, c.GetType(), field.Name, field.Value, root);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Prefab: cannot set " + c.GetType().Name + "." + field.Name + ": " + e.Message);
                    }
                }
            }
            FillNamedList(c, data, "variables", "variableNames", "variableList", root);
            FillNamedList(c, data, "components", "componentNames", "componentList", root);
            FillNamedList(c, data, "textures", "textureNames", "textureList", root);
            FillNamedList(c, data, "audioClips", "audioClipNames", "audioClipList", root);
        }

        private static void FillNamedList(Component c, JsonElement data, string key, string namesField, string valuesField, Transform root)
        {
            JsonElement value;
            if (!data.TryGetProperty(key, out value) || value.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            FieldInfo names = FindField(c.GetType(), namesField);
            FieldInfo values = FindField(c.GetType(), valuesField);
            if (names == null || values == null)
            {
                Debug.LogError("Prefab: " + c.GetType().Name + " has no serialized " + key);
                return;
            }
            IList nameList = (IList)Activator.CreateInstance(names.FieldType);
            IList valueList = (IList)Activator.CreateInstance(values.FieldType);
            Type element = values.FieldType.GetGenericArguments()[0];
            foreach (JsonProperty entry in value.EnumerateObject())
            {
                nameList.Add(entry.Name);
                valueList.Add(element == typeof(string) ? VariableText(entry.Value) : Convert(entry.Value, element, root));
            }
            names.SetValue(c, nameList);
            values.SetValue(c, valueList);
        }

        /// <summary>A variable as the middleware stores it: the value's ToString().</summary>
        private static string VariableText(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.True:
                    return true.ToString();
                case JsonValueKind.False:
                    return false.ToString();
                case JsonValueKind.Null:
                    return null;
                default:
                    return value.GetRawText();
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        private static void SetMember(object target, Type type, string name, JsonElement value, Transform root)
        {
            FieldInfo field = FindField(type, name);
            if (field != null && !field.IsStatic)
            {
                field.SetValue(target, Convert(value, field.FieldType, root));
                return;
            }
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    p.SetValue(target, Convert(value, p.PropertyType, root));
                    return;
                }
            }
            throw new MissingMemberException(type.Name, name);
        }

        internal static object Convert(JsonElement value, Type type, Transform root)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (type == typeof(bool))
            {
                return value.ValueKind == JsonValueKind.String ? bool.Parse(value.GetString()) : value.GetBoolean();
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.String
                    ? Enum.Parse(type, value.GetString(), true)
                    : Enum.ToObject(type, value.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                string text = value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
                return System.Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                List<object> items = new List<object>();
                foreach (JsonElement item in value.EnumerateArray())
                {
                    items.Add(Convert(item, element, root));
                }
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in value.EnumerateArray())
                {
                    list.Add(Convert(item, element, root));
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return ConvertObject(value.GetString(), type, root);
            }
            // A struct or [Serializable] class: its members by name.
            object instance = ObjectCloner.CreateInstance(type);
            foreach (JsonProperty member in value.EnumerateObject())
            {
                SetMember(instance, type, member.Name, member.Value, root);
            }
            return instance;
        }

        private static Object ConvertObject(string text, Type type, Transform root)
        {
            if (text == null)
            {
                return null;
            }
            if (typeof(Texture).IsAssignableFrom(type) && text.StartsWith("base64:", StringComparison.Ordinal))
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(System.Convert.FromBase64String(text.Substring(7)));
                return tex;
            }
            if (type == typeof(AudioClip) && text.StartsWith("base64:", StringComparison.Ordinal))
            {
                return Wav.Decode("clip", System.Convert.FromBase64String(text.Substring(7)));
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || (type == typeof(Object) && root.Find(text.Split(':')[0]) != null))
            {
                return Reference(text, type, root);
            }
            return Resources.Load(text, type);
        }

        /// <summary>"path" or "path:TypeName" below the prefab root.</summary>
        private static Object Reference(string text, Type type, Transform root)
        {
            string path = text;
            string typeName = null;
            int colon = text.LastIndexOf(':');
            if (colon >= 0)
            {
                path = text.Substring(0, colon);
                typeName = text.Substring(colon + 1);
            }
            Transform t = path.Length == 0 ? root : root.Find(path);
            if (t == null)
            {
                Debug.LogError("Prefab: no object at path '" + path + "' below " + root.name);
                return null;
            }
            if (type == typeof(GameObject) && typeName == null)
            {
                return t.gameObject;
            }
            Type wanted = typeName != null ? FindType(typeName) : (type == typeof(Component) || type == typeof(Object) ? typeof(Transform) : type);
            if (wanted == null)
            {
                Debug.LogError("Prefab: unknown component type " + typeName);
                return null;
            }
            return t.gameObject.GetComponent(wanted);
        }
    }

    /// <summary>16-bit PCM WAV bytes to an AudioClip.</summary>
    internal static class Wav
    {
        public static AudioClip Decode(string name, byte[] data)
        {
            int channels = 1;
            int frequency = 44100;
            int bits = 16;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(data, body + 2);
                    frequency = BitConverter.ToInt32(data, body + 4);
                    bits = BitConverter.ToInt16(data, body + 14);
                }
                else if (id == "data")
                {
                    if (bits != 16)
                    {
                        Debug.LogError("WAV: only 16-bit PCM is read");
                        return null;
                    }
                    int count = Math.Min(size, data.Length - body) / 2;
                    float[] samples = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        samples[i] = BitConverter.ToInt16(data, body + i * 2) / 32768f;
                    }
                    AudioClip clip = AudioClip.Create(name, count / Math.Max(1, channels), channels, frequency, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            Debug.LogError("WAV: no data chunk");
            return null;
        }
    }
}
