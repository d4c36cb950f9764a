// Stand-in for the Camera Filter Pack image effects: camera components holding the settings the game sets and reads; nothing is drawn.
using UnityEngine;

public class CameraFilterPack_Atmosphere_Rain_Pro : MonoBehaviour
{
	public float Fade = 1f, Intensity = 0.5f, DirectionX = 0.12f, Size = 1.5f, Speed = 0.275f, Distortion = 0.025f;
}

public class CameraFilterPack_TV_VHS : MonoBehaviour
{
	public float Calibrage;
}

public class CameraFilterPack_TV_VHS_Rewind : MonoBehaviour
{
	public float Fade = 1f;
}

public class CameraFilterPack_Color_Invert : MonoBehaviour { }

public class CameraFilterPack_FlipScreen : MonoBehaviour
{
	public bool flipY;
}
