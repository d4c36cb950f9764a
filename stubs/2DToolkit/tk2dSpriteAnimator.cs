// Stand-in for 2D Toolkit's sprite animation (with the game's additions: Play with reset or speed, delta-time styles, static frame):
// clips play at their fps in the frame loop with their wrap mode, set the sprite's frame, and raise frame events and completion.
using System;
using UnityEngine;

public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
	public bool triggerEvent;
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, LoopSection, Once, PingPong, RandomFrame, RandomLoop, Single }

	public string name = "";
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30f;
	public int loopStart;
	public WrapMode wrapMode = WrapMode.Loop;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name) => Array.Find(clips, c => c != null && c.name == name);
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	// The game's own clocks (conductor, timewarp) are not reachable from here: those styles run on scaled time.
	public enum DeltaTimeStyle { Scaled, IndependentOfTimeScale, ScaledDeltaTime, Time, EditorTime, Animation, Conductor, Timewarped }

	public tk2dSpriteAnimation Library;
	public int DefaultClipId;
	public DeltaTimeStyle deltaTimeStyle = DeltaTimeStyle.Scaled;
	public tk2dSpriteAnimationClip currentClip;
	public int currentStaticFrame;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

	float clipTime; // in frames since the clip started
	int shownStep = -1;
	tk2dBaseSprite sprite;

	public tk2dSpriteAnimationClip CurrentClip => currentClip;
	public tk2dSpriteAnimationClip DefaultClip => Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length ? Library.clips[DefaultClipId] : null;
	public tk2dBaseSprite Sprite => sprite != null ? sprite : sprite = GetComponent<tk2dBaseSprite>();
	public bool Playing { get; private set; }
	public bool Paused { get; set; }
	public float ClipFps { get; set; }

	public tk2dSpriteAnimationClip GetClipByName(string name, bool logWarning = true)
	{
		tk2dSpriteAnimationClip clip = Library != null ? Library.GetClipByName(name) : null;
		if (clip == null && logWarning)
			Debug.LogWarning("tk2dSpriteAnimator: clip not found: " + name);
		return clip;
	}

	public bool IsCurrentClip(string name) => currentClip != null && currentClip.name == name;
	public bool IsPlaying(string name) => Playing && IsCurrentClip(name);

	public void Play() => Play(currentClip ?? DefaultClip, 0f, false, 1f);
	public void Play(string name) => Play(GetClipByName(name), 0f, false, 1f);
	public void Play(string name, bool restart) => Play(GetClipByName(name), 0f, restart, 1f);
	public void Play(string name, float speed) => Play(GetClipByName(name), 0f, false, speed);
	public void PlayFrom(float clipStartTime) => Play(currentClip ?? DefaultClip, clipStartTime, true, 1f);

	public void PlayFromFrame(int frame)
	{
		tk2dSpriteAnimationClip clip = currentClip ?? DefaultClip;
		if (clip != null)
			Play(clip, frame / clip.fps, true, 1f);
	}

	// Playing the clip that already plays keeps its time unless asked to restart.
	void Play(tk2dSpriteAnimationClip clip, float startSeconds, bool restart, float speed)
	{
		if (clip == null)
			return;
		ClipFps = clip.fps * speed;
		Paused = false;
		if (!restart && Playing && clip == currentClip)
			return;
		currentClip = clip;
		clipTime = startSeconds * ClipFps;
		Playing = clip.wrapMode != tk2dSpriteAnimationClip.WrapMode.Single && clip.frames.Length > 0;
		if (clip.frames.Length == 0)
			return;
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.RandomLoop)
			clipTime += UnityEngine.Random.Range(0, clip.frames.Length);
		shownStep = Mathf.FloorToInt(clipTime) - 1;
		Advance(0f);
	}

	public void SetFrame(int frame)
	{
		if (currentClip == null || currentClip.frames.Length == 0)
			return;
		clipTime = frame;
		ShowStep(frame);
		shownStep = frame;
	}

	public void Stop() => Playing = false;
	public void Pause() => Paused = true;
	public void Resume() => Paused = false;

	public void StopAndResetFrame()
	{
		if (currentClip != null)
			SetFrame(0);
		Stop();
	}

	void Update()
	{
		if (Playing && !Paused && currentClip != null)
			Advance(deltaTimeStyle == DeltaTimeStyle.IndependentOfTimeScale || deltaTimeStyle == DeltaTimeStyle.EditorTime ? Time.unscaledDeltaTime : Time.deltaTime);
	}

	// Moves the clip on; every frame stepped over is shown in turn (raising its event), and a clip played once completes after its last frame's time.
	void Advance(float deltaSeconds)
	{
		clipTime += deltaSeconds * ClipFps;
		tk2dSpriteAnimationClip clip = currentClip;
		int n = clip.frames.Length;
		bool once = clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once || clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single;
		int step = Mathf.FloorToInt(clipTime);
		for (int s = Math.Max(shownStep + 1, 0); s <= step && (!once || s < n); s++)
		{
			ShowStep(s);
			if (currentClip != clip || !Playing)
				return;
		}
		shownStep = Math.Max(shownStep, once ? Math.Min(step, n - 1) : step);
		if (once && clipTime >= n && Playing)
		{
			Playing = false;
			AnimationCompleted?.Invoke(this, clip);
		}
	}

	void ShowStep(int step)
	{
		tk2dSpriteAnimationClip clip = currentClip;
		int n = clip.frames.Length, frame;
		switch (clip.wrapMode)
		{
			case tk2dSpriteAnimationClip.WrapMode.LoopSection:
				frame = step < n || clip.loopStart >= n ? Math.Min(step, n - 1) : clip.loopStart + (step - clip.loopStart) % (n - clip.loopStart);
				break;
			case tk2dSpriteAnimationClip.WrapMode.PingPong:
				int period = Math.Max(2 * n - 2, 1), p = step % period;
				frame = p < n ? p : period - p;
				break;
			case tk2dSpriteAnimationClip.WrapMode.RandomFrame:
				frame = UnityEngine.Random.Range(0, n);
				break;
			case tk2dSpriteAnimationClip.WrapMode.Once:
			case tk2dSpriteAnimationClip.WrapMode.Single:
				frame = Math.Min(step, n - 1);
				break;
			default:
				frame = step % n;
				break;
		}
		tk2dSpriteAnimationFrame f = clip.frames[frame];
		if (Sprite != null)
		{
			if (f.spriteCollection != null)
				Sprite.Collection = f.spriteCollection;
			Sprite.SetSprite(f.spriteId);
		}
		if (f.triggerEvent)
			AnimationEventTriggered?.Invoke(this, clip, frame);
	}
}
