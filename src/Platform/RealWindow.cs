using MultiWindow;
using UnityEngine;

// OS windows of the window dance, through the MultiWindow plugin (RealWindowChoreographer, taken when the window movement
// is not Simulate). Where it has no OS windows, constructing one throws PlatformNotSupportedException (the plugin's answer);
// nothing falls back: such platforms offer only Simulate (PauseMenuContentData.WindowMovements), the default setting there.
public abstract class RealWindow : Window
{
	public BaseWindow Window { get; protected set; }

	protected RealWindow(int index) : base(index) { }
}

public abstract class CustomWindow : RealWindow
{
	public RenderWindow window;

	protected CustomWindow(int index) : base(index)
	{
		Window = window = new RenderWindow();
	}

	public void UpdateWindowInputs() { }

	// Keys pressed while this OS window has the focus: without OS windows none ever is.
	public bool CheckInputState(KeyCode key, RDButtonState state) => false;
}

public class CustomWindowWindows : CustomWindow
{
	public CustomWindowWindows(int index, RealWindowChoreographer choreographer, bool visible) : base(index)
	{
		Show(visible);
	}
}

public abstract class UnityPlayerWindow : RealWindow
{
	protected UnityPlayerWindow(int index) : base(index)
	{
		Window = new PlayerWindow();
	}

	public void SetPosition(Vector2Int position) => SetFrame(position, viewSize);

	public void ResetPosition(RealWindowChoreographer choreographer) => SetCenter(new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height) / 2);
}

public class UnityPlayerWindowWindows : UnityPlayerWindow
{
	public UnityPlayerWindowWindows(int index, RealWindowChoreographer choreographer) : base(index) { }
}
