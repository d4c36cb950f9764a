// Stand-in for the MultiWindow plugin (native OS windows for the window dance): this machine gets no OS windows; opening one throws PlatformNotSupportedException, so the game's simulated window dance is the one that runs.
using System;

namespace MultiWindow
{
	public abstract class BaseWindow
	{
		protected BaseWindow() => throw Unsupported();

		public bool IsFocused => false;

		public void Focus() => throw Unsupported();

		public static void Arrange(BaseWindow[] windows) => throw Unsupported();

		internal static PlatformNotSupportedException Unsupported() => new PlatformNotSupportedException("MultiWindow: no OS windows here");
	}

	// A window of the player's process (the Unity player window).
	public class PlayerWindow : BaseWindow { }

	// An extra OS window the game renders into.
	public class RenderWindow : BaseWindow
	{
		public void Present() => throw Unsupported();
	}

	public static class MultiWindowPlugin
	{
		public static void IssueRenderEvent() => throw BaseWindow.Unsupported();
	}
}
