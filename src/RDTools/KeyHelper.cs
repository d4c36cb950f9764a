using UnityEngine;

// A key prompt shown in the shortcuts panel; enabledOnce marks that it has been shown, so it is not animated in again.
public class KeyHelper : MonoBehaviour
{
	public bool enabledOnce;
}
