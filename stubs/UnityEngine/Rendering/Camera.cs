// Stand-in for UnityEngine.Camera and Graphics: a camera holds its settings and maps points with the orthographic projection; nothing is rendered or drawn.
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		float? _aspect;

		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; } = true; // the game's cameras are all 2D
		public float fieldOfView { get; set; } = 60f;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }

		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
		public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
		public static int allCamerasCount => allCameras.Length;

		int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		// Follows the target's shape until set.
		public float aspect { get => _aspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); set => _aspect = value; }

		public void Render() { }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((p.x / (orthographicSize * aspect) + 1f) * 0.5f * pixelWidth, (p.y / orthographicSize + 1f) * 0.5f * pixelHeight, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var p = new Vector3((position.x / pixelWidth * 2f - 1f) * orthographicSize * aspect, (position.y / pixelHeight * 2f - 1f) * orthographicSize, position.z);
			return transform.rotation * p + transform.position;
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }

		public static void Blit(Texture source, RenderTexture dest, Material mat) { }

		public static void DrawTexture(Rect screenRect, Texture texture) { }

		// Copies pixels between textures that hold them; a render texture holds none (nothing renders), so it reads as cleared.
		public static void CopyTexture(Texture src, Texture dst)
		{
			if (dst is Texture2D d) System.Array.Copy((src as Texture2D)?.raw ?? new byte[d.raw.Length], d.raw, d.raw.Length);
		}
	}
}
