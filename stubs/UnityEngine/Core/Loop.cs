// Stand-in for Unity's native player loop: messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke and end-of-frame Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Loop
	{
		internal sealed class Messages
		{
			public MethodInfo awake, onEnable, start, update, lateUpdate, onDisable, onDestroy, onApplicationQuit;
			public bool any;
		}

		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time, repeat;
		}

		static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
		static readonly List<Component> live = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
		internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
		internal static bool inFrame;

		internal static MethodInfo FindMethod(Type t, string name)
		{
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) return m;
			}
			return null;
		}

		static MethodInfo Message(Type t, string name)
		{
			MethodInfo m = FindMethod(t, name);
			return m != null && m.GetParameters().Length == 0 ? m : null;
		}

		internal static Messages For(Type t)
		{
			if (messageCache.TryGetValue(t, out Messages m)) return m;
			m = new Messages
			{
				awake = Message(t, "Awake"), onEnable = Message(t, "OnEnable"), start = Message(t, "Start"), update = Message(t, "Update"),
				lateUpdate = Message(t, "LateUpdate"), onDisable = Message(t, "OnDisable"), onDestroy = Message(t, "OnDestroy"),
				onApplicationQuit = Message(t, "OnApplicationQuit"),
			};
			m.any = typeof(MonoBehaviour).IsAssignableFrom(t) || m.awake != null || m.onEnable != null || m.start != null || m.update != null
				|| m.lateUpdate != null || m.onDisable != null || m.onDestroy != null;
			messageCache[t] = m;
			return m;
		}

		// Runs a message; an exception is logged and the loop goes on, as in Unity.
		static object Call(Component c, MethodInfo m, object[] args = null)
		{
			if (m == null || c.destroyed) return null;
			try { return m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		internal static bool CallByName(Component c, string name, object arg)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return false;
			Call(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
			return true;
		}

		internal static void Registered(Component c)
		{
			if (For(c.GetType()).any) live.Add(c);
		}

		internal static void Added(Component c)
		{
			Registered(c);
			if (c.gameObject.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			Messages m = For(c.GetType());
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, m.awake);
			}
			if (!c.destroyed && c.IsEnabled && !c.enableSent && c.gameObject.activeInHierarchy)
			{
				c.enableSent = true;
				Call(c, m.onEnable);
			}
		}

		static void Sleep(Component c)
		{
			if (c.enableSent)
			{
				c.enableSent = false;
				Call(c, For(c.GetType()).onDisable);
			}
			if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.enabled) Wake(b);
			else if (b.enableSent) { b.enableSent = false; Call(b, For(b.GetType()).onDisable); }
		}

		internal static void ActivationChanged(GameObject go, bool active) => Visit(go, go, active);

		static void Visit(GameObject root, GameObject go, bool active)
		{
			if (go.destroyed || (go != root && !go.activeSelf)) return;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed) continue;
				if (active) { if (go.activeInHierarchy) Wake(c); }
				else Sleep(c);
			}
			foreach (Transform child in go.transform.children.ToArray()) Visit(root, child.gameObject, active);
		}

		internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
		{
			foreach (Transform root in SceneManager.AllRoots())
				foreach (GameObject go in Walk(root, includeInactive)) yield return go;
		}

		static IEnumerable<GameObject> Walk(Transform t, bool includeInactive)
		{
			if (t.destroyed || (!includeInactive && !t.gameObject.activeInHierarchy)) yield break;
			yield return t.gameObject;
			for (int i = 0; i < t.children.Count; i++)
				foreach (GameObject go in Walk(t.children[i], includeInactive)) yield return go;
		}

		internal static IEnumerable<Object> AllObjects(Type type, bool includeInactive)
		{
			var found = new List<Object>();
			foreach (GameObject go in AllGameObjects(includeInactive))
			{
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (ScriptableObject so in scriptableObjects) if (!so.destroyed && type.IsInstanceOfType(so)) found.Add(so);
			return found;
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroy.Add((obj, delay <= 0 ? float.NegativeInfinity : Time.time + delay));

		static void ProcessDestroys()
		{
			for (int i = 0; i < pendingDestroy.Count; i++)
			{
				(Object obj, float time) = pendingDestroy[i];
				if (time > Time.time) continue;
				pendingDestroy.RemoveAt(i--);
				if (!obj.destroyed) DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			switch (obj)
			{
				case GameObject go:
					var all = new List<GameObject>();
					Collect(go, all);
					foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) Sleep(c);
					foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) TearDown(c);
					foreach (GameObject g in all) g.destroyed = true;
					Transform t = go.transform;
					if (t.parentField is null) SceneManager.RemoveRoot(go);
					else t.parentField.children.Remove(t);
					break;
				case Transform:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component comp:
					Sleep(comp);
					TearDown(comp);
					comp.gameObject.components.Remove(comp);
					break;
				default:
					// An object that is neither a GameObject nor a Component, such as a
					// ScriptableObject, is only marked destroyed here and gets no OnDisable or
					// OnDestroy. Unity sends both messages to a ScriptableObject it destroys.
					obj.destroyed = true;
					break;
			}
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform c in go.transform.children) Collect(c.gameObject, into);
		}

		static void TearDown(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvokes(mb, null); }
			if (c.awoken) Call(c, For(c.GetType()).onDestroy);
			c.destroyed = true;
		}

		// ---- Coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.owner == (object)owner && !c.done && match(c)) Finish(c);
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			c.stack.Clear();
			foreach (Coroutine w in coroutines.ToArray()) if (w.waitingOn == c && !w.done) Resume(w);
		}

		static void Resume(Coroutine c)
		{
			c.waitingOn = null;
			c.endOfFrame = false;
			c.resumeAt = float.NegativeInfinity;
			while (!c.done)
			{
				if (c.owner.destroyed) { Finish(c); return; }
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				c.yieldFrame = Time.frameCount;
				switch (y)
				{
					case Coroutine other:
						if (other.done) continue;
						c.waitingOn = other;
						return;
					case WaitForSeconds w:
						c.resumeAt = Time.time + w.seconds;
						return;
					case WaitForEndOfFrame:
						c.endOfFrame = true;
						return;
					case AsyncOperation op:
						c.waitingOn = op;
						return;
					case IEnumerator nested:
						c.stack.Push(nested);
						continue;
					default:
						return;
				}
			}
		}

		static bool Ready(Coroutine c) => c.waitingOn switch
		{
			Coroutine o => o.done,
			AsyncOperation op => op.isDone,
			_ => Time.frameCount > c.yieldFrame && Time.time >= c.resumeAt,
		};

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.endOfFrame == endOfFrame && (endOfFrame || Ready(c))) Resume(c);
			coroutines.RemoveAll(c => c.done);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
			invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });

		internal static void CancelInvokes(MonoBehaviour owner, string method) =>
			invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

		internal static bool IsInvoking(MonoBehaviour owner, string method) =>
			invokes.Exists(i => i.owner == (object)owner && (method == null || i.method == method));

		static void RunInvokes()
		{
			foreach (Invocation inv in invokes.ToArray())
			{
				if (inv.time > Time.time || !invokes.Contains(inv)) continue;
				if (inv.repeat > 0) inv.time += inv.repeat; else invokes.Remove(inv);
				if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
				if (!CallByName(inv.owner, inv.method, null)) Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
			}
		}

		// ---- One frame ----

		static bool Runs(Component c) => !c.destroyed && c.started && c.IsEnabled && c.gameObject.activeInHierarchy;

		/// <summary>
		/// A frame here sends Start, Update and LateUpdate and runs invokes, coroutines and queued
		/// destroys, but it has no FixedUpdate step, which Unity's player loop can run before
		/// Update.
		/// </summary>
		internal static void Frame()
		{
			inFrame = true;
			try
			{
				for (int i = 0; i < live.Count; i++)
				{
					Component c = live[i];
					if (c.started || c.destroyed || !c.awoken || !c.IsEnabled || !c.gameObject.activeInHierarchy) continue;
					c.started = true;
					if (Call(c, For(c.GetType()).start) is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
						StartCoroutine(mb, e);
				}
				int n = live.Count;
				for (int i = 0; i < n; i++) { Component c = live[i]; if (Runs(c)) Call(c, For(c.GetType()).update); }
				RunInvokes();
				RunCoroutines(false);
				n = live.Count;
				for (int i = 0; i < n; i++) { Component c = live[i]; if (Runs(c)) Call(c, For(c.GetType()).lateUpdate); }
				RunCoroutines(true);
				ProcessDestroys();
				live.RemoveAll(c => c.destroyed);
				scriptableObjects.RemoveAll(s => s.destroyed);
			}
			finally { inFrame = false; }
			SceneManager.ProcessPending();
		}

		internal static void ApplicationQuit()
		{
			foreach (Component c in live.ToArray()) if (!c.destroyed) Call(c, For(c.GetType()).onApplicationQuit);
		}
	}
}
