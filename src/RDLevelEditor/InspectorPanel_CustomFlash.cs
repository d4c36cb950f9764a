/*
 * Inspector panel for custom flash events, adding nothing to InspectorPanel.
 */
using DG.Tweening;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine;

namespace RDLevelEditor
{
	public class InspectorPanel_CustomFlash : InspectorPanel
	{
	}
}
