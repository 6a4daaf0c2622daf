// Stand-in for the Unity engine: objects, game objects, components and transforms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags { None, HideAndDontSave }

	public class Object
	{
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }
		public HideFlags hideFlags;
		internal bool destroyed;

		public static implicit operator bool(Object o) { return !IsNull(o); }
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object obj ? this == obj : o == null && destroyed; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name; }

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original); }
		public static void Destroy(Object obj) { Engine.Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		/// <summary>
		/// Does nothing in this stub, where Unity keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.SceneObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool isAsset;
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] types) : this(name, false)
		{
			foreach (Type t in types) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			Engine.Register(this);
			Transform t = new Transform();
			Attach(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset) return false;
				for (Transform t = transform; t != null; t = t.parentInternal)
					if (!t.gameObject.active || t.gameObject.isAsset) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value || destroyed) return;
			bool was = activeInHierarchy;
			active = value;
			bool now = activeInHierarchy;
			if (was && !now) Engine.OnHierarchyDeactivated(this);
			if (!was && now) Engine.OnHierarchyActivated(this);
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
				if (c is T t && !c.destroyed) return t;
			return null;
		}
		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.type) == null) AddComponent(req.type);
			Component c = (Component)Activator.CreateInstance(type);
			Attach(c);
			Placeholders.Fill(c);
			if (c is MonoBehaviour mb && activeInHierarchy) Engine.Wake(mb);
			return c;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb) Engine.RegisterBehaviour(mb);
		}

		public static GameObject Find(string name)
		{
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public void BroadcastMessage(string method) { transform.BroadcastMessage(method); }
	}

	public class Component : Object
	{
		internal GameObject go;
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
		public void BroadcastMessage(string method)
		{
			foreach (Component c in go.components.ToList())
				if (c is MonoBehaviour mb && go.activeInHierarchy) Engine.Send(mb, method);
			foreach (Transform child in transform.children.ToList())
				if (child.gameObject.activeInHierarchy) child.BroadcastMessage(method);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Transform : Component
	{
		internal Transform parentInternal;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentInternal; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				bool was = go.activeInHierarchy;
				if (parentInternal != null) parentInternal.children.Remove(this);
				parentInternal = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
				localScale = value == null ? s : Divide(s, value.lossyScale);
				bool now = go.activeInHierarchy;
				if (was && !now) Engine.OnHierarchyDeactivated(go);
				if (!was && now) Engine.OnHierarchyActivated(go);
			}
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}

		public Vector3 lossyScale
		{
			get { return parentInternal == null ? localScale : Vector3.Scale(parentInternal.lossyScale, localScale); }
		}

		public Quaternion rotation
		{
			get { return parentInternal == null ? localRotation : parentInternal.rotation * localRotation; }
			set { localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
		}

		public Vector3 position
		{
			get { return parentInternal == null ? localPosition : parentInternal.TransformPoint(localPosition); }
			set { localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value); }
		}

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale); }

		public void Translate(Vector3 v) { position = position + rotation * v; }
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// These are plain fields here, so setting anchors or sizes moves nothing, unlike Unity,
		/// whose RectTransform drives layout from them.
		/// </summary>
		public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
}
