// Stand-in for the SimpleJSON library, which no registry serves: only the members the game calls,
// with the parsing handed to System.Text.Json. A missing key or index gives a node that equals null.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JsonElement element;
        readonly bool missing;

        JSONNode(JsonElement element, bool missing)
        {
            this.element = element;
            this.missing = missing || element.ValueKind == JsonValueKind.Null;
        }

        static readonly JSONNode none = new JSONNode(default(JsonElement), true);

        /// <summary>
        /// Malformed text throws System.Text.Json's JsonException here, while the library's own
        /// hand-written parser accepts looser input.
        /// </summary>
        public static JSONNode Parse(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
                return new JSONNode(document.RootElement.Clone(), false);
        }

        /// <summary>
        /// This indexer is get-only, and a missing key gives one shared empty node. The library's
        /// indexer can also set, and the placeholder it returns for a missing key adds itself to
        /// the parent once assigned.
        /// </summary>
        public JSONNode this[string key]
        {
            get
            {
                JsonElement value;
                return !missing && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out value) ? new JSONNode(value, false) : none;
            }
        }

        public JSONNode this[int index]
        {
            get { return index >= 0 && index < Count && element.ValueKind == JsonValueKind.Array ? new JSONNode(element[index], false) : none; }
        }

        public int Count
        {
            get
            {
                if (missing) return 0;
                if (element.ValueKind == JsonValueKind.Array) return element.GetArrayLength();
                int count = 0;
                if (element.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty property in element.EnumerateObject()) count++;
                return count;
            }
        }

        public string Value
        {
            get { return missing ? "" : element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText(); }
        }

        double number
        {
            get
            {
                double value;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
        }

        public int AsInt { get { return (int)number; } }
        public float AsFloat { get { return (float)number; } }

        public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }

        public override string ToString() { return missing ? "" : element.GetRawText(); }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null) return ReferenceEquals(a, null) || a.missing;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }
}
