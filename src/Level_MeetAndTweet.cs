/*
 * Shows comic panels for a story by switching on level-editor sprites whose filenames follow the
 * pattern story_A/B/Cindex.png, where A is the left side, B the right and C a large centre panel.
 * One set of methods follows a shared current story, mode and index. Another keeps separate
 * indices for the left (wren) and right (cockatiel) sides. LoadBigAssets must run first, because
 * the lookups search the sprite list it caches. A mistake shows a panel with a random tilt and
 * offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;

public class Level_MeetAndTweet : LevelBase
{
	public Level_MeetAndTweet(RDLevelData data) : base(data)
	{
	}

	public override IEnumerator LoadBigAssets()
	{
		// This caches the level's MakeSprite events; spriteId in each one indexes into sprites.
		this.spriteData = RDLevelData.current.sprites;
		yield return null;
		yield break;
	}

	public void SetCurrentStory(string story, bool leftSide, int index)
	{
		this.currentStory = story;
		this.currentMode = ((!leftSide) ? Level_MeetAndTweet.StoryMode.Right : Level_MeetAndTweet.StoryMode.Left);
		this.currentIndex = index;
	}

	public void SetCenterStory(string story, int index)
	{
		this.currentStory = story;
		this.currentMode = Level_MeetAndTweet.StoryMode.Large;
		this.currentIndex = index;
	}

	public void AdvanceCurrentStory()
	{
		this.currentIndex++;
	}

	/// <summary>
	/// A Large mode also becomes Left here, because only Left is tested.
	/// </summary>
	public void SwapCurrentStory(bool reset)
	{
		if (this.currentMode == Level_MeetAndTweet.StoryMode.Left)
		{
			this.currentMode = Level_MeetAndTweet.StoryMode.Right;
		}
		else
		{
			this.currentMode = Level_MeetAndTweet.StoryMode.Left;
		}
		if (reset)
		{
			// Indices restart at 1, matching the numbering in the panel filenames.
			this.currentIndex = 1;
		}
	}

	public void ShowCurrentStory()
	{
		this.ShowStory(this.currentStory, this.currentMode, this.currentIndex);
	}

	public void MistakeCurrentStory(float minAngle, float maxAngle, float minShift, float maxShift)
	{
		this.ShowMistake(this.currentStory, this.currentMode, this.currentIndex, minAngle, maxAngle, minShift, maxShift);
	}

	public void ClearCurrentStory()
	{
		this.ClearStory(this.currentStory);
	}

	/// <summary>
	/// Both side indices restart at 1 for the new story.
	/// </summary>
	public void SetIndividualStory(string story)
	{
		this.currentStory = story;
		this.individualWrenIndex = 1;
		this.individualCockatielIndex = 1;
	}

	public void ShowIndividualStory(bool leftSide)
	{
		// Left uses the wren index and right uses the cockatiel index, so the two sides advance
		// independently.
		this.ShowStory(this.currentStory, (!leftSide) ? Level_MeetAndTweet.StoryMode.Right : Level_MeetAndTweet.StoryMode.Left, (!leftSide) ? this.individualCockatielIndex : this.individualWrenIndex);
	}

	public void MistakeIndividualStory(bool leftSide, float minAngle, float maxAngle, float minShift, float maxShift)
	{
		this.ShowMistake(this.currentStory, (!leftSide) ? Level_MeetAndTweet.StoryMode.Right : Level_MeetAndTweet.StoryMode.Left, (!leftSide) ? this.individualCockatielIndex : this.individualWrenIndex, minAngle, maxAngle, minShift, maxShift);
	}

	public void AdvanceIndividualStory(bool leftSide)
	{
		if (leftSide)
		{
			this.individualWrenIndex++;
		}
		else
		{
			this.individualCockatielIndex++;
		}
	}

	public void ShowStory(string story, Level_MeetAndTweet.StoryMode storyMode, int index)
	{
		this.GrabAndActivateStoryDec(story, storyMode, index);
	}

	private CustomSprite GrabAndActivateStoryDec(string story, Level_MeetAndTweet.StoryMode storyMode, int index)
	{
		CustomSprite customSprite = this.FindDec(story, storyMode, index);
		if (customSprite == null)
		{
			RDBaseDllDummy.printem("Decoration is null???");
			return null;
		}
		RDBaseDllDummy.printem(string.Format("showing story: {0}, {1}, {2}, gameObject: {3}", new object[]
		{
			story,
			storyMode,
			index,
			customSprite.gameObject.name
		}));
		if (storyMode != Level_MeetAndTweet.StoryMode.Large)
		{
			// Side panels are drawn at half scale and the large centre panel at quarter scale.
			customSprite.transform.localScale = Vector3.one * 0.5f;
		}
		else
		{
			customSprite.transform.localScale = Vector3.one * 0.25f;
		}
		customSprite.gameObject.SetActive(true);
		return customSprite;
	}

	public void ClearStory(string story)
	{
		foreach (LevelEvent_MakeSprite levelEvent_MakeSprite in this.spriteData)
		{
			// This is a prefix match, so clearing "s" also hides panels of any story whose name
			// begins with "s".
			if (levelEvent_MakeSprite.filename.StartsWith(story))
			{
				this.sprites[levelEvent_MakeSprite.spriteId].gameObject.SetActive(false);
			}
		}
	}

	public void ShowMistake(string story, Level_MeetAndTweet.StoryMode storyMode, int index, float minAngle, float maxAngle, float minShift, float maxShift)
	{
		CustomSprite customSprite = this.GrabAndActivateStoryDec(story, storyMode, index);
		if (customSprite != null)
		{
			// The angle's magnitude comes from [minAngle, maxAngle] and its sign comes from a
			// second random draw, so tilts fall on both sides of upright.
			customSprite.transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(minAngle, maxAngle) * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)));
			// Each axis draws its magnitude and its sign separately. The shift adds to the panel's
			// current position, so repeated mistakes on the same panel move it further.
			float x = UnityEngine.Random.Range(minShift, maxShift) * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
			float y = UnityEngine.Random.Range(minShift, maxShift) * Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
			customSprite.transform.localPosition += new Vector3(x, y, customSprite.transform.localPosition.z);
		}
	}

	private CustomSprite FindDec(string story, Level_MeetAndTweet.StoryMode storyMode, int index)
	{
		string text = "";
		switch (storyMode)
		{
		case Level_MeetAndTweet.StoryMode.Left:
			text = "A";
			break;
		case Level_MeetAndTweet.StoryMode.Right:
			text = "B";
			break;
		case Level_MeetAndTweet.StoryMode.Large:
			text = "C";
			break;
		}
		// For example, story "s", Right, index 3 gives "s_B3.png". The first exact match wins, and
		// no match returns null, which GrabAndActivateStoryDec logs.
		string filename = story + "_" + text + index.ToString() + ".png";
		foreach (LevelEvent_MakeSprite levelEvent_MakeSprite in this.spriteData)
		{
			if (levelEvent_MakeSprite.filename == filename)
			{
				return this.sprites[levelEvent_MakeSprite.spriteId];
			}
		}
		return null;
	}

	public void SetWobble(int wobblePerc)
	{
		// The percentage is divided by 100 twice, so 50 gives 0.005 for _Wobble in rooms 1 to 3.
		float num = (float)wobblePerc / 100f;
		num /= 100f;
		this.room1.quadMaterial.SetFloat("_Wobble", num);
		this.room2.quadMaterial.SetFloat("_Wobble", num);
		this.room3.quadMaterial.SetFloat("_Wobble", num);
	}

	private string currentStory;

	private Level_MeetAndTweet.StoryMode currentMode;

	private int currentIndex;

	private int individualWrenIndex;

	private int individualCockatielIndex;

	private List<LevelEvent_MakeSprite> spriteData;

	public enum StoryMode
	{
		Left,
		Right,
		Large
	}
}
