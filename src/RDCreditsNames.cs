/*
 * Shows one of five named objects at a time, attached to the first room's background camera
 * container and centered there.
 */
using UnityEngine;

public class RDCreditsNames : RDBase
{
	public Transform galvovo;

	public Transform galvonix;

	public Transform garledor;

	public Transform lanvivia;

	public Transform pelnorix;

	public void HideAll()
	{
		galvovo.gameObject.SetActive(value: false);
		galvonix.gameObject.SetActive(value: false);
		garledor.gameObject.SetActive(value: false);
		lanvivia.gameObject.SetActive(value: false);
		pelnorix.gameObject.SetActive(value: false);
	}

	private void Start()
	{
		HideAll();
		// Reparents under the first room so it moves with that room's background camera before
		// centering.
		base.transform.parent = RDBase.Vfx.rooms[0].backgroundContainerCamera;
		RDBase.Vfx.CenterThis(base.transform);
	}

	/// <summary>
	/// Hides all five first, so at most one of them stays visible; t itself is then shown whatever
	/// it is.
	/// </summary>
	public void ShowThis(Transform t)
	{
		HideAll();
		t.gameObject.SetActive(value: true);
	}
}
