/*
 * A conditional that passes when the game's narration setting matches the stored flag, with the
 * result inverted when negated.
 */
namespace RDLevelEditor;

[ConditionalInfo(false)]
public class Conditional_Narration : Conditional
{
    [JsonProperty("narration", "", null, "")]
    public bool narrationEnabled { get; set; }

    public Conditional_Narration(int id)
        : base(id)
    {
    }

    public Conditional_Narration(string gid)
        : base(gid)
    {
    }

    public override bool Check(LevelEvent_Base levelEvent, bool negated)
    {
        // Example: with narration off and narrationEnabled false, the check yields true, or false
        // if negated.
        return RDUtils.NegateIf(Narration.IsEnabled == narrationEnabled, negated);
    }

    public override string ToString()
    {
        return RDString.Get("editor.Conditionals.narrationEnabled");
    }
}
