/*
 * Runs a boss level bar by bar: Init and LoadBigAssets set up the boss HP, the dialogue file and
 * the backgrounds, and then the game calls preactions and actions for each bar, each switching on
 * conductor.barNumber. preactions handles music, BPM, row creation, beat sounds, game state and
 * the low-health beeps, while actions schedules the backgrounds, pagoda pulses, stutters,
 * obstructions, narration and the interlude. Shared fields such as mBossCharacter, mBackgrounds,
 * arrMatrix and the petal systems are filled at specific bars, and later bars rely on that having
 * happened. At bar 53 the level either goes on with the second song or jumps straight to the outro
 * at bar 57 if the boss HP is already gone. FailLevel stops actions through failedLevel and plays
 * a timed game-over sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RDTools;
using DG.Tweening;
using UnityEngine.Audio;

public class Level_OrientalInsomniac : LevelBase
{
    private const int Phase1HP    = 20;
    private const int Phase1HPLeftover = 4;

    private const int Phase2HP      = 15;
    private const int Phase2HPDeducted = 3;

    private const int Phase3HP    = 4;

    /// <summary>
    /// The three interlude matrix layers; this stays null until StartInterlude runs at bar 30, and
    /// bar 38 iterates it.
    /// </summary>
    private Background[] arrMatrix;
    /// <summary>
    /// Every periodic pagoda pulse registered at bar 6, kept so SetAllPulses can switch them all
    /// off at bar 22 and back on at bar 26.
    /// </summary>
    private List<scrExecuteOnPeriodicBeat> mPagodaPulses = new List<scrExecuteOnPeriodicBeat>();

    private Background mSkyBackground;
    private Background mGreenTrees;
    private Background mSakuraTree;
    private Background mPagoda;

    /// <summary>
    /// Backgrounds in the order bars 1 to 4 add them: sky at index 0, trees at 1, pagoda at 2 and
    /// sakura at 3. Bars 60 to 62 fade out indices 3, 2 and 1 by number, so changing that order
    /// changes which layer fades.
    /// </summary>
    private List<Background> mBackgrounds = new List<Background>();

    private scrStutter stutter;
    private RDBossStageText mBossStageText;
    private scrChar mBossCharacter;
    private scrChar mBossCharacter2;
    private HPBarController hpController;
    /// <summary>
    /// Set at bar 6 to the boss character's world x; FailLevel centers the spotlight on it.
    /// </summary>
    public float xBossPosition = 35;

    private ParticleSystem petals1;
    private ParticleSystem petals2;
    private ParticleSystem petals3;
    private const string DialogueFile = "diaInsomniac";

    /// <summary>
    /// Makes sure the spoken low-health notice is scheduled at most once per level instance,
    /// however many warning bars play.
    /// </summary>
    private bool narratedLowHealth = false;
    private const float MinHealthPctToBeep = 0.3f;
    private const string LowHPBeepSound1 = "sndJyi - ChineseCount1";
    private const string LowHPBeepSound2 = "sndJyi - ChineseCount2";
    /// <summary>
    /// The number of bars that may still play the low-health warning; each bar that flashes uses
    /// one, and at 0 the warnings stop.
    /// </summary>
    public int beepCounter = 4;
    /// <summary>
    /// Stops the disconnect cues from playing twice, since both the bar 53 jump and bar 57 call
    /// PlayDisconnectCues.
    /// </summary>
    private bool playedDisconnectCue = false;

    /// <summary>
    /// Prepares the level before loading: it picks the three songs, places the stage title text,
    /// hides the HP bar and sets the boss HP, which is 24, or 48 in two-player mode. Bar 37 later
    /// resets the max HP.
    /// </summary>
    public override void Init()
    {
        songsUsed = new string[] { "sndOrientalInsomniac1", "sndOrientalInsomniac2", "sndOrientalInsomniac3" };

        mBossStageText = LoadLevelAsset<RDBossStageText>();
        mBossStageText.lowerText.color = Color.black;
        mBossStageText.upperText.color = Color.black;
        // Places the text at half the render width and height, which is the screen center, at
        // depth 20.
        mBossStageText.transform.localPosition = new Vector3(RDClass.Vfx.RDWidth * 0.5f, RDClass.Vfx.RDHeight * 0.5f, 20);

        
        heartExplodeType = HeartExplodeType.Instant;
        hpController = game.hpController;
        // Hidden until preactions shows it again at bar 2.
        hpController.gameObject.SetActive(false);
        int boss_hp = 24;
        if (GC.twoPlayerMode) 
        {
            boss_hp *= 2;
        }
        hpController.bossHP.SetMaxHP(boss_hp, false);
        dontAddEmptyStripsForPlayers = true;
        // A single cutscene span given as the pair (0, 38).
        cutsceneBarsDesc = new (int, int)[]{
            (0, 38),
        };

        ink.Load(DialogueFile);

        multiroom = true;
        // The slash skip jumps to bar 29, the last handmode bar before the interlude starts at bar
        // 30.
        game.barToSkipToOnSlash = 29;
    }

    /// <summary>
    /// Loads the four main background layers and sets the heart threshold; it yields one frame at
    /// the end.
    /// </summary>
    public override IEnumerator LoadBigAssets()
    {
        levelType = LevelType.Boss;
        // With 7, Is1HP becomes true once row 1 has 6 misses.
        missesToCrackHeart = 7f;
        bossActNum = 1;
        
        mSkyBackground = RDClass.Vfx.AddBgSingle("SkySS", 0);
        mGreenTrees = RDClass.Vfx.AddBgSingle("TreesSS").SetFPS(1.5f);
        mPagoda = RDClass.Vfx.AddBgSingle("PagodaSS");
        // The pagoda does not update itself; its scale is driven only by PulsePagoda tweens.
        mPagoda.updates = false;
        // The sakura plays this frame sequence at 9 fps and follows the beat in headbob style,
        // with customBeatMultiplier 2.
        mSakuraTree = RDClass.Vfx.AddBgSingle("SakuraTreeSS", new int[] { 0, 1, 2, 3, 0, 1 }, 9f).SetFollowBeat(FollowBeatType.HeadbobStyle);
        mSakuraTree.customBeatMultiplier = 2;
        stutter = room0.stutter;
        yield return null;
    }

    /// <summary>
    /// Only ID 1 does anything, and only when hiResVideoBloom is on. It then enables and tunes the
    /// camera's VideoBloom and turns on the room vignette; any other ID leaves the view unchanged.
    /// </summary>
    private void SetBgStyle(int ID)
    {
        if (ID == 1)
        {
            if (RDClass.Vfx.hiResVideoBloom)
            {
                VideoBloom component = tkCam.GetComponent<VideoBloom>();
                component.enabled = true;
                component.Tint = RDUtils.RGBAToColor(4284618239U);
                component.Threshold = 0.4f;
                component.KernelSize = 59f;
                component.MasterAmount = 2.18f;
                component.MediumKernelScale = 2.8f;
                component.HighQuality = false;
                room0.SetVignette(true);
            }
        }
    }

    /// <summary>
    /// Reports whether row 1 is one miss from cracking. Example: missesToCrackHeart 7 and rowMisses
    /// 6 gives 7 == 6 + 1, so true. Before bar 7 it is always false.
    /// </summary>
    public bool Is1HP() {
        if (conductor.barNumber < 7) {
            return false;
        }
        // This exact float equality holds for only one miss count, so after a seventh miss the
        // method returns false again.
        return game.currentLevel.missesToCrackHeart == game.rows[1].ent.rowMisses + 1f;
    }

    /// <summary>
    /// Called at the start of each preactions. In single-player mode, when row 1 is at 1 HP and
    /// beepCounter is above 0, it plays four beeps on crotchets 0 to 3 of the bars listed below and
    /// flashes the low-health text on each beat.
    /// </summary>
    public void PlayLowHealthIfLow() {
        if (GC.twoPlayerMode) {
            return;
        }
        if (!Is1HP()) {
            return;
        }
        // Once the four warning bars are used up, only an empty flash text is sent.
        if (beepCounter == 0) {
            RDClass.Vfx.FlashTextUI("", 0, 0, fontSize: 40);
            return;
        }
        int bar = conductor.barNumber;
        bool flashed = false;
        AudioMixerGroup mixerGroup = RDUtils.GetMixerGroup("LowHealthBeeps");
        // Bars 9, 13 and 17 also fall inside the 6 to 20 range of the default branch, so both
        // branches give the same four D-A beeps.
        switch(bar) {
            case 9:
            case 13:
            case 17:
                conductor.PlayBeatInCrotchets("sndLowHealthDA", 0f, 1f, mixerGroup, 1f, 0f);
                conductor.PlayBeatInCrotchets("sndLowHealthDA", 1f, 1f, mixerGroup, 1f, 0f);
                conductor.PlayBeatInCrotchets("sndLowHealthDA", 2f, 1f, mixerGroup, 1f, 0f);
                conductor.PlayBeatInCrotchets("sndLowHealthDA", 3f, 1f, mixerGroup, 1f, 0f);
                flashed = true;
                break;
            default: {
                // bar 6 - 20
                if (bar >= 6 && bar < 21) {
                    conductor.PlayBeatInCrotchets("sndLowHealthDA", 0f, 1f, mixerGroup, 1f, 0f);
                    conductor.PlayBeatInCrotchets("sndLowHealthDA", 1f, 1f, mixerGroup, 1f, 0f);
                    conductor.PlayBeatInCrotchets("sndLowHealthDA", 2f, 1f, mixerGroup, 1f, 0f);
                    conductor.PlayBeatInCrotchets("sndLowHealthDA", 3f, 1f, mixerGroup, 1f, 0f);
                    flashed = true;
                }
                break;
            }
        }
        // Bar 21 changes the pattern: two D-A beeps and then two C-sharp-A beeps.
        if (bar == 21) {
            conductor.PlayBeatInCrotchets("sndLowHealthDA", 0f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthDA", 1f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthCSharpA", 2f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthCSharpA", 3f, 1f, mixerGroup, 1f, 0f);
            flashed = true;
        }
        // Bar 22 plays only the morse sound; flashed stays false, so no text is shown and no
        // warning is used up.
        if (bar == 22) {
            conductor.PlayBeatInCrotchets("sndMelonMorse", 0f, 1f, null, 1f, 0f);
        }
        
        if (bar >= 26 && bar <= 29) {
            conductor.PlayBeatInCrotchets("sndLowHealthDA", 0f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthDA", 1f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthDA", 2f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthDA", 3f, 1f, mixerGroup, 1f, 0f);
            flashed = true;
        }
        // Bar 48 is left out of the 38 to 52 span, the same bar where preactions turns the beat
        // sounds off.
        if (bar >= 38 && bar < 53 && bar != 48) {
            conductor.PlayBeatInCrotchets("sndLowHealthEB", 0f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthEB", 1f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthEB", 2f, 1f, mixerGroup, 1f, 0f);
            conductor.PlayBeatInCrotchets("sndLowHealthEB", 3f, 1f, mixerGroup, 1f, 0f);
            flashed = true;
        }
        // For each of the four beats, two text flashes go out a quarter beat apart in two shades
        // of red. NarrateLowHealth is called on every beat, but its flag lets only the first call
        // schedule anything.
        if (flashed) {
            for(int i=0; i < 4; i++) {
                string s = RDString.Get("status.lowHealth");
                RDClass.Vfx.FlashTextUI("<color=red>" + s + "</color>\n", 0f+i, 0, 32);
                RDClass.Vfx.FlashTextUI("<color=#d23131ff>" + s + "</color>\n", 0.25f+i, 0, 32);
                NarrateLowHealth(0f+i);
            }
        } else {
            RDClass.Vfx.FlashTextUI("", 0, 0, fontSize: 40);
        }
        // Example: a warning at bar 9 takes beepCounter from 4 to 3, so at most four warning bars
        // play in a run.
        if (flashed) {
            beepCounter--;
        }
    }

    /// <summary>
    /// Schedules one spoken low-health notice at the given crotchet of the current bar. The flag is
    /// never cleared here, so it speaks once per level instance.
    /// </summary>
    private void NarrateLowHealth(float crotchet)
    {
        if (!this.narratedLowHealth)
        {
            scrExecuteOnCertainBeat.Add(delegate ()
            {
                Narration.Say(RDString.Get("status.lowHealth"), NarrationCategory.Notification, false, Array.Empty<NarrationActionName>());
            }, crotchet, null, false, false, RDLevelEditor.LevelEventType.None);
            this.narratedLowHealth = true;
        }
    }

    /// <summary>
    /// Runs the per-bar setup that must come first: the low-health check, then music, tempo, row
    /// creation, game state and beat-sound changes, chosen by the current bar number.
    /// </summary>
    public override void preactions()
    {
        PlayLowHealthIfLow();
        int bar = conductor.barNumber;
        switch (bar)
        {
            case 1:
                SetBgStyle(1);
                game.shadowRowStyle = ShadowRowStyle.HostToShadowIf2P;

                // The trees, pagoda and sakura start fully transparent; actions fades each one in
                // at bars 2 to 4.
                Color twi_color = new Color(1f, 1f, 1f, 0f);
                this.mGreenTrees.tiledSprite.color = twi_color;
                this.mPagoda.tiledSprite.color = twi_color;
                this.mSakuraTree.tiledSprite.color = twi_color;

                conductor.SetBPM(90f, true);
                // Song 0 is the first section; bar 53 switches to song 1 or to song 2, and bar 57
                // switches to song 2.
                PlayMusic(songsUsed[0]);
                RDClass.Vfx.BgColor(Color.white);
                conductor.crotchetsPerBar = 4;
                game.SetPlayerHitSounds(RowType.Classic, "sndReverbClap", "sndReverbClapP2", null, 1f, 1f, 1f, 1f, 1f, 1f, 0f, 0f, 0f);
                TurnBeatSoundsOn();
                break;
            case 2:
                hpController.gameObject.SetActive(true);
                break;
            case 5:
                petals1 = RDClass.Vfx.ShowParticlePreset("petals1", -1f);
                petals2 = RDClass.Vfx.ShowParticlePreset("petals2", -1f);
                petals3 = RDClass.Vfx.ShowParticlePreset("petals3", -1f);

                RDClass.Vfx.SetSpriteMode(SpriteMode.Outline, Color.black.WithAlpha(1), -1, 1, false);

                // Creates row 1 with the boss character. mBossCharacter is assigned only here, so
                // CustomPlayExpression, SetPossessed and FailLevel rely on this bar having run.
                game.MakeRow(RowType.Classic, 1, 0.5f, Character.SamuraiBoss, RDPlayer.P1, RDPlayer.P1);
                mBossCharacter = rows[1].ent.character;

                // In two-player mode the second boss comes from row 2, and row 1's boss switches
                // to the alternate look.
                if (GC.twoPlayerMode)
                {
                    mBossCharacter2 = rows[2].ent.character;
                    mBossCharacter.ChangeCharacter(Character.SamuraiBossAlt);
                }

                // Moves the petal playback time to 50 as soon as they appear.
                petals1.time = 50;
                petals2.time = 50;
                petals3.time = 50;

                // Without narration, the connect cues are skipped but the rest of bar 5 has
                // already run.
                if (!Narration.IsEnabled) { break; }
                conductor.PlayBeatInCrotchets("sndPatientConnect", 0, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1, rows[1].rowSoundPanAdjustedFor2P);
                if (GC.twoPlayerMode)
                {
                    // The second player's cue is two crotchets later, so the two cues do not
                    // overlap.
                    conductor.PlayBeatInCrotchets("sndPatientConnect", 2, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1, rows[2].rowSoundPanAdjustedFor2P);
                }
                break;
            case 6:
                game.gameState = GameState.Handmode;
                // Puts row 1 on beat from bar 1 through bar 999.
                OnBeatClassic(1, 1, 0f, 999);
                CustomPlayExpression("neutral");
                break;
            case 22:
                game.gameState = GameState.HandmodePreCutscene;
                OffBeat();
                break;
            case 26:
                game.gameState = GameState.Handmode;
                OnBeat();
                break;
            case 30:
                OffBeat();
                break;
            case 38:
                SetPossessed(2);
                game.gameState = GameState.Handmode;
                OnBeat();
                break;
            case 48:
                TurnBeatSoundsOff();
                break;
            case 49:
                TurnBeatSoundsOn();
                break;
            case 53:
                // If the boss HP is already at 0 or below by bar 53, the second song is skipped.
                // The outro song and disconnect cues play, and barNumber is rewritten to 57, so
                // bar logic carries on from the outro.
                if (hpController.bossHP.Health <= 0) {
                    PlayMusic(songsUsed[2]);
                    OffBeat();
                    PlayDisconnectCues();
                    conductor.barNumber = 57;
                } else {
                    PlayMusic(songsUsed[1]);
                }
                break;
            case 54:
                // Beat sounds stay off from bar 54 on; nothing shown turns them back on.
                TurnBeatSoundsOff();
                break;
            case 57:
                OffBeat();
                PlayMusic(songsUsed[2]);
                PlayDisconnectCues();
                break;
            // Bars 99 to 101 repeat the end sequence of actions bars 63 to 65: clear the
            // every-beat callbacks, show HP, black background, step the game-over screen and exit
            // after 3 seconds.
            case 99:
                conductor.crotchetsPerBar = 4;
                scrExecuteOnEveryBeat.Clear();
                hpController.Show(true);
                RDClass.Vfx.BgColor(Color.black);
                rankscreen.AdvanceGameover();
                rankscreen.AdvanceGameover();
                break;
            case 100:
                rankscreen.AdvanceGameover();
                break;
            case 101:
                rankscreen.ExitLevelAfterSeconds(3f);
                break;
        }
    }

    /// <summary>
    /// Plays the disconnect cue for row 1, and for row 2 two crotchets later in two-player mode.
    /// This happens only when narration is on and only once.
    /// </summary>
    private void PlayDisconnectCues() {
        if (Narration.IsEnabled && !playedDisconnectCue) {
            conductor.PlayBeatInCrotchets("sndPatientDisconnect", 0, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1, rows[1].rowSoundPanAdjustedFor2P);
            if (GC.twoPlayerMode) {
                conductor.PlayBeatInCrotchets("sndPatientDisconnect", 2, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1, rows[2].rowSoundPanAdjustedFor2P);
            }
            playedDisconnectCue = true;
        }
    }

    /// <summary>
    /// Gives row 1, and row 2 in two-player mode, a shaker beat sound at volume multiplier 0.3. Row
    /// 2 gets a fixed pitch of 1.3 so the two rows sound apart.
    /// </summary>
    private void TurnBeatSoundsOn()
    {
        rows[1].rowSound = "sndShaker";
        rows[1].rowSoundVolMultiplier = MinHealthPctToBeep;
        if (GC.twoPlayerMode)
        {
            rows[2].rowSound = "sndShaker";
            rows[2].rowSoundVolMultiplier = MinHealthPctToBeep;
            rows[2].rowSoundMinPitch = 1.3f;
            rows[2].rowSoundMaxPitch = 1.3f;
        }

    }

    /// <summary>
    /// Clears the row beat sounds; bar 48 silences them for one bar before bar 49 turns them back
    /// on.
    /// </summary>
    private void TurnBeatSoundsOff()
    {
        game.rows[1].rowSound = null;
        if (GC.twoPlayerMode)
        {
            game.rows[2].rowSound = null;
        }

    }

    /// <summary>
    /// Runs the visual and scripted events for each bar: backgrounds, pulses, stutters,
    /// obstructions, narration, dialogue and the final fades.
    /// </summary>
    public override void actions()
    {
        // The stutter cache is cleared every bar, even after a failure, before the failedLevel
        // check.
        if (stutter != null)
        {
            stutter.ClearStutterCache();
        }
        // After FailLevel sets failedLevel, no more bar events run, so the game-over sequence is
        // not disturbed.
        if (failedLevel)
        {
            return;
        }
        int bar = conductor.barNumber;
        switch (bar)
        {
            // Bars 1 to 4 each fade in one layer and append it to mBackgrounds, which sets the
            // indices used at bars 60 to 62.
            case 1:
                room0.stutter.enabled = true;
                game.gameState = GameState.Cutscene;
                mSkyBackground.FadeIn(1f);
                mBackgrounds.Add(mSkyBackground);
                NarrateDescription("BattlewornInsomniac.d1");
                break;
            case 2:
                mBossStageText.Play(1f, 1f, 1f);
                mGreenTrees.FadeIn(1f);
                mBackgrounds.Add(mGreenTrees);
                room0.showTextAboveBeatboxes = true;
                SetUpFlashMarginFeedback(RowType.Classic, 1f);
                RDClass.Vfx.rooms[0].enableSyncText = true;
                game.handControllerOnTop.SetHandsInFront(false);
                break;
            case 3:
                mPagoda.tiledSprite.anchor = tk2dBaseSprite.Anchor.LowerRight;
                mPagoda.transform.localPosition = new Vector3(RDClass.Vfx.RDWidth * 0.5f, -RDClass.Vfx.RDHeight * 0.5f, 2f);
                mPagoda.FadeIn(1f);
                mBackgrounds.Add(mPagoda);
                break;
            case 4:
                mSakuraTree.FadeIn(1f);
                mBackgrounds.Add(mSakuraTree);
                break;
            case 5:
                Narration.NarrateRowInfo(rows[1]);
                // Row 2's info is narrated two crotchets after row 1's.
                scrExecuteOnCertainBeat.Add(delegate
                {
                    Narration.NarrateRowInfo(rows[2]);
                }, 2f, null, false, false, RDLevelEditor.LevelEventType.None);
                break;
            case 6:
                // mBossCharacter was created in preactions at bar 5.
                xBossPosition = mBossCharacter.transform.position.x;
                // Six pagoda pulses repeat every bar, on beats 0, 0.5, 1, 2, 2.75 and 3. The
                // bigger 1.1 pulses fall on beats 1 and 3 and last longer.
                PulseOnEveryBar(1.03f, 0.2f, 0);
                PulseOnEveryBar(1.03f, 0.2f, 0.5f);
                PulseOnEveryBar(1.1f, 0.5f, 1f);
                PulseOnEveryBar(1.03f, 0.2f, 2f);
                PulseOnEveryBar(1.03f, 0.1f, 2.75f);
                PulseOnEveryBar(1.1f, 0.5f, 3f);
                break;
            case 9:
                SetPossessed(1);
                // In this first stutter section the third argument is always written as a beat
                // fraction divided by 2; from bar 39 it is divided by 4.
                stutter.AddStutter(1.00f, 1.00f, 0.333333333f/2, 3);
                stutter.AddStutter(3.00f, 3.00f, 0.5f/2, 2);
                break;
            case 10:
                NarrateDescription("BattlewornInsomniac.d2");
                stutter.AddStutter(2.50f, 2.50f, 0.333333333f/2, 3);
                stutter.AddStutter(3.00f, 3.00f, 0.25f/2, 8);
                break;
            case 11:
                stutter.AddStutter(2.00f, 2.00f, 1f/2, 2);
                break;
            case 12:
                stutter.AddStutter(2.00f, 2.00f, 0.5f/2, 4);
                stutter.AddStutter(3.00f, 3.00f, 0.5f/2, 4);
                break;
            case 13:
                MarginFlashFeedback();
                stutter.AddStutter(1.00f, 1.00f, 1f/2, 2);
                stutter.AddStutter(2.00f, 2.00f, 0.5f/2, 4);
                stutter.AddStutter(3.00f, 3.00f, 0.333333333f/2, 6);
                break;
            case 14:
                NarrateDescription("BattlewornInsomniac.d3");
                break;
            case 15:
                stutter.AddStutter(0.00f, 0.00f, 1f/2, 2);
                stutter.AddStutter(3.00f, 3.00f, 0.5f/2, 4);
                break;
            case 16:
                stutter.AddStutter(0.00f, 0.00f, 1f/2, 2);
                stutter.AddStutter(3.00f, 3.00f, 0.5f/2, 4);
                break;
            case 17:
                stutter.AddStutter(0.00f, 0.00f, 1f/2, 2);
                stutter.AddStutter(3.00f, 3.00f, 0.5f/2, 4);
                break;
            case 18:
                stutter.AddStutter(1.00f, 1.00f, 0.25f/2, 3);
                stutter.AddStutter(2.50f, 2.50f, 0.25f/2, 4);
                break;
            case 19:
                stutter.AddStutter(1.00f, 0.00f, 2f/2, 1, false, -4);
                stutter.AddStutter(1.50f, 1.50f, 2f/2, 2);
                // Stops the stutter at beat 3 of this bar.
                stutter.EndStutterOnBeat(3);
                break;
            case 20:
                stutter.AddStutter(0.00f, 0.00f, 1.5f/2, 2);
                stutter.AddStutter(1.00f, 1.00f, 1.5f/2, 2);
                stutter.AddStutter(2.50f, 2.50f, 0.25f/2, 4);
                break;
            case 21:
                stutter.AddStutter(0.00f, 0.00f, 1.5f/2, 2);
                stutter.AddStutter(1.00f, 1.00f, 1.5f/2, 2);
                stutter.AddStutter(3.00f, 3.00f, 0.5f/2, 4);
                break;
            case 22:
                if (!game.reducedFlash)
                {
                    RDClass.Vfx.Flash();
                }
                // Bars 22 to 25 are a cutscene: the pulses stop, the boss goes back to neutral and
                // the first dialogue runs.
                SetAllPulses(false);                
                SetPossessed(0);
                CustomPlayExpression("neutral");

                ink.Run("insomniac1");
                break;
            case 24:
                // Dead rows come back before handmode starts again at bar 26.
                game.ReviveDeadRows();
                break;
            case 26:
                game.gameState = GameState.Handmode;
                SetPossessed(1);
                // The same pulse objects made at bar 6 are turned back on, not created again.
                SetAllPulses(true);
                stutter.AddStutter(1.5f, 1.25f, 0.25f/2);
                stutter.AddStutter(1.625f, 1.5f, 0.25f/2);
                stutter.AddStutter(2f, 1.75f, 0.25f/2);
                stutter.AddStutter(2.125f, 2f, 0.25f/2);
                break;
            case 27:
                stutter.AddStutter(1.5f, 1.25f, 0.25f/2);
                stutter.AddStutter(1.625f, 1.5f, 0.25f/2);
                stutter.AddStutter(2f, 1.75f, 0.25f/2);
                stutter.AddStutter(2.125f, 2f, 0.25f/2);
                stutter.AddStutter(3f, 3f, 0.5f/2, 4, true);
                break;
            case 28:
                stutter.AddStutter(1.5f, 1.25f, 0.25f/2);
                break;
            case 29:
                stutter.AddStutter(1.5f, 1.25f, 0.25f/2);
                stutter.AddStutter(1.625f, 1.5f, 0.25f/2);
                stutter.AddStutter(2f, 1.75f, 0.25f/2);
                stutter.AddStutter(2.125f, 2f, 0.25f/2);
                break;
            case 30:
                game.handControllerOnTop.Show(false, false, false, false, false);
                // Bar 30 starts the interlude, which hides the main scene and builds arrMatrix.
                StartInterlude();
                break;
            case 31:
                ink.Run("insomniac2");
                break;
            case 34:
                NarrateDescription("BattlewornInsomniac.d4");
                break;
            case 36:
                game.ReviveDeadRows();
                ink.Run("insomniac3");
                break;
            case 37:
                // Both callbacks are timed within bar 37: at 2.5 the fourth dialogue and a camera
                // shake start, and at 3 the dialogue stops and play resumes.
                scrExecuteOnCertainBeat.Add(delegate
                {
                    ink.Run("insomniac4");
                    RDClass.Vfx.ShakeCam(60, Phase1HP);
                }, 2.5f, null, false, false, RDLevelEditor.LevelEventType.None);
                scrExecuteOnCertainBeat.Add(delegate
                {
                    ink.Stop(false);
                    game.gameState = GameState.Handmode;
                    RDClass.Vfx.FadeOut(0.3f);
                    // The boss's max HP is set to 12 for the second half, and doubled only when
                    // two players are still alive. Example: in two-player mode with one player
                    // down, it stays 12.
                    int boss_hp = 12;
                    if (GC.twoPlayerMode && game.playersAlive > 1)
                    {
                        boss_hp *= 2;
                    }
                    hpController.bossHP.SetMaxHP(boss_hp, false);
                }, 3f, null, false, false, RDLevelEditor.LevelEventType.None);
                break;
            case 38:
                game.handControllerOnTop.Show(true);
                RDClass.Vfx.Flash();
                // The petals switched off in StartInterlude come back, with playback time moved to
                // 200.
                petals1.gameObject.SetActive(true);
                petals2.gameObject.SetActive(true);
                petals3.gameObject.SetActive(true);

                petals1.time = 200;
                petals2.time = 200;
                petals3.time = 200;

                SetPossessed(2);
                RDClass.Vfx.Flash();
                RDClass.Vfx.FadeIn(0f);
                ShowMainBackgrounds(true);

                // scrVolumeTracker.ClearAll is called before the matrix layers are set to full
                // alpha. The one tracker added after it drives RDClass.Vfx.scrollYMultiplier, with
                // arguments 0.1 and 2.
                scrVolumeTracker.ClearAll();
                // This needs arrMatrix to have been built by StartInterlude at bar 30.
                foreach (Background matrix in arrMatrix)
                {
                    matrix.SetAlpha(1f);
                }
                scrVolumeTracker.Add(new scrVolumeTracker.RDSetter<float>(delegate (float s)
                {
                    RDClass.Vfx.scrollYMultiplier = s;
                }), 0.1f, 2f);
                break;
            case 39:
                stutter.AddStutter(1.00f, 1.00f, 0.5f/4, 2);
                stutter.AddStutter(1.25f, 1.00f, 1f/4, 2);
                stutter.AddStutter(2.50f, 1.00f, 1f/4, 1);
                stutter.AddStutter(2.75f, 1.00f, 0.5f/4, 2);
                stutter.AddStutter(3.50f, 3.00f, 2f/4, 1);
                break;
            case 40:
                stutter.AddStutter(0.50f, 0.50f, 0.333333333f/4, 3);
                stutter.AddStutter(1.00f, 1.00f, 0.333333333f/4, 3);
                stutter.AddStutter(1.75f, 1.75f, 0.333333333f/4, 3);
                stutter.AddStutter(2.25f, 2.25f, 0.333333333f/4, 3);
                break;
            case 41:
                Narration.Stop();
                stutter.AddStutter(0.00f, 0.00f, 1f/4, 8);
                stutter.AddStutter(2.00f, 2.00f, 2f/4, 2);
                stutter.AddStutter(3.00f, 3.00f, 0.666666666f/4, 3);
                // Shows the glitch overlay from beat 3.5 to beat 4.0 of this bar.
                AddObstruction(1, 3.5f, 0.5f);
                break;
            case 42:
                NarrateDescription("BattlewornInsomniac.d5");
                stutter.AddStutter(3.00f, 3.00f, 1f/4, 4);
                break;
            case 43:
                stutter.AddStutter(1.00f, 1.00f, 0.25f/4, 4);
                stutter.AddStutter(1.25f, 1.00f, 0.333333333f/4, 3);
                stutter.AddStutter(1.50f, 1.00f, 0.5f/4, 2);
                stutter.AddStutter(1.75f, 1.00f, 1f/4, 3);
                stutter.AddStutter(3.50f, 1.00f, 0.5f/4, 4);
                break;
            case 44:
                stutter.AddStutter(0.50f, 0.00f, 1f/4, 1);
                stutter.AddStutter(1.25f, 0.75f, 3f/4, 1);
                stutter.AddStutter(2.00f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.25f, 0.25f, 1f/4, 1);
                stutter.AddStutter(2.50f, 2.25f, 1f/4, 1);
                stutter.AddStutter(2.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(3.50f, 0.00f, 1f/4, 1);
                break;
            // Bar 53 repeats the bar 44 stutter pattern; the position of a case in the switch does
            // not matter.
            case 53:
                stutter.AddStutter(0.50f, 0.00f, 1f/4, 1);
                stutter.AddStutter(1.25f, 0.75f, 3f/4, 1);
                stutter.AddStutter(2.00f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.25f, 0.25f, 1f/4, 1);
                stutter.AddStutter(2.50f, 2.25f, 1f/4, 1);
                stutter.AddStutter(2.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(3.50f, 0.00f, 1f/4, 1);
                break;
            case 45:
                stutter.AddStutter(2.00f, 2.00f, 1f/4, 4);
                stutter.AddStutter(3.00f, 3.00f, 1f/4, 2);
                AddObstruction(1, 3.5f, 0.5f);
                break;
            case 46:
                NarrateDescription("BattlewornInsomniac.d6");
                stutter.AddStutter(1.25f, 0.00f, 2f/4, 1);
                stutter.AddStutter(1.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.00f, 0.75f, 1f/4, 1);
                stutter.AddStutter(2.25f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(3.00f, 3.00f, 2f/4, 2);
                break;
            case 47:
            case 50:
                stutter.AddStutter(1.25f, 0.00f, 2f/4, 1);
                stutter.AddStutter(1.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.00f, 0.75f, 1f/4, 1);
                stutter.AddStutter(2.25f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(3.00f, 3.00f, 2f/4, 2);
                break;
            case 48:
                // Three noise bursts during bar 48, the bar where the beat sounds are off.
                AddObstruction(2, 0.55f, 0.52f);
                AddObstruction(2, 1.32f, 0.55f);
                AddObstruction(2, 2.07f, 0.93f);
                break;
            case 49:
                stutter.AddStutter(1.25f, 0.00f, 2f/4, 1);
                stutter.AddStutter(1.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.00f, 0.75f, 1f/4, 1);
                stutter.AddStutter(2.25f, 0.00f, 1f/4, 1);
                stutter.AddStutter(2.75f, 0.00f, 1f/4, 1);
                stutter.AddStutter(3.00f, 3.00f, 2f/4, 2);
                AddObstruction(1, 3.5f, 0.5f);
                break;
            case 51:
            case 52:
                // In bars 51 and 52 the third argument is given as a plain value, not as a
                // fraction over 4.
                stutter.AddStutter(0.50f, 0.00f, 0.32f, 1);
                stutter.AddStutter(0.80f, 0.00f, 0.2f, 1);
                stutter.AddStutter(1.00f, 0.75f, 0.08f, 1);
                stutter.AddStutter(1.08f, 0.00f, 0.08f, 7);
                stutter.AddStutter(1.64f, 0.00f, 0.16f, 1);
                stutter.AddStutter(1.80f, 0.00f, 0.2f, 1);
                stutter.AddStutter(0.50f, 0.00f, 0.08f, 1);
                stutter.AddStutter(2.08f, 0.80f, 0.08f, 1);

                stutter.AddStutter(2.16f, 1.40f, 0.08f, 1);
                stutter.AddStutter(2.24f, 2.00f, 0.08f, 1);
                stutter.AddStutter(2.48f, 2.00f, 0.08f, 1);
                stutter.AddStutter(2.56f, 1.80f, 0.08f, 1);
                stutter.AddStutter(2.64f, 1.60f, 0.08f, 1);
                stutter.AddStutter(2.72f, 0.80f, 0.08f, 1);
                stutter.AddStutter(2.80f, 0.30f, 0.08f, 1);
                stutter.AddStutter(2.88f, 0.00f, 0.08f, 1);
                
                stutter.AddStutter(3.47f, 0.00f, 0.08f, 1);
                stutter.AddStutter(3.56f, 0.50f, 0.08f, 1);
                stutter.AddStutter(3.63f, 1.00f, 0.08f, 1);
                

                stutter.AddStutter(2.72f, 1.50f, 0.08f, 1);
                stutter.AddStutter(2.80f, 2.00f, 0.08f, 1);
                stutter.AddStutter(2.88f, 2.50f, 0.08f, 1);

                break;
            case 54:
            case 55:
            case 56:
                // Each of bars 54 to 56 shows the noise overlay from beat 0 to beat 3, fading it
                // in over two crotchets.
                AddObstruction(3, 0f, 3);
                break;
            case 57:
                RDClass.Vfx.ShakeCam(200, 30);
                RDClass.Vfx.ReverseFlash();
                Narration.NarrateRowInfo(rows[1], NarrateInfoType.Disconnect);
                // Row 2's disconnect is narrated two crotchets after row 1's, matching the timing
                // of the connect narration at bar 5.
                scrExecuteOnCertainBeat.Add(delegate
                {
                    Narration.NarrateRowInfo(rows[2], NarrateInfoType.Disconnect);
                }, 2f, null, false, false, RDLevelEditor.LevelEventType.None);
                break;
            case 58:
                SetPossessed(0);
                CustomPlayExpression("neutral");
                RDClass.Vfx.StopShakeCam();
                RDClass.Vfx.Flash();
                break;
            case 59:
                // Row 1 is removed after the boss goes back to neutral at bar 58.
                game.DeleteRow(1, 0f);
                break;
            case 60:
                NarrateDescription("BattlewornInsomniac.d7");
                hpController.Show(true);
                game.handControllerOnTop.Show(false, false, false, false, false);
                // Index 3 is the sakura, index 2 the pagoda and index 1 the trees; the sky at
                // index 0 stays.
                mBackgrounds[3].FadeOut(1f);
                break;
            case 61:
                mBackgrounds[2].FadeOut(1f);
                break;
            case 62:
                mBackgrounds[1].FadeOut(1f);
                break;
            case 63:
                conductor.crotchetsPerBar = 4;
                scrExecuteOnEveryBeat.Clear();
                hpController.Show(true);
                RDClass.Vfx.BgColor(Color.black);
                rankscreen.AdvanceGameover();
                rankscreen.AdvanceGameover();
                break;
            case 64:
                rankscreen.AdvanceGameover();
                break;
            case 65:
                rankscreen.ExitLevelAfterSeconds(3f);
                break;
        }
    }

    /// <summary>
    /// Plays the expression on the boss, and also on the second boss in two-player mode. Both are
    /// assigned at bar 5, so calls happen only from bar 6 on.
    /// </summary>
    private void CustomPlayExpression(string expression)
    {
        this.mBossCharacter.PlayExpression(expression);
        if (GC.twoPlayerMode)
        {
            this.mBossCharacter2.PlayExpression(expression);
        }

    }

    /// <summary>
    /// Registers a callback that pulses the pagoda every crotchetsPerBar beats, offset by beat, and
    /// keeps it so it can be toggled later.
    /// </summary>
    private void PulseOnEveryBar(float pulseScale, float pulseLength, float beat)
    {
        scrExecuteOnPeriodicBeat item = scrExecuteOnPeriodicBeat.Add(delegate
        {
            this.PulsePagoda(pulseScale, pulseLength);
        }, (float)conductor.crotchetsPerBar, beat);
        this.mPagodaPulses.Add(item);
    }

    /// <summary>
    /// The scale factor is squared before use, for example 1.03 gives about 1.061 and 1.1 gives
    /// 1.21. The pagoda jumps to that size and tweens back to one over pulseLength.
    /// </summary>
    private void PulsePagoda(float s, float pulseLength)
    {
        s = Mathf.Pow(s, 2);
        this.mPagoda.transform.localScale = new Vector3(s, s, 1f);
        // DOKill stops any scale tween still running, so pulses that come close together each
        // start from their own peak.
        this.mPagoda.transform.DOKill(false);
        this.mPagoda.transform.DOScale(Vector3.one, pulseLength);
    }

    private void SetAllPulses(bool active)
    {
        foreach (scrExecuteOnPeriodicBeat scrExecuteOnPeriodicBeat in this.mPagodaPulses)
        {
            scrExecuteOnPeriodicBeat.active = active;
        }
    }

    /// <summary>
    /// Switches to the interlude: the petals hide, the cutscene becomes skippable, the main
    /// backgrounds hide on a black background, and three matrix layers are created whose alpha
    /// follows scrVolumeTracker.
    /// </summary>
    private void StartInterlude()
    {
        if (!game.reducedFlash)
        {
            RDClass.Vfx.Flash();
        }
        petals1.gameObject.SetActive(false);
        petals2.gameObject.SetActive(false);
        petals3.gameObject.SetActive(false);

        alwaysSkippableCutscene = true;
        game.gameState = GameState.CutsceneSkippable;
        SetPossessed(0);
        CustomPlayExpression("neutral");

        ShowMainBackgrounds(false);
        RDClass.Vfx.BgColor(Color.black);

        arrMatrix = new Background[3];
        // The layers use background orders 5 to 7 and scales 0.75, 1.5 and 2.25.
        arrMatrix[0] = RDClass.Vfx.AddBg("Matrix/0", 0f).SetBackgroundOrder(5).SetScale(0.75f);
        arrMatrix[1] = RDClass.Vfx.AddBg("Matrix/1", 0f, 2f).SetBackgroundOrder(6).SetScale(1.5f);
        arrMatrix[2] = RDClass.Vfx.AddBg("Matrix/2", 0f, 3f).SetBackgroundOrder(7).SetScale(2.25f);

        scrVolumeTracker.Add(new scrVolumeTracker.RDSetter<float>((float s) =>
        {
            foreach (Background matrix in arrMatrix)
            {
                matrix.SetAlpha(s);
            }
        }), 0f, 5f);
    }

    /// <summary>
    /// Any mistake ends the stutter that is playing.
    /// </summary>
    public override void OnMistake(RowEntity ent = null)
    {
        this.stutter.EndCurrentStutter();
    }

    /// <summary>
    /// Turns the GameObjects of all four main background layers on or off together.
    /// </summary>
    private void ShowMainBackgrounds(bool visible)
    {
        foreach (Background background in this.mBackgrounds)
        {
            background.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Shows a shared overlay from playbeat to playbeat + length within the current bar. Type 1
    /// uses the glitch overlay and type 2 the noise overlay. Type 3 uses noise that fades in from
    /// alpha 0 over two crotchets.
    /// </summary>
    public void AddObstruction(int type, float playbeat, float length)
    {
        float time = 0f;
        Background obstruction = null;
        if (type == 1)
        {
            obstruction = RDClass.Vfx.fxGlitch;
        }
        else if (type == 2)
        {
            obstruction = RDClass.Vfx.fxNoise;
        }
        else if (type == 3)
        {
            obstruction = RDClass.Vfx.fxNoise;
            time = this.conductor.crotchet * 2f;
        }
        else
        {
            print("error NOT implemented");
        }
        // Only type 3 sets a fade time, so types 1 and 2 appear at whatever alpha the overlay
        // already has.
        if (time != 0f)
        {
            obstruction.SetAlpha(0f);
            ShortcutExtensionsTk2d.DOFade(obstruction.tiledSprite, 1f, time);
        }
        scrExecuteOnCertainBeat.Add(delegate
        {
            obstruction.visible = true;
        }, playbeat, null, false);
        scrExecuteOnCertainBeat.Add(delegate
        {
            obstruction.visible = false;
        }, (playbeat+length), null, false);
    }

    /// <summary>
    /// Marks the level as having no medal, hides both overlays, sets failedLevel so actions stops,
    /// and plays a game-over sequence on real-time delays. It returns true.
    /// </summary>
    public override bool FailLevel(RowEntity ent)
    {
        Persistence.SetLevelRank(game.levelIdentifier, Rank.NoMedal);
        RDClass.Vfx.fxGlitch.visible = false;
        RDClass.Vfx.fxNoise.visible = false;
        failedLevel = true;
        RDClass.Vfx.Flash();
        RDClass.Vfx.ShakeCam(30, Phase1HP);

        RDClass.Vfx.KillFlashTextUIAnimations();

        // The boss animators switch to EditorTime.
        mBossCharacter.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.EditorTime;
        if (GC.twoPlayerMode)
        {
            mBossCharacter2.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.EditorTime;
        }

        // The last argument true makes each DOTween delay ignore Unity's time scale. The steps
        // fire 2, 3, 5 and 8 seconds after the failure.
        DOVirtual.DelayedCall(2f, delegate
        {
            ent.heart.DoFinalCrack();
            ent.heart.transform.Rotate2D(0f);
        }, true);
        DOVirtual.DelayedCall(3f, delegate
        {
            RDClass.Vfx.SpotlightFocusFromCenter(xBossPosition, 0.5f, true, RDUtils.GetMixerGroup("FeedbackSoundsParent"));
            NarrateDescription("BattlewornInsomniac.GameOver");
        }, true);
        DOVirtual.DelayedCall(5f, delegate
        {
            CustomPlayExpression("gameover");
        }, true);
        DOVirtual.DelayedCall(8f, delegate
        {
            game.statusText.Show("status.bossFailRestart", true);
            // The restart bar layout is passed to PlayGameOverDialogue as this fixed integer list.
            GameOverBarInfo gInfo = new GameOverBarInfo(-1, new int[]{ 1, 1, 1, 1, 1, -2, -2, -2, -2, 1, -2, 1, 2 });
                
            PlayGameOverDialogue(new List<GameOverBarInfo>(), gInfo, "GameOver");
        }, true);
        // Clearing the periodic beat callbacks also stops the pagoda pulses.
        scrExecuteOnPeriodicBeat.Clear();
        return true;
    }

    /// <summary>
    /// Chooses the boss idle animation: 1 is headspin, 2 is headspin2, and 0 or any other value is
    /// neutral. It sets neutralAnimName on both bosses in two-player mode.
    /// </summary>
    private void SetPossessed(int possessed)
    {
        string anim_name = "neutral";
        if (possessed == 1)
        {
            anim_name = "headspin";
        }
        else if (possessed == 2)
        {
            anim_name = "headspin2";
        }

        mBossCharacter.neutralAnimName = anim_name;
        if (GC.twoPlayerMode)
        {
            mBossCharacter2.neutralAnimName = anim_name;
        }
    }

    /// <summary>
    /// Each hit deals damage to the boss based on its hit type; bar 53 checks the HP this lowers.
    /// </summary>
    public override void OnHit(HitType hitType, Beat beat = null)
    {
        hpController.bossHP.DealDamage(hitType);
    }
}
