using UnityEngine;

namespace RDTools
{
	// Base of the game's behaviours: logging that names the class it comes from.
	public class RDClassDll : MonoBehaviour
	{
		public static void printem(object message) => Debug.Log(message);

		public void printe(object message) => Debug.Log($"[{GetType().Name}] {message}");
	}

	// The editor imports this name through an alias and calls nothing on it.
	public static class RDUI { }
}

// Imported by scnBase; it holds no types the game uses.
namespace RDUI { }
