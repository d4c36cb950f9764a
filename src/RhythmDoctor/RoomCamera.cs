/*
 * Sizes a room's camera by its custom scale when it renders to a texture. While windows dance, it
 * blits the room's render texture into each window assigned to that room, then renders UI over the
 * window if asked.
 */
using System;
using UnityEngine;

namespace RhythmDoctor
{
	public class RoomCamera : RDCamera
	{
		protected override void UpdateCameraSize(int windowIndex = -1)
		{
			base.UpdateCameraSize(windowIndex);
			if (camera.targetTexture != null)
			{
				// Applies only when rendering into a texture. Height is scaled by customScale.y,
				// and the aspect is 16:9 times x/y; a scale of (2,1) gives an aspect of about 3.56
				// with the height unchanged.
				Vector2 scale = customScale;
				camera.orthographicSize *= scale.y;
				camera.aspect = 1.7777777777f * scale.x / scale.y;
			}
		}

		public void OnBlittingPass()
		{
			if (!game.windowDancing)
			{
				return;
			}
			WindowChoreographer windowChoreographer = game.windowChoreographer;
			Vector2Int resolution = scrVfxControl.GetResolutionForScale(windowChoreographer.GetWindowScaleForDancing());
			foreach (WindowDancer windowDancer in windowChoreographer.dancers)
			{
				if (windowDancer.roomIndex == room.index)
				{
					Vector2Int viewSize = windowDancer.window.GetViewSize();
					// A window that reports no view size falls back to scale 1. Otherwise the
					// scale is the view size over the resolution: 800x450 over 400x225 gives
					// (2,2).
					Vector2 windowScale = (Vector2)viewSize == Vector2.zero ? Vector2.one : (Vector2)viewSize / (Vector2)resolution;
					Window window = windowDancer.window;
					Material material = window.material;
					material.SetFloat("_WindowScaleX", windowScale.x);
					material.SetFloat("_WindowScaleY", windowScale.y);
					material.SetColor("_BackgroundColor", Color.black);
					Color color = window.isFrameless ? Color.clear : window.borderColor;
					material.SetColor("_BorderColor", color);
					// The window texture is cleared before the room is drawn into it through the
					// window's material.
					window.ClearRenderTexture();
					Graphics.Blit(room.renderTexture, window.renderTexture, material);
					if (window.shouldRenderUI)
					{
						game.uiCamera.RenderManually(window);
					}
				}
			}
		}

		[NonSerialized]
		public RDRoom room;
    }
}
