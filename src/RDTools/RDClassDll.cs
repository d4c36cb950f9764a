using UnityEngine;

namespace RDTools
{
	// Base of the game's behaviours: logging that names the class it comes from.
	public class RDClassDll : MonoBehaviour
	{
		public static void printem(object message) => Debug.Log(message);

		public void printe(object message) => Debug.Log($"[{GetType().Name}] {message}");
	}

	// Shared UI helpers (nothing the game calls lives here yet beyond the name it imports).
	public static class RDUI { }
}
