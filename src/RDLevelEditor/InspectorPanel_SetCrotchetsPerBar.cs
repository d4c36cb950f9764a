/*
 * Saves crotchets-per-bar properties normally, then forces a full timeline UI refresh.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_SetCrotchetsPerBar : InspectorPanel
	{
		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			base.SaveProperties(levelEvent);
			timeline.UpdateUI(true);
		}
	}
}
