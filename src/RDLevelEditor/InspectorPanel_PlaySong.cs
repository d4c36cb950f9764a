/*
 * Declares an inspector panel type that adds nothing to its InspectorPanel base.
 */
using UnityEngine;
using UnityEngine.UI;
using RDLevelEditor;
namespace RDLevelEditor {
	public class InspectorPanel_PlaySong : InspectorPanel {
	}
}
