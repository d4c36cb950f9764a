/*
 * Song tab section: sets its tab to Song before base setup and loads the LevelEventControl_Song
 * prefab.
 */
using UnityEngine;

using static RDLevelEditor.RDEditorConstants;

namespace RDLevelEditor {
  public class TabSection_Song : TabSection {
    public override void Setup() {
      tab = Tab.Song;
      base.Setup();
    }

    public override string DefaultControlName() {
      return "Song";
    }
  }
}
