/*
 * Shows a character portrait by driving a CustomAnimation with the clip set of a built-in or
 * custom character. Each Setup overload picks where the data comes from and then plays an
 * expression. OnBeat counts beats so that still clips return to neutral and beat-synced loops stay
 * in time. The completion callback, hooked up in Awake, returns to neutral or, when forceLoop is
 * set, replays the current clip.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomPortrait : InvisibleEntity
{
	public string customCharacter;

	public Character character;

	public bool keepAnimation;

	private int beatsOnThisExpression;

	public float customCrotchet;

	public bool forceLoop;

	public CustomAnimation customAnimation;

	private void Awake()
	{
		base.Awake();
		customAnimation.onAnimationCompleted = OnCustomAnimEnd;
	}

	public bool Setup(Character character, string expression)
	{
		customAnimation.data = scrChar.baseCharacterAnimations[character];
		customAnimation.isNewData = true;
		customAnimation.enabled = true;
		this.character = character;
		return PlayExpression(expression);
	}

	/// <summary>
	/// When checkEditorCharData is set, the data comes from the editor's custom characters;
	/// otherwise it comes from the current level's. A missing source or key returns false before
	/// the animation is changed.
	/// </summary>
	public bool Setup(string customCharacter, string expression, bool checkEditorCharData = false)
	{
		if (checkEditorCharData)
		{
			if (editor == null)
			{
				return false;
			}
			if (!editor.customCharacterData.ContainsKey(customCharacter))
			{
				return false;
			}
			customAnimation.data = editor.customCharacterData[customCharacter];
		}
		else
		{
			LevelBase currentLevel = scnGame.instance.currentLevel;
			if (currentLevel == null)
			{
				return false;
			}
			if (!currentLevel.customCharacterData.ContainsKey(customCharacter))
			{
				return false;
			}
			customAnimation.data = currentLevel.customCharacterData[customCharacter];
		}
		customAnimation.isNewData = true;
		customAnimation.enabled = true;
		character = Character.Custom;
		this.customCharacter = customCharacter;
		return PlayExpression(expression);
	}

	public override void OnBeat()
	{
		if (customAnimation.currentClip == null)
		{
			return;
		}
		beatsOnThisExpression++;
		if (customAnimation.isLoopOnBeat)
		{
			customAnimation.AttemptLoopOnBeat(customCrotchet);
		}
		else if (customAnimation.currentClip.fps == 0f && beatsOnThisExpression == 3 && !forceLoop)
		{
			PlayExpression("neutral");
		}
	}

	public bool PlayExpression(string expression, bool ignoreKeep = false, float speedMultiplier = 1f)
	{
		if (string.IsNullOrEmpty(expression))
		{
			return false;
		}
		// While keepAnimation is set, only calls that pass ignoreKeep can change the clip.
		if (keepAnimation && !ignoreKeep)
		{
			return false;
		}
		Dictionary<string, CustomAnimationClip> dictionary = customAnimation.data.clips;
		if (dictionary == null)
		{
			return false;
		}
		if (!dictionary.TryGetValue(expression, out var clip))
		{
			printe("animation " + expression + " for character " + customCharacter + " was not found");
			return false;
		}
		customAnimation.PlayFromClip(clip, speedMultiplier, customCrotchet);
		// Restarting the count lets the three-beat return to neutral be timed from this clip.
		beatsOnThisExpression = 0;
		return true;
	}

	public void OnCustomAnimEnd(CustomAnimation animation, CustomAnimationClip clip)
	{
		string expression = (forceLoop ? customAnimation.currentClip.name : "neutral");
		if (customAnimation.currentClip.name != "neutral" && !customAnimation.isLoopOnBeat)
		{
			PlayExpression(expression);
		}
	}
}
