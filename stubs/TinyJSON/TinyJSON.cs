// Stand-in for the TinyJSON library: JSON text loaded into a tree of variants (object, array,
// value) read with indexers, casts and Make<T>. Parsing is done by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace TinyJSON
{
    public static class JSON
    {
        /// <summary>Parses JSON text; a JSON null gives null.</summary>
        public static Variant Load(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return Variant.FromElement(document.RootElement);
            }
        }
    }

    public abstract class Variant
    {
        /// <summary>The member named key of an object; KeyNotFoundException when it has none.</summary>
        public virtual Variant this[string key]
        {
            get { throw new InvalidCastException("Not a JSON object."); }
        }

        // The value as text: what a string holds, a number's digits, true/false.
        internal virtual string Text
        {
            get { throw new InvalidCastException("Not a JSON value."); }
        }

        /// <summary>The value as T (src reads strings this way).</summary>
        public T Make<T>()
        {
            // Only T = string works here, because the text is cast straight to T and any other T
            // throws InvalidCastException. TinyJSON's own Make<T> decodes the variant into the
            // requested type.
            return (T)(object)Text;
        }

        public static explicit operator string(Variant variant)
        {
            return variant == null ? null : variant.Text;
        }

        public static explicit operator float(Variant variant)
        {
            return float.Parse(variant.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static explicit operator int(Variant variant)
        {
            return (int)double.Parse(variant.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static Variant FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    ProxyObject obj = new ProxyObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.Members[property.Name] = FromElement(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    ProxyArray array = new ProxyArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Items.Add(FromElement(item));
                    }
                    return array;
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.String:
                    return new ProxyValue(element.GetString());
                default:
                    return new ProxyValue(element.GetRawText());
            }
        }
    }

    public sealed class ProxyObject : Variant
    {
        internal readonly Dictionary<string, Variant> Members = new Dictionary<string, Variant>();

        public override Variant this[string key]
        {
            get { return Members[key]; }
        }
    }

    /// <summary>
    /// Arrays here can only be enumerated. TinyJSON's ProxyArray can also be indexed by position
    /// and reports a Count.
    /// </summary>
    public sealed class ProxyArray : Variant, IEnumerable<Variant>
    {
        internal readonly List<Variant> Items = new List<Variant>();

        public IEnumerator<Variant> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ProxyValue : Variant
    {
        private readonly string m_Text;

        internal ProxyValue(string text)
        {
            m_Text = text;
        }

        internal override string Text
        {
            get { return m_Text; }
        }
    }
}
