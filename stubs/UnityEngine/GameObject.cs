// Stand-in for UnityEngine.GameObject: a named, tagged, (in)active node holding a Transform and components.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformField;
		internal int sceneHandle;
		bool active = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Array.Empty<Type>()) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
			transformField = rect ? new RectTransform() : new Transform();
			Attach(transformField);
			SceneManager.AddRoot(this, SceneManager.activeHandle);
			foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		// Builds an object outside any scene, for Instantiate.
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			transformField = rect ? new RectTransform() : new Transform();
			Attach(transformField);
		}

		internal void Attach(Component c)
		{
			c.gameObjectField = this;
			components.Add(c);
		}

		public Transform transform => transformField;
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transformField.parent is null || transformField.parent.gameObject.activeInHierarchy);
		public Scene scene => new Scene(transformField.root.gameObject.sceneHandle);

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Loop.ActivationChanged(this, !was);
		}

		internal void SetActiveQuiet(bool value) => active = value;

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transformField;
			if (type == typeof(RectTransform))
			{
				if (transformField is RectTransform r) return r;
				return transformField.ConvertToRect();
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			var c = (Component)Activator.CreateInstance(type, true);
			AssetSerializer.FillDefaults(c);
			Attach(c);
			Loop.Added(c);
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

		public T[] GetComponents<T>() { var l = new List<T>(); CollectOwn(typeof(T), l); return l.ToArray(); }

		void CollectOwn<T>(Type type, List<T> into)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component own = GetComponent(type);
			if (own != null) return own;
			foreach (Transform child in transformField.children)
			{
				Component c = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

		public Component GetComponentInParent(Type type, bool includeInactive = false)
		{
			for (Transform t = transformField; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) { Component c = t.gameObject.GetComponent(type); if (c != null) return c; }
			return null;
		}
		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectInChildren(typeof(T), includeInactive, l); return l.ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { var l = new List<Component>(); CollectInChildren(type, includeInactive, l); return l.ToArray(); }

		internal void CollectInChildren<T>(Type type, bool includeInactive, List<T> into)
		{
			if (!includeInactive && !activeInHierarchy) return;
			CollectOwn(type, into);
			foreach (Transform child in transformField.children) child.gameObject.CollectInChildren(type, includeInactive, into);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			for (Transform t = transformField; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.CollectOwn(typeof(T), l);
			return l.ToArray();
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/', 2);
			foreach (GameObject go in Loop.AllGameObjects(false))
			{
				if (go.name != parts[0] || (name.StartsWith("/") && go.transform.parent != null)) continue;
				if (parts.Length == 1) return go;
				Transform t = go.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var l = new List<GameObject>();
			// Any tag string is accepted here, and one that no object carries gives an empty
			// array, whereas Unity throws a UnityException when the tag is not defined in the tag
			// manager.
			foreach (GameObject go in Loop.AllGameObjects(false)) if (go.tag == tag) l.Add(go);
			return l.ToArray();
		}
	}
}
