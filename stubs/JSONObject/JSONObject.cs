// Stand-in for JSONObject, the JSON type of the game's web calls and save data: a tree of JSON values
// with the members the game's code reads and writes. Parsing and printing hand on to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	/// <summary>The elements of an array, or the values of an object (beside their keys).</summary>
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;
	public bool b;
	double _number;

	/// <summary>An empty object, to be filled with AddField.</summary>
	public JSONObject() { type = Type.OBJECT; }

	/// <summary>Parses JSON text; text that is not JSON gives a null value.</summary>
	public JSONObject(string json)
	{
		if (string.IsNullOrEmpty(json)) return;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json)) Read(doc.RootElement);
		}
		catch (JsonException e)
		{
			Debug.LogWarning("JSONObject; Parse; not JSON: " + e.Message);
		}
	}

	public static JSONObject Create() { return new JSONObject(); }
	public static JSONObject Create(string json) { return new JSONObject(json); }

	JSONObject(JsonElement e) { Read(e); }

	void Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
				break;
			case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
			case JsonValueKind.Number: type = Type.NUMBER; _number = e.GetDouble(); break;
			case JsonValueKind.True: case JsonValueKind.False: type = Type.BOOL; b = e.GetBoolean(); break;
		}
	}

	#region Reading

	public float n { get { return (float)_number; } }

	/// <summary>The field of an object by name; null when there is none.</summary>
	public JSONObject this[string key]
	{
		get
		{
			int i = type == Type.OBJECT ? keys.IndexOf(key) : -1;
			return i < 0 ? null : list[i];
		}
	}

	public bool HasField(string key) { return type == Type.OBJECT && keys.Contains(key); }

	/// <summary>The fields of an object as text: a string as it is, any other value as JSON.</summary>
	public Dictionary<string, string> ToDictionary()
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		for (int i = 0; i < keys.Count; i++) result[keys[i]] = list[i].type == Type.STRING ? list[i].str : list[i].ToString();
		return result;
	}

	#endregion

	#region Writing

	public void AddField(string name, string value) { Add(name, new JSONObject { type = value == null ? Type.NULL : Type.STRING, str = value }); }
	public void AddField(string name, float value) { Add(name, new JSONObject { type = Type.NUMBER, _number = double.Parse(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) }); }
	public void AddField(string name, int value) { Add(name, new JSONObject { type = Type.NUMBER, _number = value }); }
	public void AddField(string name, bool value) { Add(name, new JSONObject { type = Type.BOOL, b = value }); }
	public void AddField(string name, JSONObject value) { Add(name, value ?? new JSONObject { type = Type.NULL }); }

	void Add(string name, JSONObject value)
	{
		type = Type.OBJECT;
		keys.Add(name);
		list.Add(value);
	}

	/// <summary>Compact JSON; characters outside ASCII are printed as they are.</summary>
	public override string ToString()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				Write(writer);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	void Write(Utf8JsonWriter w)
	{
		switch (type)
		{
			case Type.OBJECT:
				w.WriteStartObject();
				for (int i = 0; i < keys.Count; i++) { w.WritePropertyName(keys[i]); list[i].Write(w); }
				w.WriteEndObject();
				break;
			case Type.ARRAY:
				w.WriteStartArray();
				foreach (JSONObject item in list) item.Write(w);
				w.WriteEndArray();
				break;
			case Type.STRING: w.WriteStringValue(str); break;
			case Type.NUMBER: w.WriteNumberValue(_number); break;
			case Type.BOOL: w.WriteBooleanValue(b); break;
			default: w.WriteNullValue(); break;
		}
	}

	#endregion
}
