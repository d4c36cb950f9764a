// The host program: Unity's part of starting the game. It loads the first scene through the engine
// stand-in and steps frames, printing the game's log.
//   dotnet run --project examples/Player -- [scene] [--frames N] [--press FRAME:KEY ...]
// scene defaults to scnMenu; N defaults to 600 (ten seconds at 60 frames a second);
// --press FRAME:KEY presses a UnityEngine.KeyCode at that frame and releases it on the next one.
using System;
using System.Collections.Generic;
using UnityEngine;

string scene = "scnMenu";
int frames = 600;
var presses = new List<(int frame, KeyCode key)>();
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--frames") frames = int.Parse(args[++i]);
	else if (args[i] == "--press")
	{
		string[] p = args[++i].Split(':');
		presses.Add((int.Parse(p[0]), Enum.Parse<KeyCode>(p[1], true)));
	}
	else scene = args[i];
}

PlayerLoopHost.LoadFirstScene(scene);
for (int frame = 0; frame < frames && !PlayerLoopHost.quitRequested; frame++)
{
	foreach (var (at, key) in presses)
	{
		if (at == frame) Input.SetKey(key, true);
		if (at == frame - 1) Input.SetKey(key, false);
	}
	PlayerLoopHost.Step(1f / 60f);
}
Console.WriteLine(PlayerLoopHost.quitRequested ? "Application.Quit: stopped." : $"Ran {frames} frames.");
