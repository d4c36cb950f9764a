using RDLevelEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TempoStudio.Core;
using UnityEngine;

/*
* Level Script for Level_Injury.
*/
public class Level_Injury : LevelBase
{
    // Level-specific
    private scrInjuryBubbles injuryBubbles;
    private BubbleMask bubbleMask;
    private Collider2D[] bubbleShapes;
    private RDHoodiePhone phone;
    private const float phoneScreenSizeX = 480f;
    private const float phoneScreenSizeY = 280f;
    private const float bottomHandY = -150f;
    private bool ballInited;
    private bool wardScrolling;
    private float wardScrollSpeed;
    private float fallingBaseballsBaseSpd = -1f;
    private float wardStartX;
    private float wardDistance;
    private const float seamlessPartWidth = 510f;

    private float phoneRoomX;
    private CustomSprite janitorTV;
    private List<RDLevelEditor.LevelEvent_MakeSprite> spriteData;

    private RDAthleteWard _stadium;
    private RDAthleteWard _physioWard;
    private RDMainWard _ward;
    private Tween bubbleTween, phoneTween, streamTween;

    /// <summary>
    /// Each ward is looked up once and then cached in its backing field.
    /// </summary>
    private RDAthleteWard stadium
    {
        get
        {
            if (_stadium == null) _stadium = room0.athleteWard.GetComponent<RDAthleteWard>();
            return _stadium;
        }
    }

    private RDAthleteWard physioWard
    {
        get
        {
            if (_physioWard == null) _physioWard = room1.athleteWard.GetComponent<RDAthleteWard>();
            return _physioWard;
        }
    }

    private RDMainWard ward
    {
        get
        {
            if (_ward == null) _ward = room2.hospitalWard.GetComponent<RDMainWard>();
            return _ward;
        }
    }

    public Level_Injury(RDLevelData data) : base(data) { }

    // LOAD level-specific big assets here
    public override IEnumerator LoadBigAssets()
    {
        injuryBubbles = LoadLevelAsset("RDAthleteWard/Injury/BubbleParticles").GetComponent<scrInjuryBubbles>();

        // Move everything to the start position.
        float startY = RDClass.Vfx.RDHeight;
        RDUtils.LocalMoveXY(injuryBubbles.bubbleWallTrans, 0, startY);
        RDUtils.LocalMoveXY(injuryBubbles.bubbleTrans, 0, startY);
        RDUtils.LocalMoveXY(injuryBubbles.barrierTrans, 0, startY - 16); // There's an offset, cba to figure out why
        MoveBubblesToRoom(0); // Starting room, so it aligns more quickly

        // We have to have the whole system active for this to start up centered on the sprite
        injuryBubbles.ToggleSystems(false);

        // This is used for the bubble mask (cutscene only)
        bubbleMask = LoadLevelAsset("RDAthleteWard/Injury/BubbleMask").GetComponent<BubbleMask>();
        bubbleMask.shapes.Add(new GameObject("Bubble Shape Circle").AddComponent<CircleCollider2D>());
        bubbleMask.shapes.Add(new GameObject("Bubble Shape Square").AddComponent<BoxCollider2D>());
        // Passing false keeps local values, so the shapes are positioned in room 3's local space.
        bubbleMask.transform.SetParent(game.rooms[3].transform, false);

        foreach (Collider2D shape in bubbleMask.shapes)
        {
            shape.transform.parent = bubbleMask.transform;
            // Circle starts small (0 causes problems, so we do min 1)
            if (shape is CircleCollider2D) (shape as CircleCollider2D).radius = 1f;
        }

        // The phone
        phone = LoadLevelAsset("RDHoodiePhone/RDHoodiePhone").GetComponent<RDHoodiePhone>();
        phoneRoomX = 6000;
        // The phone starts horizontally centred in the stretch that begins at phoneRoomX, and 0.75
        // of a screen height down.
        RDUtils.LocalMoveX(phone.transform, phoneRoomX + RDClass.Vfx.RDWidth * 0.5f);
        RDUtils.LocalMoveY(phone.transform, -RDClass.Vfx.RDHeight * 0.75f);

        // Used for syncing TV
        spriteData = RDLevelData.current.sprites;
        yield return null;
    }

    public override void preactions()
    {
        int bar = conductor.barNumber;
        if (bar == 1)
        {
            // Recreate the rendertexures at a higher resolution
            room3.renderTexture.Release();
            // The camera and quad are repointed below, so nothing keeps using the destroyed
            // texture.
            UnityEngine.Object.Destroy(room3.renderTexture);
            RenderTexture newTexture1 = RDClass.Vfx.CreateRenderTexture(1, "Debug", 16);
            room3.renderTexture = newTexture1;
            room3.camera.targetTexture = newTexture1;
            room3.quadMaterial.mainTexture = newTexture1;

            // Room 2 follows the level's full-resolution setting, while room 3 above is always
            // created at scale 1.
            int scale = game.currentLevel.fullResolutionRenderTextures
                ? 0
                : GC.RoomRenderTextureScale;

            room2.renderTexture.Release();
            UnityEngine.Object.Destroy(room2.renderTexture);
            RenderTexture newTexture2 = RDClass.Vfx.CreateRenderTexture(scale, "Debug", 24);
            room2.renderTexture = newTexture2;
            room2.camera.targetTexture = newTexture2;
            room2.quadMaterial.mainTexture = newTexture2;
        }

        // This runs every bar, not only at bar 1.
        stadium.PrepareBaseballs(bar);
    }

    public override void OnHit(HitType hitType, Beat beat = null)
    {
        stadium.HitBaseball(hitType, beat);
    }

    public override void actions()
    {
    }

    //---------------------------------------------Bubbles on/off
    public void ToggleBubbles(bool on)
    {
        injuryBubbles.ToggleSystems(on);
    }

    //---------------------------------------------Vertically flip bubbles
    public void FlipBubbles(bool flipped)
    {
        injuryBubbles.transform.localRotation = Quaternion.Euler(0, 0, flipped ? 180f : 0f);
    }

    //---------------------------------------------Teleport bubbles to a different room
    public void MoveBubblesToRoom(int room)
    {
        // Animator doesn't play while the game is paused, so we have to move the particles manually
        RDUtils.LocalMoveX(injuryBubbles.transform, 3000f * room + RDClass.Vfx.RDWidth * 0.5f);
    }

    //---------------------------------------------Move bubbles vertically to a certain Y %
    public void MoveBubbles(float percent, float durBeats, string easeType)
    {
        // An unknown ease name makes this call do nothing, unlike the other methods, where
        // Enum.Parse throws.
        if (!Enum.TryParse(easeType, out Ease ease)) return;
        if (bubbleTween != null) bubbleTween.Kill();

        // The length is converted from beats to seconds starting at the current beat.
        float time = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
        // 50% is the centre, 0% is -RDHeight/2 and 100% is +RDHeight/2. For example, 75% gives
        // RDHeight * 0.25.
        float destY = RDClass.Vfx.RDHeight * ((percent - 50f) / 100f);

        // Killing the tween, whether on completion or by a newer call, snaps to its target, so the
        // next move starts from there.
        bubbleTween = injuryBubbles.transform.DOLocalMoveY(destY, time).SetEase(ease).OnKill(() =>
        {
            RDUtils.LocalMoveY(injuryBubbles.transform, destY);
        });
    }

    //---------------------------------------------Begin bubble masking
    public void RunBubbleMask()
    {
        bubbleMask.playing = true;
    }

    //---------------------------------------------Pause the bubble masking
    public void PauseBubbleMask()
    {
        bubbleMask.playing = false;
    }

    //---------------------------------------------Stop bubble masking by disabling the entire GO
    public void DisableBubbleMask()
    {
        bubbleMask.gameObject.SetActive(false);
    }

    //---------------------------------------------Activates the masking GO
    public void EnableBubbleMask()
    {
        bubbleMask.gameObject.SetActive(true);
    }

    //---------------------------------------------Move a bubble shape within the mask
    public void MoveBubbleShape(int shapeID, float x, float y, float duration, string easeString)
    {
        Ease ease = Enum.Parse<Ease>(easeString);
        var tra = bubbleMask.shapes[shapeID].transform;
        // A value of 100 maps to 352 on x and 198 on y. For example, x = 50 gives 176. An
        // out-of-range shapeID throws.
        Vector2 dest = new Vector2(x / 100 * 352, y / 100 * 198);

        // This tween is not stored, so overlapping calls on the same shape are not cancelled.
        tra.DOLocalMove(dest, duration).SetEase(ease);
    }

    //---------------------------------------------Scale a bubble shape within the mask
    public void ScaleBubbleShape(int shapeID, float x, float y, float duration, string easeString)
    {
        Ease ease = Enum.Parse<Ease>(easeString);

        bubbleMask.shapes[shapeID].transform.DOScale(new Vector2(x, y), duration).SetEase(ease);
    }

    //---------------------------------------------Toggle lights on/off
    public void ToggleScoreboardLights(bool on)
    {
        stadium.usingLights = on;

        // Forcibly turn off lights
        if (on) ClearAllScoreboardLights();
    }

    //---------------------------------------------Set a string of scoreboard lights
    public void SetScoreboardLights(bool home, string text, int startIndex)
    {
        stadium.SetScoreboardLightsWithString(home, text, startIndex, true);
    }

    //---------------------------------------------Turn off a string of scoreboard lights
    public void ClearScoreboardLights(bool home)
    {
        stadium.ClearScoreboardLights(home);
    }

    //---------------------------------------------Turn off all scoreboard lights
    public void ClearAllScoreboardLights()
    {
        stadium.ClearAllLights();
    }

    // **********************************************************************************
    // ------------------------------------Hoodie Phone
    //---------------------------------------------Toggle the phone as a whole
    public void TogglePhone(bool on)
    {
        phone.gameObject.SetActive(on);
    }

    //---------------------------------------------Toggle the stream inside the phone
    public void ToggleStream(bool on)
    {
        phone.ToggleStream(on);
    }

    //---------------------------------------------Toggle just the stream UI (Background, Profile, Name)
    public void ToggleStreamUI(bool on)
    {
        phone.ToggleStreamUI(on, 0);
    }

    //---------------------------------------------Moves the phone to a position
    public void MovePhone(float xPerc, float yPerc, float durBeats, string easeStr)
    {
        float x = xPerc / 100 * RDClass.Vfx.RDWidth;
        float y = yPerc / 100 * RDClass.Vfx.RDHeight;
        // xPerc 50 with yPerc -75 reproduces the start position set in LoadBigAssets.
        Vector2 dest = new Vector2(x + phoneRoomX, y);

        if(phoneTween != null) phoneTween.Kill();

        // A duration of 0 moves the phone at once. In that case the ease string is never parsed.
        if (durBeats != 0)
        {
            float duration = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
            Ease ease = Enum.Parse<Ease>(easeStr);
            phoneTween = phone.transform.DOLocalMove(dest, duration).SetEase(ease);
        }
        else
        {
            RDUtils.LocalMoveXY(phone.transform, dest.x, dest.y);
        }
    }

    //---------------------------------------------Moves the stream within the phone
    public void MoveStream(float yPerc, float durBeats, string easeStr)
    {
        // 50% centres the stream. 0% gives -140 and 100% gives 140.
        float y = (yPerc - 50f) / 100 * phoneScreenSizeY;
        Vector2 dest = new Vector2(0, y);

        if(streamTween != null) streamTween.Kill();

        if (durBeats != 0)
        {
            float duration = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
            Ease ease = Enum.Parse<Ease>(easeStr);
            streamTween = phone.streamPivot.DOAnchorPos(dest, duration).SetEase(ease);
        }
        else
        {
            phone.streamPivot.anchoredPosition = dest;
        }
    }

    //---------------------------------------------Shows/Hides the stream UI
    public void ShowOrHideStreamUI(bool show, float durBeats)
    {
        float duration = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
        phone.ToggleStreamUI(show, duration);
    }

    //---------------------------------------------Moves the hand vertical on the phone
    public void MoveHand(float yPerc, float durBeats, string easeStr)
    {
        // 100% puts the hand at 0, and 0% puts it at bottomHandY, which is -150.
        float y = bottomHandY * (1f - yPerc / 100f);
        float duration = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
        Ease ease = Enum.Parse<Ease>(easeStr);

        phone.MoveHand(new Vector2(0, y), duration, ease);
    }

    //---------------------------------------------Toggles the hand from being pressed or not
    public void ToggleHandPress(bool pressing, float durBeats, string easeStr)
    {
        float duration = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
        Ease ease = Enum.Parse<Ease>(easeStr);
        phone.ToggleHandPress(pressing, duration, ease);
    }

    // **********************************************************************************
    // ------------------------------------Transferable Rows
    //---------------------------------------------Sets the transfer target of a source line
    public void SetTransferTargetForRow(int sourceRow, int destRow)
    {
        game.rows[sourceRow].transferTarget = destRow;
    }


    // **********************************************************************************
    // ------------------------------------Baseball Room Section
    //---------------------------------------------Toggles the baseball mode
    public void ToggleBaseball(bool on)
    {
        var room = room2;
        room.rotatingVoxelMode = on;

        if(on)
        {
            room.voxelObj.baseball.SetActive(true);
            room.voxelObj.SetFallingBaseballs(false);
            room.voxelObj.SetVoxelMode(RotatingVoxelMode.Baseball);
        }

        // The volume hook is added only once. Scale is taken relative to the pivot's scale at that
        // first call, and applies only while the voxel object is active.
        if (!ballInited)
        {
            var startScale = room.voxelObj.baseballPivot.localScale;
            scrVolumeTracker.Add(s => 
            {
                if (room.voxelObj.gameObject.activeSelf)
                {
                    var t = room.voxelObj.baseball.transform;
                    t.localScale = startScale * s;
                }
            }, 1.5f, 2.5f);

            ballInited = true;
        }
    }

    //---------------------------------------------Toggles falling baseballs particles in the background of room 2
    public void ToggleFallingBaseballs(bool on)
    {
        var room = room2;
        // Turning this off only clears rotatingVoxelMode. The baseball and particle states are
        // left as they are.
        room.rotatingVoxelMode = on;

        if (on)
        {
            room.voxelObj.baseball.SetActive(false);
            room.voxelObj.SetFallingBaseballs(true);
        }
    }

    public void SetFallingBaseballsSpeed(float spdPercent)
    {
        // The main module is a handle, so writing to this copy still changes the particle system.
        var m = room2.voxelObj.fallingBaseballs.GetComponent<ParticleSystem>().main;
        // The -1 sentinel captures the original speed on the first call, so each percentage is
        // relative to it rather than compounding. With a base of 1, 50% gives 0.5 and a later 200%
        // gives 2.
        if(fallingBaseballsBaseSpd == -1f) fallingBaseballsBaseSpd = m.simulationSpeed;
        m.simulationSpeed = fallingBaseballsBaseSpd * (spdPercent / 100f);
    }

    // **********************************************************************************
    // ------------------------------------Physio Ward Section
    //---------------------------------------------Fade the foreground object in the ward
    public void FadePhysioFG(float opPercent, float durBeats)
    {
        float dur = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
        physioWard.physioFg.DOFade(opPercent / 100f, dur);
    }

    //---------------------------------------------Fade the drawn lights in the ward
    public void FadePhysioLights(float opPercent, float durBeats)
    {
        float dur = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
        physioWard.TweenPhysioLightingAlpha(opPercent / 100f, dur);
    }

    // **********************************************************************************
    // ------------------------------------Main Ward Section
    //---------------------------------------------Start scrolling the main ward layer
    public void StartWardScroll(float scrollSpeed)
    {
        wardScrollSpeed = scrollSpeed;
        wardScrolling = true;
        scrExecuteOnUpdate.Add(() => WardUpdate(), false);

        // Reset to right end
        RDUtils.LocalMoveX(ward.transform, 7530);
        // wardDistance is not reset, so a restart continues from the same phase of the 510-unit
        // loop.
        wardStartX = ward.transform.localPosition.x;

        // Seamless parallax manual work
        ward.seamlessExtra.SetActive(true);
        ward.rightEnd.SetActive(false);
    }

    //---------------------------------------------Stop scrolling the main ward layer
    public void StopWardScroll()
    {
        wardScrolling = false;
    }

    //---------------------------------------------Updates main ward position
    public void WardUpdate()
    {
        if (wardScrolling)
        {
            float time = Time.deltaTime;
            wardDistance += time * wardScrollSpeed;
            // The offset wraps every seamlessPartWidth. For example, a distance of 600 gives 90,
            // so x = 7530 - 90 = 7440.
            float modDis = wardDistance % seamlessPartWidth;

            RDUtils.LocalMoveX(ward.transform, wardStartX - modDis);
        }
    }

    // **********************************************************************************
    // ------------------------------------Janitor TV Section
    //---------------------------------------------Sync the janitor tv's magenta face to match the mage butterfly's hearbeat parts
    public void ToggleJanitorTVSync(bool on)
    {
        // Only look it up if we don't have it already
        if (janitorTV == null)
        {
            string finder = "JanitorTV";
            // If several sprites match, the last match wins. The sprite must exist, or janitorTV
            // stays null and the next line throws.
            for (int i = 0; i < spriteData.Count; i++)
            {
                if (spriteData[i].filename == finder)
                {
                    janitorTV = sprites[spriteData[i].spriteId];
                }
            }
        }
        // Passing null detaches the per-frame callback.
        janitorTV.customAnimation.onClipFrameUpdate = on ? JanitorTVUpdate : null;

    }

    //---------------------------------------------Executes adjustments on every frame of the JanitorTV asset
    private void JanitorTVUpdate(CustomAnimation anim, CustomAnimationClip clip, int frame)
    {
        // Odd frames use 179 and even frames use 177, both minus half the width, so the pivot
        // alternates by 2 units.
        float newX = ((frame % 2 != 0 ? 179 : 177) - RDClass.Vfx.RDWidth / 2f);
        RDUtils.LocalMoveX(room0.renderQuadPivot, newX);
    }
}
