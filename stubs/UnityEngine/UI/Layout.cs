// Stand-in for UnityEngine.UI's layout parts: layout groups hold their settings; ContentSizeFitter sizes a rect to its text's preferred size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get => m_Padding; set => m_Padding = value; }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandHeight { get; set; } = true;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
		public int constraintCount { get; set; } = 2;
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }

		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }

		void FitAxis(RectTransform.Axis axis)
		{
			FitMode fit = axis == RectTransform.Axis.Horizontal ? horizontalFit : verticalFit;
			if (fit == FitMode.Unconstrained) return;
			var rect = (RectTransform)transform;
			rect.SetSizeWithCurrentAnchors(axis, fit == FitMode.MinSize ? 0f : LayoutUtility.GetPreferredSize(rect, (int)axis));
		}

		public virtual void SetLayoutHorizontal() => FitAxis(RectTransform.Axis.Horizontal);
		public virtual void SetLayoutVertical() => FitAxis(RectTransform.Axis.Vertical);

		internal void Fit() { SetLayoutHorizontal(); SetLayoutVertical(); }

		// Unity fits at the canvas update after the frame's scripts; here at the end of each frame.
		protected virtual void LateUpdate() => Fit();
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			ContentSizeFitter[] fitters = layoutRoot.GetComponentsInChildren<ContentSizeFitter>();
			for (int i = fitters.Length - 1; i >= 0; i--) fitters[i].Fit();
		}
	}

	public static class LayoutUtility
	{
		// The preferred size of a rect is its text's (0 when it holds none).
		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			var text = rect.GetComponent<Text>();
			if (text == null || !text.isActiveAndEnabled) return 0f;
			return axis == 0 ? text.preferredWidth : text.preferredHeight;
		}

		public static float GetPreferredHeight(RectTransform rect) => GetPreferredSize(rect, 1);
	}
}
