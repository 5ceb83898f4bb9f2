// Stand-in for the Unity engine (not Unity's code): IMGUI (GUI, GUIUtility, GUISkin, GUIStyle), each call of the frame recorded for the host to print.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine {
	public static class GUI {
		static GUISkin s;
		// Setting null gives the default skin, as Unity.
		public static GUISkin skin { get => s ??= new GUISkin(); set => s = value; }
		public static Color color = Color.white;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		// One line per call: "Label [x,y,w,h] text", "Texture [..] name", "Button [..] text or name",
		// then the tint "(r,g,b,a)" when not white, "rot <degrees>" when GUI.matrix rotates and a
		// label's alignment when not UpperLeft.
		public static readonly List<string> drawn = new List<string>();

		public static void ClearRecord() {
			drawn.Clear();
			s = null;
			color = Color.white;
			depth = 0;
			matrix = Matrix4x4.identity;
		}

		public static void DrawTexture(Rect r, Texture image) {
			if (image) Add("Texture", r, image.name, color);
		}
		public static void Label(Rect r, string text) { Label(r, text, skin.label); }
		public static void Label(Rect r, string text, GUIStyle style) {
			Add("Label", r, text, Tint(style));
			if (style.alignment != TextAnchor.UpperLeft) drawn[drawn.Count - 1] += " " + style.alignment;
		}
		public static bool Button(Rect r, string text) { return Button(r, text, skin.button); }
		public static bool Button(Rect r, string text, GUIStyle style) {
			Add("Button", r, text, Tint(style));
			return false;
		}
		public static bool Button(Rect r, Texture image, GUIStyle style) {
			Add("Button", r, image ? image.name : "", color);
			return false;
		}

		static Color Tint(GUIStyle st) { return st.normal.textColor * color; }

		static void Add(string kind, Rect r, string what, Color c) {
			string rec = kind + " [" + F(r.x) + "," + F(r.y) + "," + F(r.width) + "," + F(r.height) + "] " + (what ?? "").Replace("\n", "\\n");
			if (c != Color.white) rec += " (" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "," + F(c.a) + ")";
			if (!matrix.isIdentity) rec += " rot " + F(Mathf.Atan2(matrix[1, 0], matrix[0, 0]) * Mathf.Rad2Deg);
			drawn.Add(rec);
		}

		static string F(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }
	}

	public static class GUIUtility {
		public static void RotateAroundPivot(float angle, Vector2 pivot) {
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	[Serializable]
	public class GUISkin {
		public GUIStyle label = new GUIStyle(), button = new GUIStyle();
		public GUIStyle[] customStyles = new GUIStyle[0];

		public GUIStyle GetStyle(string name) {
			foreach (GUIStyle st in customStyles)
				if (st != null && string.Equals(st.name, name, StringComparison.OrdinalIgnoreCase)) return st;
			Debug.LogWarning("Unable to find style '" + name + "' in skin");
			return new GUIStyle();
		}
	}

	[Serializable]
	public class GUIStyle {
		public string name = "";
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	[Serializable]
	public class GUIStyleState {
		public Color textColor = Color.white;
	}
}
