/*
 * Holds an empty LateUpdate, so attaching it changes no behaviour.
 */
using UnityEngine;

public class scrBeatboxDebug : MonoBehaviour
{
    private void LateUpdate()
    {
    }
}
