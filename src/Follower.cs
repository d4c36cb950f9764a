/*
 * Each frame after Update runs, copies the target's world position and rotation onto this object;
 * with no target set, it does nothing.
 */
using UnityEngine;

public class Follower : MonoBehaviour
{
    public Transform targetToFollow;
    void LateUpdate()
    {
        if (targetToFollow != null)
        {
            transform.transform.position = targetToFollow.position;
            transform.rotation = targetToFollow.rotation;
        }
    }
}
