// Stand-in for the TinyJSON library: JSON text loaded into a tree of variants (object, array,
// string, number, boolean) read with indexers, casts and Make<T>. Parsing is done by
// System.Text.Json.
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
            get { throw new InvalidCastException("Not a JSON object: " + GetType().Name); }
        }

        /// <summary>The value converted to T (string or a number or bool type).</summary>
        public T Make<T>()
        {
            object value;
            if (typeof(T) == typeof(string))
            {
                value = ToText();
            }
            else
            {
                value = Convert.ChangeType(ToText(), typeof(T), CultureInfo.InvariantCulture);
            }
            return (T)value;
        }

        // The value as invariant text: what a string holds, a number's digits, "True"/"False".
        internal abstract string ToText();

        public static explicit operator string(Variant variant)
        {
            return variant == null ? null : variant.ToText();
        }

        public static explicit operator float(Variant variant)
        {
            return float.Parse(variant.ToText(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static explicit operator int(Variant variant)
        {
            return (int)double.Parse(variant.ToText(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static Variant FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    ProxyObject obj = new ProxyObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.Add(property.Name, FromElement(property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    ProxyArray array = new ProxyArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(FromElement(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new ProxyString(element.GetString());
                case JsonValueKind.Number:
                    return new ProxyNumber(element.GetRawText());
                case JsonValueKind.True:
                    return new ProxyBoolean(true);
                case JsonValueKind.False:
                    return new ProxyBoolean(false);
                default:
                    return null;
            }
        }
    }

    public sealed class ProxyObject : Variant
    {
        private readonly Dictionary<string, Variant> m_Members = new Dictionary<string, Variant>();

        public override Variant this[string key]
        {
            get
            {
                Variant value;
                if (!m_Members.TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException("No member \"" + key + "\" in JSON object.");
                }
                return value;
            }
        }

        internal void Add(string key, Variant value)
        {
            m_Members[key] = value;
        }

        internal override string ToText()
        {
            throw new InvalidCastException("A JSON object has no scalar value.");
        }
    }

    public sealed class ProxyArray : Variant, IEnumerable<Variant>
    {
        private readonly List<Variant> m_Items = new List<Variant>();

        internal void Add(Variant item)
        {
            m_Items.Add(item);
        }

        internal override string ToText()
        {
            throw new InvalidCastException("A JSON array has no scalar value.");
        }

        public IEnumerator<Variant> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ProxyString : Variant
    {
        private readonly string m_Value;

        internal ProxyString(string value)
        {
            m_Value = value;
        }

        internal override string ToText()
        {
            return m_Value;
        }
    }

    public sealed class ProxyNumber : Variant
    {
        private readonly string m_Text;

        internal ProxyNumber(string text)
        {
            m_Text = text;
        }

        internal override string ToText()
        {
            return m_Text;
        }
    }

    public sealed class ProxyBoolean : Variant
    {
        private readonly bool m_Value;

        internal ProxyBoolean(bool value)
        {
            m_Value = value;
        }

        internal override string ToText()
        {
            return m_Value ? "True" : "False";
        }
    }
}
