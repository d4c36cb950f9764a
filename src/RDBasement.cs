/*
 * Environment component for this scene that holds the typing character and a second figure object;
 * startup just runs the shared ambience setup from RDEnvironment.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RDBasement : RDEnvironment
{
	public GameObject typingIan;

	public GameObject paige;

	protected override void Start()
	{
		base.Start();
	}
}
