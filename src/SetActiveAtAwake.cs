/*
 * On Awake, activates each listed GameObject, skipping null entries in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetActiveAtAwake : MonoBehaviour
{
    public List<GameObject> objectsToSetActive;

    void Awake()
    {
        foreach (var obj in objectsToSetActive) if (obj != null) obj.SetActive(true);
    }
}
