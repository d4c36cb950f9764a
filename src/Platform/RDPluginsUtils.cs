using Ink.Runtime;
using UnityEngine;
using UnityEngine.Networking;

public static class RDPluginsUtils
{
	public static bool AnyErrors(UnityWebRequest request) => request.result != UnityWebRequest.Result.Success;

	// The game compiles .ink text with the ink compiler, which is not here: it says so and returns no story.
	public static Story CompileInk(string inkText)
	{
		Debug.LogError("RDPluginsUtils.CompileInk: no ink compiler here; the story was not compiled.");
		return null;
	}
}
