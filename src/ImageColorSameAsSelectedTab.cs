/*
 * This MonoBehaviour has empty Start and Update methods, so attaching it changes nothing at
 * runtime.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColorSameAsSelectedTab : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
