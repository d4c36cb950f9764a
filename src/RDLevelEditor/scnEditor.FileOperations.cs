/*
 * Opens a level package, either from a local path or by downloading the address typed in the URL
 * popup. The download is saved to a .lvl path chosen by lelSaveSys and then loaded like a local
 * file. After loading, CancelOpeningUrl restores the URL popup's controls. A click on the
 * delete-event button goes to the single or multi delete path based on how many controls are
 * selected.
 */
using RDLevelEditor;
using SFB;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
        public IEnumerator OpenLevelPackage(string packagePath)
        {
            string path = packagePath;

            // An empty path means download mode, which is how OpenUrl starts this coroutine.
            if (packagePath == string.Empty)
            {
                yield return new WaitForSeconds(1.5f);

                byte[] data;
                string uri = urlInput.text;

                UnityWebRequest www;
                www = UnityWebRequest.Get(uri);

                yield return www.SendWebRequest();
                // On a network or HTTP error, an OK-only dialog is shown, the popup controls are
                // unlocked and the coroutine stops without loading.
                if (www.isNetworkError || www.isHttpError)
                {
                    editor.dialog.Show(RDString.Get("editor.Download.error"), new string[]
                    {
                        RDString.Get("editor.PublishLevel.dialogOK")
                    }, delegate (int option)
                    {
                        editor.dialog.Hide(null);
                    });
                    CancelOpeningUrl();
                    yield break;
                }
                else
                {
                    data = www.downloadHandler.data;
                    path = lelSaveSys.GetMostAppropiatedPath(".lvl");
                    File.WriteAllBytes(path, data);
                }
            }

            yield return new WaitForSeconds(1f);
            // The song is reset before loading unless the editor is in marketplace mode.
            if (!editor.marketplaceMode) editor.song = new RDAudioClip();
            LoadLevel(path);
            CancelOpeningUrl();
            openingLevel = false;
        }

        public void DeleteEventClick()
        {
            // A single deletion also selects the control to its left; multiple deletions play the
            // multi-delete sound.
            if (selectedControls.Count == 1)
            {
                DeleteEventControl(selectedControl, true, true);
            }
            else if (selectedControls.Count > 1)
            {
                DeleteAllSelectedEventControls(true);
            }
            else
            {
                printe("No event to delete, ignoring");
            }
        }
    }
}
