// Stand-in for the Rewired input plug-in (not Rewired's code): ReInput, Player (actions read from the engine's input), controllers and maps, InputManager with the bindings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick }

	public class Controller {
		public readonly ControllerType type;
		internal Controller(ControllerType t) { type = t; }
	}

	public class ActionElementMap {
		public string elementIdentifierName;
	}

	// Elements by Rewired's names ("W", "Left Shift", "Left Mouse Button", "Mouse Horizontal",
	// "Left Stick X", "A"...); a leading "-" makes the element count negative.
	[Serializable]
	public class InputAction {
		public string name;
		public string[] keyboard, mouse, joystick;
	}

	public class InputManager : MonoBehaviour {
		public InputAction[] actions;
		void Awake() { ReInput.manager = this; }
	}

	public static class ReInput {
		internal static InputManager manager;
		public static readonly PlayerHelper players = new PlayerHelper();

		public class PlayerHelper {
			readonly Dictionary<int, Player> all = new Dictionary<int, Player>();
			public Player GetPlayer(int id) { return all.TryGetValue(id, out Player p) ? p : all[id] = new Player(); }
		}
	}

	public class Player {
		static readonly ControllerType[] types = { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick };
		static readonly HashSet<string> unknown = new HashSet<string>();
		public readonly ControllerHelper controllers = new ControllerHelper();

		public bool GetButton(string action) { return Value(action, false) > 0.5f; }
		public bool GetButtonDown(string action) { return Value(action, false) > 0.5f && Value(action, true) <= 0.5f; }
		public float GetAxis(string action) { return Value(action, false); }
		/// <summary>
		/// GetAxisRaw reads the same value as GetAxis in this stub, while in Rewired GetAxis also
		/// applies the input behavior's sensitivity and GetAxisRaw does not.
		/// </summary>
		public float GetAxisRaw(string action) { return Value(action, false); }

		// The bound element with the largest magnitude, now or in the last frame.
		static float Value(string action, bool last) {
			InputAction a = Find(action);
			float v = 0;
			foreach (ControllerType t in types)
				foreach (string e in Elements(a, t)) {
					float x = e.StartsWith("-") ? -Read(t, e.Substring(1), last) : Read(t, e, last);
					if (Math.Abs(x) > Math.Abs(v)) v = x;
				}
			return v;
		}

		static float Read(ControllerType t, string e, bool last) {
			if (t == ControllerType.Keyboard) {
				string k = e.Replace(" ", "");
				if (k != "" && char.IsDigit(k[0])) k = "Alpha" + k;
				return Enum.TryParse(k, out KeyCode c) && Input.GetKey(c) && !(last && Input.GetKeyDown(c)) ? 1 : 0;
			}
			if (t == ControllerType.Mouse) {
				switch (e) {
				case "Mouse Horizontal": return last ? 0 : Input.mouseDelta.x;
				case "Mouse Vertical": return last ? 0 : Input.mouseDelta.y;
				case "Mouse Wheel": return last ? 0 : Input.mouseScrollDelta.y;
				}
				int b = Array.IndexOf(new[] { "Left Mouse Button", "Right Mouse Button", "Middle Mouse Button" }, e);
				return b >= 0 && Input.GetMouseButton(b) && !(last && Input.GetMouseButtonDown(b)) ? 1 : 0;
			}
			// A joystick element is an axis or a button: the unused one reads 0.
			return (last ? Input.GetJoystickAxisLastFrame(e) : Input.GetJoystickAxis(e))
				+ (Input.GetJoystickButton(e) && !(last && Input.GetJoystickButtonDown(e)) ? 1 : 0);
		}

		static InputAction Find(string action) {
			InputManager m = ReInput.manager;
			if (m == null || m.actions == null) return null;
			foreach (InputAction a in m.actions) if (a.name == action) return a;
			if (unknown.Add(action)) Debug.LogError("Rewired: no action named \"" + action + "\"");
			return null;
		}

		static string[] Elements(InputAction a, ControllerType t) {
			string[] r = a == null ? null : t == ControllerType.Keyboard ? a.keyboard : t == ControllerType.Mouse ? a.mouse : t == ControllerType.Joystick ? a.joystick : null;
			return r ?? new string[0];
		}

		public class ControllerHelper {
			static readonly Controller[] last = { null, new Controller(ControllerType.Keyboard), new Controller(ControllerType.Mouse), new Controller(ControllerType.Joystick) };
			public readonly MapHelper maps = new MapHelper();

			// Indexed by InputDevice: None, Keyboard, Mouse, Joystick.
			public Controller GetLastActiveController() { return last[(int)Input.lastDevice]; }

			public class MapHelper {
				/// <summary>
				/// skipDisabled is ignored here, so every bound element is listed. Rewired leaves
				/// out disabled maps when it is true.
				/// </summary>
				public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType type, string actionName, bool skipDisabled) {
					foreach (string e in Elements(Find(actionName), type)) yield return new ActionElementMap { elementIdentifierName = e.TrimStart('-') };
				}
			}
		}
	}
}
