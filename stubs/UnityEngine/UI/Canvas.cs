// Stand-in for UnityEngine.Canvas, CanvasGroup, RectOffset, RectTransformUtility and UnityEngine.UI.CanvasScaler / GraphicRaycaster: canvases hold their settings, raycasts hit-test rects.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;

		// The camera that maps this canvas to the screen (null for an overlay canvas).
		internal Camera ScreenCamera => renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera;

		// Unity rebuilds layout and meshes here; text is laid out on demand, so what is left is fitting content sizes.
		public static void ForceUpdateCanvases()
		{
			foreach (ContentSizeFitter f in Object.FindObjectsOfType<ContentSizeFitter>()) f.Fit();
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;

		// Whether the groups above a component let it take input (interactable) or be hit (blocksRaycasts).
		internal static bool Allows(Component c, bool forRaycast)
		{
			foreach (CanvasGroup g in c.GetComponentsInParent<CanvasGroup>())
				if (g.enabled && !(forRaycast ? g.blocksRaycasts : g.interactable)) return false;
			return true;
		}
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
	}

	public static class RectTransformUtility
	{
		// A screen point on the plane of the rect: for an overlay canvas (no camera) screen and world coincide.
		static Vector3 ScreenToWorldOnPlane(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (cam == null) return new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
			return cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(ScreenToWorldOnPlane(rect, screenPoint, cam));
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p);
			return rect.rect.Contains(p);
		}
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800, 600);
		public float scaleFactor = 1f;
		public float dynamicPixelsPerUnit = 1f;

		// Sets the canvas scale each frame (Unity's default mode, a constant pixel size).
		protected virtual void Update()
		{
			var canvas = GetComponent<Canvas>();
			if (canvas == null) return;
			canvas.scaleFactor = scaleFactor;
		}
	}

	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public override Camera eventCamera => GetComponent<Canvas>()?.ScreenCamera;

		// Hits every raycast-target graphic of this canvas under the pointer, topmost (last drawn) first.
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Camera cam = eventCamera;
			Graphic[] graphics = GetComponentsInChildren<Graphic>();
			for (int i = graphics.Length - 1; i >= 0; i--)
			{
				Graphic g = graphics[i];
				if (!g.raycastTarget || !g.isActiveAndEnabled || !CanvasGroup.Allows(g, true)) continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
				resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this });
			}
		}
	}
}
