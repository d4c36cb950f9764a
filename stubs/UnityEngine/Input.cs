// Stand-in for UnityEngine.Input (and the IMGUI Event, Touch, KeyCode): keys, mouse and touches as the host sets them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touchList = Array.Empty<Touch>();

		// ---- Host side: what the player does between frames ----

		// Presses (true) or releases (false) a key or mouse button (KeyCode.Mouse0..6); it shows as down/up in the next frame.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed) { if (held.Add(key)) pendingDown.Add(key); }
			else if (held.Remove(key)) pendingUp.Add(key);
		}
		public static void SetMousePosition(Vector3 position) => mousePosition = position;
		public static void SetMouseScroll(Vector2 delta) => mouseScrollDelta = delta;

		internal static void BeginFrame()
		{
			down.Clear(); up.Clear();
			down.UnionWith(pendingDown); up.UnionWith(pendingUp);
			pendingDown.Clear(); pendingUp.Clear();
			if (down.Count > 0) foreach (KeyCode k in down) if (k < KeyCode.Mouse0) { Event.current = new Event { type = EventType.KeyDown, keyCode = k }; break; }
		}

		internal static void EndFrame()
		{
			mouseScrollDelta = Vector2.zero;
			Event.current = null;
		}

		// ---- Game side ----

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKeyDown(string name) => down.Contains(KeyFromName(name));
		public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
		public static bool anyKey => held.Count > 0;
		public static bool anyKeyDown => down.Count > 0;
		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseScrollDelta { get; private set; }
		/// <summary>
		/// Axis names other than "Mouse ScrollWheel" are read from the axes table and fall back to
		/// 0, whereas Unity throws an ArgumentException for an axis that is not set up in the Input
		/// Manager.
		/// </summary>
		public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y * 0.1f : axes.TryGetValue(axisName, out float v) ? v : 0f;
		/// <summary>
		/// Always empty here, as if no joystick were connected; Unity lists the connected
		/// joysticks.
		/// </summary>
		public static string[] GetJoystickNames() => Array.Empty<string>();
		public static int touchCount => touchList.Length;
		public static Touch[] touches => (Touch[])touchList.Clone();
		public static Touch GetTouch(int index) => touchList[index];

		// Unity's key names: "a", "1", "space", "left shift", "[1]", "up", "f1", "return", ...
		static KeyCode KeyFromName(string name)
		{
			string n = name.ToLowerInvariant();
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
			if (n.Length == 3 && n[0] == '[' && n[1] >= '0' && n[1] <= '9') return KeyCode.Keypad0 + (n[1] - '0');
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.KeypadEnter;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left cmd": return KeyCode.LeftCommand;
				case "right cmd": return KeyCode.RightCommand;
				case "-": return KeyCode.Minus;
				case "=": return KeyCode.Equals;
				case "/": return KeyCode.Slash;
				case ".": return KeyCode.Period;
				case ",": return KeyCode.Comma;
			}
			if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int b)) return KeyCode.Mouse0 + b;
			if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode k)) return k;
			throw new ArgumentException($"Input Key named: {name} is unknown");
		}
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

	public class Event
	{
		public static Event current { get; internal set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
	}
}
