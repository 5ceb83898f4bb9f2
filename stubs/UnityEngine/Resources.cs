// Stand-in for the Unity engine (not Unity's code): Resources, read from EngineHost.resourcesPath (.prefab, .png, .controller, .txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Files under this stub's resource folder stand in for Unity's asset lookup; Load goes by file
	/// extension (.prefab, .png, .controller, .txt), not by an asset database.
	/// </summary>
	public static class Resources {
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static Object Cached(string key, Func<Object> make) {
			if (!cache.TryGetValue(key, out Object o)) cache[key] = o = make();
			return o;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type t) {
			string b = Path.Combine(EngineHost.resourcesPath, path);
			if (File.Exists(b + ".prefab") && (t.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(t))) {
				GameObject g = (GameObject)Cached(b + ".prefab", () => Prefab.Load(b + ".prefab"));
				return t.IsInstanceOfType(g) ? g : g.GetComponent(t);
			}
			if (File.Exists(b + ".png")) {
				Texture2D tex = (Texture2D)Cached(b + ".png", () => Texture2D.FromFile(b + ".png"));
				if (t.IsInstanceOfType(tex)) return tex;
				if (t == typeof(Sprite)) return Cached(b + ".png#sprite", () => Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f)));
			}
			if (File.Exists(b + ".controller") && t.IsAssignableFrom(typeof(RuntimeAnimatorController)))
				return Cached(b + ".controller", () => RuntimeAnimatorController.Load(b + ".controller"));
			if (File.Exists(b + ".txt") && t.IsAssignableFrom(typeof(TextAsset)))
				return Cached(b + ".txt", () => new TextAsset(File.ReadAllText(b + ".txt")) { name = Path.GetFileName(b) });
			return null;
		}

		public static Object[] LoadAll(string folder) { return LoadAll(folder, typeof(Object)); }
		public static T[] LoadAll<T>(string folder) where T : Object { return LoadAll(folder, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string folder, Type t) {
			string dir = Path.Combine(EngineHost.resourcesPath, folder);
			if (!Directory.Exists(dir)) return new Object[0];
			List<Object> l = new List<Object>();
			foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
				string e = Path.GetExtension(f);
				// LoadAll skips .controller files, so, unlike Unity's LoadAll, which returns every
				// asset in the folder, animator controllers are never returned here even though
				// Load finds them.
				if (e != ".prefab" && e != ".png" && e != ".txt") continue;
				string rel = Path.GetRelativePath(EngineHost.resourcesPath, f);
				Object o = Load(rel.Substring(0, rel.Length - e.Length).Replace('\\', '/'), t);
				if (o != null && !l.Contains(o)) l.Add(o);
			}
			return l.ToArray();
		}
	}
}
