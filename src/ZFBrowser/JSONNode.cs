/*
 * Wraps a System.Text.Json node for indexing, counting, parsing and JSON text, using null for JSON
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ZenFulcrum.EmbeddedBrowser {
	public class JSONNode {
		// null stands for JSON's null.
		readonly JsonNode node;

		JSONNode(JsonNode node) { this.node = node; }

		/// <summary>
		/// Items are deep-cloned because a JsonNode can have only one parent, and a null item stays
		/// a JSON null.
		/// </summary>
		public JSONNode(List<JSONNode> items) : this(new JsonArray(items.Select(i => i.node?.DeepClone()).ToArray())) { }

		public static implicit operator JSONNode(string value) { return new JSONNode(JsonValue.Create(value)); }
		public static explicit operator string(JSONNode n) { return (string)n.node; }

		public JSONNode this[int index] { get { return new JSONNode(node[index]); } }
		/// <summary>
		/// A missing key gives a wrapper whose node is null, so IsNull is true rather than an
		/// exception.
		/// </summary>
		public JSONNode this[string key] { get { return new JSONNode(node[key]); } }

		public bool IsNull { get { return node == null; } }

		public int Count {
			get {
				if (node is JsonArray array) return array.Count;
				if (node is JsonObject obj) return obj.Count;
				// Strings, numbers, booleans and null count as 0.
				return 0;
			}
		}

		public static JSONNode Parse(string json) { return new JSONNode(JsonNode.Parse(json)); }

		/// <summary>
		/// A null node gives "null", so CallFunction can pass JSON null as an argument.
		/// </summary>
		public override string ToString() { return node == null ? "null" : node.ToJsonString(); }
	}
}
