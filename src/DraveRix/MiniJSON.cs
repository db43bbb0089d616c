/*
 * Turns JSON text into nested dictionaries, lists and primitives, and back again. Deserialize lets
 * JsonDocument from System.Text.Json parse the text, then ReadElement copies each element
 * recursively into new objects, so nothing refers to the document after it is disposed. Serialize
 * recurses through WriteValue, which picks the output form by runtime type and sends every string
 * and key through WriteString. Anything Deserialize returns can be passed back to Serialize, since
 * each type it produces has a branch there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace DraveRix.MiniJSON
{
    /// <summary>
    /// JSON text to and from plain objects: an object becomes Dictionary&lt;string, object&gt;, an
    /// array List&lt;object&gt;, a number long (when integral) or double, and true/false/null
    /// bool or null. Text that is not JSON deserializes to null.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            // A null text gives null here instead of an exception from JsonDocument.Parse.
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ReadElement(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ReadElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // Assigning through the indexer lets a repeated key keep its last value:
                        // {"a":1,"a":2} gives a = 2.
                        dict[property.Name] = ReadElement(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ReadElement(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long l;
                    // "5" gives 5L, while "5.0", "1e3" and 9223372036854775808, which is beyond
                    // long's range, come back as double.
                    if (element.TryGetInt64(out l))
                    {
                        return l;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // JSON null, the remaining value kind, maps to null.
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                WriteString(builder, (string)value);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                // Any non-generic IDictionary is written as an object, with each key taken from
                // its ToString, so both Dictionary<string, object> and Dictionary<int, string>
                // serialize.
                IDictionary dict = (IDictionary)value;
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    WriteValue(builder, entry.Value);
                    first = false;
                }
                builder.Append('}');
            }
            else if (value is IList)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IList)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    WriteValue(builder, item);
                    first = false;
                }
                builder.Append(']');
            }
            else if (value is float)
            {
                // The round-trip format with the invariant culture writes 0.1f as 0.1, with a
                // point on every locale.
                builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double)
            {
                builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is int || value is long)
            {
                // Only int and long are written as bare numbers. Short, decimal and other numeric
                // types fall to the last branch and come out quoted, so (short)3 is written as "3"
                // with its quotes.
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                // Anything else (an enum, for example) is written as its text.
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string str)
        {
            builder.Append('"');
            foreach (char c in str)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\b':
                        builder.Append("\\b");
                        break;
                    case '\f':
                        builder.Append("\\f");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u");
                            builder.Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
