// Stand-in for the Unity engine (not Unity's code): the host loop (scene registry, messages, coroutines, destroy) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {
	public static class EngineHost {
		internal static readonly string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool quit;
		internal static readonly List<GameObject> all = new List<GameObject>(), rootList = new List<GameObject>();
		static readonly List<Object> doomed = new List<Object>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<Action> nextFrame = new List<Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static IEnumerable<GameObject> roots { get { return rootList.ToArray(); } }
		internal static GameObject[] Objects() { return all.ToArray(); }
		internal static void Register(GameObject g) { all.Add(g); rootList.Add(g); }

		public static void Reset() {
			foreach (GameObject g in all) {
				g.destroyed = true;
				foreach (Component c in g.comps) c.destroyed = true;
			}
			all.Clear(); rootList.Clear(); doomed.Clear(); routines.Clear(); nextFrame.Clear();
			Resources.cache.Clear();
			Time.Reset();
			Input.Clear();
			GUI.ClearRecord();
			EventSystems.EventSystem.current = null;
			Application.loadedLevelName = "";
			quit = false;
			// Straight to the defaults: the setters would also write the PlayerPrefs being dropped.
			Screen.Set(1920, 1080);
			QualitySettings.level = 3;
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			PlayerPrefs.data = null;
		}

		public static void Frame() {
			Time.Advance();
			Action[] acts = nextFrame.ToArray();
			nextFrame.Clear();
			foreach (Action a in acts) a();
			foreach (MonoBehaviour b in Live())
				if (!b.started && b.awoken) {
					b.started = true;
					Call(b, "Start", null);
				}
			// FixedUpdate is never sent in this host, unlike Unity, which calls it at fixed steps
			// of fixedDeltaTime.
			Each("Update");
			foreach (Coroutine c in routines.ToArray()) {
				if (c.done || c.owner == null || !c.owner.gameObject.activeInHierarchy) {
					routines.Remove(c);
					continue;
				}
				if (Ready(c)) Step(c);
				if (c.done) routines.Remove(c);
			}
			// As Unity, animators write their values between the coroutines and LateUpdate.
			foreach (GameObject g in Objects())
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.comps.ToArray())
						if (c is Animator a && a.enabled) a.Advance(Time.deltaTime);
			Each("LateUpdate");
			GUI.ClearRecord();
			// OnGUI runs once per frame here; Unity calls it at least twice each frame, for the
			// layout and the repaint events.
			Each("OnGUI");
			Object[] d = doomed.ToArray();
			doomed.Clear();
			foreach (Object o in d) Kill(o);
			Input.EndFrame();
		}

		static void Each(string m) {
			foreach (MonoBehaviour b in Live()) if (b.started) Call(b, m, null);
		}

		// Enabled behaviours of active objects, in creation order; checked again before each call.
		internal static IEnumerable<MonoBehaviour> Live() {
			foreach (GameObject g in Objects())
				foreach (Component c in g.comps.ToArray())
					if (c is MonoBehaviour b && !b.destroyed && b.enabled && g.activeInHierarchy) yield return b;
		}

		internal static void Awake(Component c) {
			if (c is MonoBehaviour b && !b.awoken) {
				b.awoken = true;
				// OnEnable and OnDisable are never sent in this host, while Unity sends OnEnable
				// right after Awake.
				Call(b, "Awake", null);
			}
		}

		internal static void AwakeTree(GameObject g) {
			if (g.destroyed || !g.selfActive) return;
			foreach (Component c in g.comps.ToArray()) if (!c.destroyed) Awake(c);
			foreach (Transform t in g.transform.children.ToArray()) AwakeTree(t.go);
		}

		static MethodInfo Find(Type t, string m) {
			if (methods.TryGetValue((t, m), out MethodInfo r)) return r;
			for (Type x = t; r == null && x != null && x != typeof(MonoBehaviour); x = x.BaseType)
				foreach (MethodInfo mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == m && mi.GetParameters().Length <= 1) { r = mi; break; }
			return methods[(t, m)] = r;
		}

		internal static void Call(MonoBehaviour b, string m, object arg) {
			MethodInfo mi = Find(b.GetType(), m);
			if (mi == null) return;
			try {
				if (mi.Invoke(b, mi.GetParameters().Length == 1 ? new[] { arg } : null) is IEnumerator e) StartCoroutine(b, e);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator e) {
			Coroutine c = new Coroutine { owner = b };
			c.stack.Push(e);
			Step(c);
			if (!c.done) routines.Add(c);
			return c;
		}

		static bool Ready(Coroutine c) {
			if (Time.frameCount <= c.frame) return false;
			object w = c.wait;
			if (w is WaitForSeconds s) return Time.time >= c.until;
			if (w is AsyncOperation op) return op.isDone;
			if (w is Coroutine co) return co.done;
			return true;
		}

		// Runs the coroutine up to its next yield; a yielded IEnumerator runs nested.
		static void Step(Coroutine c) {
			while (c.stack.Count > 0) {
				IEnumerator e = c.stack.Peek();
				try {
					if (!e.MoveNext()) {
						c.stack.Pop();
						continue;
					}
				} catch (Exception x) {
					Debug.LogException(x);
					break;
				}
				object y = e.Current;
				if (y is IEnumerator n) {
					c.stack.Push(n);
					continue;
				}
				c.wait = y;
				c.frame = Time.frameCount;
				if (y is WaitForSeconds s) c.until = Time.time + s.seconds;
				return;
			}
			c.done = true;
		}

		internal static void Destroy(Object o, bool now) {
			if (o == null) return;
			if (now) Kill(o);
			else if (!doomed.Contains(o)) doomed.Add(o);
		}

		/// <summary>
		/// No OnDestroy is sent to the destroyed behaviours here, unlike Unity.
		/// </summary>
		static void Kill(Object o) {
			if (o == null) return;
			if (o is GameObject g) {
				foreach (Transform t in g.transform.children.ToArray()) Kill(t.go);
				Transform p = g.transform.par;
				if (p != null) p.children.Remove(g.transform);
				else rootList.Remove(g);
				all.Remove(g);
				foreach (Component c in g.comps) c.destroyed = true;
			} else if (o is Component c) {
				if (c is Transform) {
					Kill(c.go);
					return;
				}
				c.gameObject.comps.Remove(c);
			}
			o.destroyed = true;
		}
	}

	public static class Time {
		/// <summary>
		/// Each frame counts exactly 1/60 s of both game and real time, where Unity measures the
		/// real time each frame took.
		/// </summary>
		const float Step = 1f / 60;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void Advance() {
			unscaledDeltaTime = Step;
			deltaTime = Step * timeScale;
			realtimeSinceStartup += Step;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset() {
			deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0;
			frameCount = 0;
			timeScale = 1;
			fixedDeltaTime = 0.02f;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}
}
