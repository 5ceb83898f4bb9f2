// Stand-in for the Unity engine (not Unity's code): Camera, textures (blank PNG writer), sprites and other assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	public class Camera : Behaviour {
		public bool orthographic;
		public float orthographicSize = 5, fieldOfView = 60;
		public RenderTexture targetTexture;
		public Color backgroundColor = new Color(.19f, .3f, .47f, 0);

		public static Camera main {
			get {
				foreach (GameObject g in EngineHost.Objects())
					if (g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		// x, y in 0..1 across the view, z = distance along the camera's forward.
		public Vector3 WorldToViewportPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = orthographic ? orthographicSize : MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) * l.z;
			return new Vector3(l.x / (h * aspect) / 2 + .5f, l.y / h / 2 + .5f, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public void Render() { }
	}

	public class Texture : Object {
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// A PNG of the blank (opaque black) pixels, compressed row by row.
		public byte[] EncodeToPNG() {
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] hdr = new byte[13];
			Be(hdr, 0, width); Be(hdr, 4, height);
			hdr[8] = 8; hdr[9] = 6;
			Chunk(png, "IHDR", hdr);
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) {
				// First row filtered "Sub" (one black pixel, then zero differences), the others "Up" (all zero).
				byte[] row = new byte[1 + width * 4];
				row[0] = 1;
				row[4] = 255;
				for (int y = 0; y < height; y++) {
					zs.Write(row);
					if (y == 0) Array.Clear(row);
					row[0] = 2;
				}
			}
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data) {
			byte[] b = new byte[data.Length + 12];
			Be(b, 0, data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			data.CopyTo(b, 8);
			uint c = 0xFFFFFFFF;
			for (int i = 4; i < b.Length - 4; i++) {
				c ^= b[i];
				for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (0 - (c & 1)));
			}
			Be(b, b.Length - 4, (int)~c);
			s.Write(b);
		}

		// Size from a PNG file's IHDR; 8x8 when the file is missing or not a PNG.
		internal static Texture2D FromFile(string path) {
			Texture2D t = new Texture2D(8, 8) { name = Path.GetFileNameWithoutExtension(path) };
			if (File.Exists(path)) {
				byte[] b = new byte[24];
				using (FileStream f = File.OpenRead(path)) f.ReadExactly(b, 0, Math.Min(24, (int)f.Length));
				if (b[1] == 'P' && b[12] == 'I') {
					t.width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
					t.height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
				}
			}
			return t;
		}
	}

	public enum RenderTextureFormat { ARGB32, Default }

	public class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) {
			this.width = width; this.height = height;
		}
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) {
			return new Sprite { texture = tex, rect = rect, name = tex != null ? tex.name : "" };
		}
	}

	public class Material : Object { }

	public class Font : Object { }

	public class TextAsset : Object {
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}

	public class ParticleSystem : Component {
		public float emissionRate = 10;
	}

	public class CharacterController : Behaviour { }

	public struct AnimatorStateInfo {
		internal string state;
		public float normalizedTime;
	}

	// Plays named states: normalizedTime grows by deltaTime * speed, and each frame the state's clip in
	// the controller (set by the prefab) writes its values.
	public class Animator : Behaviour {
		public float speed = 1;
		public string state { get; set; } = "";
		public RuntimeAnimatorController runtimeAnimatorController;
		float time;

		public void CrossFade(string s, float transition) { Play(s); }
		public void Play(string s) {
			if (s != state) time = 0;
			state = s;
		}
		public void Play(string s, int layer, float normalizedTime) {
			state = s;
			time = normalizedTime;
		}
		internal void Advance(float dt) {
			time += dt * speed;
			if (runtimeAnimatorController != null && runtimeAnimatorController.clips.TryGetValue(state, out AnimatedValue[] values))
				foreach (AnimatedValue v in values) v.Write(gameObject);
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { state = state, normalizedTime = time }; }
	}

	// A controller asset (Resources/<path>.controller, JSON): per state, the values its clip writes to the
	// components of the animator's object, e.g. {"Hidden": [{"type": "CanvasGroup", "property": "alpha", "value": 0}]}.
	// Clips are constant; as Unity's curves, values are floats and a bool member takes value != 0.
	public class RuntimeAnimatorController : Object {
		internal Dictionary<string, AnimatedValue[]> clips;

		internal static RuntimeAnimatorController Load(string file) {
			JsonSerializerOptions o = new JsonSerializerOptions { IncludeFields = true };
			return new RuntimeAnimatorController { name = Path.GetFileNameWithoutExtension(file), clips = JsonSerializer.Deserialize<Dictionary<string, AnimatedValue[]>>(File.ReadAllText(file), o) };
		}
	}

	internal class AnimatedValue {
		public string type, property;
		public float value;

		// As Unity, a value whose component or member is missing writes nothing.
		internal void Write(GameObject g) {
			Component c = g.comps.Find(k => k.GetType().Name == type);
			FieldInfo f = c?.GetType().GetField(property);
			if (f != null) f.SetValue(c, f.FieldType == typeof(bool) ? value != 0 : (object)value);
		}
	}

	// Loads local files only (file:// urls, relative to the current directory); done at once, a yield waits one frame.
	public class WWW : YieldInstruction {
		readonly string path;
		public WWW(string url) { path = url.StartsWith("file://") ? url.Substring(7) : url; }
		public Texture2D texture { get { return Texture2D.FromFile(path); } }
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly System.Collections.Generic.Dictionary<string, float> values = new System.Collections.Generic.Dictionary<string, float>();
		public bool SetFloat(string n, float v) { values[n] = v; return true; }
		public bool GetFloat(string n, out float v) { return values.TryGetValue(n, out v); }
	}
}
