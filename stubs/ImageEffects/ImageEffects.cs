// Stand-in for the other camera and UI effect plugins (Kino Mirror, Video Bloom, Unity's Standard Assets image effects, SimpleSpectrum,
// CUIColorPicker): components holding the settings the game sets and reads; nothing is drawn.
using UnityEngine;

namespace Kino
{
	public class Mirror : MonoBehaviour
	{
		public int _repeat;
		public float _offset, _roll;
		public bool _symmetry;
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class ColorCorrectionCurves : MonoBehaviour { }
}

public class VideoBloom : MonoBehaviour
{
	public enum BlendingMode { Add, Screen }

	public float masterAmount = 1f;
	public float Threshold, KernelSize, MediumKernelScale = 1f, LargeKernelScale = 1f;
	public Color Tint = Color.white;
	public bool HighQuality = true;

	public float MasterAmount { get => masterAmount; set => masterAmount = value; }
}

public class SimpleSpectrum : MonoBehaviour { }

public class CUIColorPicker : MonoBehaviour
{
	public Color Color = Color.white, startColor = Color.white;
	public GameObject result;
	public bool interactable = true;
}
