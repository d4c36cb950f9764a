/*
 * Switches the credits from the main roll to the preorder name lists and places the CJK list
 * beside the other one.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RDCredits : MonoBehaviour
{
	public Logo logo;
	public Credits credits;
	public GameObject main;
	public GameObject preorders;
	public HorizontalCredits hCred;
	public HorizontalCredits hCredCJK;
	public void SwitchToPreorders()
	{
		RDUtils.LocalMoveXY(base.transform, 3000f, 500f);
		main.SetActive(false);
		preorders.SetActive(true);
		hCred.Populate();
		// Read after Populate so the widths reflect the new text; the CJK block starts 392 units
		// past the wider of the two lines.
		float x = Mathf.Max(hCred.topText.preferredWidth, hCred.bottomText.preferredWidth);
		hCredCJK.Populate();
		RDUtils.LocalMoveX(hCredCJK.transform, x + 352f + 40f);
	}
}
