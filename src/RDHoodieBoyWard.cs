/*
 * Controls a ward scene's night and sunrise containers, a set of sixteen light objects and a
 * spectrum visualiser. Awake fills the light array from the children of lightBackgroundsContainer.
 * The light methods switch lights on or off one at a time, all together, or by stepping through
 * them with a wrapping counter. showLights blocks every path that turns lights on, and clearing it
 * turns them all off at once. LateUpdate keeps the spectrum disabled until the game has started,
 * then links it to showSpectrum and the room's quad renderer once a room is set.
 */
using System;
using UnityEngine;


using DG.Tweening;
using RDLevelEditor;

public class RDHoodieBoyWard : RDBase
{
	public bool showLights
	{
		get => _showLights;
	    set
		{
			_showLights = value;
			if (!_showLights)
				ToggleAllLights(false);
		}
	}

	public GameObject nightContainer;
	public GameObject sunriseContainer;
	public GameObject lightBackgroundsContainer;
	[NonSerialized]
	public GameObject[] lights;
	const int lightsNumber = 16;
	int incrementalLightCounter = 0;
	public GameObject letterboxContainer;
	public SimpleSpectrum simpleSpectrum;
	[NonSerialized]
	public RDRoom room;
	private bool _showLights = true;
	[NonSerialized]
	public bool showSpectrum = true;

	void Awake()
	{
		lights = new GameObject[lightsNumber];
		
		for (int i = 0; i < lightsNumber; i++)
		{
			// Matching is by substring and takes the first child found, so child order matters
			// when one name contains another's number, such as 1 and 10. An index with no matching
			// child stays null.
			foreach (Transform child in lightBackgroundsContainer.transform)
			{
				if (child.name.Contains(i.ToString()))
				{
					lights[i] = child.gameObject;
					break;
				}
			}
		}
	}
	
    public void SetMode(bool nightMode)
    {
        nightContainer.SetActive(nightMode);
        sunriseContainer.SetActive(!nightMode);
    }

	void LateUpdate()
	{
		if (!game.startTheGameCalled)
		{
			simpleSpectrum.enabled = false;
			return;
		}

		if (room != null)
		{
			simpleSpectrum.enabled = showSpectrum && room.quadRenderer.enabled;
		}
	}

	public void ToggleAllLights(bool on, bool flash = false)
	{
		// Turning lights on is refused while showLights is false, but turning them off always
		// runs.
		if (on && !showLights) return;
		
        foreach (GameObject obj in lights)
		{
			obj.SetActive(on);
			if (on)
			{
				if (flash)
				{
					// A flash makes the lights appear at full alpha and then fade out over one
					// second.
					obj.GetComponent<tk2dSprite>().DOFade(0f, 1f).Done();
				}
			}
			else
			{
				// Turning a light off also resets its alpha to 1 at once, so the next activation
				// starts opaque.
				obj.GetComponent<tk2dSprite>().DOFade(1f, 0f).Done();
			}
		}
	}

	public void TurnOnLight(int index)
	{
		if (!showLights) return;
		if (index >= lights.Length) return;
		
		// Every light is cleared first, so only the indexed one stays on.
		ToggleAllLights(false);
		lights[index].SetActive(true);
	}

	public void IncrementLight(bool turnOnLight)
    {
        if (turnOnLight)
			TurnOnLight(incrementalLightCounter);
		else
			ToggleAllLights(false);
        
        // The counter advances even when the lights are switched off, and wraps at 16, so 15 goes
        // to 0.
        incrementalLightCounter++;
        incrementalLightCounter %= lightsNumber;
    }

	public void SetIncrementalLightCounter(int index, bool turnOnLight)
	{
		if (index >= lights.Length) return;
		
		incrementalLightCounter = index;
		// With turnOnLight set this lights the given index, and the counter is then left at index
		// + 1.
		IncrementLight(turnOnLight);
	}
}
