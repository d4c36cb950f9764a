// Stand-in for Unity's object cloning behind Object.Instantiate: a deep copy of a GameObject hierarchy whose
// component fields that point inside the copied hierarchy are remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly engine = typeof(Object).Assembly;

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? placement)
		{
			if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = CopyAsset(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyTree(source, map);
			foreach (KeyValuePair<object, object> pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, 0);
			clone.name = source.name + "(Clone)";
			Transform t = clone.transform;
			SceneManager.AddRoot(clone, SceneManager.activeHandle);
			if (parent is not null) t.SetParent(parent, false);
			if (placement is (Vector3 pos, Quaternion rot)) { t.position = pos; t.rotation = rot; }
			else if (worldSpace || (parent is null && source.transform.parentField is not null)) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
			if (clone.activeInHierarchy) Loop.ActivationChanged(clone, true);
			return (Object)map[original];
		}

		// Builds the copy without any messages; they are sent once the whole copy exists, as in Unity.
		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, src.transform is RectTransform)
			{
				tag = src.tag, layer = src.layer, hideFlags = src.hideFlags,
			};
			if (!src.activeSelf) go.SetActiveQuiet(false);
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyPlacement(src.transform);
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledQuiet(b.enabled);
				go.Attach(copy);
				map[c] = copy;
				Loop.Registered(copy);
			}
			foreach (Transform child in src.transform.children)
			{
				if (child.destroyed) continue;
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.parentField = go.transform;
				go.transform.children.Add(cc.transform);
			}
			return go;
		}

		static Object CopyAsset(Object original)
		{
			var copy = (Object)FormatterServices.GetUninitializedObject(original.GetType());
			copy.Renew();
			copy.hideFlags = original.hideFlags;
			// Every field of the copy is taken from the original, private and unsaved ones too.
			// Unity instead clones a ScriptableObject through its serializer, so the fields it
			// does not save start from their constructor values.
			CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0, true);
			if (copy is ScriptableObject so) ScriptableObject.Created(so);
			return copy;
		}

		// Engine stand-ins keep all their state in fields, so all of it is copied; game scripts copy what Unity serializes.
		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth, bool all = false)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) break;
				bool engineType = all || t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || (!engineType && !AssetSerializer.IsSaved(f))) continue;
					if (CopyValue(f.GetValue(from), map, depth, engineType, out object v)) f.SetValue(to, v);
				}
			}
		}

		static bool CopyValue(object v, Dictionary<object, object> map, int depth, bool all, out object result)
		{
			result = v;
			switch (v)
			{
				case null: return true;
				case Object o: result = map.TryGetValue(o, out object m) ? m : o; return true;
				case string: return true;
				case UnityEventBase e: result = Activator.CreateInstance(e.GetType()); return true;
				case Array a:
					Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) if (CopyValue(a.GetValue(i), map, depth + 1, all, out object x)) arr.SetValue(x, i);
					result = arr;
					return true;
				case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var l = (IList)Activator.CreateInstance(v.GetType());
					foreach (object item in list) l.Add(CopyValue(item, map, depth + 1, all, out object y) ? y : null);
					result = l;
					return true;
				case IDictionary dict when all && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>):
					var d = (IDictionary)Activator.CreateInstance(v.GetType());
					foreach (DictionaryEntry e in dict) d[e.Key] = CopyValue(e.Value, map, depth + 1, all, out object z) ? z : null;
					result = d;
					return true;
			}
			Type type = v.GetType();
			if (type.IsValueType) return true;
			if (type.IsSerializable && type.Assembly != typeof(object).Assembly && depth < 10 && type.GetConstructor(Type.EmptyTypes) != null)
			{
				object copy = Activator.CreateInstance(type);
				CopyFields(v, copy, map, depth + 1, all);
				result = copy;
				return true;
			}
			return all;
		}
	}
}
