/*
 * Holds one parsed animation clip: the sheet frames it plays, its timing, loop mode and events,
 * and its pivot, reflection and portrait placement.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomAnimationClip
{
	public string name;

	public int[] frames;

	public float fps;

	public AnimationType type;

	public int loopStart;

	public Vector2 pivotOffset;

	public float reflectionOffset;

	public string endEvent;

	public Dictionary<int, string> frameEvents;

	public Vector2 portraitOffset;

	public Vector2Int portraitSize;

	public float portraitScale;

	public override string ToString()
	{
		string frameList = "";
		foreach (int frame in frames)
		{
			frameList = frameList + frame + " ";
		}
		return $"name: {name} / frames {frameList} / fps {fps} / type {type} / loopStart {loopStart}";
	}

	public Vector2 GetPortraitTransformSize()
	{
		// Each axis is scaled and rounded separately. For example, a size of 25x30 at scale 2
		// gives 50x60.
		return new Vector2(Mathf.RoundToInt((float)portraitSize.x * portraitScale), Mathf.RoundToInt((float)portraitSize.y * portraitScale));
	}
}
