using System;
using System.Collections.Generic;
using UnityEngine;

// Desktop window and monitor queries for the window dance and the resolution list. The monitor answers come
// from the engine's Screen; the OS window of the player is not reachable here (playerWindow is null).
public class PlatformHelper
{
	private static PlatformHelper _instance;
	public static PlatformHelper instance => _instance ??= new PlatformHelperWindows();

	private Vector2Int? windowDanceResolution;

	public UnityPlayerWindow playerWindow => null;

	public List<Resolution> Monitors => new List<Resolution> { Screen.currentResolution };

	// Size of the stage the window dance moves windows on: the screen as it was when the stage was last reset.
	public Vector2Int WindowDanceResolution
	{
		get
		{
			if (windowDanceResolution == null) ResetWindowStageValues();
			return windowDanceResolution.Value;
		}
	}

	public void ResetWindowStageValues()
	{
		Resolution r = Screen.currentResolution;
		windowDanceResolution = new Vector2Int(r.width, r.height);
	}
}

public class PlatformHelperWindows : PlatformHelper
{
	public Resolution GetCurrentMonitorResolution(IntPtr window) => Screen.currentResolution;
}
