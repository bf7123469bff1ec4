// Stand-in for the SmartFox client library (Sfs2X): its data object, a set of named values that travels
// between the client and the server stand-in (stubs/Server) as JSON. Only the types and members the
// game's code and SmartfoxComponent use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Sfs2X.Entities.Data
{
	public interface ISFSObject
	{
		bool ContainsKey(string key);
		int GetInt(string key);
		bool GetBool(string key);
		double GetDouble(string key);
		string GetUtfString(string key);
		int[] GetIntArray(string key);
		ISFSObject GetSFSObject(string key);
		void PutInt(string key, int value);
		void PutBool(string key, bool value);
		void PutDouble(string key, double value);
		void PutUtfString(string key, string value);
		void PutIntArray(string key, int[] value);
		void PutSFSObject(string key, ISFSObject value);
	}

	/// <summary>A missing key reads as 0, false or null, as the library's getters answer.</summary>
	public class SFSObject : ISFSObject
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public static SFSObject NewInstance() { return new SFSObject(); }

		public bool ContainsKey(string key) { return _values.ContainsKey(key); }
		public int GetInt(string key) { return _values.ContainsKey(key) ? Convert.ToInt32(_values[key]) : 0; }
		public bool GetBool(string key) { return _values.ContainsKey(key) && (bool)_values[key]; }
		public double GetDouble(string key) { return _values.ContainsKey(key) ? Convert.ToDouble(_values[key]) : 0; }
		public string GetUtfString(string key) { return _values.ContainsKey(key) ? (string)_values[key] : null; }
		public int[] GetIntArray(string key) { return _values.ContainsKey(key) ? (int[])_values[key] : null; }
		public ISFSObject GetSFSObject(string key) { return _values.ContainsKey(key) ? (ISFSObject)_values[key] : null; }
		public void PutInt(string key, int value) { _values[key] = value; }
		public void PutBool(string key, bool value) { _values[key] = value; }
		public void PutDouble(string key, double value) { _values[key] = value; }
		public void PutUtfString(string key, string value) { _values[key] = value; }
		public void PutIntArray(string key, int[] value) { _values[key] = value; }
		public void PutSFSObject(string key, ISFSObject value) { _values[key] = value; }

		internal JsonObject ToJson()
		{
			JsonObject json = new JsonObject();
			foreach (KeyValuePair<string, object> pair in _values)
			{
				object v = pair.Value;
				json[pair.Key] = v is SFSObject ? ((SFSObject)v).ToJson()
					: v is int[] ? new JsonArray(((int[])v).Select(i => (JsonNode)i).ToArray())
					: v is int ? JsonValue.Create((int)v) : v is double ? JsonValue.Create((double)v)
					: v is bool ? JsonValue.Create((bool)v) : (JsonNode)JsonValue.Create((string)v);
			}
			return json;
		}

		/// <summary>Numbers come back as int where they are whole, arrays as int[], objects as SFSObject.</summary>
		internal static SFSObject FromJson(JsonNode node)
		{
			SFSObject o = new SFSObject();
			if (node == null) return o;
			foreach (KeyValuePair<string, JsonNode> pair in node.AsObject())
			{
				object v = Value(pair.Value);
				if (v != null) o._values[pair.Key] = v;
			}
			return o;
		}

		static object Value(JsonNode node)
		{
			if (node == null) return null;
			switch (node.GetValueKind())
			{
				case JsonValueKind.Object: return FromJson(node);
				// Each element is read as a number and cut to int, so 2.7 becomes 2 and a string
				// element throws, unlike the library, whose arrays keep their element type.
				case JsonValueKind.Array: return node.AsArray().Select(n => (int)n.GetValue<double>()).ToArray();
				case JsonValueKind.String: return node.GetValue<string>();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					double d = node.GetValue<double>();
					// A whole number in int range comes back as int: 3.0 stored with PutDouble
					// reads back typed as int 3. GetDouble still gives 3 through Convert. The
					// library's wire format, by contrast, keeps each value's type.
					return d == Math.Floor(d) && Math.Abs(d) < int.MaxValue ? (object)(int)d : d;
				default: return null;
			}
		}
	}
}
