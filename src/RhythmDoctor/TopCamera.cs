/*
 * Acts as the top camera. It doubles its view while windows dance, and with no window
 * choreographer it draws frames through a border-colour material. In OnBlittingPass it copies its
 * target texture into every window whose roomIndex is -1, then has the window camera and the UI
 * camera draw over it.
 */
namespace RhythmDoctor
{
	public class TopCamera : RDCamera
	{
		private UnityEngine.Material material;

		public override void Awake()
		{
			base.Awake();
			// The material is built from gc's renderTextureShader and is used only by
			// OnRenderImage.
			this.material = new UnityEngine.Material(gc.renderTextureShader);
		}

		protected override void UpdateCameraSize(int windowIndex = -1)
		{
			base.UpdateCameraSize(windowIndex);
			// Scaling both axes by 2 keeps the aspect at 16:9 but doubles the orthographic size.
			UnityEngine.Vector2 vector = game.windowDancing ? (UnityEngine.Vector2.one * 2f) : UnityEngine.Vector2.one;
			camera.orthographicSize *= vector.y;
			camera.aspect = 1.7777777777f * vector.x / vector.y;
		}

		private void OnRenderImage(UnityEngine.RenderTexture src, UnityEngine.RenderTexture dest)
		{
			// With no choreographer, frames get the flash border colour; otherwise they pass
			// through unchanged.
			if (game.windowChoreographer == null)
			{
				this.material.SetColor("_BorderColor", game.flashBorderColor);
				UnityEngine.Graphics.Blit(src, dest, this.material);
				return;
			}
			UnityEngine.Graphics.Blit(src, dest);
		}

		public void OnBlittingPass()
		{
			if (!game.windowDancing)
			{
				return;
			}
			WindowChoreographer windowChoreographer = game.windowChoreographer;
			foreach (WindowDancer windowDancer in windowChoreographer.dancers)
			{
				if (windowDancer.roomIndex == -1)
				{
					UnityEngine.RenderTexture targetTexture = camera.targetTexture;
					Window window = windowDancer.window;
					UnityEngine.Material material = window.material;
					// Halved because the view is doubled while dancing, so a windowScale of (2,2)
					// becomes (1,1).
					material.SetFloat("_WindowScaleX", windowDancer.windowScale.x / 2f);
					material.SetFloat("_WindowScaleY", windowDancer.windowScale.y / 2f);
					UnityEngine.Color color = window.isFrameless ? UnityEngine.Color.clear : window.borderColor;
					material.SetColor("_BorderColor", color);
					window.ClearRenderTexture();
					UnityEngine.Graphics.Blit(targetTexture, window.renderTexture, material);
					// The order is: background blit, then window content, then UI on top.
					game.windowCamera.RenderManually(window);
					if (window.shouldRenderUI)
					{
						game.uiCamera.RenderManually(window);
					}
				}
			}
		}
	}
}
