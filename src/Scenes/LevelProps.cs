using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

// The MIDI piano roll of Cole in Montage 2 (a level asset): patterns of note sprites.
public class ColeMidi : MonoBehaviour
{
	[Serializable]
	public class Note
	{
		public SpriteRenderer renderer;
	}

	[Serializable]
	public class Pattern
	{
		public Note[] notes = new Note[0];
	}

	public List<Pattern> patterns = new List<Pattern>();
}

// The storm of baseballs falling over the stadium in the athlete ward: ballsPerSecond balls a second fall from the top of the area.
public class BaseballRainSpawner : MonoBehaviour
{
	public GameObject baseballPrefab;
	public float ballsPerSecond;
	public float fallSpeed = 400f;
	public Vector2 areaSize = new Vector2(704f, 396f);
	public List<GameObject> objList = new List<GameObject>();
	float pending;

	void Update()
	{
		pending += ballsPerSecond * Time.deltaTime;
		for (; pending >= 1f; pending -= 1f)
		{
			GameObject ball = Instantiate(baseballPrefab, transform);
			ball.transform.localPosition = new Vector3(Random.Range(-areaSize.x, areaSize.x) * 0.5f, areaSize.y * 0.5f, 0f);
			objList.Add(ball);
		}
		for (int i = objList.Count - 1; i >= 0; i--)
		{
			Transform t = objList[i].transform;
			t.localPosition += Vector3.down * (fallSpeed * Time.deltaTime);
			if (t.localPosition.y < -areaSize.y * 0.5f)
			{
				Destroy(objList[i]);
				objList.RemoveAt(i);
			}
		}
	}

	public void Kill()
	{
		ballsPerSecond = 0f;
		pending = 0f;
		foreach (GameObject ball in objList) Destroy(ball);
		objList.Clear();
	}
}

// The bubbles of Injury (a level asset): the bubble particles, the wall of bubbles and the barrier they stop at.
public class scrInjuryBubbles : MonoBehaviour
{
	public Transform bubbleTrans;
	public Transform bubbleWallTrans;
	public Transform barrierTrans;

	public void ToggleSystems(bool on)
	{
		foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
		{
			system.gameObject.SetActive(on);
			if (on) system.Play(); else system.Stop();
		}
	}
}
