/*
 * Renders the UI into one window's texture, matching the camera size and the canvas reference
 * resolution to that window's dancing scale.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RhythmDoctor
{
	public class UICamera : RDCamera
	{
		protected override void UpdateCameraSize(int windowIndex = -1)
		{
			base.UpdateCameraSize(windowIndex);
			// An index of -1 means no particular window, so the base sizing is kept.
			if (windowIndex == -1)
			{
				return;
			}
			UnityEngine.Vector2 vector = game.windowDancing ? game.windowChoreographer.dancers[windowIndex].windowScale : UnityEngine.Vector2.one;
			camera.orthographicSize *= vector.y;
			camera.aspect = 1.7777777777f * vector.x / vector.y;
		}

		public void RenderManually(Window window)
		{
			camera.targetTexture = window.renderTexture;
			UpdateCameraSize(window.index);
			WindowChoreographer windowChoreographer = game.windowChoreographer;
			if (windowChoreographer != null && window.shouldRenderUI)
			{
				UnityEngine.Vector2 windowScale = windowChoreographer.dancers[window.index].windowScale;
				// Scales the 352x198 reference per window; a windowScale of (2,1) gives 704x198.
				Vector2 referenceResolution = new Vector2(352f * windowScale.x, 198f * windowScale.y);
				foreach (UnityEngine.UI.CanvasScaler canvasScaler in canvasScalers)
				{
					canvasScaler.referenceResolution = referenceResolution;
				}
			}
			// The render happens only after the target texture and the scalers are set.
			camera.Render();
		}

		public UnityEngine.UI.CanvasScaler[] canvasScalers = new UnityEngine.UI.CanvasScaler[0];
	}
}
