/*
 * Passes level-editor calls for a baseball stadium scene on to the athlete ward in room 0, and the
 * Edega toggle to the one in room 2. Both wards are looked up lazily the first time they are used.
 * Each hit launches a baseball and updates the scoreboard. On bar 1 the scoreboard is switched to
 * light mode and cleared, and every bar the baseballs for that bar are prepared.
 */
using RDLevelEditor;
using UnityEngine;

public class Level_LuckyBreak : LevelBase
{
	public Level_LuckyBreak(RDLevelData data) : base(data)
	{
	}

	/// <summary>
	/// The component lookup is cached after its first non-null result, so room0 must already hold
	/// its athlete ward when this is first read.
	/// </summary>
	private RDAthleteWard stadium
	{
		get
		{
			if (this._stadium == null)
			{
				this._stadium = this.room0.athleteWard.GetComponent<RDAthleteWard>();
			}
			return this._stadium;
		}
	}

	private RDAthleteWard ward
	{
		get
		{
			if (this._ward == null)
			{
				this._ward = this.room2.athleteWard.GetComponent<RDAthleteWard>();
			}
			return this._ward;
		}
	}

	public override void OnHit(HitType hitType, Beat beat = null)
	{
		this.stadium.HitBaseball(hitType, beat);
		// Only row id 0 counts as player 1; every other row is scored as the other side.
		bool isPlayer1 = beat.row.id == 0;
		this.stadium.UpdateScoreboard(hitType, beat, isPlayer1);
	}

	public override void preactions()
	{
		int barNumber = this.conductor.barNumber;
		// Bar 1 turns on and clears the scoreboard lights before any baseballs are prepared, so a
		// restart begins with a blank board.
		if (barNumber == 1)
		{
			this.stadium.usingLights = true;
			this.stadium.ClearAllLights();
		}
		this.stadium.PrepareBaseballs(barNumber);
	}

	public void SetBaseballTrajectory(string trajectoryString)
	{
		this.stadium.SetBaseballTrajectory(trajectoryString);
	}

	public void SetBaseballAngleRange(float minAngle, float maxAngle)
	{
		this.stadium.SetBaseballAngleRange(minAngle, maxAngle);
	}

	public void SetRain(float baseballsPerSecond)
	{
		this.stadium.SetRain(baseballsPerSecond);
	}

	public void KillRain()
	{
		this.stadium.KillRain();
	}

	public void CustomBaseball(float startX, float startY, float startZ, float endX, float endY, float endZ, float height, float rotation, float alpha, float duration, string easeString)
	{
		this.stadium.CustomBaseball(new UnityEngine.Vector3(startX, startY, startZ), new UnityEngine.Vector3(endX, endY, endZ), height, rotation, alpha, duration, easeString);
	}

	public void ToggleScoreboardLights(bool on)
	{
		this.stadium.usingLights = on;
		// Turning lights on also wipes the whole board, so text left over from before does not
		// reappear.
		if (on)
		{
			this.ClearAllScoreboardLights();
		}
	}

	public void SetScoreboardLights(bool home, string text, int startIndex)
	{
		// This variant passes true as the last argument and the Gentle one below passes false; the
		// rest of the call is the same.
		this.stadium.SetScoreboardLightsWithString(home, text, startIndex, true);
	}

	public void SetScoreboardLightsGentle(bool home, string text, int startIndex)
	{
		this.stadium.SetScoreboardLightsWithString(home, text, startIndex, false);
	}

	public void ClearScoreboardLights(bool home)
	{
		this.stadium.ClearScoreboardLights(home);
	}

	public void ClearAllScoreboardLights()
	{
		this.stadium.ClearAllLights();
	}

	public void SetTrackingScore(bool on)
	{
		this.stadium.trackingScore = on;
	}

	public void SetGlitchyLights(bool on)
	{
		this.stadium.glitchyLights = on;
	}

	public void AdvanceScoreboardInning()
	{
		this.stadium.AdvanceScoreboardInning();
	}

	public void DoLightning(bool showTeam)
	{
		this.stadium.AnimateLightning(showTeam);
	}

	public void SetStorm(bool storm, bool animate)
	{
		this.stadium.SetStorm(storm, animate, false);
	}

	/// <summary>
	/// Besides the stare, this hides every baseball and stops player 1's particles and clears them
	/// at once.
	/// </summary>
	public void SetTeamStare()
	{
		this.stadium.SetTeamStare(true);
		this.stadium.baseballHolder.gameObject.SetActive(false);
		this.rowEnt0.playerParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
	}

	public void ShowPreStorm()
	{
		// This passes true for the third argument, which SetStorm otherwise always gets as false,
		// and it does not animate.
		this.stadium.SetStorm(true, false, true);
	}

	public void ShowEdega(bool show)
	{
		this.ward.ToggleEdega(show, 0f);
	}

	private RowEntity athleteHomeEnt;

	private RowEntity athleteGuestEnt;

	private RDAthleteWard _stadium;

	private RDAthleteWard _ward;
}
