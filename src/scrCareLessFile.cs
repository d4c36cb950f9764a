/*
 * Holds the transform, icon and label references for one file entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class scrCareLessFile : MonoBehaviour
{
	public RectTransform rectTransform;
	public Image iconImage;
	public Text fileText;
}
