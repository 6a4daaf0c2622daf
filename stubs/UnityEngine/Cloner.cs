// Stand-in for the Unity engine: Instantiate (a deep copy of an object's hierarchy) and the blank
// placeholders that stand in for the scene's and prefabs' art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Fields
	{
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, const or [NonSerialized].</summary>
		public static FieldInfo[] Serialized(Type type)
		{
			if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly
						&& !typeof(Delegate).IsAssignableFrom(f.FieldType) && Serializable(f.FieldType))
						list.Add(f);
			return cache[type] = list.ToArray();
		}

		public static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || t.IsSerializable;
			return t.IsSerializable && !typeof(IDictionary).IsAssignableFrom(t);
		}

		/// <summary>Every instance field of an engine component, for the copy of built-in components.</summary>
		public static FieldInfo[] Engine(Type type)
		{
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != typeof(Component) && t != null; t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => !f.IsInitOnly && !(t == typeof(Transform) && f.Name == "parentInternal")));
			return list.ToArray();
		}
	}

	static class Cloner
	{
		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) return CloneTree(go);
			if (original is Component c)
			{
				GameObject clone = CloneTree(c.gameObject);
				int index = c.gameObject.components.FindIndex(x => ReferenceEquals(x, c));
				return clone.components[index];
			}
			Object copy = (Object)Activator.CreateInstance(original.GetType());
			foreach (FieldInfo f in Fields.Engine(original.GetType())) f.SetValue(copy, f.GetValue(original));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneTree(GameObject source)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = Copy(source, null, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
			if (root.activeInHierarchy) Engine.OnHierarchyActivated(root);
			return root;
		}

		static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name, false) { layer = source.layer, active = source.active };
			map[source] = go;
			map[source.transform] = go.transform;
			if (parent != null)
			{
				go.transform.parentInternal = parent;
				parent.children.Add(go.transform);
			}
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType());
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
				Copy(child.gameObject, go.transform, map);
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
			FieldInfo[] fields = engineType ? Fields.Engine(src.GetType()) : Fields.Serialized(src.GetType());
			foreach (FieldInfo f in fields)
				f.SetValue(dst, engineType && !(src is Transform) ? MapShallow(f.GetValue(src), map) : Map(f.GetValue(src), f.FieldType, map));
			if (src is MonoBehaviour sm) ((MonoBehaviour)dst).enabled = sm.enabled;
		}

		static object MapShallow(object value, Dictionary<Object, Object> map)
		{
			return value is Object o && map.TryGetValue(o, out Object m) ? m : value;
		}

		static object Map(object value, Type type, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Map(array.GetValue(i), t.GetElementType(), map), i);
				return copy;
			}
			if (value is IList list && t.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list) copy.Add(Map(item, t.GetGenericArguments()[0], map));
				return copy;
			}
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return value;
			object clone = t.IsValueType ? value : t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in Fields.Serialized(t)) f.SetValue(clone, Map(f.GetValue(value), f.FieldType, map));
			return clone;
		}
	}

	/// <summary>
	/// Missing art is a blank placeholder: when a component is added, each empty serialized field of
	/// an engine object type gets one named after the field. A field whose name starts with p_ or
	/// contains "prefab" gets an inert prefab asset; any other field a child object holding that
	/// component. Lists and arrays start empty. Project behaviours in placeholders are filled the
	/// same way, with a guard against cycles.
	/// </summary>
	static class Placeholders
	{
		static readonly HashSet<Type> filling = new HashSet<Type>();

		public static void Fill(Component c)
		{
			Type type = c.GetType();
			if (type.Assembly == typeof(Object).Assembly || !filling.Add(type)) return;
			try
			{
				foreach (FieldInfo f in Fields.Serialized(type))
				{
					if (f.IsDefined(typeof(HideInInspector), false) || f.GetValue(c) != null) continue;
					Type ft = f.FieldType;
					if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
						f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0]))
						f.SetValue(c, Activator.CreateInstance(ft));
					else if (typeof(Object).IsAssignableFrom(ft))
						f.SetValue(c, Make(ft, f.Name, c.gameObject));
				}
			}
			finally { filling.Remove(type); }
		}

		static Object Make(Type type, string name, GameObject owner)
		{
			if (type == typeof(Object)) return null;
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				Object asset = (Object)Activator.CreateInstance(type);
				asset.name = name;
				return asset;
			}
			if (typeof(MonoBehaviour).IsAssignableFrom(type) && filling.Contains(type)) return null;
			string lower = name.ToLowerInvariant();
			bool prefab = name.StartsWith("p_") || lower.Contains("prefab");
			GameObject go = new GameObject(name, prefab);
			if (!prefab)
			{
				go.transform.parentInternal = owner.transform;
				owner.transform.children.Add(go.transform);
			}
			if (type == typeof(GameObject)) return go;
			if (type == typeof(Transform)) return go.transform;
			return go.AddComponent(type);
		}
	}
}
