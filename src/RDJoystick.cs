/*
 * Provides lazily created singleton joystick input for two players: key lists for Enter and
 * Cancel, and four stick axes turned into one-shot directional triggers. Unity calls Update and
 * LateUpdate each frame, and these forward to every AxisControl. A trigger read during the frame
 * marks the axis, LateUpdate disarms it, and a later Update re-arms it once the stick returns
 * within the dead zone, so one push fires once.
 */
using UnityEngine;

public class RDJoystick : MonoBehaviour {
	/// <summary>
	/// Any of these six buttons on the player's joystick counts as Enter.
	/// </summary>
	private KeyCode[] validPlayer1EnterButtons = new[]{ KeyCode.Joystick1Button0, KeyCode.Joystick1Button1, KeyCode.Joystick1Button2, KeyCode.Joystick1Button3, KeyCode.Joystick1Button14, KeyCode.Joystick1Button15 };
	private KeyCode[] validPlayer2EnterButtons = new[]{ KeyCode.Joystick2Button0, KeyCode.Joystick2Button1, KeyCode.Joystick2Button2, KeyCode.Joystick2Button3, KeyCode.Joystick2Button14, KeyCode.Joystick2Button15 };

	private KeyCode[] validPlayer1CancelButtons = new[]{ KeyCode.Joystick1Button8, KeyCode.Joystick1Button9, KeyCode.Joystick1Button12, KeyCode.Joystick1Button13 };
	private KeyCode[] validPlayer2CancelButtons = new[]{ KeyCode.Joystick2Button8, KeyCode.Joystick2Button9, KeyCode.Joystick2Button12, KeyCode.Joystick2Button13 };


	static RDJoystick _instance;
	/// <summary>
	/// Setup runs right after AddComponent, so the axis arrays exist before the first Update.
	/// </summary>
	public static RDJoystick instance {
		get {
			if(_instance == null) {
				_instance = (new GameObject("RDJoystick")).AddComponent<RDJoystick>();
				_instance.Setup();
			}
			return _instance;
		}
	}
	AxisControl[] xAxisControl, yAxisControl;
	void Setup() {
		var joystickNames = Input.GetJoystickNames();

		// syntax of custom joystick axis names is
		//     JoyCon + (L or R) + (Horizontal or Vertical) + OS

		xAxisControl = new AxisControl[2];
		// Index 0 is player 1 on scheme L and index 1 is player 2 on scheme R. The true argument
		// selects the horizontal axis.
		xAxisControl[0] = new AxisControl(true, 0);
		xAxisControl[1] = new AxisControl(true, 1);
		yAxisControl = new AxisControl[2];
		yAxisControl[0] = new AxisControl(false, 0);
		yAxisControl[1] = new AxisControl(false, 1);
	}

	void Update() {
		xAxisControl[0].Update();
		xAxisControl[1].Update();
		yAxisControl[0].Update();
		yAxisControl[1].Update();
	}

	void LateUpdate() {
		xAxisControl[0].LateUpdate();
		xAxisControl[1].LateUpdate();
		yAxisControl[0].LateUpdate();
		yAxisControl[1].LateUpdate();
	}

	/// <summary>
	/// Defaults to 1, so the axis is inverted only when the stored preference is exactly -1.
	/// </summary>
	public bool axisXIsInverted {
		get {
			return PlayerPrefs.GetInt("JoyconXFlip", 1) == -1;
		}
	}

	/// <summary>
	/// Reading these properties has a side effect: a true result arms the axis to go dead at
	/// LateUpdate. The result stays true for the rest of that frame.
	/// </summary>
	public bool player1Left { get { return xAxisControl[0].negativeTrigger; } }
	public bool player1Right { get { return xAxisControl[0].positiveTrigger; } }
	public bool player1Down { get { return yAxisControl[0].negativeTrigger; } }
	public bool player1Up { get { return yAxisControl[0].positiveTrigger; } }
	public bool player2Left { get { return xAxisControl[1].negativeTrigger; } }
	public bool player2Right { get { return xAxisControl[1].positiveTrigger; } }
	public bool player2Down { get { return yAxisControl[1].negativeTrigger; } }
	public bool player2Up { get { return yAxisControl[1].positiveTrigger; } }
	/// <summary>
	/// Each Enter and Cancel state is true if any key in the player's list is in the requested
	/// state.
	/// </summary>
	public bool player1Enter { get { return RDInput.CheckForStateInKeys(validPlayer1EnterButtons, RDButtonState.IsDown); } }
	public bool player2Enter { get { return RDInput.CheckForStateInKeys(validPlayer2EnterButtons, RDButtonState.IsDown); } }
	public bool player1EnterDown { get { return RDInput.CheckForStateInKeys(validPlayer1EnterButtons, RDButtonState.WentDown); } }
	public bool player2EnterDown { get { return RDInput.CheckForStateInKeys(validPlayer2EnterButtons, RDButtonState.WentDown); } }
	public bool player1EnterUp { get { return RDInput.CheckForStateInKeys(validPlayer1EnterButtons, RDButtonState.WentUp); } }
	public bool player2EnterUp { get { return RDInput.CheckForStateInKeys(validPlayer2EnterButtons, RDButtonState.WentUp); } }
	public bool player1CancelDown { get { return RDInput.CheckForStateInKeys(validPlayer1CancelButtons, RDButtonState.WentDown); } }
	public bool player2CancelDown { get { return RDInput.CheckForStateInKeys(validPlayer2CancelButtons, RDButtonState.WentDown); } }

	public class AxisControl {
		/// <summary>
		/// Axis magnitudes under 0.01 count as centred for both triggering and re-arming.
		/// </summary>
		const float deadCenter = 0.01f;
		public bool deadSignal;
		public bool dead = true;
		string axisName;
		/// <summary>
		/// Reads Unity's input on every access, so repeated reads within a frame can differ if
		/// input changes.
		/// </summary>
		float axis { get { return Input.GetAxis(axisName); } }
		public AxisControl(bool horizontalAxis, int schemeIndex) {
			var OSSuffix = "Win";
			var axisType = horizontalAxis ? "Horizontal" : "Vertical";
			var scheme = schemeIndex == 0 ? "L" : "R";
			// For example, a horizontal axis on scheme 0 becomes "JoyConLHorizontalWin". The
			// suffix is always "Win".
			axisName = "JoyCon" + scheme + axisType + OSSuffix;
		}
		/// <summary>
		/// Example: on frame 1 the axis is -0.5, so this returns true and LateUpdate disarms it. On
		/// frame 2, still at -0.5, it returns false. On frame 3 the axis reads 0.005, so Update
		/// re-arms it. On frame 4 at -0.6 it fires again.
		/// </summary>
		public bool negativeTrigger {
			get {
				if(axis < -deadCenter && dead) {
					deadSignal = true;
					return true;
				}
				return false;
			}
		}
		public bool positiveTrigger {
			get {
				if(axis > deadCenter && dead) {
					deadSignal = true;
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Re-arming needs the stick to come back near centre, so holding it off-centre never fires
		/// a second time.
		/// </summary>
		public void Update() {
			if(!dead) {
				if(Mathf.Abs(axis) < deadCenter) {
					dead = true;
				}
			}
		}
		/// <summary>
		/// Disarming waits until LateUpdate, so every read in the same frame sees the same trigger.
		/// </summary>
		public void LateUpdate() {
			if(deadSignal) {
				dead = false;
				deadSignal = false;
			}
		}

		public override string ToString() {
			return axisName + ": " + axis.ToString();
		}
	}
}
