using UnityEngine;

// The game's input layer: two players, each on a control scheme, and the menu actions, read from the keyboard and joysticks.
public static partial class RDInput
{
	public enum PlayerEmuKey { Down, IsDown, Up }

	// A simulated main key for one player (auto-play and held beats): what is set in a frame is seen during the next frame.
	public class PlayerEmuState
	{
		bool pendingDown, pendingUp, down, up, isDown;
		int frame = -1;

		public void SetKey(PlayerEmuKey key)
		{
			Advance();
			if (key == PlayerEmuKey.Down) pendingDown = true;
			else if (key == PlayerEmuKey.Up) pendingUp = true;
			else isDown = true;
		}

		public bool GetKey(PlayerEmuKey key)
		{
			Advance();
			return key == PlayerEmuKey.Down ? down : key == PlayerEmuKey.Up ? up : isDown;
		}

		void Advance()
		{
			if (frame == Time.frameCount) return;
			frame = Time.frameCount;
			down = pendingDown;
			up = pendingUp;
			pendingDown = pendingUp = false;
			if (down) isDown = true;
			if (up) isDown = false;
		}
	}

	// Index by (int)RDPlayer: P1, P2, CPU.
	public static readonly PlayerEmuState[] emuStates = { new PlayerEmuState(), new PlayerEmuState(), new PlayerEmuState() };

	public static RDInputType p1 = new KeyboardScheme(0);
	public static RDInputType p2 = new KeyboardScheme(1);
	public static readonly RDInputType p1Default = p1;

	// Set when a touch has been used by an on-screen button, so it does not also count as a game press; cleared when no finger is down.
	public static bool touchBlocked;

	public static bool actuallySwapped => p1.schemeIndex != 0;

	// A player's main key: their keys or their simulated key (auto-play presses and releases through it).
	public static bool p1Press => p1.Main(RDButtonState.WentDown) || emuStates[0].GetKey(PlayerEmuKey.Down);
	public static bool p1IsPressed => p1.Main(RDButtonState.IsDown) || emuStates[0].GetKey(PlayerEmuKey.IsDown);
	public static bool p1Release => p1.Main(RDButtonState.WentUp) || emuStates[0].GetKey(PlayerEmuKey.Up);
	public static bool p2Press => p2.Main(RDButtonState.WentDown) || emuStates[1].GetKey(PlayerEmuKey.Down);
	public static bool p2IsPressed => p2.Main(RDButtonState.IsDown) || emuStates[1].GetKey(PlayerEmuKey.IsDown);
	public static bool p2Release => p2.Main(RDButtonState.WentUp) || emuStates[1].GetKey(PlayerEmuKey.Up);
	public static bool anyPlayerPress => p1Press || p2Press;
	public static bool anyPlayerIsPressed => p1IsPressed || p2IsPressed;
	public static bool anyPlayerRelease => p1Release || p2Release;

	public static bool upPress => Any(s => s.Up(RDButtonState.WentDown));
	public static bool upIsPressed => Any(s => s.Up(RDButtonState.IsDown));
	public static bool downPress => Any(s => s.Down(RDButtonState.WentDown));
	public static bool downIsPressed => Any(s => s.Down(RDButtonState.IsDown));
	public static bool leftPress => Any(s => s.Left(RDButtonState.WentDown));
	public static bool leftIsPressed => Any(s => s.Left(RDButtonState.IsDown));
	public static bool leftRelease => Any(s => s.Left(RDButtonState.WentUp));
	public static bool rightPress => Any(s => s.Right(RDButtonState.WentDown));
	public static bool rightIsPressed => Any(s => s.Right(RDButtonState.IsDown));
	public static bool rightRelease => Any(s => s.Right(RDButtonState.WentUp));
	public static bool cancelPress => Any(s => s.Cancel(RDButtonState.WentDown));
	public static bool cancelIsPressed => Any(s => s.Cancel(RDButtonState.IsDown));
	public static bool cancelRelease => Any(s => s.Cancel(RDButtonState.WentUp));
	public static bool selectPress => Any(s => s.Select(RDButtonState.WentDown));
	public static bool selectIsPressed => Any(s => s.Select(RDButtonState.IsDown));
	public static bool selectRelease => Any(s => s.Select(RDButtonState.WentUp));
	public static bool faceLeftPress => Any(s => s.FaceLeft(RDButtonState.WentDown));
	public static bool finerControlIsPressed => Any(s => s.FinerControl(RDButtonState.IsDown));
	public static bool skipPressed => Any(s => s.Skip());
	public static bool restartPressed => Any(s => s.Restart());
	public static bool quitPressed => Any(s => s.Quit());
	public static bool anyKeyDown => Input.anyKeyDown;
	public static bool controlIsPressed => CheckForStateInKeys(controlKeys, RDButtonState.IsDown);

	static readonly KeyCode[] controlKeys = { KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftCommand, KeyCode.RightCommand };

	static bool Any(System.Func<RDInputType, bool> action) => action(p1) || action(p2);

	public static bool CheckForStateInKey(KeyCode key, RDButtonState state)
	{
		switch (state)
		{
			case RDButtonState.WentDown: return Input.GetKeyDown(key);
			case RDButtonState.WentUp: return Input.GetKeyUp(key);
			default: return Input.GetKey(key);
		}
	}

	public static bool CheckForStateInKeys(KeyCode[] keys, RDButtonState state)
	{
		foreach (KeyCode key in keys)
			if (CheckForStateInKey(key, state)) return true;
		return false;
	}

	static int lastUpdateFrame = -1;

	// Called each frame by the scene before it reads input: moves the simulated keys on to this frame.
	public static void Update()
	{
		if (lastUpdateFrame == Time.frameCount) return;
		lastUpdateFrame = Time.frameCount;
		foreach (PlayerEmuState state in emuStates) state.GetKey(PlayerEmuKey.IsDown);
	}

	public static void LateUpdate()
	{
		if (Input.touchCount == 0) touchBlocked = false;
	}

	// Builds the players' controls anew (after the button settings change), each on the scheme it had; simulated keys are released.
	public static void Reinitialize()
	{
		p1 = new KeyboardScheme(p1.schemeIndex);
		p2 = new KeyboardScheme(p2.schemeIndex);
		for (int i = 0; i < emuStates.Length; i++) emuStates[i] = new PlayerEmuState();
	}

	// The keyboard and joystick layout of each scheme. Scheme 0 sits on the right of the keyboard (the right hand in
	// two-player mode), scheme 1 on the left; scheme 0 also holds the menu keys.
	class KeyboardScheme : RDInputType
	{
		static readonly KeyCode[][] main = {
			new[] { KeyCode.Space, KeyCode.Joystick1Button0, KeyCode.Joystick1Button1, KeyCode.Joystick1Button2, KeyCode.Joystick1Button3, KeyCode.Joystick1Button14, KeyCode.Joystick1Button15 },
			new[] { KeyCode.W, KeyCode.Joystick2Button0, KeyCode.Joystick2Button1, KeyCode.Joystick2Button2, KeyCode.Joystick2Button3, KeyCode.Joystick2Button14, KeyCode.Joystick2Button15 } };
		static readonly KeyCode[][] cancel = {
			new[] { KeyCode.Escape, KeyCode.Joystick1Button8, KeyCode.Joystick1Button9, KeyCode.Joystick1Button12, KeyCode.Joystick1Button13 },
			new[] { KeyCode.Joystick2Button8, KeyCode.Joystick2Button9, KeyCode.Joystick2Button12, KeyCode.Joystick2Button13 } };

		public KeyboardScheme(int schemeIndex) { this.schemeIndex = schemeIndex; }

		bool Keys(KeyCode[] keys, RDButtonState state) => CheckForStateInKeys(keys, state);
		bool Menu(RDButtonState state, params KeyCode[] keys) => schemeIndex == 0 && Keys(keys, state);

		public override bool Main(RDButtonState state) => Keys(main[schemeIndex], state);
		public override bool Cancel(RDButtonState state) => Keys(cancel[schemeIndex], state);
		public override bool Up(RDButtonState state) => Menu(state, KeyCode.UpArrow);
		public override bool Down(RDButtonState state) => Menu(state, KeyCode.DownArrow);
		public override bool Left(RDButtonState state) => Menu(state, KeyCode.LeftArrow);
		public override bool Right(RDButtonState state) => Menu(state, KeyCode.RightArrow);
		public override bool Select(RDButtonState state) => Menu(state, KeyCode.Return, KeyCode.KeypadEnter);
		public override bool FaceLeft(RDButtonState state) => Menu(state, KeyCode.Backspace);
		public override bool FaceUp(RDButtonState state) => Menu(state, KeyCode.Tab);
		public override bool FinerControl(RDButtonState state) => Menu(state, KeyCode.LeftShift, KeyCode.RightShift);
		public override bool Skip() => Menu(RDButtonState.WentDown, KeyCode.S);
		public override bool Restart() => Menu(RDButtonState.WentDown, KeyCode.R);
		public override bool Quit() => Menu(RDButtonState.WentDown, KeyCode.Q);
	}
}

// One player's controls; schemeIndex says which set of keys (0 or 1) it reads.
public abstract class RDInputType
{
	public int schemeIndex;

	public abstract bool Main(RDButtonState state);
	public abstract bool Cancel(RDButtonState state);
	public abstract bool Up(RDButtonState state);
	public abstract bool Down(RDButtonState state);
	public abstract bool Left(RDButtonState state);
	public abstract bool Right(RDButtonState state);
	public abstract bool Select(RDButtonState state);
	public abstract bool FaceLeft(RDButtonState state);
	public abstract bool FaceUp(RDButtonState state);
	public abstract bool FinerControl(RDButtonState state);
	public abstract bool Skip();
	public abstract bool Restart();
	public abstract bool Quit();
}
