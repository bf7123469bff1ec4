// Stand-in for the game engine (UnityEngine): Resources and PlayerPrefs. The prefabs are built from the
// game's list src/Resources/prefabs.txt (a path with the components of its root, then indented lines
// naming its children with theirs); a path not listed gives null, and art is a blank placeholder.
// PlayerPrefs are kept in a file in the folder PLAYERPREFS_DIR names (default ~/.boardbattle).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, List<string>> _list;
		static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			if (type != typeof(Object) && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
			{
				Object art = (Object)Activator.CreateInstance(type);
				art.name = path.Substring(path.LastIndexOf('/') + 1);
				return art;
			}
			GameObject prefab = Prefab(path);
			if (prefab == null || !typeof(Component).IsAssignableFrom(type)) return prefab;
			return prefab.GetComponent(type);
		}

		/// <summary>The prefab at a listed path, built once as an asset: its objects, then their components, then
		/// their fields, root first (a field finds the listed component it names anywhere in the prefab).</summary>
		static GameObject Prefab(string path)
		{
			GameObject prefab;
			if (_prefabs.TryGetValue(path, out prefab) && prefab != null) return prefab;
			List<string> lines;
			if (!List().TryGetValue(path, out lines)) return null;
			bool asset = Engine.BuildingAsset, suspended = Engine.Suspended;
			Engine.BuildingAsset = true;
			try
			{
				prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				List<KeyValuePair<GameObject, string[]>> parts = new List<KeyValuePair<GameObject, string[]>>();
				foreach (string line in lines)
				{
					int colon = line.IndexOf(':');
					string name = (colon < 0 ? line : line.Substring(0, colon)).Trim();
					string[] types = colon < 0 ? new string[0] : line.Substring(colon + 1).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
					parts.Add(new KeyValuePair<GameObject, string[]>(name == path ? prefab : Child(prefab.transform, name), types));
				}
				Engine.Suspended = true;
				foreach (KeyValuePair<GameObject, string[]> part in parts)
				{
					foreach (string typeName in part.Value)
					{
						Type t = ComponentType(typeName);
						if (t == null) Debug.LogWarning("Resources; Load; " + path + ": no component type " + typeName);
						else if (part.Key.GetComponent(t) == null) part.Key.AddComponent(t);
					}
				}
				Engine.Suspended = suspended;
				if (!suspended) foreach (Component c in parts.Select(p => p.Key).Distinct().SelectMany(g => g.components.ToList())) Serialization.Fill(c);
			}
			finally { Engine.BuildingAsset = asset; Engine.Suspended = suspended; }
			_prefabs[path] = prefab;
			return prefab;
		}

		static GameObject Child(Transform root, string path)
		{
			Transform t = root;
			foreach (string name in path.Split('/'))
			{
				Transform next = t.Find(name);
				if (next == null)
				{
					next = new GameObject(name).transform;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t.gameObject;
		}

		/// <summary>A component type by its name or full name, from the game or the engine.</summary>
		internal static Type ComponentType(string name)
		{
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
				.FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.Name == name || t.FullName == name));
		}

		/// <summary>The prefab list: each path with its lines (its own first, then its children's).</summary>
		static Dictionary<string, List<string>> List()
		{
			if (_list != null) return _list;
			_list = new Dictionary<string, List<string>>();
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "prefabs.txt");
			if (!File.Exists(file))
			{
				Debug.LogError("Resources; the prefab list " + file + " is missing");
				return _list;
			}
			List<string> current = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.TrimEnd();
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
				if (char.IsWhiteSpace(line[0]) && current != null) { current.Add(line.Trim()); continue; }
				int colon = line.IndexOf(':');
				string path = colon < 0 ? line : line.Substring(0, colon).Trim();
				current = new List<string> { line };
				_list[path] = current;
			}
			return _list;
		}
	}

	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store _store;
		static string _file;

		/// <summary>The values, read from the folder PLAYERPREFS_DIR names when first used after a start or Engine.Reset.</summary>
		static Store Data
		{
			get
			{
				if (_store != null) return _store;
				string dir = Environment.GetEnvironmentVariable("PLAYERPREFS_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".boardbattle");
				_file = Path.Combine(dir, "PlayerPrefs.json");
				_store = File.Exists(_file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_file)) : new Store();
				return _store;
			}
		}

		internal static void Forget() { _store = null; }

		public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; Save(); }
		public static void DeleteKey(string key) { Remove(key); Save(); }
		public static void DeleteAll() { _store = new Store(); Save(); }

		static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }

		/// <summary>Writes the values to the file (every change does so too, so they survive a restart).</summary>
		public static void Save()
		{
			Store data = Data;
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, JsonSerializer.Serialize(data));
		}
	}
}
