// Replacement for the SimpleJSON library: the node tree the game's scripts read server replies and
// the lobby configuration through, and the JSONClass they build requests with. The text is parsed
// by System.Text.Json and copied into these nodes. Reading a missing key or index gives an absent
// node, which compares equal to null, reads as a null string, 0 and false, and can be indexed again.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Parse(text);
        }
    }

    // A plain JSONNode is the absent node (a missing key or index, or a JSON null).
    public class JSONNode
    {
        private static readonly JsonDocumentOptions options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        internal JSONNode()
        {
        }

        // Null or empty text, and text that is not JSON, give null.
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text, options))
                {
                    return Build(document.RootElement);
                }
            }
            catch (JsonException)
            {
                // Malformed text gives null here, while SimpleJSON's own lenient parser throws an
                // exception on some errors, such as unmatched quotation marks.
                return null;
            }
        }

        private static JSONNode Build(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.Set(property.Name, Build(property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Append(Build(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JSONValue(element.GetString(), true);
                case JsonValueKind.Number:
                    return new JSONValue(element.GetRawText(), false);
                case JsonValueKind.True:
                    return new JSONValue("true", false);
                case JsonValueKind.False:
                    return new JSONValue("false", false);
                default:
                    return new JSONNode();
            }
        }

        internal virtual bool IsAbsent
        {
            get { return true; }
        }

        public virtual JSONNode this[string key]
        {
            get { return new JSONNode(); }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONNode(); }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        // Strings give their raw text, numbers and booleans their JSON text, arrays and objects
        // their JSON text, and the absent node null.
        public virtual string Value
        {
            get { return null; }
        }

        public virtual JSONArray AsArray
        {
            // A node that is not an array gives a new empty array here, so a loop over it runs
            // zero times; SimpleJSON itself gives null for such a node.
            get { return new JSONArray(); }
        }

        public int AsInt
        {
            get
            {
                int i;
                double d;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    return (int)d;
                }
                return 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool b;
                // Only text that parses as a boolean can give true here; SimpleJSON itself treats
                // any other non-empty value, such as "1", as true.
                return bool.TryParse(Value, out b) && b;
            }
        }

        public override string ToString()
        {
            return "null";
        }

        internal static string Quote(string text)
        {
            return "\"" + JsonEncodedText.Encode(text, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString() + "\"";
        }

        public static implicit operator string(JSONNode node)
        {
            return node is null ? null : node.Value;
        }

        public static implicit operator JSONNode(string text)
        {
            return text == null ? new JSONNode() : new JSONValue(text, true);
        }

        // A null reference and an absent node are equal to each other; other nodes only to themselves.
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            JSONNode node = b as JSONNode;
            bool aNone = a is null || a.IsAbsent;
            bool bNone = b is null || (node is not null && node.IsAbsent);
            return aNone && bNone;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return IsAbsent ? 0 : base.GetHashCode();
        }
    }

    // A string, number or boolean.
    internal sealed class JSONValue : JSONNode
    {
        private readonly string text;
        private readonly bool isString;

        internal JSONValue(string text, bool isString)
        {
            this.text = text;
            this.isString = isString;
        }

        internal override bool IsAbsent
        {
            get { return false; }
        }

        public override string Value
        {
            get { return text; }
        }

        public override string ToString()
        {
            return isString ? Quote(text) : text;
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        public JSONArray()
        {
        }

        internal void Append(JSONNode item)
        {
            items.Add(item);
        }

        internal override bool IsAbsent
        {
            get { return false; }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : new JSONNode(); }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override string Value
        {
            get { return ToString(); }
        }

        public override JSONArray AsArray
        {
            get { return this; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < items.Count; i++)
            {
                sb.Append(i > 0 ? "," : "").Append(items[i].ToString());
            }
            return sb.Append(']').ToString();
        }
    }

    public class JSONClass : JSONNode
    {
        private readonly OrderedDictionary<string, JSONNode> members = new OrderedDictionary<string, JSONNode>();

        public JSONClass()
        {
        }

        // Adding a key that is already there replaces its value.
        public void Add(string key, string value)
        {
            members[key] = value;
        }

        internal void Set(string key, JSONNode value)
        {
            members[key] = value;
        }

        internal override bool IsAbsent
        {
            get { return false; }
        }

        /// <summary>
        /// Unlike SimpleJSON, whose JSONClass also answers an int index with the member at that
        /// position, this class keeps the base int indexer, so obj[0] is always absent.
        /// </summary>
        public override JSONNode this[string key]
        {
            get
            {
                JSONNode value;
                return key != null && members.TryGetValue(key, out value) ? value : new JSONNode();
            }
        }

        public override int Count
        {
            get { return members.Count; }
        }

        public override string Value
        {
            get { return ToString(); }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{");
            foreach (KeyValuePair<string, JSONNode> member in members)
            {
                sb.Append(sb.Length > 1 ? "," : "").Append(Quote(member.Key)).Append(':').Append(member.Value.ToString());
            }
            return sb.Append('}').ToString();
        }
    }
}
