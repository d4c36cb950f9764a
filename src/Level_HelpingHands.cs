/*
 * A level script that loads a second scrolling ward and a credits asset, then moves the credits
 * each frame by speeds that level events set. At bar 30, actions registers Update2 to run on every
 * update, starts the ward scrolling and resets creditsSpeed to zero. TweenCreditsSpeed and
 * BeginPreorders then change creditsSpeed, which Update2 reads along with preordersSpeed.
 * BeginCredits reparents room-1 rows under the credits so they travel with it, and EndCredits
 * returns them to room1's row container. Both speed setters kill the shared speedTween first, so
 * two tweens never fight over creditsSpeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using RDLevelEditor;
using TempoStudio.Core;
using UnityEngine;

/*
* Level Script for Level_HelpingHands.
*/
public class Level_HelpingHands : LevelBase
{
    // Level-Specific
    private RDMainWard room2Ward;
    private const float runningSpeed = 200f;
    private Tween speedTween;
    private RDCredits credits;
    public float creditsSpeed;
    public float preordersSpeed;

    public Level_HelpingHands(RDLevelData data) : base(data) { }

    // LOAD level-specific big assets here
    public override IEnumerator LoadBigAssets()
    {
        room2Ward = LoadLevelAsset<RDMainWard>();
        room2Ward.ToggleSeamless(true);
        room2Ward.transform.localPosition = new Vector3(7020, 99);
        room2Ward.scrollRoom = 2;

        // Destroys any credits object left by an earlier load before loading a new one, so
        // repeated loads keep only one copy.
        if(credits != null)
        {
            UnityEngine.Object.Destroy(credits.gameObject);
        }
        credits = LoadLevelAsset<RDCredits>();
        credits.credits.isHelpingHands = true;
        credits.credits.UpdateFont();
        RDUtils.MoveX(credits.transform, 3000f);
        credits.logo.playSounds = false;

        yield return null;
    }

    public override void preactions()
    {
        if (conductor.barNumber == 1)
        {
            game.handControllerOnTop.Show(false, false, false, false, false);
        }
    }

    public override void actions()
    {
        if (conductor.barNumber == 30)
        {
            // Update2 runs only from here onward, so before bar 30 the credits stay where
            // LoadBigAssets placed them.
            scrExecuteOnUpdate.Add(() => Update2(), false);
            room2Ward.scrollSpeed = runningSpeed;
            creditsSpeed = 0f;
        }
    }

    public void SetWardNight()
    {
        RDMainWard[] allWards = UnityEngine.Object.FindObjectsOfType<RDMainWard>();
        foreach (RDMainWard ward in allWards)
        {
            ward.SetNightMode(true);
        }
    }

    public void SetWardDay()
    {
        RDMainWard[] allWards = UnityEngine.Object.FindObjectsOfType<RDMainWard>();
        foreach (RDMainWard ward in allWards)
        {
            ward.SetNightMode(false);
        }
    }

    private RowEntity[] GetRoom1Rows()
    {
        List<RowEntity> output = new List<RowEntity>();
        foreach(var row in game.rows)
        {
            if(row.room == 1) output.Add(row.ent);
        }
        return output.ToArray();
    }

    public void BeginCredits()
    {
        foreach(var row in GetRoom1Rows())
        {
            // Passing true keeps each row's world position, so rows do not jump when reparented
            // and only move as the credits move.
            row.transform.SetParent(credits.transform, true);
        }
        credits.logo.Rewind();
    }

    public void EndCredits()
    {
        foreach (var row in GetRoom1Rows())
        {
            row.transform.SetParent(room1.rowContainer, true);
        }
    }

    public void BeginPreorders()
    {
        if (speedTween != null) speedTween.Kill();
        creditsSpeed = 0;
        credits.SwitchToPreorders();
    }

    public void TweenCreditsSpeed(float s, float d, string e)
    {
        if (speedTween != null) speedTween.Kill();

        // e must exactly match an Ease member name, or Enum.Parse throws and no tween starts.
        Ease ease = (Ease) Enum.Parse(typeof(Ease), e);
        // For example, s=300 and d=2 ramp creditsSpeed to 300 over two seconds, and Update2 picks
        // up each new value.
        speedTween = DOTween.To(() => creditsSpeed, x => creditsSpeed = x, s, d).SetEase(ease);
    }

    public void Update2()
    {
        // Only positive speeds move the credits: at 300 units per second and 60 frames per second,
        // the credits rise 5 units per frame.
        if(creditsSpeed > 0)
        {
            RDUtils.LocalMoveY(credits.transform, credits.transform.localPosition.y + creditsSpeed * Time.deltaTime);
        }
        if(preordersSpeed > 0)
        {
            RDUtils.LocalMoveX(credits.transform, credits.transform.localPosition.x - preordersSpeed * Time.deltaTime);
        }
    }
}
