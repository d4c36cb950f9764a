/*
 * Passes Unity's LateUpdate each frame on to RDInput.LateUpdate.
 */
using UnityEngine;

public class RDInputCaller : MonoBehaviour {
    public void LateUpdate() {
        RDInput.LateUpdate();
    }
}
