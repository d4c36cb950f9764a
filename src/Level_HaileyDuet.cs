/*
 * Controls a bubble mask, a set of sunset backgrounds, café layering and a thrown coffee cup.
 * LoadBigAssets loads the bubble mask into room 3 with a circle shape at index 0 and a square at
 * index 1. The shapeID arguments of MoveBubbleShape and ScaleBubbleShape refer to these indexes.
 * It also builds four hidden backgrounds. At bar 1, preactions hides room 0's spectrum and gives
 * room 3 a new render texture at scale 1. The other public methods toggle or animate these pieces
 * one at a time.
 */
using DG.Tweening;
using RDLevelEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level_HaileyDuet : LevelBase
{
    private BubbleMask bubbleMask;
    private Background sunset, city, foreground, glow, couple;
    private Background[] intimateBackgrounds;
    private RDCoffeeShop coffeeShopBg, coffeeShopFg;
    int nicoleSortingOrder;
    int nicoleSortingLayer;

    public Level_HaileyDuet(RDLevelData data) : base(data) { }
    public override IEnumerator LoadBigAssets()
    {
        //bubbles
        bubbleMask = LoadLevelAsset("RDAthleteWard/Injury/BubbleMask").GetComponent<BubbleMask>();

        bubbleMask.shapes.Add(new GameObject("Bubble Shape Circle").AddComponent<CircleCollider2D>());
        bubbleMask.shapes.Add(new GameObject("Bubble Shape Square").AddComponent<BoxCollider2D>());

        bubbleMask.transform.SetParent(game.rooms[3].transform, false);

        foreach (Collider2D shape in bubbleMask.shapes)
        {
            shape.transform.parent = bubbleMask.transform;
            if (shape is CircleCollider2D circle)
            {
                // Only the circle gets a radius; the square keeps its default size.
                circle.radius = 1.0f;
            }                
        }

        //backgrounds
        int sortingOrder = 1;
        // The order is sunset, city, couple, foreground. All are at sorting order 1, set not to
        // follow the camera, and hidden right after creation.
        intimateBackgrounds = new Background[]
        {
            sunset = RDClass.Vfx.AddBg("IntimateNew_Sunset/0", 0f, 0f, false, sortingOrder).SetFollowCamera(false),
            city = RDClass.Vfx.AddBg("IntimateNew_CityScape/0", 0f, 0f, false, sortingOrder).SetFollowCamera(false),
            couple = RDClass.Vfx.AddBg("Intimate_CoupleSS/0", 0f, 0f, false, sortingOrder).SetFollowCamera(false),
            foreground = RDClass.Vfx.AddBg("IntimateNew_Foreground/0", 0f, 0f, false, sortingOrder).SetFollowCamera(false),
        };

        SunsetVisible(false);

        yield return null;
    }
    public override void preactions()
    {
        if (conductor.barNumber == 1)
        {
            game.rooms[0].coleWard.GetComponent<RDHoodieBoyWard>().showSpectrum = false;

            // The old texture is released and destroyed. The camera target and the quad material
            // are both pointed at the new one, so neither keeps using the freed texture.
            room3.renderTexture.Release();
            UnityEngine.Object.Destroy(room3.renderTexture);
            var scale = 1;
            var renderTexture = RDClass.Vfx.CreateRenderTexture(scale, "Debug", 16);
            room3.renderTexture = renderTexture;
            room3.camera.targetTexture = renderTexture;
            room3.quadMaterial.mainTexture = renderTexture;
        }
    }
    public void SunsetVisible(bool visible)
    {
        foreach (Background bg in intimateBackgrounds)
        {
            bg.visible = visible;
        }
    }

    public void SunsetUmbrella(float fps)
    {
        // Plays frames 1 to 5 of the couple sheet from the start at the given rate.
        couple.SetAnimation("Intimate_CoupleSS", new int[] { 1, 2, 3, 4, 5 });
        couple.RewindAnimation();
        couple.SetFPS(fps);
        couple.PlayAnimation();
        couple.loopAnimation = false;
    }

    public void CafeVisible(bool visible)
    {
        cafe.countertopSpecial.SetActive(visible);
        MeshRenderer nicoleRenderer = nicole.character.sprite.GetComponent<MeshRenderer>();

        // Saves Nicole's sorting before moving her one order behind the countertop in its layer.
        // Calling with false restores the values saved by the last true call, or 0 and 0 if true
        // was never called.
        if (visible)
        {
            nicoleSortingOrder = nicoleRenderer.sortingOrder;
            nicoleSortingLayer = nicoleRenderer.sortingLayerID;
            MeshRenderer cafeRenderer = cafe.countertopSpecial.GetComponent<MeshRenderer>();
            nicoleRenderer.sortingOrder = cafeRenderer.sortingOrder - 1;
            nicoleRenderer.sortingLayerID = cafeRenderer.sortingLayerID;
        }
        else
        {
            nicoleRenderer.sortingOrder = nicoleSortingOrder;
            nicoleRenderer.sortingLayerID = nicoleSortingLayer;
        }
    }

    public void CafeMan(bool visible)
    {
        cafe.SlideCoffeeMan(visible);
    }

    /// <summary>
    /// Row 12's entity serves as the barista and row 1's as the receiver of the cup.
    /// </summary>
    public RowEntity nicole => game.rows[12].ent;
    public RowEntity logan => game.rows[1].ent;
    public RDCoffeeShop cafe => game.rooms[0].coffeeShop.GetComponent<RDCoffeeShop>();

    public void ThrowCoffee()
    {
        var cup = cafe.cups_4[0];
        // The start point is read when ThrowCoffee is called, but the landing point is read 1/6 s
        // later inside the delayed call.
        Vector3 baristaPosition = nicole.character.transform.position + new Vector3(-15, 16);
        float height = 60;

        DOVirtual.DelayedCall(1f / 6f, delegate
        {
            cup.gameObject.SetActive(true);
            cup.transform.position = baristaPosition;

            // Arcs 60 units high to a point 8 up and 4 left of Logan over 0.5 s, then shakes
            // briefly on landing.
            cup.transform.DOJump((logan.character.transform.position + Vector3.up * 8) + (Vector3.right * -4), height, 1, 0.5f).SetEase(Ease.Linear)
            .OnComplete(delegate {
                cup.transform.DOShakePosition(0.2f, 1f, 10);
            });
            cup.Rotate2D(0f);
            // The 720-degree spin runs alongside the jump for the same 0.5 s; when it completes,
            // the falling-away step starts.
            cup.transform.DORotate(new Vector3(0f, 0f, 720f), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.InOutCubic)
            .OnComplete(delegate
            {

                // A random 0.1 to 0.5 s drop by (-10, -25) with a matching rotation and fade, so
                // each throw ends slightly differently.
                float flyTime = UnityEngine.Random.Range(0.1f, 0.5f);
                cup.transform.DOJump(cup.transform.position + new Vector3(-10, -25), 10, 1, flyTime).SetEase(Ease.Linear);

                cup.transform.DORotate(new Vector3(0f, 0f, 355f), flyTime, RotateMode.Fast).SetEase(Ease.Linear);
                cup.DOFade(0, flyTime).SetEase(Ease.Linear);
            });
        });
    }

    public override void actions()
    {
    }

    public void RunBubbleMask()
    {
        bubbleMask.playing = true;
    }

    public void PauseBubbleMask()
    {
        bubbleMask.playing = false;
    }

    public void StopBubbleMask()
    {
        // Stops each bubble particle system without changing the playing flag.
        foreach (var bubble in bubbleMask.bubbles)
        {
            bubble.Stop();
        }
    }

    public void DisableBubbleMask()
    {
        bubbleMask.gameObject.SetActive(false);
    }

    public void EnableBubbleMask()
    {
        bubbleMask.gameObject.SetActive(true);
    }

    public void MoveBubbleShape(int shapeID, float x, float y, float duration, string easeString)
    {
        // Enum.Parse throws on a name that is not an Ease member.
        Ease ease = Enum.Parse<Ease>(easeString);
        Transform shape = bubbleMask.shapes[shapeID].transform;
        // Example: x = 50 and y = 50 give (176, 99).
        Vector2 position = new Vector2(x / 100 * 352, y / 100 * 198); // maps value between 100, will multiply by the game resolution.
        shape.DOLocalMove(position, duration).SetEase(ease);
    }

    public void ScaleBubbleShape(int shapeID, float x, float y, float duration, string easeString)
    {
        Ease ease = Enum.Parse<Ease>(easeString);
        bubbleMask.shapes[shapeID].transform.DOScale(new Vector2(x, y), duration).SetEase(ease);
    }
    public void SetBubbleSpeed(float s)
    {
        foreach (ParticleSystem bubble in bubbleMask.bubbles)
        {
            ParticleSystem.MainModule main = bubble.main;
            // With s = 1, each system gets a speed between 0.8 and 1.2.
            main.simulationSpeed = s * UnityEngine.Random.Range(0.8f, 1.2f); // bubbles always look like they're moving at different speeds each time they're enabled.
        }
    }
}
