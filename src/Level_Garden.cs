/*
 * Sets up a dancing couple and leaf particles. preactions sets a visual beat length multiplier of
 * 3 on every bar. At bar 1 it also creates a hidden couple character in room 0's row container.
 * ShowCouple, MoveCouple and HideCouple act on that instance, so they need bar 1's preactions to
 * have run first. ShowLeaves turns on three particle presets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using static GC;
using static UnityEngine.ParticleSystem;
public class Level_Garden : LevelBase
{
    private const int lightsNumber = 16;
    private GameObject[] lightBackgrounds;
    private scrChar couple;
    private ParticleSystem leaves1 = null;
    private ParticleSystem leaves2 = null;
    private ParticleSystem leaves3 = null;
    public Level_Garden(RDLevelData data) : base(data) { }

    public override IEnumerator LoadBigAssets()
    {
        // Room 2's rows are shifted to y = -30 while loading.
        room2.SetRowContainerY(-30);
        
        yield return null;
    }

    public void MoveCouple(int x)
    {
        // Every move takes 1.137 s, whatever the distance.
        float mvTime = 1.137f;
        this.couple.transform
            .DOLocalMoveX((float)x, mvTime, false)
            .SetEase(Ease.InOutQuad);
    }

    public void ShowCouple()
    {
        couple.gameObject.SetActive(true);
        couple.PlayExpression("dancing");
        couple.shaderDataSource = couple;
        // Shares row 0's entity shader data and pushes it into the couple's renderer, so the
        // couple is drawn with that row's shader settings.
        couple.shaderData = game.rows[0].ent.shaderData;
        couple.shaderData.SetPropertiesInRenderer(couple.shaderRenderer);
    }
     
    public void HideCouple()
    {
        couple.gameObject.SetActive(false);
    }

    public void ShowLeaves()
    {
        leaves1 = RDClass.Vfx.ShowParticlePreset("leaves1");
        leaves2 = RDClass.Vfx.ShowParticlePreset("leaves2");
        leaves3 = RDClass.Vfx.ShowParticlePreset("leaves3");
        leaves1.gameObject.SetActive(true);
        leaves2.gameObject.SetActive(true);
        leaves3.gameObject.SetActive(true);
    }

    public override void preactions()
    {
        conductor.visualBeatLengthMultiplier = 3;
        if (conductor.barNumber == 1)
        {
            // Destroys any couple left from an earlier pass through bar 1, so only one exists.
            if (this.couple != null) UnityEngine.Object.Destroy(this.couple.gameObject);
            this.couple = scrChar.Create(Character.DancingCouple, "dancing");
            GameObject coupleObj = this.couple.gameObject;
            coupleObj.transform.parent = this.game.rooms[0].rowContainer;
            coupleObj.transform.LocalMoveXY(83, 80);
            coupleObj.name = "CoupleDummy";
            this.couple.gameObject.SetActive(false);
        }
    }
    
}
