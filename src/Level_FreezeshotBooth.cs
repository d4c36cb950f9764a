/*
 * Drives a repeating light chase and a cyan afterimage trail. LoadBigAssets builds six afterimage
 * quads, each showing its own render texture and hidden until first used. From bar 2 on, actions
 * holds references to sixteen light backgrounds. For each bar that has a pattern, it schedules one
 * callback per pattern character, which either lights a single background or turns them all off.
 * ToggleAfterimages starts a looping DOTween sequence that calls PasteCurrentFrame, which cycles
 * through the six textures and fades each quad out after it receives a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using DG.Tweening;
using static GC;
using RDTools;

public class Level_FreezeshotBooth : LevelBase
{
    private List<Renderer> afterimageRenderers;
    private List<RenderTexture> afterimageTextures;
    private scrPasteToRenderTex renderTexPaster;
    private int currentTextureIndex;
    private const int lightsNumber = 16;
    private float pasteIntervalSeconds;
    private float fadeTimeSeconds;
    /// <summary>
    /// Offset for each pattern character: character i is scheduled at lightTimings[i], so a
    /// pattern's length must not exceed the sixteen entries here.
    /// </summary>
    private readonly float[] lightTimings = new float[]
    {
        0, 0.25f, 0.5f, 0.625f, 0.75f, 1f, 1.25f, 1.75f, 2f, 2.25f, 
        2.5f, 2.75f, 3f, 3.125f, 3.25f, 3.5f
    };
    /// <summary>
    /// One pattern per bar, indexed by barNumber - 1. A '1' at position i lights background i
    /// alone, and any other character turns all of them off. For "1111111111111000", lights 0
    /// through 12 come on one after another and the last three slots leave everything dark. Bars
    /// past the last pattern schedule nothing.
    /// </summary>
    private readonly string[] lightPatterns = new string[]
    {
        "0000000000000000",
        "0000000000000000",
        "1111111111111000",
        "1111111111111111",
        "1111111111111000",
        "1111111111111111",
        "0000000000000000",
        "1111111111111111",
        "0000000000000000",
        "1111111110101111",
        "0000000000000000",
        "0000000000000000",
        "0000000000000000",
        "0000000000000000",
        "0000000000000000",
        "0000000000000000",
        "1111111111111111",
        "0000000000000000",
        "1111111111111111"
    };
    /// <summary>
    /// Filled at bar 2 from the booth's light background container; an entry stays null when no
    /// child name matched.
    /// </summary>
    private GameObject[] lightBackgrounds = new GameObject[16];
    /// <summary>
    /// Kept so ToggleAfterimages can kill the running loop before starting a new one or stopping.
    /// </summary>
    private DG.Tweening.Sequence afterimageSequence;

    public Level_FreezeshotBooth(RDLevelData data) : base(data) { }

    public override IEnumerator LoadBigAssets()
    {
        afterimageRenderers = new List<Renderer>();
        afterimageTextures = new List<RenderTexture>();

        // Six afterimage slots; PasteCurrentFrame cycles through them in order, so a slot is
        // reused every sixth paste.
        for (int i = 0; i < 6; i++)
        {
            // Passes 0 instead of RoomRenderTextureScale when the level asks for full-resolution
            // render textures.
            var scale = game.currentLevel.fullResolutionRenderTextures ? 0 : RoomRenderTextureScale;
            var renderTexture = RDClass.Vfx.CreateRenderTexture(scale, "Debug", lightsNumber);
            afterimageTextures.Add(renderTexture);
            var screenSize = RDUtils.RDFullNativeResolution(RDClass.Vfx.hudCamera);
            var afterimageQuad = UnityEngine.Object.Instantiate(room0.renderTextureQuadPrefab, gm.parentContainer);
            // Placed at x = 9000 + half the screen width and scaled below to the full native
            // resolution.
            afterimageQuad.transform.MoveX(9000 + screenSize.x / 2);
            afterimageQuad.transform.MoveY(screenSize.y / 2);
            afterimageQuad.transform.localScale = new Vector3(screenSize.x, screenSize.y, 1f);
            afterimageQuad.name = "Afterimage Quad " + i;
            Renderer attachedRenderer = afterimageQuad.GetComponent<Renderer>();
            attachedRenderer.material.mainTexture = renderTexture;
            // Hidden until PasteCurrentFrame first writes into this slot.
            attachedRenderer.enabled = false;
            afterimageRenderers.Add(attachedRenderer);
        }
        // Room 2's paster is enabled once here; PasteCurrentFrame only switches its target
        // texture.
        renderTexPaster = room2.renderTexPaster;
        renderTexPaster.enabled = true;

        yield return null;
    }

    public override void actions()
    {
        // Bar 1 gives 0, so lightPatterns[0] plays in the first bar.
        var beat = conductor.barNumber - 1;
        if (beat == 1) // Pull these up on start of second bar.
        {
            var booth = room2.coleWard.GetComponent<RDHoodieBoyWard>();
            for (int i = 0; i < lightsNumber; i++)
            {
                // Takes the first child whose name contains the decimal digits of i.
                foreach (Transform child in booth.lightBackgroundsContainer.transform)
                {
                    if (child.name.Contains(i.ToString()))
                    {
                        lightBackgrounds[i] = child.gameObject;
                        break;
                    }
                }
            }
        }
        if (beat < lightPatterns.Length)
        {
            string pattern = lightPatterns[beat];
            for (int i = 0; i < pattern.Length; i++)
            {
                bool lightShouldBeOn = pattern[i] == '1';
                // Copied into a per-iteration local so each delegate keeps its own index instead
                // of the loop variable's final value.
                int lightIndex = i;
                
                scrExecuteOnCertainBeat.Add(delegate
                {
                    if (lightShouldBeOn)
                    {
                        TurnOnLight(lightIndex);
                    }
                    else
                    {
                        TurnOffLights();
                    }
                }, lightTimings[i]);
            }
        }
    }

    private void TurnOnLight(int index)
    {
        if (index >= lightBackgrounds.Length) return;
        // Clearing first means at most one background is lit after this call.
        TurnOffLights();
        lightBackgrounds[index].SetActive(true);
    }

    private void TurnOffLights()
    {
        foreach (var lightBg in lightBackgrounds)
        {
            // Null-conditional because slots with no matching child, and any call before bar 2,
            // leave entries null.
            lightBg?.SetActive(false);
        }
    }

    /// <summary>
    /// fadeTimeSeconds takes effect on the next paste, but pasteIntervalSeconds is read only when
    /// ToggleAfterimages builds its sequence, so a new interval needs another
    /// ToggleAfterimages(true).
    /// </summary>
    public void SetAfterimageParams(float pasteSeconds, float fadeSeconds)
    {
        pasteIntervalSeconds = pasteSeconds;
        fadeTimeSeconds = fadeSeconds;
    }

    public void ToggleAfterimages(bool on)
    {
        // Killing first keeps a single paste loop alive; turning off only stops that loop, so
        // afterimages already showing finish their own fades.
        afterimageSequence?.Kill();

        if (on)
        {
            afterimageSequence = DOTween.Sequence();
            // SetLoops(-1) repeats paste-then-wait without end, and the first paste happens at
            // once.
            afterimageSequence.AppendCallback(delegate { PasteCurrentFrame(); }).AppendInterval(pasteIntervalSeconds).SetLoops(-1);
        }
    }
    /// <summary>
    /// Enables the current slot, points the paster at its texture, resets opacity to 1 with a cyan
    /// overlay, tweens opacity to 0 over fadeTimeSeconds, then advances the index. With six slots
    /// the indexes run 0, 1, … 5, 0.
    /// </summary>
    public void PasteCurrentFrame()
    {
        var renderer = afterimageRenderers[currentTextureIndex];
        renderer.enabled = true;
        renderTexPaster.SetPasteTarget(afterimageTextures[currentTextureIndex]);
        var material = renderer.material;
        material.SetFloat("_Opacity", 1);
        material.SetColor("_ColorOverlay", Color.cyan);
        DOTween.To(
            () => material.GetFloat("_Opacity"), o => material.SetFloat("_Opacity", o), 0f,
            fadeTimeSeconds);
        
        currentTextureIndex++;
        if (currentTextureIndex >= afterimageRenderers.Count)
        {
            currentTextureIndex = 0;
        }
    }

    public void EnterIanHand(float timeMult)
    {
        SetHandToIan(1, true);
        game.handController1.UpdateHandsPositions(HandUpdateType.RightHand, timeMult);
        // Y is forced to 9 after UpdateHandsPositions, so this is the last write to the position
        // in this call.
        game.handController1.transform.localPosition = game.handController1.transform.localPosition.WithY(9);
    }
}
