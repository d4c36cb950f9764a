/*
 * Places this object at the centre of the RD screen area on start.
 */
using UnityEngine;

public class RDCenterCamera : RDBase
{
	void Start ()
	{
		transform.localPosition = new Vector3(RDBase.Vfx.RDWidth / 2f, RDBase.Vfx.RDHeight / 2f);
	}
}
