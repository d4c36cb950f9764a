/*
 * Composites the final frame while window dancing: LateUpdate enables this camera only when
 * game.windowDancing is set, and OnRenderImage runs the blitting passes of the top and room
 * cameras, then copies either the first dancer window's texture or the top camera's target texture
 * to the output.
 */
using UnityEngine;

public class BlitterCamera : RDBase
{
	public Camera simulatedWDCamera;
	private Camera camera;
	private scnGame game;

	private void Start()
	{
		camera = GetComponent<Camera>();
		game = scnGame.instance;
		camera.enabled = true;
	}

	private void LateUpdate()
	{
		camera.enabled = game.windowDancing;
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		game.topCamera.OnBlittingPass();
		if (game.rooms != null)
		{
			foreach (RDRoom room in game.rooms)
			{
				room.rdCamera.OnBlittingPass();
			}
		}
		RealWindowChoreographer realWindowChoreographer = game.windowChoreographer as RealWindowChoreographer;
		if (realWindowChoreographer != null)
		{
			Window w = realWindowChoreographer.dancers[0].window;
			game.pauseMenuCamera.RenderManually(w);
			Graphics.Blit(w.renderTexture, dest);
		}
		else
		{
			Graphics.Blit(game.topCamera.camera.targetTexture, dest);
		}
		// simulatedWDCamera is rendered by hand only while it is disabled, so it is not rendered
		// twice.
		if (!simulatedWDCamera.enabled)
		{
			simulatedWDCamera.Render();
		}
	}
}
