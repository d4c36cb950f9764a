/// <summary>
/// Answers a touch input scheme's button queries from shared static frame numbers, plus helpers
/// that read Unity touches directly. Left, Right, Up, Down, Cancel, FaceLeft, FaceUp and Select
/// each pass their own pair of static WentDown/WentUp frames to VirtualTouchCheck, which compares
/// them with the current frame count. Main, Skip, Restart, Quit and FinerControl always return
/// false. Because the frame fields are static, every instance and scheme index sees the same
/// presses, and ResetAllVirtualButtons returns them all to the unpressed state. The touch helpers
/// honour the blocked flag and, in the game scene, map each player index to a tracked finger id.
/// </summary>
public class RDInputType_Touch : RDInputType {
	public RDInputType_Touch(int schemeIndex) {
		this.schemeIndex = schemeIndex;
	}

	public override bool Main(RDButtonState state) { return false; }

	/// <summary>
	/// Touch counts as blocked whenever RDInput.touchBlocked is set, and in the game scene also
	/// while that game is paused.
	/// </summary>
	public bool blocked {
		get {
			if(scnBase.instance is scnGame && scnGame.instance != null) {
				return RDInput.touchBlocked || scnGame.instance.paused;
			}
			return RDInput.touchBlocked;
		}
	}
	/// <summary>
	/// A WentDown value of -1 means the button was never pressed, and a WentUp value of
	/// int.MaxValue means no release is recorded, so the held window in VirtualTouchCheck stays
	/// open.
	/// </summary>
	public static int virtualButtonLeftFrame_WentDown = -1;
	public static int virtualButtonLeftFrame_WentUp   = int.MaxValue;
	public static int virtualButtonUpFrame_WentDown = -1;
	public static int virtualButtonUpFrame_WentUp   = int.MaxValue;
	public static int virtualButtonRightFrame_WentDown = -1;
	public static int virtualButtonRightFrame_WentUp   = int.MaxValue;
	public static int virtualButtonDownFrame_WentDown = -1;
	public static int virtualButtonDownFrame_WentUp   = int.MaxValue;
	public static int virtualButtonCancelFrame_WentDown = -1;
	public static int virtualButtonCancelFrame_WentUp   = int.MaxValue;
	public static int virtualButtonFaceLeftFrame_WentDown = -1;
	public static int virtualButtonFaceLeftFrame_WentUp   = int.MaxValue;
	public static int virtualButtonFaceUpFrame_WentDown = -1;
	public static int virtualButtonFaceUpFrame_WentUp   = int.MaxValue;
	public static int virtualButtonSelectFrame_WentDown = -1;
	public static int virtualButtonSelectFrame_WentUp   = int.MaxValue;

	public bool GetTouchDown(int playerIndex) { return !blocked && GetTouchForPhase(playerIndex, UnityEngine.TouchPhase.Began); }
	bool GetTouch(int playerIndex) { return !blocked && IsTouchPressed(playerIndex); }
	bool GetTouchUp(int playerIndex) { return !blocked && GetTouchForPhase(playerIndex, UnityEngine.TouchPhase.Ended); }

	/// <summary>
	/// In two-player mode only the touch whose finger id belongs to the player is considered, and
	/// the first match decides the result. Otherwise only touch 0 is checked. With no matching
	/// touch the result is false.
	/// </summary>
	bool GetTouchForPhase(int playerIndex, UnityEngine.TouchPhase phase) {
		if(!blocked) {
			if(scnBase.instance is scnGame && scnGame.instance != null) {
				if(GC.twoPlayerMode) {
					foreach(var touch in UnityEngine.Input.touches) {
						// Player index 0 maps to leftFinger and any other index maps to
						// rightFinger.
						var fingerId = (playerIndex == 0) ? scnGame.instance.leftFinger : scnGame.instance.rightFinger;
						if(touch.fingerId == fingerId) {
							return touch.phase == phase;
						}
					}
				} else {
					if(UnityEngine.Input.touchCount > 0) {
						return UnityEngine.Input.GetTouch(0).phase == phase;
					}
				}
			} else {
				if(UnityEngine.Input.touchCount > 0) {
					return UnityEngine.Input.GetTouch(0).phase == phase;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// In the game scene, pressed means the player has an assigned finger (not -1), whether or not
	/// two-player mode is on. Elsewhere, any active touch counts.
	/// </summary>
	bool IsTouchPressed(int playerIndex) {
		if(scnBase.instance is scnGame && scnGame.instance != null) {
			var game = scnGame.instance;
			var fingerId = (playerIndex == 0) ? game.leftFinger : game.rightFinger;
			return fingerId != -1;
		} else {
			return UnityEngine.Input.touchCount > 0;
		}
	}

	/// <summary>
	/// Restores every pair to the never-pressed, never-released sentinels set in the field
	/// initializers.
	/// </summary>
	public static void ResetAllVirtualButtons()
	{
		virtualButtonLeftFrame_WentDown = -1;
		virtualButtonLeftFrame_WentUp   = int.MaxValue;
		virtualButtonUpFrame_WentDown = -1;
		virtualButtonUpFrame_WentUp   = int.MaxValue;
		virtualButtonRightFrame_WentDown = -1;
		virtualButtonRightFrame_WentUp   = int.MaxValue;
		virtualButtonDownFrame_WentDown = -1;
		virtualButtonDownFrame_WentUp   = int.MaxValue;
		virtualButtonCancelFrame_WentDown = -1;
		virtualButtonCancelFrame_WentUp   = int.MaxValue;
		virtualButtonFaceLeftFrame_WentDown = -1;
		virtualButtonFaceLeftFrame_WentUp   = int.MaxValue;
		virtualButtonFaceUpFrame_WentDown = -1;
		virtualButtonFaceUpFrame_WentUp   = int.MaxValue;
		virtualButtonSelectFrame_WentDown = -1;
		virtualButtonSelectFrame_WentUp   = int.MaxValue;
	}

	/// <summary>
	/// Example: down recorded at frame 100 and up at frame 103. WentDown is true only on frame 100,
	/// IsDown is true on frames 100 to 102, and WentUp is true only on frame 103.
	/// </summary>
	private bool VirtualTouchCheck(RDButtonState state, int wentDownFrame, ref int wentUpFrame)
	{
		// if they are tapping fast, we need to account for all the inputs we have received
		if (state == RDButtonState.WentDown)
		{
			if (UnityEngine.Time.frameCount == wentDownFrame)
			{
				// An up frame left over from an earlier tap would be lower than the new down frame
				// and would end the held window at once. Clearing it here keeps the button held,
				// but this happens only when WentDown is queried on the press frame.
				wentUpFrame = int.MaxValue;
				return true;
			}
			else
				return false;
		}
		else if (state == RDButtonState.WentUp)
			return UnityEngine.Time.frameCount == wentUpFrame;
		else // IsDown
			return state == RDButtonState.IsDown && wentDownFrame > -1 && UnityEngine.Time.frameCount >= wentDownFrame && UnityEngine.Time.frameCount < wentUpFrame;
	}

	public override bool Left(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonLeftFrame_WentDown, ref virtualButtonLeftFrame_WentUp);
	}

	public override bool Right(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonRightFrame_WentDown, ref virtualButtonRightFrame_WentUp);
	}

	public override bool Up(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonUpFrame_WentDown, ref virtualButtonUpFrame_WentUp);
	}

	public override bool Down(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonDownFrame_WentDown, ref virtualButtonDownFrame_WentUp);
	}

	public override bool Skip() { return false; }

	public override bool Restart() { return false; }

	public override bool Cancel(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonCancelFrame_WentDown, ref virtualButtonCancelFrame_WentUp);
	}

	public override bool Quit() { return false; }

	public override bool FinerControl(RDButtonState state) { return false; }

	public override bool FaceLeft(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonFaceLeftFrame_WentDown, ref virtualButtonFaceLeftFrame_WentUp);
	}

	public override bool FaceUp(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonFaceUpFrame_WentDown, ref virtualButtonFaceUpFrame_WentUp);
	}

	public override bool Select(RDButtonState state) {
		return VirtualTouchCheck(state, virtualButtonSelectFrame_WentDown, ref virtualButtonSelectFrame_WentUp);
	}
}
