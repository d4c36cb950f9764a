/*
 * Base for scenes with looping ambient audio. Start gathers the RDAmbienceAudioSource children and
 * disables the component when there are none, which makes both later methods return at once.
 * StartAmbiences plays them only in the level select or in cutscene and interlude levels.
 * StopAmbiences fades them out and hides the container once the fade is done.
 */
using DG.Tweening;
using UnityEngine;

public class RDEnvironment : RDBase
{
	public GameObject ambientSoundsContainer;

	public RDAmbienceAudioSource[] ambiences;

	private Tween stopTween;

	protected virtual void Start()
	{
		if (!base.enabled)
		{
			return;
		}
		// The container starts hidden; only StartAmbiences shows it again.
		ambientSoundsContainer.SetActive(value: false);
		ambiences = ambientSoundsContainer?.GetComponentsInChildren<RDAmbienceAudioSource>(includeInactive: true);
		if (ambiences == null || ambiences.Length == 0)
		{
			RDBaseDllDummy.printem(base.gameObject.name + " has no ambient sound sources, disabling ambience behaviours");
			base.enabled = false;
		}
		else
		{
			StartAmbiences();
		}
	}

	public void StartAmbiences(float fadeDuration = 0.2f)
	{
		if (!base.enabled)
		{
			return;
		}
		// Cancels a pending hide from StopAmbiences so it cannot hide the container after this
		// restart.
		stopTween.Kill();
		if (currentSceneName == "scnGame")
		{
			RDBaseDllDummy.printem($"currentLevel levelType is {game.currentLevel?.levelType}");
		}
		bool playAmbiences;
		if (currentSceneName == "scnLevelSelect")
		{
			playAmbiences = true;
		}
		else if (currentSceneName == "scnGame")
		{
			LevelType? levelType = game.currentLevel?.levelType;
			playAmbiences = levelType == LevelType.Cutscene || levelType == LevelType.Interlude;
		}
		else
		{
			playAmbiences = false;
		}
		if (playAmbiences)
		{
			ambientSoundsContainer.SetActive(value: true);
			RDAmbienceAudioSource[] array = ambiences;
			foreach (RDAmbienceAudioSource ambience in array)
			{
				// Each source gets the requested fade-in before restarting.
				ambience.fadeInDuration = fadeDuration;
				ambience.Restart();
			}
		}
	}

	public void StopAmbiences(float duration = 1f)
	{
		if (!base.enabled)
		{
			return;
		}
		if (currentSceneName == "scnGame")
		{
			RDBaseDllDummy.printem("stopping " + base.gameObject.name + " ambiences");
		}
		RDAmbienceAudioSource[] array = ambiences;
		foreach (RDAmbienceAudioSource ambience in array)
		{
			ambience.FadeOut(duration);
		}
		// Hides the container once the fade-out time has passed; kept in stopTween so
		// StartAmbiences can cancel it.
		stopTween = DOVirtual.DelayedCall(duration, delegate
		{
			ambientSoundsContainer.SetActive(value: false);
		});
	}
}
