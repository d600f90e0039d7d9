// Stand-in for SimpleJSON (the community JSON parser), handing the parsing to Newtonsoft.Json.
// Only what the game uses: JSON.Parse, indexers by key and by index, Count, conversions to and from string,
// ToString() giving the node's JSON. A missing entry reads as an empty node: it equals null and "".
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
            {
                return new JSONNode(null);
            }
            using (var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None })
            {
                return new JSONNode(JToken.ReadFrom(reader));
            }
        }
    }

    public class JSONNode
    {
        private readonly JToken token; // null for a missing entry

        internal JSONNode(JToken token)
        {
            this.token = token;
        }

        private bool IsEmpty => token == null || token.Type == JTokenType.Null;

        public JSONNode this[string aKey] =>
            new JSONNode(token is JObject obj && obj.TryGetValue(aKey, out var value) ? value : null);

        public JSONNode this[int aIndex] =>
            new JSONNode(token is JArray array && aIndex >= 0 && aIndex < array.Count ? array[aIndex] : null);

        public int Count => token is JContainer container ? container.Count : 0;

        // Text of a string, number or bool; "" for an object, an array or a missing entry.
        public string Value => IsEmpty || token is JContainer ? ""
            : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);

        public static implicit operator string(JSONNode node) => node?.Value;

        public static implicit operator JSONNode(string s) => new JSONNode(new JValue(s));

        public override string ToString() => token == null ? "" : token.ToString(Formatting.None);

        public override bool Equals(object obj)
        {
            if (IsEmpty)
            {
                return obj == null || obj as string == "" || obj is JSONNode node && node.IsEmpty;
            }
            return obj is string s ? token.Type == JTokenType.String && Value == s : ReferenceEquals(this, obj);
        }

        public override int GetHashCode() => IsEmpty ? 0 : base.GetHashCode();
    }
}
