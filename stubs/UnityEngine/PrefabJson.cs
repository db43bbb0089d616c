// Stand-in for the Unity engine: the stand-in's own prefab form (plain JSON), read into a GameObject
// template that is not part of the scene (Instantiate makes live copies). Form:
//   {"name": "...", "components": [ {"type": "Full.Type.Name", "fields": {..}, "variables": {..},
//     "components": {..}} ], "children": [ .. ]}
// "fields" fill fields or settable properties: strings, numbers, bools, structs as objects ({"x":..}),
// and an AudioClip as "base64:<16-bit PCM WAV>". "variables" / "components" fill the name/value lists
// of the serialized middleware classes (variableNames/variableList, componentNames/componentList), as
// Unity's serializer would; a component value is a path below the prefab root ("A/B"), with
// ":Full.Type.Name" to pick a component (default: the Transform); then OnAfterDeserialize() runs.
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
            using (JsonDocument doc = JsonDocument.Parse(json))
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
            GameObject go = new GameObject(node.GetProperty("name").GetString(), true);
            if (parent != null)
            {
                go.transform.SetParentRaw(parent.transform);
            }
            JsonElement value;
            if (node.TryGetProperty("components", out value))
            {
                foreach (JsonElement entry in value.EnumerateArray())
                {
                    string typeName = entry.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null)
                    {
                        Debug.LogWarning("The referenced script (" + typeName + ") on this Behaviour is missing!");
                        continue;
                    }
                    Component c = type == typeof(Transform) ? go.transform : go.CreateComponent(type);
                    pending.Add(new Pending { Component = c, Data = entry.Clone() });
                }
            }
            if (node.TryGetProperty("children", out value))
            {
                foreach (JsonElement child in value.EnumerateArray())
                {
                    ReadNode(child, go, pending);
                }
            }
            return go;
        }

        private static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name, false);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        // ---- filling a component ----

        private static void Fill(Component c, JsonElement data, Transform root)
        {
            JsonElement value;
            if (data.TryGetProperty("fields", out value))
            {
                foreach (JsonProperty field in value.EnumerateObject())
                {
                    SetMember(c, c.GetType(), field.Name, field.Value, root);
                }
            }
            FillNamedList(c, data, "variables", "variableNames", "variableList", root);
            FillNamedList(c, data, "components", "componentNames", "componentList", root);
        }

        private static void FillNamedList(Component c, JsonElement data, string key, string namesField, string valuesField, Transform root)
        {
            JsonElement value;
            if (!data.TryGetProperty(key, out value))
            {
                return;
            }
            FieldInfo names = FindField(c.GetType(), namesField);
            FieldInfo values = FindField(c.GetType(), valuesField);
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
                default:
                    return value.GetRawText();
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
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
            if (field != null)
            {
                field.SetValue(target, Convert(value, field.FieldType, root));
                return;
            }
            PropertyInfo p = type.GetProperty(name, AnyInstance);
            p.SetValue(target, Convert(value, p.PropertyType, root));
        }

        private static object Convert(JsonElement value, Type type, Transform root)
        {
            if (type == typeof(string))
            {
                return value.GetString();
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(AudioClip))
            {
                return Wav.Decode("clip", System.Convert.FromBase64String(value.GetString().Substring("base64:".Length)));
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return Reference(value.GetString(), root);
            }
            // A struct: its members by name.
            object instance = Activator.CreateInstance(type);
            foreach (JsonProperty member in value.EnumerateObject())
            {
                SetMember(instance, type, member.Name, member.Value, root);
            }
            return instance;
        }

        /// <summary>"path" or "path:TypeName" below the prefab root.</summary>
        private static Component Reference(string text, Transform root)
        {
            string[] parts = text.Split(':');
            Transform t = root.Find(parts[0]);
            if (t == null)
            {
                Debug.LogError("Prefab: no object at path '" + parts[0] + "' below " + root.name);
                return null;
            }
            return parts.Length == 1 ? t : t.gameObject.GetComponent(FindType(parts[1]));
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
                    // Only 16-bit samples are decoded and other bit depths give null with an
                    // error, whereas Unity's audio importer also reads 8-, 24- and 32-bit WAV
                    // files.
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
