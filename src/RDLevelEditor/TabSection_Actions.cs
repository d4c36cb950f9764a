/*
 * A tab section whose GetNewControl loads the LevelEventControl_Action prefab.
 */
using System;
using UnityEngine;

using static RDLevelEditor.RDEditorConstants;

namespace RDLevelEditor {
  public class TabSection_Actions : TabSection {
    public override string DefaultControlName() {
      return "Action";
    }
  }
}
