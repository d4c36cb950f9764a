// Stand-in for UnityEngine.Object: base of every engine object; a destroyed object compares equal to null, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each object takes the next lower instance ID from one shared counter, which is also its hash
	/// code. Destroy passes the object to Loop.ScheduleDestroy, while DestroyImmediate passes it
	/// straight to Loop.DestroyNow. Cloning is done by Cloner and the Find methods by Loop, so
	/// those classes decide copying and search order.
	/// </summary>
	[Flags]
	public enum HideFlags { HideAndDontSave = 61 }

	public class Object
	{
		static int lastID;
		int instanceID = --lastID;
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get => this is Component c ? c.gameObject?.name : objectName;
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}

		public HideFlags hideFlags { get; set; }

		// A clone made without running constructors gets its own identity.
		internal void Renew() { instanceID = --lastID; destroyed = false; }

		public int GetInstanceID() => instanceID;

		public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

		public override int GetHashCode() => instanceID;

		static bool IsNull(Object o) => o is null || o.destroyed;

		public static bool operator ==(Object x, Object y)
		{
			if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object o) => !IsNull(o);

		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, (position, rotation));
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, (position, rotation));

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Loop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj)) Loop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go);
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object
		{
			foreach (Object o in Loop.AllObjects(typeof(T), includeInactive)) return (T)o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			var list = new List<T>();
			foreach (Object o in Loop.AllObjects(typeof(T), includeInactive)) list.Add((T)o);
			return list.ToArray();
		}
	}
}
