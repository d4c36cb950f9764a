/*
 * Holds a speed and two y values; its Update performs no work.
 */
using UnityEngine;

public class RainYScroll : MonoBehaviour
{
    public float speed, t0 = 198f, t1 = -150f;

    void Update()
    {
    }
}
