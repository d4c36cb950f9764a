using DG.Tweening;
using UnityEngine;

// The game's clock on top of the engine's: the level speed and frame counters the effects read.
public static class RDTime
{
	// Speed of the level being played (1 = normal, 0.5 = half speed, ...).
	public static float speed = 1f;

	// The frame the game manager last saw; effects use it to update once per frame.
	public static int currentFrame;

	// When set, every clock that pauses with the game reads as paused.
	public static bool fakePauseEverything;

	public static float unscaledDeltaTime => Time.unscaledDeltaTime;

	// Real time since the last frame, or zero while the game (and its audio) is paused.
	public static float deltaTimeIndependentPauseAffected => fakePauseEverything || AudioListener.pause ? 0f : Time.unscaledDeltaTime;
}

// Runs a callback after a delay in seconds, on real time unless told otherwise: the pause menu's quit and skip wait on it while the game is paused.
public static class Timer
{
	public static void Add(TweenCallback callback, float delay, bool ignoreTimeScale = true) => DOVirtual.DelayedCall(delay, callback, ignoreTimeScale);
}
