/*
 * Serializable key and shift pair, turned into text by RDEditorUtils.KeyComboToString.
 */
using System;
using UnityEngine;
using static RDLevelEditor.RDEditorUtils;

[Serializable]
public struct RDEditorKeycode {
    public KeyCode key;
    public bool shift;

    public override string ToString() {
        return KeyComboToString(false, shift, key);
    }
}
