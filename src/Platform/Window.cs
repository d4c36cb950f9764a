/*
 * The frame is stored as a centre and a view size. The position passed to SetFrame is the top-left
 * of the frame including the border. SetCenter, ResetSize, Reset and SetFrameless all go through
 * the virtual SetFrame, so a subclass sees every change. Only window 0 renders UI by default. The
 * window owns its material and render texture and releases them in OnDestroy.
 */
using DG.Tweening;
using UnityEngine;

// A window of the window dance: simulated inside the game (VirtualWindow) or an OS window through MultiWindow (RealWindow).
// Positions are desktop pixels, y down; the frame is the view plus the border.
public abstract class Window
{
	public static readonly Vector2Int BaseViewSize = new Vector2Int(352, 198);

	public readonly int index;
	public Material material;
	public RenderTexture renderTexture;
	public Color borderColor = Color.white;
	public bool isFrameless;
	public bool isTransparent;
	public bool shouldRenderUI;
	public bool visible = true;
	public string title;
	protected Vector2Int center;
	protected Vector2Int viewSize;
	private Tween flashTween;

	protected Window(int index)
	{
		this.index = index;
		shouldRenderUI = index == 0;
		title = Application.productName;
	}

	public virtual Vector2Int GetBorderSize() => Vector2Int.zero;

	public Vector2Int GetCenter() => center;

	public Vector2Int GetViewSize() => viewSize;

	public Vector2Int GetDefaultCenter(WindowChoreographer choreographer) => choreographer.WindowDanceResolution / 2;

	public virtual void SetFrame(Vector2Int position, Vector2Int size)
	{
		viewSize = size;
		// For example, position (100,50), size 352×198 and border (10,30) give centre (281,164).
		// Odd sums lose a pixel to integer division.
		center = position + (GetBorderSize() + size) / 2;
	}

	public void SetCenter(Vector2Int center) => SetFrame(center - (GetBorderSize() + viewSize) / 2, viewSize);

	public void ResetSize(WindowChoreographer choreographer)
	{
		Vector2Int size = BaseViewSize * choreographer.GetWindowScaleForDancing();
		// The new size is placed around the current centre.
		SetFrame(center - (GetBorderSize() + size) / 2, size);
	}

	public void Reset(WindowChoreographer choreographer)
	{
		ResetSize(choreographer);
		// The size is reset first, so recentring uses the new size.
		SetCenter(GetDefaultCenter(choreographer));
	}

	public virtual void Show(bool show) => visible = show;

	public virtual void ShowOnTop() { }

	public virtual bool Validate() => true;

	public void SetTitle(string text, bool append = false) => title = append ? title + text : text;

	public void ResetTitle() => title = Application.productName;

	public void SetFrameless(bool frameless)
	{
		isFrameless = frameless;
		// Re-applying the centre recomputes the frame with the new border size, so the window
		// grows or shrinks around a fixed centre.
		SetCenter(center);
	}

	public void SetTransparent(bool transparent) => isTransparent = transparent;

	// The border takes the colour at once and fades back to its own over the duration.
	public void FlashBorder(Color color, float duration, bool durationIsTimeScaleIndependent = false)
	{
		// Completing the previous flash restores its colour first, so normal captures the colour
		// from before any flash, not a mid-fade one.
		flashTween?.Kill(true);
		Color normal = borderColor;
		borderColor = color;
		// The tween runs t from 0 to 1, and passing true to SetUpdate makes it run on unscaled
		// time.
		flashTween = DOTween.To(() => 0f, t => borderColor = Color.Lerp(color, normal, t), 1f, duration).SetUpdate(durationIsTimeScaleIndependent);
	}

	public void ClearRenderTexture() => renderTexture?.Release();

	public virtual void OnDestroy()
	{
		flashTween?.Kill();
		renderTexture?.Release();
		if (material != null)
		{
			Object.Destroy(material);
		}
	}
}
