/*
 * Edits a player-mode conditional through a two-entry dropdown, where index 0 means one player and
 * 1 means two, and pushes each change to the conditionals panel.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace RDLevelEditor;

public class ConditionalInspector_PlayerMode : ConditionalInspector
{
    public Dropdown playerMode;

    private void Awake()
    {
        // The order of these options must match the 0/1 mapping used in UpdateData and Save.
        playerMode.AddOptions(new List<string>
        {
            RDString.Get("editor.Conditionals.playerModeOne"),
            RDString.Get("editor.Conditionals.playerModeTwo")
        });
        playerMode.onValueChanged.AddListener(delegate
        {
            editor.conditionalsPanel.UpdateConditional();
            LevelEditorPlaySound("sndListClick", "LevelEditorInspectorPanel", 1f, 1f, 0f);
        });
    }

    public override void UpdateData(Conditional rawConditional)
    {
        var conditional_PlayerMode = (Conditional_PlayerMode)rawConditional;
        playerMode.value = conditional_PlayerMode.playerModeIsTwoPlayer ? 1 : 0;
    }

    public override Conditional Save(int id)
    {
        // Any dropdown value other than 1 is saved as one-player mode.
        return new Conditional_PlayerMode(id)
        {
            playerModeIsTwoPlayer = playerMode.value == 1
        };
    }
}
