/*
 * Rows tab section that localizes the room label and refreshes four fixed row headers from the
 * current page's rows. Each header receives its row or null, whether it holds a row, and whether
 * it is the slot right after the last row.
 */
using System.Collections.Generic;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

using static RDLevelEditor.RDEditorConstants;

namespace RDLevelEditor {
  public class TabSection_Rows : TabSection {
    public Text roomPagesLabel;
    public List<GameObject> rowHeaders;

    public RectTransform rowsListRect;

    public override void Setup() {
      base.Setup();

      roomPagesLabel.text = RDString.Get("editor.room");
      RDStringToUIText.Apply(roomPagesLabel);
    }

    public override void UpdateUI() {
      UpdateUIInternal(false);
    }

    public void UpdateUIInternal(bool justUpdateBackgroundColor) {
      var pageRowsData = editor.currentPageRowsData;
      var rowCount = pageRowsData.Count;

      // E.g. with 2 rows, headers 0 and 1 hold rows, 2 is the add slot and 3 gets neither flag;
      // with 4 rows no header is the add slot.
      for (var i = 0; i < 4; i++) { // 4 because max rows per page is 4
        bool isActive = i < rowCount;
        bool isNextToLastRow = i == rowCount;

        LevelEvent_MakeRow rowData = isActive ? pageRowsData[i] as LevelEvent_MakeRow : null;

        RowHeader header = this.rowHeaders[i].GetComponent<RowHeader>();

        if (justUpdateBackgroundColor)
          header.UpdateBackgroundColor(rowData); // used in editor.SetSelectedEventControls()
        else
          header.UpdateUI(rowData, isActive, isNextToLastRow);
      }
    }

    public override string DefaultControlName() {
      return "AddClassicBeat";
    }
  }
}
