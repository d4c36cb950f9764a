using System.Collections.Generic;
using UnityEngine;

// The lights over a character for a subdivided oneshot: one per subdivision, the one just clapped lit; speed is how fast they swing.
public class SubdivisionSpotlightController : RDBase
{
	public float speed = 1f;
	scrChar character;
	SpriteRenderer[] lights = new SpriteRenderer[0];
	(int bar, float beat) shot;
	int count, lit = -1;
	float swing;

	public void Init(scrChar character = null, int rowID = -1)
	{
		this.character = character;
		lights = GetComponentsInChildren<SpriteRenderer>(true);
		Kill();
	}

	public void DoSubdiv(int bar, float beat, int subdivisions = 1)
	{
		shot = (bar, beat);
		count = subdivisions;
		lit = -1;
		Refresh();
	}

	public void AdvanceSubdiv(int bar, float beat, int index)
	{
		if (shot != (bar, beat)) return;
		lit = index;
		Refresh();
	}

	public void Kill()
	{
		count = 0;
		lit = -1;
		Refresh();
	}

	void Refresh()
	{
		for (int i = 0; i < lights.Length; i++)
		{
			lights[i].enabled = i < count;
			lights[i].color = lights[i].color.WithAlpha(i == lit ? 1f : 0.3f);
		}
	}

	void Update()
	{
		if (count == 0) return;
		swing += Time.deltaTime * speed;
		if (character != null) transform.position = transform.position.WithX(character.transform.position.x);
		transform.localEulerAngles = new Vector3(0f, 0f, 10f * Mathf.Sin(swing * Mathf.PI));
	}
}

// Oneshot beats played as one group (subdivisions, a freezeshot and its partner share it).
public struct OneshotFriendGroup
{
	public List<BeatOneshot> friends;
	public bool hasFreezeshot;
	public float delay;
}
