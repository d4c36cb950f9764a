using UnityEngine;

// A key prompt of the shortcuts panel; enabledOnce: it has been shown since the panel was last reset.
public class KeyHelper : MonoBehaviour
{
	public bool enabledOnce;
}
