// Stand-in for UnityEngine.Transform and RectTransform: the object hierarchy, local and world placement, UI rectangles.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		internal Transform parentField;
		internal Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal Transform() { }

		public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parentField is null ? localPosition : parentField.TransformPoint(localPosition);
			set => localPosition = parentField is null ? value : parentField.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentField is null ? localRot : parentField.rotation * localRot;
			set => localRot = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		/// <summary>
		/// Multiplies the local scales along the chain and ignores rotation; Unity derives
		/// lossyScale from the full world matrix, so the results differ under a rotated parent with
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale => parentField is null ? localScl : Vector3.Scale(parentField.lossyScale, localScl);
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = localPosition + localRot * Vector3.Scale(localScl, p);
			return parentField is null ? q : parentField.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Inverse(localRot) * ((parentField is null ? p : parentField.InverseTransformPoint(p)) - localPosition);
			return new Vector3(Div(q.x, localScl.x), Div(q.y, localScl.y), Div(q.z, localScl.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.Self ? rotation * translation : translation;
		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRot = localRot * q; else rotation = q * rotation;
		}

		public Transform parent { get => parentField; set => SetParent(value, true); }
		public Transform root { get { Transform t = this; while (t.parentField is not null) t = t.parentField; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is not null && p.destroyed) p = null;
			if (ReferenceEquals(p, parentField)) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position, scl = lossyScale; Quaternion rot = rotation;
			int scene = root.gameObject.sceneHandle;
			if (parentField is null) SceneManager.RemoveRoot(gameObject);
			else parentField.children.Remove(this);
			parentField = p;
			if (p is null) SceneManager.AddRoot(gameObject, scene);
			else p.children.Add(this);
			if (worldPositionStays)
			{
				rotation = rot;
				Vector3 ps = p is null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(Div(scl.x, ps.x), Div(scl.y, ps.y), Div(scl.z, ps.z));
				position = pos;
			}
			if (wasActive != gameObject.activeInHierarchy) Loop.ActivationChanged(gameObject, !wasActive);
		}

		List<Transform> Siblings => parentField?.children ?? SceneManager.RootList(gameObject);
		public int GetSiblingIndex() => Siblings.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = Siblings;
			s.Remove(this);
			s.Insert(Math.Clamp(index, 0, s.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part == "") continue;
				Transform next = null;
				if (part == "..") next = t.parentField;
				else foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next is null) return null;
				t = next;
			}
			return t;
		}


		// Called when AddComponent<RectTransform> replaces a plain Transform, as Unity does.
		internal RectTransform ConvertToRect()
		{
			var r = new RectTransform();
			GameObject go = gameObject;
			r.gameObjectField = go;
			go.components[go.components.IndexOf(this)] = r;
			go.transformField = r;
			r.CopyPlacement(this);
			r.parentField = parentField;
			if (parentField is not null) parentField.children[parentField.children.IndexOf(this)] = r;
			else { List<Transform> roots = SceneManager.RootList(go); roots[roots.IndexOf(this)] = r; }
			foreach (Transform c in children) { c.parentField = r; r.children.Add(c); }
			children.Clear();
			destroyed = true;
			return r;
		}

		internal virtual void CopyPlacement(Transform src)
		{
			localPosition = src.localPosition;
			localRot = src.localRot;
			localScl = src.localScl;
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		Vector2 anchorMinField = new Vector2(0.5f, 0.5f), anchorMaxField = new Vector2(0.5f, 0.5f), pivotField = new Vector2(0.5f, 0.5f);
		Vector2 anchoredPos, sizeDeltaField = new Vector2(100, 100);

		internal RectTransform() { }

		public Vector2 anchorMin { get => anchorMinField; set => anchorMinField = value; }
		public Vector2 anchorMax { get => anchorMaxField; set => anchorMaxField = value; }
		public Vector2 pivot { get => pivotField; set => pivotField = value; }
		public Vector2 sizeDelta { get => sizeDeltaField; set => sizeDeltaField = value; }
		public Vector2 anchoredPosition { get => anchoredPos; set => anchoredPos = value; }
		public Vector3 anchoredPosition3D
		{
			get => new Vector3(anchoredPos.x, anchoredPos.y, localPos.z);
			set { anchoredPos = value; localPos.z = value.z; }
		}

		Rect ParentRect => parentField is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentRect.size, anchorMaxField - anchorMinField) + sizeDeltaField;
				return new Rect(-Vector2.Scale(pivotField, size), size);
			}
		}

		// The point of the parent rect that anchoredPosition is measured from.
		Vector2 AnchorReference
		{
			get
			{
				Rect p = ParentRect;
				return p.min + Vector2.Scale(p.size, anchorMinField + Vector2.Scale(anchorMaxField - anchorMinField, pivotField));
			}
		}

		public override Vector3 localPosition
		{
			get { Vector2 v = AnchorReference + anchoredPos; return new Vector3(v.x, v.y, localPos.z); }
			set { anchoredPos = (Vector2)value - AnchorReference; localPos.z = value.z; }
		}

		public Vector2 offsetMin
		{
			get => anchoredPos - Vector2.Scale(sizeDeltaField, pivotField);
			set
			{
				Vector2 d = value - offsetMin;
				sizeDeltaField -= d;
				anchoredPos += Vector2.Scale(d, Vector2.one - pivotField);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPos + Vector2.Scale(sizeDeltaField, Vector2.one - pivotField);
			set
			{
				Vector2 d = value - offsetMax;
				sizeDeltaField += d;
				anchoredPos += Vector2.Scale(d, pivotField);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			sizeDeltaField[i] = size - ParentRect.size[i] * (anchorMaxField[i] - anchorMinField[i]);
		}

		public void GetLocalCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin);
			corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax);
			corners[3] = new Vector3(r.xMax, r.yMin);
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}

		internal override void CopyPlacement(Transform src)
		{
			base.CopyPlacement(src);
			if (src is RectTransform r)
			{
				anchorMinField = r.anchorMinField; anchorMaxField = r.anchorMaxField; pivotField = r.pivotField;
				anchoredPos = r.anchoredPos; sizeDeltaField = r.sizeDeltaField;
			}
		}
	}
}
