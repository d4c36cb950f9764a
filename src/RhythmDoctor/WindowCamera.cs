/*
 * Renders window content into one window's texture, first sizing the camera to that window's
 * dancing scale and laying out one-shot spotlights for its index.
 */
namespace RhythmDoctor
{
	public class WindowCamera : RDCamera
	{
		public void RenderManually(Window window)
		{
			camera.targetTexture = window.renderTexture;
			UpdateCameraSize(window.index);
			RDBase.Vfx.oneshotSpotlights.Layout(window.index);
			camera.Render();
		}

		protected override void UpdateCameraSize(int windowIndex = -1)
		{
			base.UpdateCameraSize(windowIndex);
			// An index of -1 keeps the base sizing unchanged.
			if (windowIndex == -1)
			{
				return;
			}
			UnityEngine.Vector2 vector = game.windowDancing ? game.windowChoreographer.dancers[windowIndex].windowScale : UnityEngine.Vector2.one;
			camera.orthographicSize *= vector.y;
			camera.aspect = 1.7777777777f * vector.x / vector.y;
		}
	}
}
