/*
 * Draws a strip sprite with a particle system on each side, either for a single row or spanning
 * several rows. SetPlayer picks the strip width from the defib mode and the base color from the
 * player and the two-player setting. Flash either plays a short flash tween or switches into the
 * hold state. During a hold, SetHoldProgress blends the quad and particle colors, and StopHolding
 * fades them back out. LateUpdate runs every frame: it sizes and places the strip across all rows
 * along the main row's rotated x axis, and turns each particle object on or off from its material
 * opacity.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RDHitStrip : RDBase
{
    private readonly Color DefaultColor = RDPresetColors.Teal.ARGBToColor();

    [SerializeField]
    private Color HeldColor;
    [SerializeField]
    private Color ParticleColor;

    [Header("Runtime")]
    public bool flashing;
    public bool holding;
    public Color normalColor;

    [Header("References")]
    public ParticleSystem leftParticles;
    public ParticleSystem rightParticles;
    public SpriteRenderer quad;

    private Material holdMaterialLeft;
    private Material holdMaterialRight;

    [NonSerialized]
    public List<Row> rows = new List<Row>();

    public Row mainRow
    {
        // Returns null when rows is null or empty, and LateUpdate relies on that to collapse the
        // strip.
        get => rows?.Count > 0 ? rows[0] : null;
        // Assigning replaces the whole list with a one-element list, so any extra rows are
        // dropped.
        set => rows = new() { value };
    }

    const float InfiniteHeight = 4000;
    private const float cheapWidth = 11f;
    private const float normalWidth = 24;
    private const float easyWidth = 39;

    float width;

    float height
    {
        get => quad.size.y;
        set => quad.size = quad.size.WithY(value);
    }

    public float holdParticlesSpeed
    {
        set
        {
            var main = rightParticles.main;
            main.simulationSpeed = value;
            main = leftParticles.main;
            main.simulationSpeed = value;
        }
    }

    public void SetPlayer(RDPlayer player)
    {
        DefibMode defibMode = player == RDPlayer.P2 ? scnGame.p2DefibMode : scnGame.p1DefibMode;
        SetWidth(defibMode);

        normalColor =
            player == RDPlayer.CPU ? gc.playerboxCPUColor :
            !GC.twoPlayerMode ? DefaultColor :
            player == RDPlayer.P1 ? gc.playerboxP1Color :
            gc.playerboxP2Color;
    }

    /// <summary>
    /// UltraEasy and any lower enum value get the widest strip (39), Hard gets the narrowest (11),
    /// and every other mode gets 24.
    /// </summary>
    public void SetWidth(DefibMode defibMode) =>
        width = defibMode switch {
            <= DefibMode.UltraEasy => easyWidth,
            DefibMode.Hard => cheapWidth,
            _ => normalWidth
        };

    public void Awake()
    {
        quad.sortingOrder = 500;
        quad.color = normalColor;
        // Renderer.material returns a per-renderer instance, so the overlay and opacity changes
        // below affect only these two particle systems.
        holdMaterialLeft = leftParticles.GetComponent<Renderer>().material;
        holdMaterialRight = rightParticles.GetComponent<Renderer>().material;

        leftParticles.gameObject.SetActive(true);
        rightParticles.gameObject.SetActive(true);

        // Leaves the quad alpha and both opacities at zero, so the first LateUpdate deactivates
        // the particle objects.
        Hide();
    }

    public void Flash(bool hold = false)
    {
        xGlobal = GC.StripCenterX;

        // While the main row's player is holding a beat, the flash is skipped, but the strip x has
        // already been reset above.
        if (game && game.BeatIsBeingHeldByPlayer(mainRow.GetCurrentPlayer())) return;

        if (!hold)
        {
            flashing = true;
            SetHoldProgress(0);

            // With a time scale above 1, the tween ignores Unity's time scale, so the flash keeps
            // its real-time length.
            bool inFastForward = Time.timeScale > 1;
            quad
                .FlashPartial()
                .SetUpdate(UpdateType.Normal, inFastForward)
                .OnComplete(() => flashing = false);
        }
        else
        {
            StartHolding();
        }
    }

    public void SetHoldProgress(float t)
    {
        // At t=0 this gives the base color at half alpha, and at t=1 the held color. The particle
        // opacity eases out, so t=0.5 already gives 0.75.
        quad.color = Color.Lerp(normalColor.WithAlpha(.5f), HeldColor, t);

        var col = Color.Lerp(normalColor, ParticleColor, t).WithAlpha(1);
        var opacity = DOVirtual.EasedValue(0, 1, t, Ease.OutQuad);
        holdMaterialLeft.SetColor("_ColorOverlay", col);
        holdMaterialRight.SetColor("_ColorOverlay", col);
        holdMaterialLeft.SetFloat("_Opacity", opacity);
        holdMaterialRight.SetFloat("_Opacity", opacity);
    }

    public void StartHolding()
    {
        SetHoldProgress(0);

        flashing = true;
        holding = true;
        // Kills any running flash or fade tween so it cannot overwrite the hold colors. A killed
        // flash does not fire its completion callback, so flashing stays true.
        quad.DOKill();
        holdMaterialLeft.DOKill();
        holdMaterialRight.DOKill();
        holdMaterialLeft.SetFloat("_Opacity", 0);
        holdMaterialRight.SetFloat("_Opacity", 0);
        quad.color = quad.color.WithAlpha(.5f);
    }

    public void StopHolding()
    {
        float fadeTime = .5f;
        if (holding) { flashing = false; } // sets flashing to false only if the strip was holding
        holding = false;
        quad.DOKill();
        // Quad and particles fade together over half a second. Once the opacities reach zero,
        // LateUpdate switches the particles off.
        quad.DOFade(0, fadeTime);
        holdMaterialLeft.DOKill();
        holdMaterialRight.DOKill();
        holdMaterialLeft.DOFloat(0, "_Opacity", fadeTime);
        holdMaterialRight.DOFloat(0, "_Opacity", fadeTime);
    }

    public void Hide()
    {
        quad.color = normalColor.WithAlpha(0);
        holdMaterialLeft.SetFloat("_Opacity", 0);
        holdMaterialRight.SetFloat("_Opacity", 0);
    }

    void LateUpdate()
    {
        float opacityLeft = holdMaterialLeft.GetFloat("_Opacity");
        float opacityRight = holdMaterialRight.GetFloat("_Opacity");
        leftParticles.gameObject.SetActive(opacityLeft == 0 ? false : true);
        rightParticles.gameObject.SetActive(opacityRight == 0 ? false : true);

        if (mainRow?.ent == null)
        {
            // Zero scale hides the strip when there is no row entity to follow.
            transform.localScale = Vector3.zero;
            return;
        }

        Transform center = mainRow.ent.hitstripCenter;

        float angleRad = center.eulerAngles.z * Mathf.Deg2Rad;
        Vector2 xAxis = new Vector2(MathF.Cos(angleRad), MathF.Sin(angleRad));

        float ProjectX(Vector2 pos) => Vector2.Dot(pos, xAxis);

        // The range starts at the main center, and the loop below projects every row, including
        // the main one.
        float projMin = ProjectX(center.position);
        float projMax = projMin;

        foreach (var row in rows)
        {
            float projected = ProjectX(row.ent.hitstripCenter.position);
            if (projected < projMin) projMin = projected;
            if (projected > projMax) projMax = projected;
        }

        // Example: with width 24 and rows projecting to 100 and 160, the extent is 60, the total
        // width is 84, and the particles sit at ±62 locally.
        float extent = projMax - projMin;
        float totalWidth = width + extent;
        quad.size = quad.size.WithX(totalWidth);

        // Ensure symmetrical placement around center
        float targetMidpoint = (projMax + projMin) * 0.5f;
        Vector2 pivotPos = center.position;
        float pivotProj = ProjectX(pivotPos);
        // Shifts the pivot only along the strip axis, keeping its perpendicular offset, so the
        // strip is centered between the outermost rows.
        Vector2 adjustedMiddle = pivotPos + (targetMidpoint - pivotProj) * xAxis;

        // Final position and rotation
        transform.eulerAngles = Vector3.forward * center.eulerAngles.z;

        // Particle offsets
        float particleMargin = 20f;
        float particleOffset = totalWidth / 2f + particleMargin;
        leftParticles.transform.LocalMoveX(-particleOffset);
        rightParticles.transform.LocalMoveX(particleOffset);

        // Only the x component of the center's world scale is carried over.
        transform.localScale = new Vector3(center.lossyScale.x, 1, 1);

        var pos = adjustedMiddle;
        // With a custom position or outside two-player mode, the strip sits at the midpoint with a
        // height of 4000.
        if (mainRow.ent.customPosition || !GC.twoPlayerMode)
        {
            xGlobal = pos.x;
            yGlobal = pos.y;
            height = InfiniteHeight;
        }
        else
        {
            // Otherwise x comes from the main center rather than the midpoint, and the strip spans
            // that player's room bounds plus 32, centered between them.
            var player = mainRow.GetCurrentPlayer();
            var bounds = game.rooms[mainRow.room].playerBounds[(int)player];

            xGlobal = center.position.x;
            height = bounds.max - bounds.min + 32;
            yGlobal = (bounds.max + bounds.min) / 2;
        }
    }
}
