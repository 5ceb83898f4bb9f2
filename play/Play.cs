using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: does the Unity player's part. It opens the first scene, whose one object is the
// masterManager prefab, then runs frames and reads its commands from standard input, one a line.
public static class Play {

	static int Main(string[] args) {
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--dev") {
				Debug.isDebugBuild = true;
			} else if (args[i] == "--data" && i + 1 < args.Length) {
				Application.persistentDataPath = Path.GetFullPath(args[++i]);
			} else {
				Console.Error.WriteLine("usage: play [--dev] [--data DIR] < commands");
				return 2;
			}
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		// As the player, the quality and screen size kept in PlayerPrefs come back at start.
		QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("UnityGraphicsQuality", QualitySettings.GetQualityLevel()));
		Screen.SetResolution(PlayerPrefs.GetInt("Screenmanager Resolution Width", Screen.width), PlayerPrefs.GetInt("Screenmanager Resolution Height", Screen.height), true);
		MasterManager.Get();
		string line;
		while (!EngineHost.quit && (line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line == "" || line.StartsWith("#")) {
				continue;
			}
			try {
				if (!Run(line)) {
					break;
				}
			} catch (Exception e) {
				Console.WriteLine("! " + line + ": " + e.Message);
			}
		}
		return 0;
	}

	// One command; false ends the program.
	public static bool Run(string line) {
		int sp = line.IndexOf(' ');
		string cmd = sp < 0 ? line : line.Substring(0, sp);
		string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		switch (cmd) {
		case "frames":
			Frames(arg == "" ? 1 : int.Parse(arg));
			break;
		case "press":
			SetHeld(arg, true);
			Frames(1);
			SetHeld(arg, false);
			break;
		case "hold":
			SetHeld(arg, true);
			break;
		case "release":
			SetHeld(arg, false);
			break;
		case "mouse":
			string[] xy = arg.Split(' ');
			Input.MoveMouse(Num(xy[0]), Num(xy[1]));
			break;
		case "wheel":
			Input.SetMouseWheel(Num(arg));
			break;
		case "axis":
			int last = arg.LastIndexOf(' ');
			Input.SetJoystickAxis(arg.Substring(0, last), Num(arg.Substring(last + 1)));
			break;
		case "click":
			EventSystem.current.Click(Find(arg));
			break;
		case "hover":
			EventSystem.current.Hover(Find(arg));
			break;
		case "select":
			EventSystem.current.SetSelectedGameObject(Find(arg));
			break;
		case "slider":
		case "dropdown":
			int cut = arg.LastIndexOf(' ');
			GameObject go = Find(arg.Substring(0, cut));
			if (cmd == "slider") {
				go.GetComponent<Slider>().value = Num(arg.Substring(cut + 1));
			} else {
				go.GetComponent<Dropdown>().value = int.Parse(arg.Substring(cut + 1));
			}
			break;
		case "print":
			Console.Write(ScreenText());
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("! unknown command: " + line);
			break;
		}
		return true;
	}

	static float Num(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void Frames(int n) {
		for (int i = 0; i < n && !EngineHost.quit; i++) {
			EngineHost.Frame();
		}
	}

	// A key by its KeyCode name, a mouse button as mouse0..mouse2, a pad button as pad:<name>.
	static void SetHeld(string what, bool held) {
		if (what.StartsWith("mouse")) {
			Input.SetMouseButton(int.Parse(what.Substring(5)), held);
		} else if (what.StartsWith("pad:")) {
			Input.SetJoystickButton(what.Substring(4), held);
		} else if (held) {
			Input.Press(Enum.Parse<KeyCode>(what, true));
		} else {
			Input.Release(Enum.Parse<KeyCode>(what, true));
		}
	}

	static string PathOf(Transform t) {
		string n = t.name.Replace(" (Clone)", "");
		return t.parent == null ? n : PathOf(t.parent) + "/" + n;
	}

	static IEnumerable<Transform> All(Transform t) {
		yield return t;
		for (int i = 0; i < t.childCount; i++) {
			foreach (Transform c in All(t.GetChild(i))) {
				yield return c;
			}
		}
	}

	// The first object whose path, clone suffixes left out, is the given path or ends with it;
	// PATH#N is the Nth (from 0) of them, e.g. one of a page's rows of the same name.
	public static GameObject Find(string path) {
		int hash = path.LastIndexOf('#');
		int n = hash < 0 ? 0 : int.Parse(path.Substring(hash + 1));
		string want = hash < 0 ? path : path.Substring(0, hash);
		foreach (GameObject root in EngineHost.roots.ToList()) {
			foreach (Transform t in All(root.transform)) {
				string p = PathOf(t);
				if ((p == want || p.EndsWith("/" + want)) && n-- == 0) {
					return t.gameObject;
				}
			}
		}
		throw new ArgumentException("no object " + path);
	}

	// What a player sees: the selected object, each active UI object outside faded-out or transparent
	// groups, then the IMGUI calls of the last frame.
	public static string ScreenText() {
		StringBuilder sb = new StringBuilder();
		GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		sb.AppendLine("== frame " + Time.frameCount + " level " + Application.loadedLevelName + " state " + GameManager.GetGameState() + "/" + GameManager.GetInGameState() + (selected != null ? " selected " + PathOf(selected.transform) : ""));
		foreach (GameObject root in EngineHost.roots.ToList()) {
			Print(root.transform, sb);
		}
		foreach (string call in GUI.drawn) {
			sb.AppendLine("gui " + call);
		}
		return sb.ToString();
	}

	static void Print(Transform t, StringBuilder sb) {
		GameObject go = t.gameObject;
		Animator anim = go.GetComponent<Animator>();
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (!go.activeSelf || (anim != null && anim.state == "FadeOut") || (group != null && group.alpha == 0)) {
			return;
		}
		string s = "";
		if (anim != null && anim.state != null) {
			s += " [" + anim.state + "]";
		}
		Text text = go.GetComponent<Text>();
		if (text != null && !string.IsNullOrEmpty(text.text)) {
			s += " \"" + text.text.Replace("\n", "\\n") + "\"";
		}
		Image image = go.GetComponent<Image>();
		if (image != null && image.sprite != null) {
			s += " sprite:" + image.sprite.name;
		}
		Slider slider = go.GetComponent<Slider>();
		if (slider != null) {
			s += " value:" + slider.value.ToString(CultureInfo.InvariantCulture);
		}
		ScrollRect scroll = go.GetComponent<ScrollRect>();
		if (scroll != null) {
			s += " scroll:" + scroll.verticalNormalizedPosition.ToString(CultureInfo.InvariantCulture);
		}
		Dropdown dropdown = go.GetComponent<Dropdown>();
		if (dropdown != null) {
			s += " value:" + dropdown.value + (dropdown.value < dropdown.options.Count ? " (" + dropdown.options[dropdown.value].text + ")" : "");
		}
		if (s != "") {
			sb.AppendLine(PathOf(t) + s);
		}
		for (int i = 0; i < t.childCount; i++) {
			Print(t.GetChild(i), sb);
		}
	}
}
