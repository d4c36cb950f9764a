/*
 * Greys this label when its room already holds four rows. The count over the editor's rows runs
 * again every frame, because Update calls Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor;

public class UpdateUIOnFullRoom : RDEditorBase
{
    private void Start()
    {
        int index = transform.parent.GetSiblingIndex() - 1;
        int[] rowsPerRoom = new int[4];
        foreach (LevelEvent_MakeRow item in editor.rowsData)
        {
            rowsPerRoom[item.room]++;
        }

        GetComponent<Text>().color = ((rowsPerRoom[index] == 4) ? Color.gray : Color.black);
    }

    private void Update()
    {
        Start();
    }
}
