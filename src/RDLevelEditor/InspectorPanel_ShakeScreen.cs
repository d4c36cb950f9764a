/*
 * Declares no members, so shake-screen events use InspectorPanel's inspector behaviour unchanged.
 */
using DG.Tweening;
using Newtonsoft.Json;
using RDTools;

namespace RDLevelEditor
{
	public class InspectorPanel_ShakeScreen : InspectorPanel
	{
	}
}
