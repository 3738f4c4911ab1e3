// Stand-in for SimpleJSON (namespace SimpleJSON), written here: JSON.Parse into JSONNode and JSONArray, read through
// System.Text.Json, with the members the game uses.
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.From(JsonDocument.Parse(text).RootElement);
        }
    }

    public class JSONNode
    {
        protected readonly JsonElement element;

        protected JSONNode(JsonElement element) { this.element = element; }

        internal static JSONNode From(JsonElement e)
        {
            return e.ValueKind == JsonValueKind.Array ? new JSONArray(e) : new JSONNode(e);
        }

        /// <summary>A string's text, a number's or literal's JSON text; "" for null.</summary>
        public string Value
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Null: return "";
                    default: return element.GetRawText();
                }
            }
        }

        /// <summary>The node as an array, or null when it is none.</summary>
        public JSONArray AsArray { get { return this as JSONArray; } }

        public static bool operator ==(JSONNode node, string text)
        {
            return ReferenceEquals(node, null) ? text == null : node.Value == text;
        }

        public static bool operator !=(JSONNode node, string text) { return !(node == text); }

        public override bool Equals(object obj) { return ReferenceEquals(this, obj) || (obj is string && this == (string)obj); }

        public override int GetHashCode() { return Value.GetHashCode(); }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement element) : base(element) { }

        public int Count { get { return element.GetArrayLength(); } }

        public JSONNode this[int index] { get { return From(element[index]); } }
    }
}
