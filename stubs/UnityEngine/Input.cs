// Stand-in for the Unity engine (not Unity's code): Input (fed by the host), KeyCode, InputDevice.
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Numbered from 0 in this order, unlike Unity, whose KeyCode values follow ASCII (A is 97,
	/// Space is 32).
	/// </summary>
	public enum KeyCode {
		None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter, KeypadMultiply, KeypadPlus, KeypadMinus, KeypadPeriod,
		Home, End, Escape, Space, Return, Tab, Backspace, LeftShift, RightShift, LeftControl, LeftAlt,
		UpArrow, DownArrow, LeftArrow, RightArrow
	}

	public enum InputDevice { None, Keyboard, Mouse, Joystick }

	public static class Input {
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Dictionary<string, float> lastAxes = new Dictionary<string, float>();
		static readonly bool[] mouse = new bool[3], mouseDown = new bool[3];

		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseDelta { get; private set; }
		public static Vector2 mouseScrollDelta { get; private set; }
		public static InputDevice lastDevice { get; private set; }

		public static bool GetKey(KeyCode k) { return keys.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return keysDown.Contains(k); }
		public static bool GetMouseButton(int b) { return mouse[b]; }
		public static bool GetMouseButtonDown(int b) { return mouseDown[b]; }
		public static float GetJoystickAxis(string e) { return axes.TryGetValue(e, out float v) ? v : 0; }
		public static float GetJoystickAxisLastFrame(string e) { return lastAxes.TryGetValue(e, out float v) ? v : 0; }
		public static bool GetJoystickButton(string e) { return buttons.Contains(e); }
		public static bool GetJoystickButtonDown(string e) { return buttonsDown.Contains(e); }

		public static void Press(KeyCode k) {
			if (keys.Add(k)) keysDown.Add(k);
			lastDevice = InputDevice.Keyboard;
		}
		public static void Release(KeyCode k) {
			keys.Remove(k);
			lastDevice = InputDevice.Keyboard;
		}
		public static void SetMouseButton(int b, bool held) {
			if (held && !mouse[b]) mouseDown[b] = true;
			mouse[b] = held;
			lastDevice = InputDevice.Mouse;
		}
		public static void MoveMouse(float x, float y) {
			mouseDelta += new Vector2(x - mousePosition.x, y - mousePosition.y);
			mousePosition = new Vector3(x, y, 0);
			lastDevice = InputDevice.Mouse;
		}
		public static void SetMouseWheel(float v) {
			mouseScrollDelta = new Vector2(0, v);
			lastDevice = InputDevice.Mouse;
		}
		public static void SetJoystickAxis(string e, float v) {
			axes[e] = v;
			lastDevice = InputDevice.Joystick;
		}
		public static void SetJoystickButton(string e, bool held) {
			if (!held) buttons.Remove(e);
			else if (buttons.Add(e)) buttonsDown.Add(e);
			lastDevice = InputDevice.Joystick;
		}

		public static void EndFrame() {
			keysDown.Clear(); buttonsDown.Clear();
			mouseDown[0] = mouseDown[1] = mouseDown[2] = false;
			mouseDelta = mouseScrollDelta = Vector2.zero;
			lastAxes = new Dictionary<string, float>(axes);
		}

		internal static void Clear() {
			EndFrame();
			keys.Clear(); buttons.Clear(); axes.Clear(); lastAxes.Clear();
			mouse[0] = mouse[1] = mouse[2] = false;
			mousePosition = Vector3.zero;
			lastDevice = InputDevice.None;
		}
	}
}
