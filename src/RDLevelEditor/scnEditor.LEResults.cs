/*
 * Shows the publish popup and the dialog that reports a level loading error. The error dialog
 * looks up its message as "settingRequirement." followed by the error name, and its only button
 * closes the dialog.
 */
using RDLevelEditor;
using SFB;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Ookii.Dialogs;
using StudioCore;
using Steamworks;
using RDTools;
using Newtonsoft.Json;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void ShowPublishUI()
        {
            // The popup object is activated before Show is called on it.
            publishPopup.gameObject.SetActive(true);
            publishPopup.Show();
        }

        public void ShowLevelLoadingError(LevelErrorName errorName)
        {
            dialog.Show(
                RDString.Get($"settingRequirement.{errorName.ToString()}"),
                new string[] { RDString.Get("editor.PublishLevel.dialogOK") },
                (int option) => { editor.dialog.Hide(null); }
            );
        }
    }
}
