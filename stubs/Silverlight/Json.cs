// Stand-in for Silverlight 2's System.Json, with only the members that the gadget's code uses.
// The parsing is handed on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nodes = System.Text.Json.Nodes;

namespace System.Json
{
    public class JsonValue
    {
        private readonly Nodes.JsonNode node;

        internal JsonValue(Nodes.JsonNode node)
        {
            this.node = node;
        }

        public static JsonValue Load(Stream stream)
        {
            return Wrap(Nodes.JsonNode.Parse(stream));
        }

        private static JsonValue Wrap(Nodes.JsonNode node)
        {
            return node is Nodes.JsonArray array ? new JsonArray(array.Select(Wrap)) : new JsonValue(node);
        }

        public JsonValue this[string key]
        {
            // A missing key gives a wrapper around null that fails only when cast, unlike
            // System.Json, which throws KeyNotFoundException here.
            get { return Wrap(node[key]); }
        }

        public static explicit operator int(JsonValue value)
        {
            return value.node.GetValue<int>();
        }

        public static explicit operator double(JsonValue value)
        {
            return value.node.GetValue<double>();
        }

        public static explicit operator string(JsonValue value)
        {
            return value.node.GetValue<string>();
        }

        public static explicit operator bool(JsonValue value)
        {
            return value.node.GetValue<bool>();
        }

        public override string ToString()
        {
            // A JsonArray holds a null node, so this throws, unlike System.Json, which writes the
            // array's JSON.
            return node.ToJsonString();
        }
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items;

        public JsonArray() : this(Enumerable.Empty<JsonValue>())
        {
        }

        internal JsonArray(IEnumerable<JsonValue> items) : base(null)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public JsonValue this[int index]
        {
            get { return items[index]; }
        }

        public void Add(JsonValue item)
        {
            items.Add(item);
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
