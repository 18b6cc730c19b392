// Stand-in for the Windows Runtime host: Windows.Data.Json over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Kind = System.Text.Json.JsonValueKind;
using Nodes = System.Text.Json.Nodes;

namespace Windows.Data.Json
{
    public enum JsonValueType { Null, Boolean, Number, String, Array, Object }

    public interface IJsonValue
    {
        JsonValueType ValueType { get; }
        string Stringify();
        string GetString();
        double GetNumber();
        bool GetBoolean();
        JsonArray GetArray();
        JsonObject GetObject();
    }

    /// <summary>Any JSON value; asking it for another kind than it holds throws, as the host does.</summary>
    public class JsonValue : IJsonValue
    {
        internal JsonValue(Nodes.JsonNode node) { Node = node; }
        internal Nodes.JsonNode Node { get; private set; }

        public static JsonValue Parse(string input) { return Wrap(Nodes.JsonNode.Parse(input)); }

        internal static JsonValue Wrap(Nodes.JsonNode node)
        {
            if (node is Nodes.JsonObject) return new JsonObject((Nodes.JsonObject)node);
            if (node is Nodes.JsonArray) return new JsonArray((Nodes.JsonArray)node);
            return new JsonValue(node);
        }

        public JsonValueType ValueType
        {
            get
            {
                switch (Node?.GetValueKind())
                {
                    case null: case Kind.Null: return JsonValueType.Null;
                    case Kind.Object: return JsonValueType.Object;
                    case Kind.Array: return JsonValueType.Array;
                    case Kind.String: return JsonValueType.String;
                    case Kind.Number: return JsonValueType.Number;
                    default: return JsonValueType.Boolean;
                }
            }
        }

        public string Stringify() { return Node == null ? "null" : Node.ToJsonString(); }
        public override string ToString() { return Stringify(); }
        public string GetString() { return Node.GetValue<string>(); }
        public double GetNumber() { return Node.GetValue<double>(); }
        public bool GetBoolean() { return Node.GetValue<bool>(); }
        public JsonArray GetArray() { return (JsonArray)this; }
        public JsonObject GetObject() { return (JsonObject)this; }
    }

    /// <summary>
    /// Only reading members is possible here, whereas the host's JsonObject is also a dictionary of
    /// IJsonValue that can be changed with SetNamedValue and Add.
    /// </summary>
    public sealed class JsonObject : JsonValue
    {
        public JsonObject() : this(new Nodes.JsonObject()) { }
        internal JsonObject(Nodes.JsonObject node) : base(node) { }

        private Nodes.JsonObject Members { get { return (Nodes.JsonObject)Node; } }

        public bool ContainsKey(string key) { return Members.ContainsKey(key); }

        public IJsonValue GetNamedValue(string name)
        {
            if (!Members.TryGetPropertyValue(name, out Nodes.JsonNode value))
                throw new KeyNotFoundException(name);
            return Wrap(value);
        }

        public string GetNamedString(string name) { return GetNamedValue(name).GetString(); }
        public double GetNamedNumber(string name) { return GetNamedValue(name).GetNumber(); }
        public bool GetNamedBoolean(string name) { return GetNamedValue(name).GetBoolean(); }
        public JsonObject GetNamedObject(string name) { return GetNamedValue(name).GetObject(); }
        public JsonArray GetNamedArray(string name) { return GetNamedValue(name).GetArray(); }
    }

    /// <summary>
    /// Only enumerating and counting are possible here, whereas the host's JsonArray is a list of
    /// IJsonValue with an indexer and Add.
    /// </summary>
    public sealed class JsonArray : JsonValue, IEnumerable<IJsonValue>
    {
        internal JsonArray(Nodes.JsonArray node) : base(node) { }

        public int Count { get { return ((Nodes.JsonArray)Node).Count; } }
        public IEnumerator<IJsonValue> GetEnumerator() { return ((Nodes.JsonArray)Node).Select(item => (IJsonValue)Wrap(item)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
