/*
 * Runs a scripted rhythm level whose timeline is keyed on the conductor's bar number. Init picks
 * the songs, rank thresholds and game-over texts, and LoadBigAssets builds three ward backdrops
 * plus overlay backgrounds. preactions then switches on the bar to set tempo, create rows and
 * schedule beats, while actions switches on the same bar for camera, room, narration and character
 * changes. Objects created at bar 1 (rows, characters, lyrics, dummies) are stored in fields and
 * reused by later bars and by the scheduled callbacks. At bar 32 the level branches on dog mode
 * and the mistake count: it either jumps to bar 900 for the game-over sequence or runs a free-beat
 * finale and an outro. A running mechanic ties Trip, Update2 and the runningSpeedMultiplier setter
 * to mainWard0's scroll speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RDLevelEditor;
using RDTools;
using DG.Tweening;
using RDTools.Narration;
using RDTools.Narration.Legacy;

public class Level_Lesmis : LevelBase
{
	/// <summary>
	/// Set in Init only when the voice language is Chinese and dog mode is off; it selects the
	/// Chinese song pair there.
	/// </summary>
	public bool chineseVoice;
	private const float oldman_offset = 100f;
	/// <summary>
	/// Every lyrics object built through MakeLyrics is appended here, and each one's syncedLyrics
	/// refers to this same list instance.
	/// </summary>
	private List<LyricsGame> madeLyrics = new List<LyricsGame>();
	private LyricsGame lyrics1;
	private LyricsGame lyrics2;
	private LyricsGame lyrics3;
	private LyricsGame lyrics4;
	private LyricsGame lyrics1convo;
	private LyricsGame lyrics2convo;
	private LyricsGame lyricsCoda;
	private LyricsGame lyricsOutroDoctor1;
	private LyricsGame lyricsOutroDoctor2;
	private RowEntity paigeRow;
	private scrChar paige;
	private scrChar mrStevenson;
	private scrChar patient2;
	private scrChar politician;
	/// <summary>
	/// Starts at 1 and advances modulo 5 in PlayHurryUp, so five calls use timing rows 1, 2, 3, 4
	/// and then 0.
	/// </summary>
	private int mHurryUpIndex = 1;
	private Background hospitalBackgroundBg;
	private Background hospitalBedsBg;
	private tk2dSprite hospitalFirstLight;
	private tk2dSprite hospitalSecondLight;
	private tk2dSprite hospitalThirdLight;
	private tk2dSprite hospitalShadow;
	private Background bgHelpSpotlight;
	private scrChar mrStevensonDummy;
	private scrChar ianDummy;

	private Transform cameraContainer0;
	private Transform cameraContainer1;
	private Transform cameraContainer2;
	private Transform doctor1RowContainer;

	private RDBossStageText mBossStageText;
	private BeatClassic finalBeat;
	private GameObject paigeFire;

	/// <summary>
	/// One ascending list of times per hurry-up line. PlayHurryUp picks a row by mHurryUpIndex and
	/// prepends 0.0 before loading it into the politician's lyrics.
	/// </summary>
	private readonly double[][] politicianTimings = new double[][]
	{
		new double[]
		{
			0.295,
			0.646,
			0.914,
			1.263,
			1.554,
			1.774,
			2.4,
			2.504,
			2.679
		},
		new double[]
		{
			0.279,
			0.458,
			0.731,
			0.951,
			1.239,
			1.371,
			1.689,
			1.771,
			1.970
		},
		new double[]
		{
			0.352,
			0.438,
			0.611,
			1.057,
			1.419,
			1.612,
			1.906,
			2.196
		},
		new double[]
		{
			0.237,
			0.431,
			0.601,
			0.848,
			1.006,
			1.154,
			1.311,
			1.452
		},
		new double[]
		{
			0.293,
			0.730,
			0.921,
			1.055,
			1.398,
			1.562,
			1.650,
			1.841,
			1.969,
			2.105
		}
	};
	
	private const float lightsAlpha = 0.3f;

	/// <summary>
	/// Three copies of the ward backdrop placed side by side along x. Only mainWard0 has its scroll
	/// speed driven by the running mechanic.
	/// </summary>
	private RDMainWard mainWard0;
	private RDMainWard mainWard1;
	private RDMainWard mainWard2;
	private Background rhythmDogtorBg;
	private Background byMorphiousBg;

	public override void Init()
	{
		// Everything that differs between variants later in the level (songs, characters, lyric
		// file names, title cards, endings) depends on this flag.
		dogMode = scnGame.loadDogMode;
		
		if (RDString.voiceLanguage == SystemLanguage.Chinese && !dogMode)
		{
			chineseVoice = true;
		}
		// Index 0 starts in preactions at bar 1 and index 1 at bar 33. Dog mode takes priority
		// because chineseVoice is never set when dogMode is true.
		songsUsed =
			dogMode ? new[] { "sndLesmisDog", "sndLesMisBar39" } :
			chineseVoice ? new[] { "sndLesmisPart1ChineseFull", "sndLesmisPart2Chinese" } :
			new[] { "sndLesMisBar1", "sndLesMisBar39" };
		// Index 3 (8) is the mistake limit checked at bars 30 and 32: more than 8 mistakes fails
		// the level, while exactly 8 still passes.
		rankLowerBounds = new float[]
		{
			100f,
			20f,
			15f,
			8f,
			3f,
			0f
		};
		showHitstripOnlyOnActiveBeats = true;
		multiroom = true;

		cutsceneBarsDesc = new ValueTuple<int, int>[1] {
			new ValueTuple<int, int>(0, 22)
		};
		
		heartExplodeMultiplier = 0.5f;
		this.hideHandsAfterStart = true;

		mBossStageText = LoadLevelAsset<RDBossStageText>();
		// Centres the boss text horizontally by using half of the HUD camera's full native width.
		mBossStageText.transform.localPosition = new Vector3(RDUtils.RDFullNativeResolution(RDClass.Vfx.hudCamera).x * 0.5f, 99f, 20f);

		if (dogMode)
		{
			customGameoverHeader = RDString.Get("rankscreen.dogtor");
			customGameoverDescription = RDString.Get("rankscreen.dogtorCongratulations");
		}
	}

	public override IEnumerator LoadBigAssets()
	{
		bossActNum = 3;
		mainWard0 = LoadLevelAsset<RDMainWard>();
		mainWard1 = LoadLevelAsset<RDMainWard>();
		mainWard2 = LoadLevelAsset<RDMainWard>();
		
		mainWard0.ShowVendingMachine(false);
		mainWard1.ShowVendingMachine(false);
		mainWard2.ShowVendingMachine(false);

		mainWard0.dogMode = dogMode;
		mainWard1.dogMode = dogMode;
		mainWard2.dogMode = dogMode;

		mainWard0.name = "mainWard0";
		mainWard1.name = "mainWard1";
		mainWard2.name = "mainWard2";

		mainWard0.svtBlockage.SetActive(false);
		mainWard1.svtBlockage.SetActive(false);
		mainWard2.svtBlockage.SetActive(false);

		// Each ward sits at its own x region; the room cameras are later moved to y 99 to match
		// wards 1 and 2.
		mainWard0.transform.localPosition = new Vector3(1598f, 108f);
		mainWard1.transform.localPosition = new Vector3(4696f, 99f);
		mainWard2.transform.localPosition = new Vector3(7835f, 99f); 

		// Starts fully transparent and is faded in at bar 28, when Paige calls for help.
		bgHelpSpotlight = RDClass.Vfx.AddBg("LesMisSpotlight264", 0f, 0f, true, 0).SetFixedPosition(true).SetFollowCamera(true);
		bgHelpSpotlight.SetAlpha(0f);
		// Room 0 starts faded out and is faded in over 2 at bar 7.
		RDClass.Vfx.FadeOut(0f, 0);

		RDClass.Vfx.AddBg(
			"PoliticianBackground"
		, new int[]
		{
			0,
			1
		}, 0f, 0f, 0f, false, 3).SetBackgroundOrder(10).SetAlpha(1f).SetFixedPosition(true).SetFollowCamera(true).SetFollowBeat(FollowBeatType.HeadbobStyle);

		// Puts the cameras of rooms 0, 1 and 2 on the same y as the ward backdrops.
		float yPos = 99f;

		RDUtils.LocalMoveY(room0.camera.transform, yPos);
		RDUtils.LocalMoveY(RDClass.Vfx.rooms[1].camera.transform, yPos);
		RDUtils.LocalMoveY(RDClass.Vfx.rooms[2].camera.transform, yPos);
		
		if (dogMode)
		{
			// Dog-mode title cards: rhythmDogtorBg shows first, bar 2 swaps it for byMorphiousBg,
			// and bar 3 fades that one out.
			rhythmDogtorBg = RDClass.Vfx.AddBg(new[]
			{
				"rdog_a1",
				"rdog_a2",
				"rdog_a3"
			}, 10f * 2f / 3f, 0f, 0f, true, 0);
			rhythmDogtorBg.SetTileType(TileType.None);
			rhythmDogtorBg.SetBackgroundOrder(301);
			rhythmDogtorBg.SetRenderQueue(3000);
			
			byMorphiousBg = RDClass.Vfx.AddBg(new[]
			{
				"rdog_b1",
				"rdog_b2",
				"rdog_b3"
			}, 10f * 2f / 3f, 0f, 0f, true, 0);
			byMorphiousBg.SetTileType(TileType.None);
			byMorphiousBg.SetBackgroundOrder(301);
			byMorphiousBg.SetRenderQueue(3000);
			
			rhythmDogtorBg.visible = true;
			byMorphiousBg.visible = false;
		}

		// Kept hidden here; bar 1 parents it to Paige, bar 28 shows it outside dog mode and bar 30
		// hides it again.
		paigeFire = Instantiate(gc.paigeFire);
		paigeFire.SetActive(false);
		
		game.handControllerOnTop.shouldShow = false;

		// The lamps stay off until the outro at bar 33 switches them on again.
		ToggleAllLamps(false);

		yield return null;
	}
	
	/// <summary>
	/// Rewrites the file name for the variant before loading it. In dog mode "lesmis_lyrics_paige"
	/// becomes "lesmis_dog_lyrics_paige"; otherwise Chinese text prefixes "Chinese/". Dog mode wins
	/// over Chinese.
	/// </summary>
	public LyricsGame MakeLyrics(string filename, bool multilineMode, int roomIndex = -1, GameObject parent = null, float offset = 0f)
	{
		if (dogMode)
		{
			filename = filename.Replace("lesmis_", "lesmis_dog_");
		}
		else if (RDString.isChinese)
		{
			filename = "Chinese/" + filename;
		}

		LyricsGame l = RDClass.Vfx.MakeLyrics(filename, multilineMode, roomIndex, parent, offset);
		madeLyrics.Add(l);
		
		l.autoNarration = true;
		// Re-points every registered lyric, including the new one, at the shared list, so all of
		// them see each later addition.
		foreach (LyricsGame lyric in madeLyrics)
		{
			lyric.syncedLyrics = madeLyrics;
		}

		return l;
	}

	/// <summary>
	/// Called at beat 43 of the outro, so narration from the lyrics stops before the final
	/// description is spoken.
	/// </summary>
	private void TurnOffAutoNarration()
	{
		foreach (var l in madeLyrics)
		{
			l.autoNarration = false;
		}
	}

	/// <summary>
	/// Only a loss changes anything. A win keeps whatever header and description are already set,
	/// such as the dog-mode texts from Init.
	/// </summary>
	public void SetEnding(bool didPlayerWin)
	{
		if (!didPlayerWin)
		{
			failedLevel = true;
			customGameoverHeader = RDString.Get("rankscreen.levelFailed");
			customGameoverDescription = RDString.Get("lesmis.tryAgain");
		}
	}

	public override void preactions()
	{
		// Bars without a case do nothing. Bar 900 and later are reached only through the jumps
		// made at bar 32.
		switch (this.conductor.barNumber)
		{
			case 1:
				{
					// Row sounds, volumes and pans are assigned before the rows exist, on rows[1]
					// to rows[4].
					this.rows[1].rowSound = "sndShaker";
					this.rows[2].rowSound = "sndHatTight";
					this.rows[3].rowSound = "sndStick";
					this.rows[4].rowSound = "sndPunch";
					this.rows[2].rowSoundVolMultiplier = 0.7f;
					this.rows[2].rowSoundPan = -0.5f;
					this.rows[3].rowSoundVolMultiplier = 0.7f;
					this.rows[3].rowSoundPan = 0.5f;
					RDGameSounds.Set(GameSoundType.ClapSoundP1Classic, "sndClapHit", 1f, -1000f, -1000f);
					RDGameSounds.Set(GameSoundType.ClapSoundP2Classic, "sndClapHitP2", 1f, -1000f, -1000f);
					// 100 BPM with 8 crotchets per bar; bars 31 to 34 change the bar length later.
					this.conductor.SetBPM(100f, true);
					this.PlayMusic(this.songsUsed[0]);
					this.conductor.crotchetsPerBar = 8;
					Character[] characters;
					// Dog mode swaps each of the four characters one-for-one, so the row and index
					// layout stays the same.
					if (dogMode)
					{
						characters = new Character[]
						{
							Character.Adog,
							Character.MrStevendog,
							Character.MrsStevendog,
							Character.Purritician
						};
					}
					else
					{
						characters = new Character[]
						{
							Character.Paige,
							Character.MrStevenson,
							Character.MrsStevenson,
							Character.Politician
						};
					}
					// These four MakeRow calls must run before the next lines, which read the
					// characters from rows[1] to rows[4].
					this.game.MakeRow(RowType.Classic, 1, 1f, characters[0], RDPlayer.P1, RDPlayer.P2, -1, false, 0, true, null, null, true);
					this.game.MakeRow(RowType.Classic, 2, 1f, characters[1], RDPlayer.P1, RDPlayer.P1, -1, false, 1, true, null, null, true);
					this.game.MakeRow(RowType.Classic, 3, 1f, characters[2], RDPlayer.P1, RDPlayer.P1, -1, false, 2, true, null, null, true);
					this.game.MakeRow(RowType.Classic, 4, 1f, characters[3], RDPlayer.P1, RDPlayer.P2, -1, false, 3, true, null, null, true);
					this.paigeRow = this.rows[1].ent;
					this.paige = this.rows[1].ent.character;
					this.mrStevenson = this.rows[2].ent.character;
					this.patient2 = this.rows[3].ent.character;
					this.politician = this.rows[4].ent.character;
					// The fire effect follows Paige because it is her child, offset 4 units to the
					// left.
					paigeFire.transform.SetParent(paige.transform);
					paigeFire.transform.localPosition = new Vector3(-4f, 0f, 0f);
					
					this.game.rooms[0].yOffset = -0.1f;
					this.game.rooms[1].yOffset = -0.09f;
					this.game.rooms[2].yOffset = -0.09f;
					
					this.game.rooms[2].firstRow.SetOverlayColor(Color.gray);
					
					// Each singer's lyrics are made for its own room, 0 to 3. MakeLyrics adapts
					// the file names for dog mode or Chinese text.
					lyrics1 = MakeLyrics("lesmis_lyrics_paige", false, 0);
					lyrics2 = MakeLyrics("lesmis_lyrics_mrStevenson", false, 1);
					lyrics3 = MakeLyrics("lesmis_lyrics_mrsStevenson", false, 2);
					lyrics4 = MakeLyrics("lesmis_lyrics_politician", false, 3);
					
					// Starts invisible. It is shown for the conversation at bar 15, hidden at bar
					// 22, and reused in the outro at x -50.
					mrStevensonDummy = scrChar.Create(dogMode ? Character.MrStevendog : Character.MrStevenson, "neutral");
					mrStevensonDummy.x = 637f;
					mrStevensonDummy.y = 67f;
					
					mrStevensonDummy.TweenOpacity(0, 0.5f, Ease.Linear);
					mrStevensonDummy.shaderData.borderColor = Color.black.WithAlpha(0f);
					mrStevensonDummy.shaderData.outline = 1;
					mrStevensonDummy.PlayExpression("neutral");
					
					lyrics2convo = MakeLyrics("lesmis_lyrics_mrStevensonInterlude", false, -1, mrStevensonDummy.gameObject);
					// 4 * 10 is integer 40, and 40 / 10f gives 4f, so the bubble is raised by 4.
					lyrics2convo.y += 4 * 10 / 10f;
					
					lyrics1convo = MakeLyrics("lesmis_lyrics_paigeInterlude", false, -1, game.rooms[0].firstRow.character.gameObject);
					// The dog-mode row character faces the other way, so the bubble is mirrored to
					// match it.
					if (dogMode) lyrics1convo.transform.localScale = new Vector3(-1, 1, 1);

					// Hidden until the outro, where it runs in from the right.
					ianDummy = scrChar.Create(Character.Ian, "explaining");
					ianDummy.x = 950f;
					ianDummy.y = 74f;
					ianDummy.transform.localScale = new Vector3(-1f, 1f, 1f);
					ianDummy.gameObject.SetActive(false);

					// These objects exist only outside dog mode. Dog mode jumps to bar 900 at bar
					// 32, so bar 33's use of them lies on the non-dog path only.
					if (!dogMode)
					{
						lyricsOutroDoctor1 = MakeLyrics("lesmis_lyrics_paigeOutro", false, -1, game.rooms[0].firstRow.character.gameObject, 0.8f);
						lyricsOutroDoctor2 = MakeLyrics("lesmis_lyrics_ianOutro", false, -1, ianDummy.gameObject, 0.8f);
						lyricsOutroDoctor1.gameObject.SetActive(false);
						lyricsOutroDoctor2.gameObject.SetActive(false);
						if (RDString.isChinese)
						{
							lyricsOutroDoctor1.offset = 182.139679775f;
							lyricsOutroDoctor2.offset = 182.139679775f;
						}
					
						lyricsCoda = MakeLyrics("lesmis_lyrics_paigeCoda", true);
						lyricsCoda.SetupFollowCam(0);
						lyricsCoda.name = "Coda Lyrics";
						lyricsCoda.fadeTime = 3600f;
						lyricsCoda.GetComponent<RectTransform>().localPosition = new Vector3(68.5f, 47f, 1f);
					}

					// Cached so that actions can move the cameras and Paige's row directly.
					cameraContainer0 = room0.cameraContainer;
					cameraContainer1 = room1.cameraContainer;
					cameraContainer2 = room2.cameraContainer;
					
					doctor1RowContainer = room0.rowContainer;
				}
				break;
			case 2:
				// The boss stage banner is shown only outside dog mode.
				if(!dogMode) mBossStageText.gameObject.SetActive(true);
				if(!dogMode) mBossStageText.Play();
				// Audio cue at crotchet 7 of bar 2. actions schedules the matching spoken row
				// connect for beat 7 of the same bar.
				if (Narration.IsEnabled)
				{
					conductor.PlayBeatInCrotchets(
						"sndPatientConnect",
						7,
						1f,
						RDUtils.GetMixerGroup("CuesoundsParent"),
						1f,
						rows[2].rowSoundPanAdjustedFor2P
					);
				}
				break;
			case 3:
				// Starts a beat loop that is stopped by OffBeat(2) at bar 7. The loops for 11 and
				// 12 below are paired in the same way.
				this.game.OnBeatClassic(2, 2, 1f, 0.5f, 1, SwingBeatType.SwingSimpleThird, false, 0f);
				break;
			case 6:
				if (Narration.IsEnabled)
				{
					conductor.PlayBeatInCrotchets(
						"sndPatientConnect",
						7,
						1f,
						RDUtils.GetMixerGroup("CuesoundsParent"),
						1f,
						rows[1].rowSoundPanAdjustedFor2P
					);
				}
				break;
			case 7:
				this.game.OffBeat(2);
				this.game.OnBeatClassic(11, 1, 1f, 1f, 1, SwingBeatType.SwingSimpleCustom, false, 1.3333334f);
				break;
			case 9:
				this.game.OffBeat(11);
				this.game.OnBeatClassic(1, 1, 1f, 0.5f, 1, SwingBeatType.SwingSimpleThird, false, 0f);
				break;
			case 11:
				this.game.AddBeat(2, 4f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				break;
			case 13:
				this.game.OffBeat(1);
				this.game.OnBeat(11);
				this.game.OnBeatClassic(12, 2, 1f, 1f, 1, SwingBeatType.SwingSimpleCustom, false, 1.3333334f);
				break;
			case 15:
				// Ends all loops before the skippable conversation that actions starts in this
				// same bar.
				this.game.OffAllBeatLoops();
				break;
			case 22:
				if (Narration.IsEnabled)
				{
					conductor.PlayBeatInCrotchets(
						"sndPatientConnect",
						0,
						1f,
						RDUtils.GetMixerGroup("CuesoundsParent"),
						1f,
						rows[3].rowSoundPanAdjustedFor2P
					);
				}
				// Zeroes the offsets of all four singers' lyrics when the chorus starts.
				float offset = 0f;
				this.lyrics1.offset = offset;
				this.lyrics2.offset = offset;
				this.lyrics3.offset = offset;
				this.lyrics4.offset = offset;
				this.game.AddBeat(3, 1f, 1f, SwingBeatType.SwingSimpleCustom, 1.3333334f, 0f, 7, null);
				RDGameSounds.Set(GameSoundType.ClapSoundP1Classic, "sndClapHit", 1f, -1000f, -1000f);
				RDGameSounds.Set(GameSoundType.ClapSoundP2Classic, "sndClapHitP2", 1f, -1000f, -1000f);
				// Per-row volume for the chorus; row 4 is boosted the most, to 1.6.
				this.rows[1].rowSoundVolMultiplier = 1.4f;
				this.rows[2].rowSoundVolMultiplier = 1.2f;
				this.rows[3].rowSoundVolMultiplier = 1f;
				this.rows[4].rowSoundVolMultiplier = 1.6f;

				this.game.AddBeat(1, 5f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				break;
			case 23:
				this.game.AddBeat(3, 1f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				this.game.AddBeat(1, 5f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				break;
			case 24:
				this.game.AddBeat(3, 1f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				this.game.AddBeat(1, 4f, 0.33333334f, SwingBeatType.Normal, 0f, 0f, 7, null);
				this.game.AddBeat(2, 6f, 0.5f, SwingBeatType.SwingCustomReverse, 0.33333334f, 0f, 7, null);
				break;
			case 25:
				this.game.AddBeat(3, 1f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				this.game.AddBeat(1, 3.75f, 0.25f, SwingBeatType.Normal, 0f, 0f, 7, null);
				if (Narration.IsEnabled)
				{
					conductor.PlayBeatInCrotchets("sndPatientConnect", 7, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, rows[4].rowSoundPanAdjustedFor2P);
				}
				break;
			case 26:
				this.game.AddBeat(4, 0f, 0.33333334f, SwingBeatType.Normal, 0f, 0f, 7, null);
				this.game.AddBeat(4, 4f, 0.33333334f, SwingBeatType.Normal, 0f, 0f, 7, null);
				this.game.AddBeat(3, 1f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				this.game.AddBeat(1, 7.1f, 0.288f, SwingBeatType.Normal, 0f, 0f, 7, null);
				break;
			case 27:
				this.game.AddBeat(4, 3f, 0.33333334f, SwingBeatType.Normal, 0f, 0f, 7, null);
				this.game.AddBeat(3, 4f, 1f, SwingBeatType.SwingSimpleCustom, 1.3333334f, 0f, 7, null);
				this.game.AddBeat(2, 4f, 1f, SwingBeatType.SwingSimpleCustom, 1.3333334f, 0f, 7, null);
				break;
			case 28:
				this.game.AddBeat(4, 1f, 0.33333334f, SwingBeatType.Normal, 0f, 0f, 7, null);
				this.game.AddBeat(1, 5f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				break;
			case 29:
				this.game.AddBeat(4, 1f, 0.33333334f, SwingBeatType.Normal, 0f, 0f, 7, null);
				this.game.AddBeat(3, 4f, 1f, SwingBeatType.SwingSimpleCustom, 1.3333334f, 0f, 7, null);
				this.game.AddBeat(2, 4f, 1f, SwingBeatType.SwingSimpleCustom, 1.3333334f, 0f, 7, null);
				this.game.AddBeat(1, 5f, 0.5f, SwingBeatType.SwingSimpleThird, 0f, 0f, 7, null);
				break;
			case 30:
				this.game.AddBeat(4, 1f, 0.33333334f, SwingBeatType.Normal, 0f, 0f, 7, null);
				this.game.AddBeat(1, 4f, 0.6666667f, SwingBeatType.Normal, 0f, 0f, 7, null);
				break;
			case 31:
				// Bar 31 is shortened to 7 crotchets before bar 32 opens.
				this.conductor.crotchetsPerBar = 7;
				break;
			case 32:
				// 56 crotchets leave the finale room in one bar. Both end branches below set it
				// back to 4 after jumping to bar 900.
				this.conductor.crotchetsPerBar = 56;
				
				if (dogMode)
				{
					// Dog mode always ends as a win here, whatever the mistake count.
					SetEnding(true);
					
					conductor.StopSong();
					conductor.barNumber = 900;
					conductor.crotchetsPerBar = 4;
				}
				else if (game.mistakesManager.mistakes > rankLowerBounds[3])
				{
					SetEnding(false);
					
					conductor.StopSong();
					lyricsCoda.gameObject.SetActive(false);
					// Bar 900 and the following bars in actions call rankscreen.AdvanceGameover to
					// step through the game-over screen.
					conductor.barNumber = 900;
					conductor.crotchetsPerBar = 4;
				}
				else
				{
					mainWard0.gameObject.SetActive(false);
					
					// Removes the camera shakes registered at bars 23 and 27 before the free-beat
					// finale.
					scrExecuteOnEveryHB.Clear();
					rows[1].rowSound = "sndRide2";
					this.game.SetPlayerHitSounds(RowType.Classic, "sndClapHitEcho", "sndClapHitEchoP2", null, 1f, 1f, 1f, 1f, 1f, 1f, 0f, 0f, 0f);
					rows[1].rowSoundVolMultiplier = 0.7f;
					var freeBeatOffset = 0f;
					// Seven beats per group at explicit times on row 1. Only the last group passes
					// true as its third argument, and it is kept as finalBeat.
					this.game.AddBeatFree(1, new float[] {
						149.1135f,
						149.3457f,
						149.6244f,
						150.6693f,
						150.7389f,
						150.9943f,
						151.2962f,
					}, false, true, freeBeatOffset);
					this.game.AddBeatFree(1, new float[]
					{
						152.3922f,
						152.619f,
						152.8638f,
						153.0727f,
						153.6997f,
						153.9551f,
						154.2105f,
					}, false, true, freeBeatOffset);
					this.game.AddBeatFree(1, new float[]
					{
						155.0288f,
						155.3146f,
						155.6164f,
						155.8486f,
						156.5059f,
						156.7381f,
						157.0167f,
					}, false, true, freeBeatOffset);
					this.game.AddBeatFree(1, new float[]
					{
						157.8991f,
						158.1313f,
						158.4332f,
						158.6653f,
						159.2923f,
						159.4316f,
						159.7103f,
					}, false, true, freeBeatOffset);
					this.game.AddBeatFree(1, new float[]
					{
						163.3357f,
						163.6014f,
						163.8582f,
						164.7070f,
						164.9682f,
						165.4210f,
						165.7867f,
					}, false, true, freeBeatOffset);
					this.game.AddBeatFree(1, new float[]
					{
						166.7142f,
						166.9754f,
						167.3541f,
						167.5282f,
						168.3642f,
						168.5557f,
						168.7995f,
					}, false, true, freeBeatOffset);
					this.game.AddBeatFree(1, new float[]
					{
						170.5326f,
						170.8286f,
						170.9680f,
						171.2640f,
						172.3218f,
						172.4960f,
						172.7572f
					}, false, true, freeBeatOffset);
					finalBeat = this.game.AddBeatFree(1, new float[]
					{
						175.4311f,
						176.1652f,
						177.0405f,
						177.5281f,
						178.798f,
						179.4392f,
						181.4392f,
					}, true, true, freeBeatOffset);
					finalBeat.SetHeartExplosion(conductor.audioPos + 99999);
					// The lambda reads the hospitalShadow field when it runs, not when it is
					// registered. It therefore sees the shadow that bar 32's actions creates.
					finalBeat.SetOnDestroy(() =>
					{
						this.conductor.SetPlayStyle(PlayStyleChange.Immediately);
						hospitalShadow.transform.localPosition = hospitalShadow.transform.localPosition.WithY(100f);
					});
					// Holds the conductor in Prolong style until finalBeat is destroyed and its
					// callback switches play style to Immediately.
					conductor.Freeze(PlayStyleChange.Prolong);
				}

				break;
			case 33:
				// The outro bar goes back to 8 crotchets and starts the second song.
				this.conductor.crotchetsPerBar = 8;
				
				PlayMusic(songsUsed[1]);
				break;
			case 34:
				// A 999-crotchet bar keeps the outro within a single bar.
				this.conductor.crotchetsPerBar = 999;
				break;
		}
	}

	public override void actions()
	{
		switch (this.conductor.barNumber)
		{
			case 1:
				// Sets the room split to 0/1 instantly. Outside dog mode it then animates to an
				// even split over 1; dog mode does that at bar 2 instead.
				RDClass.Vfx.SetSpriteMode(SpriteMode.Outline, Color.black);
				RDClass.Vfx.roomsAnimationDuration = 0f;
				RDClass.Vfx.ShowRooms("1,0", new[] { 0f, 1f });
				if (!dogMode)
				{
					RDClass.Vfx.roomsAnimationDuration = 1f;
					RDClass.Vfx.ShowRooms("1,0", new[] { 0.5f, 0.5f });
				}
				room1.rowContainer.localPosition = new Vector3(633f, -26f);
				room1.SetRowContainerY(-26f, 198f);
				room2.SetRowContainerY(-26f, 198f);
				room1.backgroundContainerWorldspace.localPosition = new Vector3(0f, 33f);
				room2.backgroundContainerWorldspace.localPosition = new Vector3(0f, 33f);
				cameraContainer1.localPosition = new Vector3(531f, 0f, -200f);
				// Slow pan of 100 units over 10.
				cameraContainer1.DOLocalMoveX(631f, 10f, true);
				cameraContainer2.localPosition = new Vector3(0f, 0f, -200f);
				game.handControllerOnTop.Show(false, false, false, false, false);
				NarrateDescription("Lesmis.d1");
				break;
			case 2:
				if (dogMode)
				{
					rhythmDogtorBg.visible = false;
					byMorphiousBg.visible = true;
				}

				if (dogMode)
				{
					RDClass.Vfx.ShowRooms("1,0", conductor.crotchet * 4f, new[] { 0.5f, 0.5f });
					RDClass.Vfx.roomsAnimationDuration = 1f;			
				}

				// Spoken at beat 7, in line with the connect sound scheduled in preactions for the
				// same bar.
				scrExecuteOnCertainBeat.Add(delegate()
				{
					Narration.NarrateRowInfo(rows[2], NarrateInfoType.Connect, true, false);
				}, 7f);
				break;
			case 3:
				if (dogMode)
				{
					byMorphiousBg.FadeOut(conductor.crotchet);
				}
				
				game.handControllerOnTop.gameObject.SetActive(false);
				// Play returns to hand mode after the intro bars.
				game.gameState = GameState.Handmode;
				break;
			case 6:
				scrExecuteOnCertainBeat.Add(delegate()
				{
					Narration.NarrateRowInfo(rows[1], NarrateInfoType.Connect, true, false);
				}, 7f);
				break;
			case 7:
				rows[1].ent.character.happyAnimName = "";
				room0.backgroundContainerWorldspace.localPosition = new Vector3(0f, 33.18f);
				// Paige's row is placed at x 1503 and mirrored with a negative x scale.
				doctor1RowContainer.localPosition = new Vector3(1503f, -27f);
				room0.SetRowContainerY(-27f, 198);
				doctor1RowContainer.localScale = new Vector3(-1f, 1f, 1f);
				RDClass.Vfx.FadeIn(2f, 0);
				RDClass.Vfx.FadeOut(2f, 1);
				cameraContainer0.localPosition = new Vector3(1247f, 0f, -200f);
				cameraContainer0.DOLocalMoveX(1163f, 10f, true);
				scrExecuteOnCertainBeat.Add(delegate()
				{
					NarrateDescription("Lesmis.d2");
				}, 5f);
				break;
			case 9:
				paige.PlayExpression("singing");
				paige.neutralAnimName = "singing";
				paige.missedAnimName = "missed";
				paige.barelyAnimName = "missed";
				paige.happyAnimName = "happy";
				break;
			case 11:
				RDClass.Vfx.FadeIn(2f, 1, 4f);
				RDClass.Vfx.FadeOut(2f, 1, 6f);
				break;
			case 12:
				scrExecuteOnCertainBeat.Add(delegate()
				{
					NarrateDescription("Lesmis.d3");
				}, 6.5f);
				break;
			case 13:
				RDClass.Vfx.FadeIn(2f, 1, 1f);
				if (!dogMode) paige.transform.localScale = new Vector3(-1f, 1f, 1f);

				paige.PlayExpression("walking");
				paige.neutralAnimName = "walking";
				paige.missedAnimName = "";
				paige.happyAnimName = "";
				paige.barelyAnimName = "";

				// The row goes from 1503 to 841 and the camera from 1163 to 531 (1163 - 662 + 30),
				// both over 12, so the camera trails the row by 30.
				float cameraShift = 662;
				float animLength = 12;
				float lag = 30;
				
				doctor1RowContainer.DOLocalMoveX(1503f - cameraShift, animLength);
				cameraContainer0.DOLocalMoveX(1163f - cameraShift + lag, animLength);
				break;
			case 15:
				// The conversation can be skipped until bar 22 sets the state back to Handmode.
				alwaysSkippableCutscene = true;
				game.gameState = GameState.CutsceneSkippable;
				RDClass.Vfx.ShowRooms("1d,0");
				paige.PlayExpression("conversing");
				mrStevensonDummy.TweenOpacity(1, 0.5f, Ease.Linear);
				mrStevensonDummy.TweenColor(Color.black, Color.clear, 0.5f, Ease.Linear);
				game.rooms[0].firstRow.FadeOutRowExceptChar(1f, 0.5f);
				RDClass.Vfx.DarkenBackgrounds(0, 2f);
				TweenForegroundColor("A9A9A9FF".HexToColor(), 2f);
				RDClass.Vfx.SetHorizontalStripsVisible(false);
				break;
			case 22:
				RDClass.Vfx.SetHorizontalStripsVisible(true);
				float fadeTime = 0.5f;
				rows[1].ent.character.PlayExpression("neutral", true);
				mrStevensonDummy.TweenOpacity(0, fadeTime, Ease.Linear);
				mrStevensonDummy.TweenColor(Color.clear, Color.clear, fadeTime, Ease.Linear);
				game.gameState = GameState.Handmode;
				
				TweenForegroundColor(Color.white, fadeTime);
				RDClass.Vfx.LightenBackgrounds(0, fadeTime);
				SetWardAlpha(mainWard2, 0f);
				game.rooms[0].firstRow.FadeInRow(fadeTime);

				// Room 2 now shows beside room 0 for the new patient.
				RDClass.Vfx.ShowRooms("2,0");

				if (!dogMode)
				{
					// keepAnimation holds the lying-down pose, and every reaction is mapped to
					// "gettingup" until bar 23 restores the normal names.
					patient2.keepAnimation = true;
					patient2.PlayExpression("lyingdown");
					patient2.neutralAnimName = "gettingup";
					patient2.happyAnimName = "gettingup";
					patient2.barelyAnimName = "gettingup";
					patient2.missedAnimName = "gettingup";
					patient2.PlayExpression("lyingdown");
				}

				// Completes the bar-13 camera tween before starting a new move to 501.
				cameraContainer0.DOKill(true);
				cameraContainer0.DOLocalMoveX(510f - 9, 3f);
				scrExecuteOnCertainBeat.Add(delegate()
				{
					Narration.NarrateRowInfo(rows[3], NarrateInfoType.Connect, true, false);
				}, 0f);
				
				scrExecuteOnCertainBeat.Add(delegate()
				{
					NarrateDescription("Lesmis.d4");
				}, 0.5f);
				break;
			case 23:
				// Clearing shaderDataSource comes before the flash, which acts on the row's
				// children.
				game.rooms[2].firstRow.shaderDataSource = null;
				game.rooms[2].firstRow.FlashChildren(2f, 1f);
				RDClass.Vfx.Flash(2, 0.5f, 1f);

				SetWardAlpha(mainWard2, 1f);
				
				RDClass.Vfx.SetSpriteMode(SpriteMode.Outline, Color.black);
				RDClass.Vfx.roomsAnimationDuration = 1f;

				patient2.keepAnimation = false;
				patient2.missedAnimName = "missed";
				patient2.happyAnimName = "happy";
				patient2.barelyAnimName = "barely";
				patient2.missedAnimName = "missed";
				
				if (!dogMode) patient2.PlayExpression("gettingup", false, false, 1f, false, 0f);
				
				paige.neutralAnimName = "walking";
				paige.missedAnimName = "missed";
				paige.happyAnimName = "happywalking";
				paige.barelyAnimName = "missed";
				paige.PlayExpression("walking");

				// Any miss makes Paige trip. The hit callbacks are cleared at bar 28 beat 5, which
				// ends the tripping.
				scrExecuteOnHit.Add(Trip, HitType.AnyMiss, true, false, 1);
				
				// Camera shakes registered here are cleared at bar 32 on the finale path.
				scrExecuteOnEveryHB.Add(delegate() { RDClass.Vfx.ShakeCam(2, 2, 0); }, 1);
				scrExecuteOnEveryHB.Add(delegate() { RDClass.Vfx.ShakeCam(3, 2, 3); }, 4);

				// Update2 drives the trip countdown and the recovery of the scroll speed.
				scrExecuteOnUpdate.Add(Update2);
				mainWard0.legacyScroll = true;

				scrExecuteOnCertainBeat.Add(delegate()
				{
					NarrateDescription("Lesmis.d5");
				}, 7.5f);

				// Assigning runningSpeed alone does not change the scroll. It takes effect the
				// next time runningSpeedMultiplier is assigned, which Update2 or the trip tween
				// do.
				runningSpeed = NormalRunningSpeed;
				
				break;
			case 24:
				// Room 0's backgrounds stay hidden until the outro callback at bar 33 turns them
				// back on.
				foreach (Transform child in room0.backgroundContainerWorldspace)
				{
					child.gameObject.SetActive(false);
				}
				// 24f / 4 is 6.
				RDClass.Vfx.ShowRooms("2d,1,0", 24f / 4);
				break;
			case 25:
				RDClass.Vfx.ShowRooms("2,1d,0", 4f / 4);
				scrExecuteOnCertainBeat.Add(delegate()
				{
					Narration.NarrateRowInfo(rows[4], NarrateInfoType.Connect, true, false);
				}, 7f);
				scrExecuteOnCertainBeat.Add(delegate()
				{
					NarrateDescription("Lesmis.d6");
				}, 7.5f);
				break;
			case 26:
				RDClass.Vfx.ShowRooms("2,0d,3");
				RDClass.Vfx.ShowRooms("2,0,3d", 24.8f / 4);
				break;
			case 27:
				runningSpeed = FastRunningSpeed;
				
				scrExecuteOnEveryHB.Add(delegate() { RDClass.Vfx.ShakeCam(2, 3, 1); }, 2);
				scrExecuteOnEveryHB.Add(delegate() { RDClass.Vfx.ShakeCam(2, 3, 2); }, 3);
				// 11.2f / 4 is 2.8; the array gives rooms 2, 1 and 3 fixed shares while room 0 is
				// hidden.
				RDClass.Vfx.ShowRooms("2,1,0d,3", 11.2f / 4, new[]{ 0.25f, 0.25f, 0f, 0.5f });
				break;
			case 28:
				RDClass.Vfx.ShowRooms("2,1,0,3d", 12.8f / 4, new[]{ 0.25f, 0.25f, 0.5f, 0f });
				RDClass.Vfx.ShowRooms("2d,1d,0", 20f / 4);
				room0.camera.transform.localPosition = room0.camera.transform.localPosition.WithY(99f);
				// At beat 5 Paige stops running: her border fades in over 1, the hit callbacks
				// (including Trip) are removed, and the running speed eases to 0 over 1.
				scrExecuteOnCertainBeat.Add(delegate()
				{
					paige.PlayExpression("needsomehelp", true, true);
					if (!dogMode) paigeFire.SetActive(true);
					
					RDShaderProperties s = paige.shaderData;
					paige.shaderDataSource = paige;
					s.borderColor = "EADB10FF".HexToColor().WithAlpha(0);
					s.outline = 0;
					DOTween.ToAlpha(() => s.borderColor, x => s.borderColor = x, 1, 1);
					scrExecuteOnHit.Clear(true);
					DOTween.To(
						() => runningSpeed,
						x => runningSpeed = x,
						0f,
						1f
					);
					// The spotlight and foreground tint follow 0.1 beat after the stop.
					scrExecuteOnCertainBeat.Add(() =>
					{
						bgHelpSpotlight.FadeIn(1f);
						TweenForegroundColor("BDBDBDFF".HexToColor(), 1f);
					}, 0.1f);
				}, 5f);
				rows[1].ent.character.keepAnimation = true;
				break;
			case 29:
				RDClass.Vfx.ShakeCam(40, 3, 0);
				RDClass.Vfx.Flash(0, 0.5f, 1f);
				RDClass.Vfx.ShowRooms("0,3", 2f / 4);
				RDClass.Vfx.ShowRooms("2,1,0,3", 12.8f / 4);
				break;
			case 30:
				paigeFire.SetActive(false);
				
				// Rooms 1, 2 and 3 each fade over 0.4, starting at 4, about 4.67 and about 5.33
				// (16, 18.67 and 21.33 divided by 4).
				RDClass.Vfx.FadeOut(1.6f / 4, 1, 16f / 4);
				RDClass.Vfx.FadeOut(1.6f / 4, 2, 18.666666f / 4);
				RDClass.Vfx.FadeOut(1.6f / 4, 3, 21.333334f / 4);

				scrExecuteOnCertainBeat.Add(() =>
				{
					lyrics2.gameObject.SetActive(false);
					lyrics3.gameObject.SetActive(false);
					lyrics4.gameObject.SetActive(false);
				}, 4.0f);

				RDClass.Vfx.ShowRooms("2d,1d,0,3d", 24f / 4);
				RDClass.Vfx.Flash(0, 8f);
				
				// Checked at beat 9 with the same limit of 8 as bar 32's preactions: a pass clears
				// the spotlight, while a fail fades Paige's border and plays the game-over pose
				// outside dog mode.
				scrExecuteOnCertainBeat.Add(delegate()
				{
					if (game.mistakesManager.mistakes <= rankLowerBounds[3])
					{
						RDClass.Vfx.FadeOut(0f);
						NarrateDescription("Lesmis.d7");
						bgHelpSpotlight.SetAlpha(0f);
					}
					else
					{
						RDShaderProperties s = rowEnt1.character.shaderData;
						DOTween.ToAlpha(() => s.borderColor, x => s.borderColor = x, 0, 0.7f);
						if (!dogMode)
						{
							NarrateDescription("Lesmis.GameOver");
							rowEnt1.character.PlayExpression("gameover", false, true, 1f, false, 0f);
						}
					}
				}, 9f);
				break;
			case 32:
				// Resets the global DOTween time scale when the finale begins.
				DOTween.timeScale = 1f;
				mainWard0.gameObject.SetActive(false);
				RDShaderProperties cshaderData = rowEnt1.character.shaderData;
				cshaderData.outline = 1;
				cshaderData.glowPower = 0f;
				paige.shaderData.borderColor = Color.black;
				cameraContainer0.DOLocalMoveX(540f, 0f, true);
				doctor1RowContainer.localScale = Vector3.one;
				doctor1RowContainer.localPosition = new Vector3(545, -66, 0f);
				room0.backgroundOverlay.sprite.color = Color.black;
				RDClass.Vfx.ScaleBackgroundsAndRows = true;
				Transform roomCameraTransform = room0.camera.transform;
				// Centres room 0's camera vertically on the render height.
				roomCameraTransform.localPosition = roomCameraTransform.localPosition.WithY(RDClass.Vfx.RDHeight / 2f);

				hospitalBackgroundBg = RDClass.Vfx.AddBgSingle("Hospital_Background_New", 0).SetBackgroundOrder(20);
				noBananaBeats = true;

				// The local variable shares the field's name; the sprite is stored in the field,
				// where finalBeat's destroy callback later moves it.
				var hospitalShadow = new GameObject("Hospital_Shadow");
				hospitalShadow.transform.SetParent(hospitalBackgroundBg.transform);
				this.hospitalShadow = hospitalShadow.AddComponent<tk2dSprite>();
				this.hospitalShadow.SetSprite(RDClass.Vfx.scBackground, "WhitePixel");
				this.hospitalShadow.GetComponent<Renderer>().sortingLayerName = "Background";
				this.hospitalShadow.SortingOrder = 21;
				this.hospitalShadow.color = Color.clear;
				this.hospitalShadow.scale = new Vector3(400f, 200f, 1f);
				
				// The scaling flag is on only while the hospital background and shadow are
				// created.
				RDClass.Vfx.ScaleBackgroundsAndRows = false;
				RDClass.Vfx.FadeIn(1f, 0);
				RDClass.Vfx.DarkenBackgrounds(0, 0.5f);
				NarrateDescription("Lesmis.d8");

				scrExecuteOnCertainBeat.Add(delegate()
				{
					RDClass.Vfx.SpotlightFocusIn(this.game.rooms[0].firstRow.character.transform.position.x, false, true, false, 1f);
				}, 0.01f);

				rows[1].ent.character.PlayExpression("walking", false, true);

				// Five hurry-up calls at times 188, 195, 202, 209 and 216. Each call advances
				// mHurryUpIndex.
				for (int i = 0; i < 5; i++)
				{
					scrExecuteOnCertainTime.Add(() => { PlayHurryUp(); }, 188 + i * 7, true);
				}
				
				// Scheduled at 223 (273 - 38 - 12).
				scrExecuteOnCertainTime.Add(() =>
				{
					PoliticianButtonPress();
				}, 273 - 38 - 12, true);
				break;
			case 900:
				// Runs at 38.5 (317 - 278 - 0.5) and advances the game-over screen twice; bars 901
				// and 902 each advance it once more.
				scrExecuteOnCertainTime.Add(() =>
				{
					rankscreen.AdvanceGameover(false);
					rankscreen.AdvanceGameover(false);
				}, 317 - 278 - 0.5, true);
				break;
			case 901:
				rankscreen.AdvanceGameover(false);
				break;
			case 902:
				rankscreen.AdvanceGameover(false);
				break;
			case 33:
			{
				// Drops any time callbacks still pending from bar 32, such as hurry-ups and the
				// politician's press that have not yet fired.
				scrExecuteOnCertainTime.Clear();
				scrExecuteOnCertainBeat.Add(() =>
				{
					paigeRow.heart.Explode();
				}, 1f);

				scrExecuteOnCertainBeat.Add(delegate()
				{
					NarrateDescription("Lesmis.d9");
				}, 2f);
				
				scrExecuteOnCertainBeat.Add(delegate()
				{
					game.gameState = GameState.Cutscene;
					game.ShowCutsceneBars(true);
				}, 3.0f);
				
				lyricsCoda.enabled = false;
				// Types the final word one character every third of a beat from beat 1. For
				// example, the character at index 2 appears at beat 1 + 2/3, about 1.67.
				var LongText = RDString.Get("level.Lesmis.paigeCodaFinalWord");
				Narration.Say(LongText, NarrationCategory.Subtitles);
				for (int i = 0;i < LongText.Length;i++)
				{
					// A C# for-loop shares one loop variable across iterations, so each closure
					// needs its own copy of the index.
					int i2 = i;
					scrExecuteOnCertainBeat.Add(() =>
					{
						lyricsCoda.textDisplay.text += LongText[i2];
					}, 1f + 1f / 3f * i, null);
				}
				
				// Fades out at 2.666; the outro setup below runs one beat later at 3.666, after
				// the fade.
				scrExecuteOnCertainBeat.Add(() =>
				{
					RDClass.Vfx.FadeOut(1, -1);
				}, 2.666f);

				scrExecuteOnCertainBeat.Add(delegate()
				{
					// Restores room 0's backgrounds that were hidden at bar 24.
					foreach (Transform child in room0.backgroundContainerWorldspace.transform)
					{
						child.gameObject.SetActive(true);
					}
					RDClass.Vfx.SetHorizontalStripsVisible(false);

					mainWard0.gameObject.SetActive(true);
					RDUtils.LocalMoveX(mainWard0.transform, 1900f);
					RDClass.Vfx.FadeIn(1, -1);

					Transform outroCameraTransform = room0.camera.transform;
					outroCameraTransform.localPosition = outroCameraTransform.localPosition.WithY(99f);
					printe("we are on outro");
					hospitalBackgroundBg.gameObject.SetActive(false);
					game.rooms[0].firstRow.FadeOutRowExceptChar(1, 0);
					RDClass.Vfx.DarkenBackgrounds(0, 1f);
					TweenForegroundColor("AEAEAEFF".HexToColor(), 1f);
					
					RDClass.Vfx.SpotlightOpenAllTheWay(0, false, RDUtils.GetMixerGroup("FeedbackSoundsParent"));

					ToggleAllLamps(true);
					
					// Puts Paige's row back at the ward view for the conversation with Ian.
					doctor1RowContainer.localPosition = new Vector3(623f, -23f, 0f);
					lyricsOutroDoctor1.transform.localScale = new Vector3(-1f, 1f, 1f);
					ianDummy.gameObject.SetActive(true);
					lyricsOutroDoctor1.gameObject.SetActive(true);
					lyricsOutroDoctor2.gameObject.SetActive(true);
					lyricsOutroDoctor1.gameObject.SetActive(true);
					lyricsOutroDoctor2.gameObject.SetActive(true);
					mrStevensonDummy.x = -50f;
					mrStevensonDummy.TweenOpacity(1, 0f, Ease.Linear);
					mrStevensonDummy.TweenColor(Color.black, Color.clear, 0f, Ease.Linear);
					mrStevensonDummy.PlayExpression("sad");
					
					// Hides every singing and conversation lyric, leaving only the two outro lyric
					// objects visible.
					foreach (var lyric in new[]
						{
							lyrics1,
							lyrics2,
							lyrics3,
							lyrics4,
							lyrics1convo,
							lyrics2convo,
							lyricsCoda
						})
					{
						lyric.gameObject.SetActive(false);
					}
					
					ianDummy.PlayExpression("running");
					// Ian runs from x 950 to 776 over 3, then switches to explaining.
					ianDummy.transform.DOLocalMoveX(776f, 3f).SetEase(Ease.Linear).OnComplete(() =>
					{
						ianDummy.PlayExpression("explaining");
					});
					
					// Times 2, 2.333 and so on while below 4.5, giving eight smoke puffs at Ian's
					// feet.
					for (float time = 2f; time < 2f + 2.5f; time += 0.333f)
					{
						scrExecuteOnCertainBeat.Add(delegate()
						{
							Smoke.Add(ianDummy.xGlobal, ianDummy.yGlobal - 13, new Vector2(1, 1), 100);
						}, time);
					}

					scrExecuteOnCertainBeat.Add(delegate()
					{
						paige.PlayExpression("neutral", true, true);
					}, 9f);
					
					scrExecuteOnCertainBeat.Add(delegate()
					{
						ianDummy.PlayExpression("sighing");
					}, 21f);

					// Pans the camera to -106 (544 - 650) over 15 with an in-out ease.
					scrExecuteOnCertainBeat.Add(delegate()
					{
						cameraContainer0.transform.DOLocalMoveX(544-650, 15f).SetEase(Ease.InOutQuad);
					}, 32f);
					
					// The outro's spoken description at beat 45 follows this by two beats.
					scrExecuteOnCertainBeat.Add(delegate()
					{
						TurnOffAutoNarration();
					}, 43f);
							
					scrExecuteOnCertainBeat.Add(delegate()
					{
						NarrateDescription("Lesmis.d10");
					}, 45f);
					
					scrExecuteOnCertainBeat.Add(delegate()
					{
						lyricsOutroDoctor1.gameObject.SetActive(false);
					}, 63f);
					
					scrExecuteOnCertainBeat.Add(delegate()
					{
						RDClass.Vfx.FadeOut(4, -1);
					}, 70f);
				}, 3.666f);

				// Times are written as minus 36: 1.5, 3.5, 11.5 and 26.9 here, then 38.5, 43.5 and
				// 49.5 for the rank screen steps.
				scrExecuteOnCertainTime.Add(() =>
				{
					paige.PlayExpression("neutral", true, true);
				}, 37.5 - 36);
				
				scrExecuteOnCertainTime.Add(() =>
				{
					paige.PlayExpression("asking", true, true);
				}, 39.5 - 36);

				scrExecuteOnCertainTime.Add(() =>
				{
					ianDummy.PlayExpression("explainingstop", true, true);
				}, 47.5 - 36);
				
				scrExecuteOnCertainTime.Add(() =>
				{
					paige.PlayExpression("conversing", true, true);
				}, 62.9 - 36);

				// A win leaves the headers as they are; only the rank-screen steps follow.
				SetEnding(true);
				scrExecuteOnCertainTime.Add(() =>
				{
					rankscreen.AdvanceGameover(false);
					rankscreen.AdvanceGameover(false);
				}, 74.5 - 36);
				scrExecuteOnCertainTime.Add(() =>
				{
					rankscreen.AdvanceGameover(false);
				}, 79.5 - 36);
			
				scrExecuteOnCertainTime.Add(() =>
				{
					rankscreen.AdvanceGameover(false);
				}, 85.5 - 36);
				break;
			}
		}
	}

	/// <summary>
	/// Lerping black to white keeps alpha at 1, so this tints rather than fades: 0 gives black, 0.5
	/// gives mid grey and 1 gives white. Only direct children of leftEnd and seamless that have a
	/// tk2dSprite are changed.
	/// </summary>
	void SetWardAlpha(RDMainWard ward, float alpha)
	{
		var color = Color.Lerp(Color.black, Color.white, alpha);

		foreach (Transform item in ward.leftEnd.transform)
		{
			if (item.TryGetComponent(out tk2dSprite t))
			{
				t.color = color;
			}
		}
		
		foreach (Transform item in ward.seamless.transform)
		{
			if (item.TryGetComponent(out tk2dSprite t))
			{
				t.color = color;
			}
		}
	}

	/// <summary>
	/// Each call shows room 3 at a quarter of the screen, plays the clip and loads the line chosen
	/// by mHurryUpIndex, then moves the index on. The sound name, string key and timing row all use
	/// the same index.
	/// </summary>
	private void PlayHurryUp()
	{
		RDClass.Vfx.ShowRooms("0,3", new[] { 0.75f, 0.25f });
		RDClass.Vfx.FadeIn(0f, 3);
		scrConductor.PlayImmediately("sndPoliticianHurryUp" + this.mHurryUpIndex, 1f, null, RDTime.speed, 0f, false, false, false);
		this.politician.PlayExpression("happy");
		char sep = '\n';
		var lyricText = "/" + RDString.Get($"level.Lesmis.politicianHurryUp{mHurryUpIndex}");

		var timingArray = politicianTimings[mHurryUpIndex];
		// Gives one time per line; for row 3 this is 0.0, 0.237, 0.431 and so on, separated by
		// newlines.
		var timingText = "0.0" + sep + string.Join(sep, timingArray);
		
		lyrics4.gameObject.SetActive(true);
		lyrics4.Reset();
		lyrics4.ResetSnapshots();
		lyrics4.LoadLinesAndTimes(lyricText, timingText, false);
			
		// The text is moved 10 units down after loading, and then its offset is set from the
		// current visual song time.
		lyrics4.AdvanceText();
		lyrics4.transform.position = lyrics4.transform.position.AddY(-10);
		lyrics4.offset = -conductor.songFileTimeVisual * RDTime.speed;
		
		mHurryUpIndex = (mHurryUpIndex + 1) % 5;

		// Room 3 is dimmed again 3 later.
		DOVirtual.DelayedCall(3f, delegate()
		{
			RDClass.Vfx.ShowRooms("0,3d");
		});
	}

	/// <summary>
	/// Shows the politician's arm on the top hand controller, then 0.75 later presses space on row
	/// 1 and shows player 1's hit strip.
	/// </summary>
	private void PoliticianButtonPress()
	{
		var hc = game.handControllerOnTop;
		hc.gameObject.SetActive(true);
		hc.ToggleAlignWithRoomComp(true);
		hc.Show(true, true, false, false, false);
		hc.UpdateHandsPositions(HandUpdateType.LeftHand, 1f, true);
		hc.SetHandsInFront(true);
		hc.leftArm.SetSkin(gc.armSkin_politician);
		hc.leftArm.SetDefibMode(Persistence.GetDefibrillatorP1());

		DOVirtual.DelayedCall(0.75f, () =>
		{
			game.rows[1].playerBox.SpaceBarEvent(false);
			game.hitStripManager.ShowHitstrip(RDPlayer.P1);
			hc.leftArm.Press();
		});
	}

	/// <summary>
	/// The same lamp state is applied to all three wards.
	/// </summary>
	private void ToggleAllLamps(bool enable)
	{
		mainWard0.ToggleLamps(enable, true);
		mainWard1.ToggleLamps(enable, true);
		mainWard2.ToggleLamps(enable, true);
	}

	/// <summary>
	/// The countdown uses frame time. When it reaches zero the trip tween is killed, and in the
	/// same frame the multiplier starts recovering at 4 per second, so a full recovery from 0 takes
	/// 0.25.
	/// </summary>
	public void Update2()
	{
		if (tripRemainingTime > 0f)
		{
			tripRemainingTime -= Time.deltaTime;
			if (tripRemainingTime <= 0f && tripTween != null)
			{
				tripTween.Kill();
			}
		}

		if (tripRemainingTime <= 0f)
		{
			runningSpeedMultiplier = Mathf.Clamp01(runningSpeedMultiplier + Time.deltaTime * 4f);
			// Paige leaves her missed pose only after the speed has fully recovered.
			if (runningSpeedMultiplier >= 1f && paige.IsCurrentExpression("missed"))
			{
				paige.PlayExpression(paige.neutralAnimName, false, true);
			}
		}
	}

	/// <summary>
	/// The running trip tween, kept so that a new miss or the end of the countdown can kill it.
	/// </summary>
	private Tween tripTween;
	/// <summary>
	/// Set to 2 by each trip; Update2 counts it down.
	/// </summary>
	private float tripRemainingTime;

	private float _runningSpeedMultiplier = 1f;
	/// <summary>
	/// The setter pushes runningSpeed times the multiplier into mainWard0; for example, 240 × 0.5
	/// gives a scroll speed of 120.
	/// </summary>
	private float runningSpeedMultiplier
	{
		get
		{
			return _runningSpeedMultiplier;
		}
		set
		{
			_runningSpeedMultiplier = value;
			mainWard0.scrollSpeed = this.runningSpeed * runningSpeedMultiplier;
		}
	}
	
	/// <summary>
	/// Stays 0 until bar 23 sets 180; bar 27 raises it to 240 and bar 28 tweens it to 0.
	/// </summary>
	private float runningSpeed;
	private const float NormalRunningSpeed = 180;
	private const float FastRunningSpeed = 240;

	/// <summary>
	/// Killing the old tween lets a repeated miss restart the 1-second slowdown from the current
	/// multiplier. Each miss also resets the countdown to 2.
	/// </summary>
	private void Trip()
	{
		if (tripTween != null)
		{
			tripTween.Kill();
		}
		tripTween =  DOTween.To(
			() => runningSpeedMultiplier,
			x => runningSpeedMultiplier = x,
			0f,
			1f
		);
		tripRemainingTime = 2f;
	}
	
	/// <summary>
	/// Tints all three wards together. SetUpdate(true) makes these tweens run independently of
	/// Unity's time scale.
	/// </summary>
	private void TweenForegroundColor(Color color, float duration)
	{
		DOTween.To(
				() => mainWard0.foregroundTintColor, x => mainWard0.foregroundTintColor = x, color, duration)
			.SetUpdate(true);
		DOTween.To(
				() => mainWard1.foregroundTintColor, x => mainWard1.foregroundTintColor = x, color, duration)
			.SetUpdate(true);
		DOTween.To(
				() => mainWard2.foregroundTintColor, x => mainWard2.foregroundTintColor = x, color, duration)
			.SetUpdate(true);
	}
}
