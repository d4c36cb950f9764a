using System;
using System.IO;

namespace RhythmDoctor.Tests;

// Platform services that are not here. Steam is not initialized: the custom level select's own branch on that (no Workshop sign,
// local levels listed) is checked in CustomLevelsTests. Discord is not running: what is left of the game's own is below.
public class DiscordTests : SceneTest
{
	// The presence is set up all the same and keeps trying to reconnect without a fault.
	[Fact]
	public void WithoutDiscordThePresenceRetriesQuietly()
	{
		// Full presence makes the game try to connect.
		Persistence.SetDiscordPresence(DiscordPresence.Full);
		TextWriter stderr = Console.Error;
		var errors = new StringWriter();
		// Standard error is captured so any exception written during the retries is caught.
		Console.SetError(errors);
		try
		{
			RDRichPresence.Instance.UpdatePresence();
			TestScene.Wait(6f); // past the 5 s between reconnects
		}
		finally { Console.SetError(stderr); }
		Assert.DoesNotContain("Exception:", errors.ToString());
	}
}
