/*
 * An InspectorPanel subclass adding no members; all behaviour is inherited.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    public class InspectorPanel_SetHandOwner : InspectorPanel
    {
        
    }
}
