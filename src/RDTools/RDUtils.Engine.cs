using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RDTools
{
	// Extensions and helpers over engine types: transforms, vectors, colours, components, audio, cameras.
	public static partial class RDUtils
	{
		// Marks a tween whose set-up is finished (WindowDancer: an eased tween of a huge duration must not lose precision);
		// the tween engine here keeps its times in double, so the tween is ready as it is.
		public static T Done<T>(this T t) where T : Tween => t;

		// Fades the volume out, then stops the source.
		public static Tweener DOFadeStop(this AudioSource target, float duration) => target.DOFade(0f, duration).OnComplete(target.Stop);

		public static void LocalMoveX(this Transform t, float x) => t.localPosition = t.localPosition.WithX(x);
		public static void LocalMoveY(this Transform t, float y) => t.localPosition = t.localPosition.WithY(y);
		public static void LocalMoveZ(this Transform t, float z) => t.localPosition = t.localPosition.WithZ(z);
		public static void LocalMoveXY(this Transform t, float x, float y) => t.localPosition = t.localPosition.WithXY(x, y);
		public static void MoveX(this Transform t, float x) => t.position = t.position.WithX(x);
		public static void MoveY(this Transform t, float y) => t.position = t.position.WithY(y);
		public static void MoveXY(this Transform t, float x, float y) => t.position = t.position.WithXY(x, y);
		public static void MoveXY(this Transform t, Vector3 position) => t.position = t.position.WithXY(position.x, position.y);
		public static void TranslateX(this Transform t, float dx) => t.localPosition = t.localPosition.AddX(dx);
		public static void TranslateY(this Transform t, float dy) => t.localPosition = t.localPosition.AddY(dy);
		public static void ScaleX(this Component c, float x) => c.transform.localScale = c.transform.localScale.WithX(x);
		public static void ScaleY(this Component c, float y) => c.transform.localScale = c.transform.localScale.WithY(y);
		public static void ScaleXY(this Transform t, float x, float y) => t.localScale = t.localScale.WithXY(x, y);

		// Sets the angle around the screen axis. moveRightSprite concerns the sprite renderer's pixel snapping, which has nothing to move here.
		public static void Rotate2D(this Transform t, float angle, bool moveRightSprite = true) => t.localEulerAngles = t.localEulerAngles.WithZ(angle);

		public static void Rotate2D(this Component c, float angle, bool moveRightSprite = true) => c.transform.Rotate2D(angle, moveRightSprite);

		public static void AnchorPosX(this RectTransform rt, float x) => rt.anchoredPosition = rt.anchoredPosition.WithX(x);
		public static void AnchorPosY(this RectTransform rt, float y) => rt.anchoredPosition = rt.anchoredPosition.WithY(y);
		public static void SizeDeltaX(this RectTransform rt, float x) => rt.sizeDelta = rt.sizeDelta.WithX(x);
		public static void SizeDeltaY(this RectTransform rt, float y) => rt.sizeDelta = rt.sizeDelta.WithY(y);

		public static Vector2 WithX(this Vector2 v, float x) => new Vector2(x, v.y);
		public static Vector2 WithY(this Vector2 v, float y) => new Vector2(v.x, y);
		public static Vector3 WithZ(this Vector2 v, float z) => new Vector3(v.x, v.y, z);
		public static Vector3 WithX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
		public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
		public static Vector3 WithZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
		public static Vector3 WithXY(this Vector3 v, float x, float y) => new Vector3(x, y, v.z);
		public static Vector3 AddX(this Vector3 v, float dx) => new Vector3(v.x + dx, v.y, v.z);
		public static Vector3 AddY(this Vector3 v, float dy) => new Vector3(v.x, v.y + dy, v.z);
		public static Vector3 AddXY(this Vector3 v, float dx, float dy) => new Vector3(v.x + dx, v.y + dy, v.z);
		public static Vector2 xy(this Vector3 v) => new Vector2(v.x, v.y);

		public static Vector2 AngleToVec(float radians) => new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));

		public static Vector2 LerpUnclampedVector(Vector2 a, Vector2 b, float t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);

		public static Vector2Int RoundToInt(Vector2 v) => new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));

		// Wraps a position into [0, size) on each axis, except on the axes told not to wrap.
		public static Vector2 RepeatVector(Vector2 v, Vector2 size, bool noXWrap, bool noYWrap)
			=> new Vector2(noXWrap ? v.x : Mathf.Repeat(v.x, size.x), noYWrap ? v.y : Mathf.Repeat(v.y, size.y));

		public static T GetOrAddComponent<T>(this GameObject go) where T : Component
		{
			T component = go.GetComponent<T>();
			return component != null ? component : go.AddComponent<T>();
		}

		public static T GetOrAddComponent<T>(this Component c) where T : Component => c.gameObject.GetOrAddComponent<T>();

		public static void DisableComponent<T>(GameObject go) where T : Behaviour
		{
			T component = go.GetComponent<T>();
			if (component != null) component.enabled = false;
		}

		public static T Create<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

		public static T Instantiate<T>(T prefab, string name) where T : Object => Instantiate(prefab, null, name);

		public static T Instantiate<T>(T prefab, Transform parent, string name) where T : Object
		{
			T copy = parent == null ? Object.Instantiate(prefab) : Object.Instantiate(prefab, parent);
			copy.name = name;
			return copy;
		}

		public static void SetNormalColor(this Button button, Color color)
		{
			ColorBlock colors = button.colors;
			colors.normalColor = color;
			button.colors = colors;
		}

		public static void SetRDString(TextMesh textMesh, string key) => textMesh.text = RDString.Get(key);

		public static bool IsPressed(KeyCode key) => Input.GetKey(key);

		public static bool WentDown(KeyCode key) => Input.GetKeyDown(key);

		// A scheduled source reports isPlaying before its start time; this is true only once it is audible.
		public static bool IsActuallyPlayingNotJustScheduled(AudioSource source) => source.isPlaying && source.time > 0f;

		// The width and height of the game world the camera shows, in world units (= game pixels).
		public static Vector2 RDFullNativeResolution(this Camera camera)
			=> new Vector2(camera.orthographicSize * 2f * camera.aspect, camera.orthographicSize * 2f);

		static readonly Dictionary<Camera, Tween> shakes = new Dictionary<Camera, Tween>();

		// Shakes the camera for the given number of frames (at 60 fps) by up to amplitude pixels.
		public static void Shake(Camera camera, int frames, int amplitude)
		{
			StopShake(camera);
			shakes[camera] = camera.transform.DOShakePosition(frames / 60f, new Vector3(amplitude, amplitude, 0f), frames, 90f, false, true);
		}

		public static void StopShake(Camera camera)
		{
			if (camera != null && shakes.TryGetValue(camera, out Tween tween))
			{
				if (tween.active) tween.Complete();
				shakes.Remove(camera);
			}
		}

		// Scales a 2D Toolkit sprite on X and Y to the same value.
		public static Tween DOScaleXY(tk2dSprite sprite, float endValue, float duration)
		{
			Vector3 from = sprite.scale;
			Vector3 to = new Vector3(endValue, endValue, from.z);
			return DOTween.To(() => 0f, t => sprite.scale = Vector3.LerpUnclamped(from, to, t), 1f, duration).SetTarget(sprite);
		}

		// A short white flash over the sprite that fades back to its colour.
		public static Tween FlashPartial(this SpriteRenderer renderer)
		{
			Color color = renderer.color;
			renderer.color = Color.Lerp(color, Color.white.WithAlpha(color.a), 0.5f);
			return renderer.DOColor(color, 0.25f);
		}
	}
}
