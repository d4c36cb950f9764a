// Stand-in for Rewired: the controllers answer from the engine stand-in's Input; only the keyboard and mouse exist here (no gamepads are attached).
using System;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType { Keyboard, Mouse, Joystick }

	public class Controller
	{
		public readonly ControllerType type;

		internal Controller(ControllerType type) { this.type = type; }
	}

	public class InputManager : MonoBehaviour { }

	public static class ReInput
	{
		public static readonly ControllerHelper controllers = new ControllerHelper();

		public sealed class ControllerHelper
		{
			static readonly KeyCode[] keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
			readonly Controller keyboard = new Controller(ControllerType.Keyboard), mouse = new Controller(ControllerType.Mouse);
			Controller lastActive;

			internal ControllerHelper() { }

			public bool GetAnyButtonDown() => Input.anyKeyDown;

			// The controller of the latest key or mouse button pressed, seen from the calls made; null before any.
			public Controller GetLastActiveController()
			{
				foreach (KeyCode k in keys)
					if (k > KeyCode.None && k < KeyCode.JoystickButton0 && Input.GetKeyDown(k))
						lastActive = k >= KeyCode.Mouse0 ? mouse : keyboard;
				return lastActive;
			}
		}
	}
}
