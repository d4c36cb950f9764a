/*
 * Inspector panel for text explosion events; it adds nothing to the base panel.
 */
using DG.Tweening;
using RDLevelEditor;

namespace RDLevelEditor
{
    public class InspectorPanel_TextExplosion : InspectorPanel
    {
    }
}
