/*
 * Inspector panel for tile events. Saving writes every property to the event, and it runs that
 * full save loop twice in a row.
 */
using RDLevelEditor;

namespace RDLevelEditor
{
    public class InspectorPanel_Tile : InspectorPanel
    {
        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            foreach (var prop in properties)
            {
                prop.Save(levelEvent);
            }
            foreach (var prop in properties)
            {
                prop.Save(levelEvent);
            }
        }
    }
}
