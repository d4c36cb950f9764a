using UnityEngine;

namespace RDTools
{
	// Base of the game's plain classes (level events, conditionals, beats, window dancers: all made with new, so no Unity
	// objects): logging that names the class it comes from, and Instantiate as a component would reach it.
	public class RDClassDll
	{
		public static void printem(object message) => Debug.Log(message);

		protected static Object Instantiate(Object original, Transform parent) => Object.Instantiate(original, parent);

		public void printe(object message) => Debug.Log($"[{GetType().Name}] {message}");
	}

	// The editor imports this name through an alias and calls nothing on it.
	public static class RDUI { }
}

// Imported by scnBase; it holds no types the game uses.
namespace RDUI { }
