/*
 * Builds a spoken instruction telling the player which keys trigger an action. GetNarration picks
 * a localized template, fills its [keyN] placeholders from the key list, then fills [action] from
 * the action name.
 */
using System;
using UnityEngine;
using RDTools;

[Serializable]
public class NarrationAction
{
    public NarrationActionName actionName;
    public KeyCode[] keys;
    public bool combo;

    public NarrationAction(NarrationActionName actionName, KeyCode[] keys, string customActionName)
    {
        this.actionName = actionName;
        this.keys = keys;
    }

    public string GetNarration()
    {
        string narration;
        // A combo uses one shared template; otherwise the template is picked by key count, so
        // three keys read "narration.pressAction3".
        if (combo)
        {
            narration = RDString.Get("narration.pressActionCombo");
        }
        else
        {
            narration = RDString.Get("narration.pressAction" + keys.Length);
        }

        // Placeholders are 1-based, so keys[0] fills [key1] and keys[1] fills [key2].
        for (int i = 0; i < keys.Length; i++)
        {
            switch (keys[i])
            {
                // These keys get a localized name looked up as "narration.<KeyCode>"; any other
                // key is read as its enum name, e.g. KeyCode.A becomes "A".
                case KeyCode.None:
                case KeyCode.UpArrow:
                case KeyCode.DownArrow:
                case KeyCode.LeftArrow:
                case KeyCode.RightArrow:
                case KeyCode.Space:
                case KeyCode.Escape:
                case KeyCode.Return:
                case KeyCode.LeftControl:
                case KeyCode.LeftShift:
                    narration = narration.Replace("[key" + (i + 1) + "]", RDString.Get("narration." + keys[i].ToString()));
                    break;
                default:
                    narration = narration.Replace("[key" + (i + 1) + "]", keys[i].ToString());
                    break;
            }
        }

        narration = narration.Replace("[action]", RDString.Get("narration." + actionName.ToString()));

        return narration;
    }
}
