/*
 * Plays the game's opening, which is a dialogue cutscene followed by a one-button tutorial. Every
 * bar, preactions and actions read levelPhase to choose a handler. Bar 1 of TitleScreen builds the
 * scene and starts an ink coroutine, and the ink callbacks later move the phase to Tutorial. In
 * the tutorial, bars are counted from its first bar, and each relative bar arms beats and hit
 * callbacks that run further dialogue nodes. Relative bar 6 ends the tutorial, and LoadNextLevel
 * plays the closing node and loads levelToSkipTo, with dictIntro passed to each ink node.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDTools;
using UnityEngine;

public class Level_Intro : LevelBase
{
    /// <summary>
    /// Parent of both scene characters; RDClass.Vfx.CenterThis places it at bar 1, and the
    /// characters' x and y values are set under it.
    /// </summary>
    private UnityEngine.Transform sceneContainer;

    private scrChar farmer;
    /// <summary>
    /// Each reflection is a child of its character, so it follows the character's movement and
    /// can't be left behind when the parent moves.
    /// </summary>
    private scrChar farmer_reflection;

    private scrChar drIan;
    private scrChar drIan_reflection;

    private Background backgroundNotes;

    private GameObject rdBasement;

    private const float FadeInDuration = 3f;

    /// <summary>
    /// In Divekick mode the Tentacle takes the player's place, otherwise the Farmer does; both the
    /// cutscene character and the tutorial row use this.
    /// </summary>
    private Character characterToShow
    {
        get
        {
            return (!scnBase.isDivekick) ? Character.Farmer : Character.Tentacle;
        }
    }

    #region Tutorial variables

    /// <summary>
    /// preactions has no case for AfterTutorial, and actions handles only TitleScreen, Tutorial and
    /// OpeningCredits, so no per-bar logic runs once the tutorial ends.
    /// </summary>
    public enum LevelPhase
    {
        TitleScreen,
        FirstDialogue,
        Tutorial,
        AfterTutorial,

        OpeningCredits,
    }

    private LevelPhase levelPhase = LevelPhase.TitleScreen;
    /// <summary>
    /// Press count for relative bar 1, reset to 0 by both per-bar tutorial handlers; EveryBeat sets
    /// it to -999 so the seven-press check can't pass again in that bar.
    /// </summary>
    private float pressCount = 0f;
    private int relativeBar;

    /// <summary>
    /// -1 marks "not yet set"; the first Tutorial preactions call fixes it.
    /// </summary>
    private int firstBarOnTutorial = -1;
    /// <summary>
    /// -1 idle, 0 requested by PlayTutorialMusic, 1 playing; going through 0 makes the song start
    /// at the next bar's preactions instead of mid-bar.
    /// </summary>
    private int playTutorialMusic = -1;

    /// <summary>
    /// Ensures the miss-help dialogue is given at most once.
    /// </summary>
    private bool helpgiven = false;
    /// <summary>
    /// Set after the first hit or any miss; once true, the seven-press prompt can no longer fire.
    /// </summary>
    private bool hasHitOnce = false;

    /// <summary>
    /// Ink variables for every dialogue node here; Init fills P1ControlName.
    /// </summary>
    Dictionary<string, object> dictIntro = new Dictionary<string, object>() {};

    #endregion

    public override void Init()
    {
        multiroom = true;

        songsUsed = new string[] {
            "sndIntro2",
            "sndTutorial"
        };

        helpgiven = false;
        hideHandsAfterStart = true;
        // Booth builds count as a Tutorial and skip to OrientalInsomniac, while normal play counts
        // as Intro and skips to OrientalTechno.
        if (scnBase.isBooth)
        {
            levelType = LevelType.Tutorial;
            levelToSkipTo = Level.OrientalInsomniac;
        }
        else
        {
            levelType = LevelType.Intro;
            levelToSkipTo = Level.OrientalTechno;
        }
        // Hands stay hidden until Tutorial_Preactions sets shouldShow.
        game.handControllerOnTop.shouldShow = false;

        // Screen aspect relative to 16:9: 2560x1080 gives 2.370 / 1.778 ≈ 1.33, and 1920x1080
        // gives 1. It widens the vignette and the notes tiling.
        extraRatio = Screen.width * 1f / Screen.height / (16f / 9f);

        string VAR_P1ControlName = "P1ControlName";
        // Dictionary.Add throws if the key already exists, so this must run once per instance.
        if (scnBase.isGamepad || scnBase.isCustomButton)
        {
            if (!scnBase.isDivekick)
            {
                dictIntro.Add(VAR_P1ControlName, RDString.Get("dialogue.P1ControlName.customButton"));
            }
            else
            {
                dictIntro.Add(VAR_P1ControlName, RDString.Get("dialogue.P1ControlName.divekick"));
            }
        }
        else
        {
            dictIntro.Add(VAR_P1ControlName, RDString.Get("dialogue.P1ControlName"));
        }
    }

    public override IEnumerator LoadBigAssets()
    {
        yield return base.LoadBigAssets();
        // The notes backdrop loads hidden; PlayTutorialMusic shows and fades it in, and
        // ShowBasement hides it.
        backgroundNotes = RDClass.Vfx.AddBg("many_notes_tile_filled", -0.1f, -0.1f, false, 0);
        backgroundNotes.visible = false;
        backgroundNotes.tiledSprite.SortingOrder = 20;

        sceneContainer = new GameObject("sceneContainer").transform;

        // The dialogue file is loaded here, before either intro coroutine runs a node from it.
        ink.Load("diaIntro");

        #region RDBasement
        rdBasement = LoadLevelAsset<RDBasement>().gameObject;
        rdBasement.transform.localPosition = new Vector3(352f, 99f, 0);
        #endregion

        yield return null;
    }
    public override void preactions()
    {
        int currentBar = conductor.barNumber;
        // AfterTutorial has no case, so once the tutorial ends this does nothing.
        switch (levelPhase)
        {
            case LevelPhase.TitleScreen:
                ShowingLogo_Preactions(currentBar);
                break;
            case LevelPhase.FirstDialogue:
                FirstDialogue_Preactions(currentBar);
                break;
            case LevelPhase.Tutorial:
                Tutorial_Preactions(currentBar);
                break;
            case LevelPhase.OpeningCredits:
                OpeningCredits_Preactions(currentBar);
                break;
        }
    }

    public override void actions()
    {
        int currentBar = conductor.barNumber;
        switch (levelPhase)
        {
            case LevelPhase.TitleScreen:
                ShowingLogo_Actions(currentBar);
                break;
            case LevelPhase.Tutorial:
                Tutorial_Actions(currentBar);
                break;
            case LevelPhase.OpeningCredits:
                OpeningCredits_Actions(currentBar);
                break;
        }
    }

    #region ShowingLogo
    public void ShowingLogo_Preactions(int bar)
    {
        // Scene setup runs only on bar 1.
        if (bar == 1)
        {
            game.gameState = GameState.Cutscene;
            game.ShowCutsceneBars(true);

            // 82 BPM at 4 crotchets per bar with no song while the dialogue plays;
            // FirstDialogue_Preactions later switches to 88 BPM and 8.
            conductor.SetBPM(82f, true);
            conductor.crotchetsPerBar = 4;
            conductor.PlayNoSong();

            RDClass.Vfx.CenterThis(sceneContainer);

            drIan = scrChar.Create(Character.Ian, "typing");
            drIan.transform.parent = sceneContainer;
            drIan.x = -500;
            drIan.y = -27;
            // A negative x scale mirrors Ian horizontally.
            drIan.transform.localScale = new Vector3(-1, 1, 1);

            drIan_reflection = scrChar.Create(Character.Ian, "typing");
            drIan_reflection.name = Character.Ian.ToString() + "Reflection";
            drIan_reflection.transform.parent = drIan.transform;
            drIan_reflection.x = 0;
            drIan_reflection.y = -21;
            // A y scale of -1/3 flips the copy upside down and squashes it to a third of its
            // height, 21 units below its parent, at 40% opacity; the background layer at order 10
            // places it on the background sorting layer.
            drIan_reflection.transform.localScale = new Vector3(1, -1f/3, 1);
            drIan_reflection.usesOwnShaderData = true;
            drIan_reflection.shaderData.opacity = 0.4f;

            drIan_reflection.GetComponent<MeshRenderer>().sortingLayerName = RDSortingLayer.Background.ToString();
            drIan_reflection.GetComponent<MeshRenderer>().sortingOrder = 10;

            farmer = scrChar.Create(characterToShow, "neutral");
            farmer.name = "Farmer";
            farmer.transform.parent = sceneContainer;
            farmer.x = 220;
            farmer.y = -38;
            farmer.transform.localScale = new Vector3(1, 1, 1);

            farmer_reflection = scrChar.Create(characterToShow, "neutral");
            farmer_reflection.name = "FarmerReflection";
            farmer_reflection.transform.parent = farmer.transform;
            farmer_reflection.x = 0;
            farmer_reflection.y = -21;
            farmer_reflection.transform.localScale = new Vector3(1, -1f/3, 1);
            farmer_reflection.usesOwnShaderData = true;
            farmer_reflection.shaderData.opacity = 0.4f;

            farmer_reflection.GetComponent<MeshRenderer>().sortingLayerName = RDSortingLayer.Background.ToString();
            farmer_reflection.GetComponent<MeshRenderer>().sortingOrder = 10;

            // A 43% black overlay that the intro coroutines fade to clear over 3 seconds.
            room0.backgroundOverlay.SetColor(Color.black.WithAlpha(0.43f));

            // The booth path returns before changing the phase; BoothIntroSequence sets
            // FirstDialogue itself after its 1-second wait, so the phase stays TitleScreen until
            // then.
            if (scnBase.isBooth)
            {
                game.StartCoroutine(BoothIntroSequence());
                return;
            }
            
            game.StartCoroutine(IntroSequence());

            levelPhase = LevelPhase.FirstDialogue;
        }
    }

    public void ShowingLogo_Actions(int bar)
    {
    }

    #endregion

    #region FirstDialogue

    public void FirstDialogue_Preactions(int bar)
    {
        // Runs once after PlayTutorialMusic sets the flag to 0, because the flag becomes 1 here.
        if (playTutorialMusic == 0)
        {
            playTutorialMusic = 1;

            conductor.SetBPM(88f, true);
            conductor.crotchetsPerBar = 8;

            PlayMusic(songsUsed[1]);
        }
    }

    public void RunPart2Ish()
    {
        // The phase turns to Tutorial only when the node finishes, so tutorial bars start counting
        // after the dialogue.
        string nodeName = scnBase.isBooth ? "part2ish_EXPO" : "part2ish";
        
        ink.Run(nodeName, delegate {
            levelPhase = LevelPhase.Tutorial;
        }, dictIntro);
    }

    public void ShowArm()
    {
        // The hand controller is activated, slid in over 1 second and brought in front.
        game.handControllerOnTop.gameObject.SetActive(true);
        game.handControllerOnTop.SlideIn(1f);
        game.handControllerOnTop.SetHandsInFront(true, false);
    }

    public void EveryBeat()
    {
        // Runs 0.1 seconds after being scheduled, so it rechecks the condition in case a hit set
        // hasHitOnce meanwhile. The update callback may schedule several calls before the first
        // one fires, and setting pressCount to -999 makes the later calls fail. Beats stop during
        // the prompt and restart on row 1 when the node ends.
        if (!hasHitOnce && pressCount >= 7 && relativeBar == 1 && !hasHitOnce)
        {
            pressCount = -999f;
            game.StopBeats(false, -1);
            RDClass.Vfx.ShoutEffect();
            ink.Run("EveryBeat", delegate
            {
                game.OnBeat(1);
            }, dictIntro).Prolong(1).WaitForNextBarOnEnd();
        }      
    }

    #endregion

    #region Tutorial
    public void Tutorial_Preactions(int bar)
    {
        if (firstBarOnTutorial == -1)
        {
            // For example, if the first Tutorial preactions call comes at bar 12, this stores 11,
            // so bar 12 is relative 1 and bar 17 is relative 6.
            firstBarOnTutorial = bar - 1;
        }
        relativeBar = bar - firstBarOnTutorial;
        pressCount = 0;
        game.handControllerOnTop.shouldShow = true;

        game.handControllerOnTop.Show(true, false, false, false, false);

        switch (relativeBar)
        {
            case 1:
                room0.showTextAboveBeatboxes = true;

                // Runs every frame, counting presses. Once seven land on relative bar 1 without a
                // hit, it schedules EveryBeat; the per-bar reset keeps the count to one bar.
                scrExecuteOnUpdate.Add(delegate {
                    if (RDInput.anyPlayerPress)
                    {
                        pressCount += 1;
                    }
                    
                    if (pressCount >= 7 && relativeBar == 1 && !hasHitOnce)
                    {
                        Timer.Add(EveryBeat, 0.1f);
                    }
                });

                game.nurseCount = true;

                game.statusText.SetStatusText(RDString.Get("status.hitOnSeventhBeat"));

                LEDSign.showMarginError = true;

                game.OnBeatClassic(1, 1, 0, 999f, 1, SwingBeatType.Normal, false, 0f);
                // The first hit runs tutorial1Perfect, and hasHitOnce is set 0.1 seconds later.
                scrExecuteOnHit.Add(callTextHit, HitType.Hit, false, true, -1, true);
                scrExecuteOnHit.Add(delegate {
                    Timer.Add(delegate { hasHitOnce = true; }, 0.1f);
                }, HitType.Hit, false, true, -1, false);
                // Both miss kinds run the one-time help; a complete miss runs the no-input node.
                scrExecuteOnHit.Add(callTextMiss, HitType.JustMiss, true);
                scrExecuteOnHit.Add(callTextMiss, HitType.BigMiss, true);
                scrExecuteOnHit.Add(callTextMisscom, HitType.MissCompletely, true);
                break;
            case 2:
                // Relative bars 2 to 4 each restart the beat on row 1, freeze the conductor to
                // loop the beat, and add a hit handler for the next node.
                game.OnBeat(1);
                conductor.Freeze(PlayStyleChange.BeatLoopOnly);
                scrExecuteOnHit.Add(callTextHit2, HitType.Hit);
                break;
            case 3:
                game.OnBeat(1);
                conductor.Freeze(PlayStyleChange.BeatLoopOnly);
                scrExecuteOnHit.Add(callTextHit3, HitType.Hit);
                break;
            case 4:
                game.OnBeat(1);
                conductor.Freeze(PlayStyleChange.BeatLoopOnly);
                scrExecuteOnHit.Add(callTextHit4, HitType.Hit);
                break;
            case 5:
                game.OnBeat(1);
                game.nurseCount = false;
                conductor.Freeze(PlayStyleChange.BeatLoopOnly);
                // Clearing drops the earlier hit handlers, so a hit here runs only tutorial5.
                scrExecuteOnHit.Clear();
                scrExecuteOnHit.Add(callTextHit5, HitType.Hit);
                break;
            case 6:
                ShowDrGreyCutscene();
                break;
        }

    }

    public void Tutorial_Actions(int bar)
    {
        // Keeps relativeBar and the press reset in step on the actions pass too.
        pressCount = 0;
        relativeBar = bar - firstBarOnTutorial;
    }

    #endregion

    #region OpeningCredits
    public void OpeningCredits_Preactions(int bar)
    {
    }

    public void OpeningCredits_Actions(int bar)
    {
    }
    #endregion

    #region Cutscenes
    public IEnumerator IntroSequence()
    {
        // WaitForSeconds(0) resumes on a later frame, so the fades start after this bar's setup
        // has finished.
        yield return new WaitForSeconds(0f);

        // The overlay fades to clear and the vignette from 0 to 0.4, both over 3 seconds with
        // OutQuad; extraRatio widens the vignette for wide screens.
        room0.backgroundOverlay.sprite.DOColor(Color.clear, 3).SetEase(Ease.OutQuad);

        room0.SetVignette(true);
        room0.SetVignetteAlpha(0f);
        room0.vignette.DOFade(0.4f, 3).SetEase(Ease.OutQuad);
        room0.vignette.ScaleX(extraRatio);

        yield return new WaitForSeconds(1f);

        // part1 runs first, then part2ish, which leads into the tutorial.
        yield return ink.RunAndWait(null, "part1", delegate
        {
            RunPart2Ish();
        }, dictIntro, RDInk.PanelSide.Bottom);
        
    }

    public IEnumerator BoothIntroSequence()
    {
        room0.backgroundOverlay.sprite.DOColor(Color.clear, 3).SetEase(Ease.OutQuad);        

        yield return new WaitForSeconds(1f);

        // The LED sign shows the skip-tutorial text during the booth dialogue.
        LEDSign.status = RDString.Get("status.skipTutorial");
        levelPhase = LevelPhase.FirstDialogue;
        
        var part1Node = scnBase.isBooth ? "part1_EXPO" : "part1";
        
        yield return ink.RunAndWait(null, part1Node, delegate
        {
            RunPart2Ish();
        }, dictIntro, RDInk.PanelSide.Bottom);
    }

    public void PlayTutorialMusic()
    {
        // Setting 0 defers the music to the next FirstDialogue preactions call.
        playTutorialMusic = 0;

        Vector2 dimensions = backgroundNotes.tiledSprite.dimensions;
        
        // The tile is only widened: when the screen is narrower than 16:9, extraRatio is below 1
        // and the width is kept.
        if (extraRatio > 1)
        {
            backgroundNotes.tiledSprite.dimensions = new Vector2(dimensions.x * extraRatio, dimensions.y );
        }
        
        backgroundNotes.visible = true;
        backgroundNotes.tiledSprite.color = Color.white.WithAlpha(0.0f);
        backgroundNotes.tiledSprite.DOColor(Color.white, 0.5f);

        game.handControllerOnTop.gameObject.SetActive(true);
        // Hand mode is entered while the basement ambience fades out over 3 seconds.
        game.SetGameState(GameState.Handmode);

        rdBasement.GetComponent<RDEnvironment>().StopAmbiences(3);
    }

    public void ShowTutorial()
    {
    }

    public void ShowBasement()
    {
        // Reverses PlayTutorialMusic: the notes are hidden, cutscene mode and bars return, and the
        // ambience starts over 3 seconds.
        backgroundNotes.visible = false;

        RDClass.Vfx.BgColor(Color.black, 0);
        game.gameState = GameState.Cutscene;
        game.ShowCutsceneBars(true);
        RDClass.Vfx.SetHorizontalStripsVisible(false);

        rdBasement.GetComponent<RDEnvironment>().StartAmbiences(3);
    }

    void ShowDrGreyCutscene()
    {
        // Clears the LED text and removes row 1. AfterTutorial stops all further per-bar handling,
        // then a fade-out is queued, followed by a second callback with a 1f argument that starts
        // LoadNextLevel.
        LEDSign.status = "";
        game.OffBeat(1);
        game.DeleteRow(1);
        levelPhase = LevelPhase.AfterTutorial;
        scrExecuteOnCertainBeat.Add(delegate
        {
            RDClass.Vfx.FadeOut(0.5f, -1);
        });
        scrExecuteOnCertainBeat.Add(delegate
        {
            game.StartCoroutine(LoadNextLevel());
        }, 1f);
    }

    public IEnumerator LoadNextLevel()
    {
        string part2Node = scnBase.isBooth ? "part2_EXPO" : "part2";
        // The level change waits until the closing node has finished.
        yield return ink.RunAndWait(null, part2Node, null, dictIntro);

        FadeOutMusic(1f);

        rdBasement.GetComponent<RDEnvironment>().StopAmbiences(1f);

        // The 1-second wait matches the music and ambience fades, so both end before the level
        // changes.
        yield return new WaitForSeconds(1f);

        Persistence.SetFirstTimePlaying(false);
        // Outside booth mode, OrientalTechno's rank is set to the value -1 before loading.
        if (!scnBase.isBooth) Persistence.SetLevelRank(Level.OrientalTechno, (Rank)(-1), false);
        scnBase.GoToLevelWithEnum(levelToSkipTo);
    }

    public void CreateRow()
    {
        // Kills any tweens on the scene character before the row's character takes over.
        farmer.DOKill();
        game.repositionRows = false;
        Row row = game.MakeRow(RowType.Classic, 1, 1f, characterToShow, RDPlayer.P1, RDPlayer.P1, -1, false, 0, true);
        RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.black.WithAlpha(0.2f), -1, 1f, false);

        row.ent.animateCharacterEntrance = false;
        Transform characterTransform = row.ent.character.transform;
        // With the entrance animation off and x at 0, the row character appears in place.
        characterTransform.localPosition =
            characterTransform.localPosition.WithX(0f);
        
        if (Narration.IsEnabled)
        {
            // With narration on, a connect cue plays and the row's details are narrated.
            scrConductor.PlayImmediately("sndPatientConnect", 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, 0, false, false, false);
            Narration.NarrateRowInfo(row, NarrateInfoType.Connect);
        }
    }

    #endregion

    public RDInk DiaTutorialHit(string node)
    {
        // The play style is set to change on the next bar before the node runs; callers ignore the
        // returned RDInk.
        conductor.SetPlayStyle(PlayStyleChange.OnNextBar, false);
        return ink.Run(node, dictionary: dictIntro);
    }

    void callTextMiss()
    {
        hasHitOnce = true;
        // A miss also sets hasHitOnce immediately, which ends the seven-press prompt.
        if (!helpgiven)
        {
            helpgiven = true;
            game.StopBeats(false, -1);
            ink.Run("tutorial1Miss", delegate
            {
                game.OnBeat(1);
            }, dictIntro).Prolong(2).WaitForNextBarOnEnd();
            // The beat stops now; the node's end callback restarts it.
            game.OffBeat(1);
        }
    }

    void callTextMisscom()
    {
        hasHitOnce = true;
        // This has no helpgiven guard, so every complete miss runs the node.
        ink.Run("tutorial1NoInput", dictionary: dictIntro);
    }

    void callTextHit()
    {
        DiaTutorialHit("tutorial1Perfect");
    }

    void callTextHit2()
    {
        DiaTutorialHit("tutorial2");
    }

    void callTextHit3()
    {
        DiaTutorialHit("tutorial3");
    }

    void callTextHit4()
    {
        DiaTutorialHit("tutorial4");
    }

    void callTextHit5()
    {
        // The last tutorial node; the beat on row 1 is stopped at once.
        ink.Run("tutorial5", dictionary: dictIntro).Prolong(0).JumpOnEnd();
        game.OffBeat(1);
    }

    /// <summary>
    /// Stays 1 until Init computes it from the screen size.
    /// </summary>
    float extraRatio = 1;
}
