/*
 * Loads a ward prefab into room 2, sets up which hands players and the CPU use, then on each bar
 * schedules light changes from a table of 16-character on/off patterns. Every character in a
 * pattern becomes its own delayed call that either lights that one lamp or turns all lamps off.
 */
using System.Collections;
using RDLevelEditor;

public class Level_Lofi : LevelBase
{
	public Level_Lofi(RDLevelData data) : base(data)
	{
	}

	public override IEnumerator LoadBigAssets()
	{
		this.hoodieBoyWard = this.LoadLevelAsset("RDHoodieBoyWard/RDHoodieBoyWard").GetComponent<RDHoodieBoyWard>();
		this.hoodieBoyWard.room = this.room2;
		RDUtils.LocalMoveX(this.hoodieBoyWard.transform, 6000f);
		this.room2.SetRowContainerY(-30f);
		this.SetHandsPlayersCanUse(1, false, false);
		this.SetHandsCPUCanUse(2, false, false);
		this.SetCPUHand(1, true);
		yield return null;
		yield break;
	}

	public override void preactions()
	{
	}

	public override void actions()
	{
		int barNumber = this.conductor.barNumber;
		// Row barNumber - 1 is read, so bar 1 plays the first pattern.
		if (this.lightPatterns.Length > barNumber)
		{
			string lights = this.lightPatterns[barNumber - 1];
			for (int i = 0; i < lights.Length; i++)
			{
				bool lightShouldBeOn = lights[i] == '1';
				// The lambda captures i by reference, so this per-iteration copy keeps each
				// callback's lamp index; without it every callback would see the final loop value.
				int j = i;
				// Even characters fire at offset i/4 and odd ones 0.1 after i/4. For example, i=2
				// gives 0.5 and i=3 gives 0.85, so the 16 characters span offsets 0 to 3.85.
				scrExecuteOnCertainBeat.Add(delegate()
				{
					if (lightShouldBeOn)
					{
						this.TurnOnLight(j);
						return;
					}
					// A '0' clears every lamp, not just lamp j.
					this.TurnOffLights();
				}, (i % 2 == 0) ? ((float)i / 4f) : ((float)i / 4f + 0.25f - 0.15f), null, false, false);
			}
		}
	}

	private void TurnOnLight(int index)
	{
		this.hoodieBoyWard.TurnOnLight(index);
	}

	private void TurnOffLights()
	{
		this.hoodieBoyWard.ToggleAllLights(false, false);
	}

	public void EnterIanHand(float timeMult)
	{
		this.SetHandToIan(1, true);
		this.game.handController1.UpdateHandsPositions(HandUpdateType.RightHand, timeMult, true);
		this.game.handController1.transform.localPosition = this.game.handController1.transform.localPosition.WithY(9f);
	}

	private RDHoodieBoyWard hoodieBoyWard;

	/// <summary>
	/// Each of the 30 rows is one bar; '1' lights the lamp at that character's index, and any other
	/// character clears all lamps.
	/// </summary>
	private readonly string[] lightPatterns = new string[]
	{
		"1010101010111010",
		"1010101010111010",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010110000",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010",
		"0000000000000000",
		"0000000000000000",
		"0000000000000000",
		"0000000000001101",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010",
		"1010101010111010",
		"1010111010111010"
	};
}
