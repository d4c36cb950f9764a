/*
 * A conditional that passes when the current two-player setting equals the stored flag, and picks
 * its label and icon from that flag.
 */
using RDTools;
using UnityEngine;

namespace RDLevelEditor;

[ConditionalInfo(true)]
public class Conditional_PlayerMode : Conditional
{
    [JsonProperty("twoPlayerMode", "", null, "")]
    public bool playerModeIsTwoPlayer { get; set; }

    public Conditional_PlayerMode(int id)
        : base(id)
    {
    }

    public Conditional_PlayerMode(string gid)
        : base(gid)
    {
    }

    public override bool Check(LevelEvent_Base levelEvent, bool negated)
    {
        return RDUtils.NegateIf(GC.twoPlayerMode == playerModeIsTwoPlayer, negated);
    }

    public override string ToString()
    {
        // The same localization keys label the player-mode inspector's dropdown options.
        string key = (playerModeIsTwoPlayer ? "editor.Conditionals.playerModeTwo" : "editor.Conditionals.playerModeOne");
        return RDString.Get(key);
    }

    public override Sprite GetSprite()
    {
        // One-player mode has its own icon, and two-player mode falls back to the base sprite.
        if (!playerModeIsTwoPlayer)
        {
            return Resources.Load<Sprite>("ConditionalIcons/PlayerMode_1p");
        }

        return base.GetSprite();
    }
}
