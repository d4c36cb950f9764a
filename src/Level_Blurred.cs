/*
 * During loading, declares two cutscene bar ranges. Its methods hide room 0's TVs, take a row's
 * character out of shared tinting, and tween a character's color from half-transparent black.
 */
using System.Collections;
using UnityEngine;

public class Level_Blurred : LevelBase {
    public Level_Blurred(RDLevelEditor.RDLevelData data) : base(data) { }

    public override IEnumerator LoadBigAssets() {
        cutsceneBarsDesc = new[] { (26, 47), (0, 9) };
        yield return null;
    }

    public void RemoveTVs() {
        room0.hospitalWard.GetComponent<RDMainWard>().ToggleTVs(false);
    }
    
    public void DisableCharacterTinting(int row) {
        var scr = game.rows[row].ent;
        scr.tintableEntities.Remove(scr);
        scr.character.usesOwnShaderData = true;
    }

    public void TintCharacter(int row, string colorHex, float duration) {
        // The leading '#' is stripped first, so "#FF8800" and "FF8800" give the same color.
        colorHex = colorHex.TrimStart('#');
        var color = RXUtils.HexToColor(colorHex);
        game.rows[row].ent.character.TweenColor(Color.black.WithAlpha(0.5f), color, duration);
    }
}
