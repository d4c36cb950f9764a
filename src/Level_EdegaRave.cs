/*
 * Loads a shattered-glass effect placed over room 2 and keeps it hidden until ShatterGlass runs.
 * Other methods tint a room's records-room foreground over beats and set the rank-text skip flag.
 */
using System;
using System.Collections;
using DG.Tweening;
using RDTools;
using UnityEngine;

public class Level_EdegaRave : LevelBase
{
    public ShatteredGlass glass;

    public Level_EdegaRave(RDLevelEditor.RDLevelData data) : base(data)
    { }

    public override IEnumerator LoadBigAssets() {
        GameObject glassObj = LoadPublicPrefab("ShatteredGlass/ShatteredGlass");
        glass = glassObj.GetComponent<ShatteredGlass>();
        glass.transform.position = room2.transform.position;
        glass.gameObject.SetActive(false);

        // cutsceneBarsDesc is set to the single pair (20, 25).
        cutsceneBarsDesc = new (int, int)[] { (20, 25) };

        yield return null;
    }

    public void TintRecordsRoomForeground(int room, string colorHex, float opacity, float beats, string easeStr) {
        Ease ease = Enum.Parse<Ease>(easeStr);
        Color col = RXUtils.HexToColor(colorHex);
        var recordsRoom = game.rooms[room].recordsRoom.GetComponent<RDRecordsRoom>();
        tk2dSprite fg = recordsRoom.foreground;
        MeshRenderer materialRenderer = fg.GetComponent<MeshRenderer>();
        // Beats are turned into seconds from the current beat. The color-overlay tween and the
        // alpha tween use this same length and ease, so they move in step.
        float realTimeLength = conductor.DurationBeatsToTime(conductor.currentBeat, beats, false);
        materialRenderer.material.DOColor(col, "_ColorOverlay", realTimeLength).SetEase(ease);
        fg.DOColor(fg.color.WithAlpha(opacity), realTimeLength).SetEase(ease);
    }

    // Shatter the glass
    public void ShatterGlass() {
        glass.Shatter(room2);
    }

    // SKIPRANK
    public void SkipRank()
    {
        skipRankText = true;
    }
}
