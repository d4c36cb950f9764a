using UnityEngine;
using UnityEngine.UI;

// The on-screen part of a VirtualWindow (from SimulateWDController.virtualWindowPrefab): its frame and the image of its content.
public class VirtualWindowView : MonoBehaviour
{
	public RawImage rawImage;

	[System.NonSerialized]
	public SimulateWDController controller;

	[System.NonSerialized]
	public int index;

	public RectTransform rectTransform => transform as RectTransform;

	public void Setup(SimulateWDController controller, int index)
	{
		this.controller = controller;
		this.index = index;
	}
}
