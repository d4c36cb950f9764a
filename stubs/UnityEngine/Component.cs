// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: parts of a GameObject; MonoBehaviours get Unity's messages and coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectField;
		// Lifecycle state kept by the frame loop.
		internal bool awoken, started, enableSent;

		public GameObject gameObject => gameObjectField;
		public Transform transform => gameObjectField?.transformField;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		/// <summary>
		/// Any string is compared as it is; Unity logs an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string tag) => gameObject.tag == tag;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

		// An enabled-able component that is enabled (Behaviours answer their flag; others are always on).
		internal virtual bool IsEnabled => true;
	}

	public class Behaviour : Component
	{
		bool enabledField = true;

		public bool enabled
		{
			get => enabledField;
			set
			{
				if (enabledField == value) return;
				enabledField = value;
				if (!destroyed && gameObject != null && gameObject.activeInHierarchy && awoken) Loop.EnabledChanged(this);
			}
		}

		internal void SetEnabledQuiet(bool value) => enabledField = value;

		public bool isActiveAndEnabled => enabledField && !destroyed && gameObject != null && gameObject.activeInHierarchy;
		internal override bool IsEnabled => enabledField;
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			return Loop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(IEnumerator routine) => Loop.StopCoroutines(this, c => c.root == routine);
		public void StopCoroutine(Coroutine routine) => Loop.StopCoroutines(this, c => c == routine);
		public void StopAllCoroutines() => Loop.StopCoroutines(this, c => true);
	}
}
