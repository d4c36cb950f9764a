// Stand-in for UnityEngine.UI.ScrollRect: moves its content inside the viewport by scroll or normalized position (kept in range, no inertia) and reports changes.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IScrollHandler
	{
		[System.Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		public RectTransform content, viewport;
		public bool horizontal = true, vertical = true;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		Vector2 lastPosition = new Vector2(float.NaN, float.NaN);

		RectTransform ViewRect => viewport != null ? viewport : (RectTransform)transform;

		// The content's rect in the viewport's space.
		Rect ContentBounds()
		{
			var corners = new Vector3[4];
			content.GetWorldCorners(corners);
			Vector2 a = ViewRect.InverseTransformPoint(corners[0]), b = ViewRect.InverseTransformPoint(corners[2]);
			return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
		}

		// 0 shows the content's left / bottom edge, 1 its right / top edge.
		float GetNormalized(int axis)
		{
			if (content == null) return 0f;
			Rect c = ContentBounds(), v = ViewRect.rect;
			float hidden = c.size[axis] - v.size[axis];
			if (hidden <= 0f) return v.min[axis] > c.min[axis] ? 1f : 0f;
			return (v.min[axis] - c.min[axis]) / hidden;
		}

		void SetNormalized(float value, int axis)
		{
			if (content == null) return;
			Rect c = ContentBounds(), v = ViewRect.rect;
			float hidden = c.size[axis] - v.size[axis];
			Vector2 pos = content.anchoredPosition;
			pos[axis] += v.min[axis] - value * hidden - c.min[axis];
			content.anchoredPosition = pos;
			Refresh();
		}

		public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
		public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		// The content only moves while scrolled or dragged (no inertia is simulated), so there is nothing to stop.
		public void StopMovement() { }

		// Moves the content to the position, kept within the scrollable range (where Unity's elastic movement settles).
		void MoveContent(Vector2 position)
		{
			if (!horizontal) position.x = content.anchoredPosition.x;
			if (!vertical) position.y = content.anchoredPosition.y;
			content.anchoredPosition = position;
			for (int axis = 0; axis < 2; axis++)
			{
				float n = GetNormalized(axis);
				if (n < 0f || n > 1f) SetNormalized(Mathf.Clamp01(n), axis);
			}
			Refresh();
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || content == null) return;
			Vector2 delta = data.scrollDelta;
			delta.y = -delta.y;
			if (vertical && !horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
			if (horizontal && !vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
			MoveContent(content.anchoredPosition + delta);
		}

		// Reports a moved position (also when the content or viewport changed size).
		void Refresh()
		{
			if (content == null) return;
			Vector2 n = normalizedPosition;
			if (n == lastPosition) return;
			lastPosition = n;
			onValueChanged.Invoke(n);
		}

		protected virtual void LateUpdate() => Refresh();
	}
}
