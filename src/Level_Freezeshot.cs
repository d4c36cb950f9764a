/*
 * Runs the stadium's baseballs, its scoreboard light show and an afterimage effect. Hits and each
 * bar's setup go to the stadium. Each bar indexes a light pattern and schedules 16 callbacks, one
 * per character, at the lightTimings offsets. LoadBigAssets makes 16 render textures with hidden
 * quads. ToggleAfterimages loops PasteCurrentFrame, which fills these textures in a ring and fades
 * each one. The interval is read when the loop is built, so SetAfterimageParams must run first.
 */
using RDTools;
using RDLevelEditor;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Sequence = DG.Tweening.Sequence;
using Ease = DG.Tweening.Ease;

public class Level_Freezeshot : LevelBase
{
    private RDAthleteWard _stadium;
    RDAthleteWard stadium {
        get {
            if (_stadium == null) {
                _stadium = room2.athleteWard.GetComponent<RDAthleteWard>();
            }
            return _stadium;
        }
    }

    private List<Renderer> afterimageRenderers;
    private List<RenderTexture> afterimageTextures;
    private scrPasteToRenderTex renderTexPaster;
    private Sequence afterimageSequence;
    private int currentTextureIndex = 0;
    private float pasteIntervalSeconds;
    private float fadeTimeSeconds;

    /// <summary>
    /// There is one offset per pattern character, so each of the 19 patterns must stay 16
    /// characters long.
    /// </summary>
    private readonly float[] lightTimings = new float[]
    {
        0f, 0.25f, 0.5f, 0.625f, 0.75f, 1f, 1.25f, 1.75f, 2f, 2.25f, 2.5f,
        2.75f, 3f, 3.125f, 3.25f, 3.5f
    };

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

    public Level_Freezeshot(RDLevelData data) : base(data)
    { }

    // HIT
    public override void OnHit(HitType hitType, Beat beat = null)
    {
        stadium.HitBaseball(hitType, beat);
    }

    // PREACTIONS
    public override void preactions()
    {
        var measureNum = conductor.barNumber;
        stadium.PrepareBaseballs(measureNum);
    }

    // LOAD BIG ASS OBJECTS
    public override IEnumerator LoadBigAssets()
    {
        afterimageRenderers = new List<Renderer>();
        afterimageTextures = new List<RenderTexture>();

        for (int i = 0; i < 16; i++) {
            // Full-resolution levels pass 0; other levels pass the room texture scale.
            int size = game.currentLevel.fullResolutionRenderTextures ? 0 : GC.RoomRenderTextureScale;
            RenderTexture afterimageRenderTexture = RDClass.Vfx.CreateRenderTexture(size, "Debug", 16);
            afterimageTextures.Add(afterimageRenderTexture);

            Vector2 nativeResolution = RDUtils.RDFullNativeResolution(RDClass.Vfx.hudCamera);
            GameObject quad = UnityEngine.Object.Instantiate(room0.renderTextureQuadPrefab, gm.parentContainer);
            // The quad sits at X 9000 plus half the width and Y half the height, scaled to one
            // full native screen.
            RDUtils.MoveX(quad.transform, 9000f + nativeResolution.x / 2f);
            RDUtils.MoveY(quad.transform, nativeResolution.y / 2f);
            quad.transform.localScale = new Vector3(nativeResolution.x, nativeResolution.y, 1f);
            quad.name = "Afterimage Quad " + i.ToString();
            Renderer renderer = quad.GetComponent<Renderer>();
            renderer.material.mainTexture = afterimageRenderTexture;
            // The quad stays hidden until its first paste.
            renderer.enabled = false;
            afterimageRenderers.Add(renderer);
        }

        renderTexPaster = room2.renderTexPaster;
        renderTexPaster.enabled = true;

        yield return null;
    }

    // ACTIONS
    public override void actions()
    {
        // Bar 1 reads pattern 0. Bars after 19 have no pattern and switch the lights off.
        int index = conductor.barNumber - 1;

        if (index < lightPatterns.Length) {
            var pattern = lightPatterns[index];

            for (int i = 0; i < pattern.Length; i++) {
                bool lightShouldBeOn = pattern[i] == '1';
                // A for loop shares i across iterations, so the delayed callback needs its own
                // copy; otherwise every callback would see 16.
                int lightIndex = i;

                scrExecuteOnCertainBeat.Add(() =>
                {
                    stadium.usingLights = true;
                    if (lightShouldBeOn) {
                        TurnOnLight(lightIndex);
                    } else {
                        // A '0' clears the board, so a run of zeros keeps it dark.
                        stadium.ClearAllLights();
                    }
                }, lightTimings[i]);
            }
        } else {
            stadium.usingLights = false;
        }
    }

    private void TurnOnLight(int index)
    {
        bool isFirstRow = index < 8;

        if (!isFirstRow) {
            // The second row is mirrored, index = 16 − index: 8 stays 8, 9 becomes 7, 15 becomes
            // 1.
            index = 8 - (index - 8);
        }

        // Even indices get '°' and odd ones 'o', e.g. 3 gives 'o'.
        char character = index % 2 == 0 ? '°' : 'o';

        // Clearing first means only one light is lit at a time.
        stadium.ClearAllLights();
        stadium.SetScoreboardLightWithChar(isFirstRow, index, character);
    }

    [ListedMethod(false)]
    public void SetAfterimageParams(float pasteSeconds, float fadeSeconds, string colorHex, float size)
    {
        pasteIntervalSeconds = pasteSeconds;
        fadeTimeSeconds = fadeSeconds;
        afterimageColor = RXUtils.HexToColor(colorHex);
        scaleTarget = size;
    }

    [ListedMethod(false)]
    public void ToggleAfterimages(bool on)
    {
        // Kill(false) stops the loop without running a final paste.
        afterimageSequence?.Kill(false);

        if (on) {
            afterimageSequence = DOTween.Sequence();
            // The first paste happens at once, then one every interval; SetLoops(-1) repeats it
            // forever. With a 0.1 s interval, each of the 16 textures is reused after 1.6 s.
            afterimageSequence.AppendCallback(() => PasteCurrentFrame()).
                AppendInterval(pasteIntervalSeconds);
            afterimageSequence.SetLoops(-1);
        }
    }

    /// <summary>
    /// These are defaults until SetAfterimageParams runs; every later paste reads the current
    /// values.
    /// </summary>
    private Color afterimageColor = Color.white;
    private float scaleTarget = 1f;

    public void PasteCurrentFrame()
    {
        // The quad stays enabled after its fade ends at opacity 0, and is overwritten when the
        // ring comes back to it.
        Renderer renderer = afterimageRenderers[currentTextureIndex];
        renderer.enabled = true;
        renderTexPaster.SetPasteTarget(afterimageTextures[currentTextureIndex]);

        Material material = renderer.material;
        material.SetFloat("_Opacity", 1f);
        material.SetFloat("_Scale", 1f);
        material.SetColor("_ColorOverlay", afterimageColor);

        DOTween.To(() => material.GetFloat("_Opacity"), o => material.SetFloat("_Opacity", o), 0f, fadeTimeSeconds);
        if (scaleTarget != 1f) {
            // A scale tween runs only when a target other than 1 was set.
            DOTween.To(() => material.GetFloat("_Scale"), o => material.SetFloat("_Scale", o), scaleTarget, fadeTimeSeconds);
        }

        currentTextureIndex++;
        // Wraps back to texture 0 after the 16th, forming a ring.
        if (currentTextureIndex >= afterimageRenderers.Count) {
            currentTextureIndex = 0;
        }
    }
}
