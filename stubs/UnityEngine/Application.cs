// Stand-in for the Unity engine (not Unity's code): Application, Screen, QualitySettings, Cursor, Debug, PlayerPrefs, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine {
	public enum ThreadPriority { Low, Normal }

	public static class Application {
		static readonly List<string> levels = new List<string>();
		public static string loadedLevelName { get; set; } = "";
		public static bool isEditor { get { return false; } }
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		// The level loads at the start of the next frame: the name changes, behaviours get OnLevelWasLoaded.
		public static AsyncOperation LoadLevelAsync(string level) {
			AsyncOperation op = new AsyncOperation();
			EngineHost.nextFrame.Add(() => {
				loadedLevelName = level;
				if (!levels.Contains(level)) levels.Add(level);
				foreach (MonoBehaviour b in EngineHost.Live()) EngineHost.Call(b, "OnLevelWasLoaded", levels.IndexOf(level));
				op.isDone = true;
			});
			return op;
		}

		/// <summary>
		/// In this stub the url is only logged; Unity opens it with the system's handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() {
			Debug.Log("Application.Quit");
			if (PlayerPrefs.data != null) PlayerPrefs.Save();
			EngineHost.quit = true;
		}
		/// <summary>
		/// The file always holds a blank image, the screen size times superSize, unlike Unity,
		/// which saves the rendered frame.
		/// </summary>
		public static void CaptureScreenshot(string path, int superSize = 1) {
			path = path.Replace('\\', '/');
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(dir);
			int k = Math.Max(1, superSize);
			File.WriteAllBytes(path, new Texture2D(Screen.width * k, Screen.height * k).EncodeToPNG());
		}
	}

	public struct Resolution {
		public int width, height, refreshRate;
		public Resolution(int w, int h, int hz) { width = w; height = h; refreshRate = hz; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen {
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static Resolution currentResolution { get; private set; } = new Resolution(1920, 1080, 60);
		// As a display lists them: some sizes twice, at two refresh rates.
		public static Resolution[] resolutions {
			get {
				return new[] { new Resolution(800, 600, 60), new Resolution(800, 600, 75), new Resolution(1024, 768, 60),
					new Resolution(1024, 768, 75), new Resolution(1280, 720, 60), new Resolution(1280, 1024, 60),
					new Resolution(1366, 768, 60), new Resolution(1600, 900, 60), new Resolution(1920, 1080, 60),
					new Resolution(1920, 1080, 144) };
			}
		}
		/// <summary>
		/// The size changes at once here, while Unity applies a resolution change only when the
		/// current frame ends.
		/// </summary>
		public static void SetResolution(int w, int h, bool full) {
			Set(w, h);
			// As the player, it keeps the size in PlayerPrefs for the next start.
			PlayerPrefs.SetInt("Screenmanager Resolution Width", w);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", h);
		}
		internal static void Set(int w, int h) {
			width = w; height = h;
			currentResolution = new Resolution(w, h, 60);
		}
	}

	public static class QualitySettings {
		internal static int level = 3;
		public static int GetQualityLevel() { return level; }
		/// <summary>
		/// applyExpensiveChanges is ignored in this stub.
		/// </summary>
		public static void SetQualityLevel(int i, bool applyExpensiveChanges = true) {
			level = Math.Clamp(i, 0, 5);
			PlayerPrefs.SetInt("UnityGraphicsQuality", level);
		}
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor {
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public static class Debug {
		public static bool isDebugBuild { get; set; }
		public static void Log(object m) { Console.WriteLine(m); }
		public static void LogWarning(object m) { Console.WriteLine("Warning: " + m); }
		public static void LogError(object m) { Console.WriteLine("Error: " + m); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		/// <summary>
		/// In this stub it only logs; Unity pauses the editor.
		/// </summary>
		public static void Break() { Log("Debug.Break"); }
	}

	public static class PlayerPrefs {
		public class Data {
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
		}
		internal static Data data;
		static readonly JsonSerializerOptions opts = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Data D {
			get {
				if (data == null) data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(FilePath), opts) : new Data();
				return data;
			}
		}
		public static int GetInt(string k, int d = 0) { return D.ints.TryGetValue(k, out int v) ? v : d; }
		public static float GetFloat(string k, float d = 0) { return D.floats.TryGetValue(k, out float v) ? v : d; }
		public static bool HasKey(string k) { return D.ints.ContainsKey(k) || D.floats.ContainsKey(k); }
		public static void DeleteKey(string k) { D.ints.Remove(k); D.floats.Remove(k); }
		public static void SetInt(string k, int v) { DeleteKey(k); D.ints[k] = v; }
		public static void SetFloat(string k, float v) { DeleteKey(k); D.floats[k] = v; }
		public static void Save() {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(D, opts));
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
}
