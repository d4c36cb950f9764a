/*
 * Sets up each scene. Awake registers the static instance, loads every volume setting from
 * Persistence into static fields and pushes them to the audio mixer, then creates the Conductor
 * and VfxController objects by name from prefabs. Start clears time scale and pause state, and
 * Update copies the frame count into RDTime. Because the volumes are static, ApplyLoadedVolumes
 * and ToggleFullMute work without an instance, but they need LoadSavedVolumes to have filled the
 * fields first.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using RDTools;
using Rewired.ComponentControls.Effects;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = System.Random;
using Path = System.IO.Path;
using Application = UnityEngine.Application;
using File = System.IO.File;
using Image = System.Drawing.Image;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

public class scrGameManager : RDBase 
{
	/// <summary>
	/// Each Awake overwrites this, so the latest manager wins.
	/// </summary>
	public static scrGameManager instance;
	
	[Header("Settings")]
	public bool soft;
	private static bool firstTimeSceneStarted = true;
	/// <summary>
	/// Stored as integers and sent to the mixer times 0.1, so a stored 7 becomes 0.7.
	/// </summary>
	public static int volume;
	public static int musicVolume;
	public static int gameplayVolume;
	public static int beatsoundsVolume;
	public static int hitsoundsVolume;
	public static int countingVoiceVolume;
	public static int cuesoundsVolume;
	public static int feedbackVolume;
	public static int interfaceVolume;
	public static int levelEditorVolume;
	public static int dialogueVolume;
	public static int ambienceVolume;
	public static bool muteInBackground;

	[Header("Prefab")]
	public GameObject Conductor;
	public GameObject scrVfxControl;
	public GameObject smoke;

	[Header("Objects")]
	public Transform parentContainer;

	[NonSerialized]
	public RDCamera hudRDCamera;
	public Camera hudCamera;
	public RDInk inkDialogue;

	private void Awake()
	{
		instance = this;
		hudRDCamera = hudCamera.GetComponent<RDCamera>();
		LoadSavedVolumes();
		muteInBackground = Persistence.GetMuteInBackground();

		// Outside the editor, gm.soft is cleared, so the setting can stay on only during editor
		// play.
		if (!Application.isEditor)
		{
			gm.soft = false;
		}

		CreateIfNotFound("Conductor", Conductor);
		CreateIfNotFound("VfxController", scrVfxControl);
	}

	public static void LoadSavedVolumes()
	{
		volume = Persistence.GetGlobalVolume();
		musicVolume = Persistence.GetMusicVolume();
		gameplayVolume = Persistence.GetGameplayVolume();
		beatsoundsVolume = Persistence.GetBeatsoundsVolume();
		hitsoundsVolume = Persistence.GetHitsoundsVolume();
		countingVoiceVolume = Persistence.GetCountingVoiceVolume();
		cuesoundsVolume = Persistence.GetCuesoundsVolume();
		feedbackVolume = Persistence.GetFeedbackVolume();
		interfaceVolume = Persistence.GetInterfaceVolume();
		dialogueVolume = Persistence.GetDialogueVolume();
		ambienceVolume = Persistence.GetAmbienceVolume();
		levelEditorVolume = Persistence.GetLevelEditorVolume();

		// The apply step reads the static fields, so it has to run after they are loaded.
		ApplyLoadedVolumes();
	}

	public static void ApplyLoadedVolumes()
	{
        // Each mixer parameter name is paired with its own field.
        RDUtils.SetMixerVolume("MasterVolume", volume * .1f);
        RDUtils.SetMixerVolume("MusicVolume", musicVolume * .1f);
        RDUtils.SetMixerVolume("GameplayVolume", gameplayVolume * .1f);
        RDUtils.SetMixerVolume("BeatsoundsVolume", beatsoundsVolume * .1f);
        RDUtils.SetMixerVolume("HitsoundsVolume", hitsoundsVolume * .1f);
        RDUtils.SetMixerVolume("CountingVoiceVolume", countingVoiceVolume * .1f);
        RDUtils.SetMixerVolume("CuesoundsVolume", cuesoundsVolume * .1f);
        RDUtils.SetMixerVolume("FeedbackVolume", feedbackVolume * .1f);
        RDUtils.SetMixerVolume("InterfaceVolume", interfaceVolume * .1f);
        RDUtils.SetMixerVolume("DialogueVolume", dialogueVolume * .1f);
        RDUtils.SetMixerVolume("AmbienceVolume", ambienceVolume * .1f);
        RDUtils.SetMixerVolume("LevelEditorVolume", levelEditorVolume * .1f);
	}

	/// <summary>
	/// Only the master level changes. Unmuting rereads the saved global volume, not the value held
	/// before muting.
	/// </summary>
	public static void ToggleFullMute(bool mute)
	{
		volume = mute ? 0 : Persistence.GetGlobalVolume();
		ApplyLoadedVolumes();
	}

	private void Start()
	{
		// Time.timeScale and the fake-pause flag are static, so they are reset here to keep a
		// scene from starting paused or slowed by earlier state.
		Vfx.SetSpriteMode(SpriteMode.None, Color.white);
		Time.timeScale = 1;
		RDTime.fakePauseEverything = false;
	}

	private void Update()
	{
		// Mirrors Unity's frame counter so RDTime.currentFrame matches the current frame during
		// this Update.
		RDTime.currentFrame = Time.frameCount;
	}

	private void LateUpdate()
	{

	}

	public List<Entity> entityPool = new List<Entity>();
    public List<InvisibleEntity> invisibleEntityPool = new List<InvisibleEntity>();
}
