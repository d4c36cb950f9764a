/*
 * The window builds its own material and a point-filtered render texture sized from the base view
 * size times the dance scale, and it starts centred on the dance area. SetFrame updates the shared
 * frame state and then moves and sizes the window's view on the controller's canvas. Show,
 * ShowOnTop and OnDestroy act on that view's game object as well as on the base state.
 */
using UnityEngine;

// A window of the simulated window dance: a VirtualWindowView on SimulateWDController's canvas, showing renderTexture.
public class VirtualWindow : Window
{
	private readonly SimulateWDController controller;
	private readonly VirtualWindowChoreographer choreographer;
	private readonly VirtualWindowView view;

	public VirtualWindow(SimulateWDController controller, int index, VirtualWindowChoreographer choreographer) : base(index)
	{
		this.controller = controller;
		this.choreographer = choreographer;
		view = controller.views[index];
		material = new Material(controller.viewShader);
		// For example, a dance scale of 2 gives a 704×396 texture.
		Vector2Int size = BaseViewSize * choreographer.GetWindowScaleForDancing();
		renderTexture = new RenderTexture(size.x, size.y, 0, RenderTextureFormat.ARGB32) { name = "VirtualWindow" + index, filterMode = FilterMode.Point };
		// Subtracting half of border plus size from the centre gives the frame's top-left corner.
		SetFrame(GetDefaultCenter(choreographer) - (GetBorderSize() + size) / 2, size);
	}

	public override Vector2Int GetBorderSize()
	{
		RectOffset border = controller.border;
		// Frameless windows have no border, so their frame equals their view.
		return isFrameless ? Vector2Int.zero : new Vector2Int(border.horizontal, border.vertical);
	}

	// Desktop pixels map onto the view container, top-left anchored.
	public override void SetFrame(Vector2Int position, Vector2Int size)
	{
		base.SetFrame(position, size);
		RectTransform rt = view.rectTransform;
		// This maps dance-resolution pixels to container units. For example, a container twice the
		// dance width doubles every x.
		Vector2 scale = controller.viewContainer.rect.size / (Vector2)choreographer.WindowDanceResolution;
		rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
		// y is negated because desktop y grows downward while the top-left-anchored UI position
		// grows upward.
		rt.anchoredPosition = new Vector2(position.x * scale.x, -position.y * scale.y);
		rt.sizeDelta = (Vector2)(size + GetBorderSize()) * scale;
	}

	public override void Show(bool show)
	{
		base.Show(show);
		view.gameObject.SetActive(show);
	}

	/// <summary>
	/// The last sibling is drawn on top of the other views.
	/// </summary>
	public override void ShowOnTop() => view.transform.SetAsLastSibling();

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (view != null)
		{
			Object.Destroy(view.gameObject);
		}
	}
}
