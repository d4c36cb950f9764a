/*
 * A conditional that passes while the event's timesRun is below maxTimes. With maxTimes 1, it
 * passes only while timesRun is 0.
 */
using UnityEngine;

namespace RDLevelEditor;

[ConditionalInfo(false)]
public class Conditional_TimesExecuted : Conditional
{
    [JsonProperty("maxTimes", "", null, "")]
    public int maxTimes { get; set; }

    public Conditional_TimesExecuted(int id)
        : base(id)
    {
    }

    public Conditional_TimesExecuted(string gid)
        : base(gid)
    {
    }

    public override bool Check(LevelEvent_Base levelEvent, bool negated)
    {
        // With maxTimes 0 and a non-negative run count, this is false, so the check passes only
        // when negated.
        return RDUtils.NegateIf(levelEvent.timesRun < maxTimes, negated);
    }

    public override string ToString()
    {
        string arg = RDString.Get("editor.Conditionals.timesExecutedDescription");
        return arg.Replace("[maxTimes]", maxTimes.ToString());
    }

    public override Sprite GetSprite()
    {
        if (maxTimes == 1)
        {
            return Resources.Load<Sprite>("ConditionalIcons/TimesExecuted_Once");
        }
        return base.GetSprite();
    }
}
