// Stand-in for the game engine (UnityEngine): what the engine's serializer does for a script that a scene
// or prefab holds. Serialized fields get their values (references the scene would have filled: a child
// named after the field, else the scene's (or prefab's) object of that type, else a new child; empty strings and lists;
// arrays held by a child named after the field, else empty), and Instantiate copies a hierarchy with
// references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialization
	{
		const int MaxDepth = 3;
		static int _depth;

		/// <summary>Public and [SerializeField] instance fields, as the engine's serializer sees them.</summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
				}
			}
		}

		/// <summary>Fills the null serialized fields of a new component as its scene or prefab would have.</summary>
		internal static void Fill(Component c)
		{
			if (c is Transform) return;
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				object value = f.GetValue(c);
				if (value != null && !(value is Object && (Object)value == null)) continue;
				object filled = ValueFor(c, f);
				if (filled != null) f.SetValue(c, filled);
			}
		}

		static object ValueFor(Component owner, FieldInfo f)
		{
			Type type = f.FieldType;
			if (type == typeof(string)) return "";
			if (type.IsArray) return ArrayFor(owner, f.Name, type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (!typeof(Object).IsAssignableFrom(type))
			{
				bool plain = type.IsClass && !type.IsAbstract && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null;
				return plain && _depth < MaxDepth ? Activator.CreateInstance(type) : null;
			}
			Transform named = owner.transform.Find(f.Name);
			if (named != null && (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type)))
			{
				if (type == typeof(GameObject)) return named.gameObject;
				if (typeof(Transform).IsAssignableFrom(type) || type.IsAbstract) return named.GetComponent(type);
				return named.GetComponent(type) ?? named.gameObject.AddComponent(type);
			}
			if (type == typeof(GameObject)) return _depth < MaxDepth ? NewChild(owner, f.Name).gameObject : null;
			if (!typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
				Object art = (Object)Activator.CreateInstance(type);
				art.name = f.Name;
				return art;
			}
			if (!typeof(Transform).IsAssignableFrom(type))
			{
				for (Transform t = owner.transform; t != null; t = t.parent)
				{
					Component found = t.gameObject.GetComponent(type);
					if (found != null && found != owner) return found;
				}
				if (type.Assembly != typeof(Object).Assembly)
				{
					IEnumerable<GameObject> holders = owner.gameObject.isAsset ? owner.transform.root.gameObject.Descendants(true) : Engine.SceneObjects();
					Component held = holders.Select(g => g.GetComponent(type)).FirstOrDefault(k => k != null && k != owner);
					if (held != null) return held;
				}
			}
			if (type.IsAbstract || _depth >= MaxDepth) return null;
			_depth++;
			try
			{
				Transform child = NewChild(owner, f.Name);
				return typeof(Transform).IsAssignableFrom(type) ? child : child.gameObject.AddComponent(type);
			}
			finally { _depth--; }
		}

		/// <summary>An array of engine objects is held by a child named after the field: one element a child of it
		/// (the child, its component, or art named after it). Without that child the array stays empty.</summary>
		static Array ArrayFor(Component owner, string name, Type element)
		{
			Transform holder = owner.transform.Find(name);
			if (holder == null || !typeof(Object).IsAssignableFrom(element)) return Array.CreateInstance(element, 0);
			Array items = Array.CreateInstance(element, holder.childCount);
			for (int i = 0; i < holder.childCount; i++)
			{
				Transform child = holder.GetChild(i);
				if (element == typeof(GameObject)) items.SetValue(child.gameObject, i);
				else if (typeof(Component).IsAssignableFrom(element)) items.SetValue(child.GetComponent(element) ?? (element.IsAbstract ? null : child.gameObject.AddComponent(element)), i);
				else if (!element.IsAbstract && element.GetConstructor(Type.EmptyTypes) != null)
				{
					Object art = (Object)Activator.CreateInstance(element);
					art.name = child.name;
					items.SetValue(art, i);
				}
			}
			return items;
		}

		static Transform NewChild(Component owner, string name)
		{
			bool asset = Engine.BuildingAsset;
			Engine.BuildingAsset = owner.gameObject.isAsset;
			GameObject go = new GameObject(name);
			Engine.BuildingAsset = asset;
			go.transform.SetParent(owner.transform, false);
			return go.transform;
		}

		#region Instantiate

		/// <summary>A copy of a hierarchy: its objects, components and serialized values, references inside it remapped.</summary>
		internal static GameObject CloneHierarchy(GameObject source, Transform parent, out Dictionary<Object, Object> map)
		{
			map = new Dictionary<Object, Object>();
			bool suspended = Engine.Suspended, asset = Engine.BuildingAsset;
			Engine.Suspended = true;
			Engine.BuildingAsset = false;
			GameObject copy;
			try
			{
				copy = CopyObjects(source, map);
				copy.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map.ToList())
				{
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			finally
			{
				Engine.Suspended = suspended;
				Engine.BuildingAsset = asset;
			}
			if (parent != null) copy.transform.SetParent(parent, false);
			if (copy.activeInHierarchy) Engine.ActivationChanged(copy, true);
			return copy;
		}

		static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.SetActive(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			RectTransform from = (RectTransform)source.transform, to = (RectTransform)go.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			to.sizeDelta = from.sizeDelta;
			to.anchorMin = from.anchorMin;
			to.anchorMax = from.anchorMax;
			to.pivot = from.pivot;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component existing = go.components.FirstOrDefault(k => k.GetType() == c.GetType() && !(k is Transform) && !map.ContainsValue(k));
				map[c] = existing ?? go.AddComponent(c.GetType());
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CopyObjects(child.gameObject, map);
				childCopy.transform.SetParent(go.transform, false);
			}
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
			IEnumerable<FieldInfo> fields = SerializedFields(from.GetType());
			if (engineType)
			{
				fields = AllFields(from.GetType()).Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType)
					&& !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType));
			}
			foreach (FieldInfo f in fields)
			{
				// UnityEvent fields keep the copy's own new event, so listeners set on the source
				// are not carried over, unlike Unity, whose Instantiate copies an event's
				// persistent listeners.
				if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
				f.SetValue(to, CopyValue(f.GetValue(from), map));
			}
		}

		static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsInitOnly) yield return f;
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			if (v is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)v, out mapped) ? mapped : v;
			}
			Type type = v.GetType();
			if (type.IsValueType || v is string) return v;
			if (type.IsArray)
			{
				Array source = (Array)v;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (type.IsSerializable && !(v is Delegate))
			{
				// A nested serializable object is copied shallowly, so its inner lists, arrays and
				// engine references stay shared with the source and are not remapped, unlike
				// Unity, which copies such an object field by field with references inside the
				// hierarchy remapped.
				return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
			}
			// A public field whose class is not serializable still reaches here, and the copy
			// shares the source's object, while Unity does not serialize such a field and leaves
			// the copy its own initial value.
			return v;
		}

		#endregion
	}
}
