/*
 * Plays a short talk-only tutorial: `LoadBigAssets` sets the theme and loads the dialogue, and bar
 * 1's `preactions` sets 88 BPM and starts the song. `actions` then chains the nodes through end
 * callbacks: `Tutorial0` ends, two seconds pass, `Tutorial1` runs, then the music fades over half
 * a second and the level changes half a second later.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Level_Tutorial_3 : LevelBase
{
	private string dialogueName = "diaTutorial3";

	public Level_Tutorial_3(RDLevelEditor.RDLevelData data)
	: base(data)
	{
	}

	public override void Init()
	{
		songsUsed = new string[1] { "sndTutorial" };
		levelType = LevelType.Tutorial;
		levelToSkipTo = Level.Classy;
	}

	public override System.Collections.IEnumerator LoadBigAssets()
	{
		RDUtils.ShowTutorialTheme(RXUtils.HexToColor("3CC349"), RXUtils.HexToColor("2DAD18"));
		// The dialogue is loaded here rather than in `Init`; `actions` needs it loaded by bar 1.
		ink.Load(dialogueName);
		yield return null;
	}

	public override void preactions()
	{
		int num = conductor.barNumber;
		// Only bar 1 does any setup.
		if (num != 1)
		{
			return;
		}
		RDTools.RDClassDll.printem("here");
		conductor.SetBPM(88f);
		PlayMusic(songsUsed[0]);
	}

	public override void actions()
	{
		if (conductor.barNumber == 1)
		{
			ink.Run("Tutorial0", delegate
			{
				Timer.Add(delegate
				{
					ink.Run("Tutorial1", delegate
					{
						FadeOutMusic(0.5f);
						Timer.Add(delegate
						{
							scnBase.GoToLevelWithEnum(levelToSkipTo);
						}, 0.5f, false);
					});
				}, 2f, false);
			});
		}
	}
}
