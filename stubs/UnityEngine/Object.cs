// Stand-in for the Unity engine (not Unity's code): Object, Component, Behaviour, MonoBehaviour, GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objName;
		public virtual string name { get { return objName; } set { objName = value; } }

		static bool Dead(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object o) { return o is Object u ? this == u : o == null && destroyed; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		internal Object Copy() { return (Object)MemberwiseClone(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Prefab.Clone(original, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Prefab.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Prefab.Clone(original, t => { t.position = position; t.rotation = rotation; });
		}
		public static void Destroy(Object o) { EngineHost.Destroy(o, false); }
		public static void DestroyImmediate(Object o) { EngineHost.Destroy(o, true); }
		public static Object FindObjectOfType(Type t) {
			foreach (GameObject g in EngineHost.Objects())
				if (g.activeInHierarchy)
					foreach (Component c in g.comps)
						if (t.IsInstanceOfType(c)) return c;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag(string t) { return go.tag == t; }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type t) { return go.GetComponent(t); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string m, object arg = null) { go.SendMessage(m, arg); }
	}

	public class Behaviour : Component {
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		public bool isActiveAndEnabled { get { return on && go.activeInHierarchy; } }
	}

	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal bool done;
		internal int frame;
		internal float until;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		public Coroutine StartCoroutine(IEnumerator e) { return EngineHost.StartCoroutine(this, e); }
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> comps = new List<Component>();
		internal bool selfActive = true, asset;
		internal string level;
		public string tag = "Untagged";

		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset, bool rect = false) {
			this.name = name;
			this.asset = asset;
			level = Application.loadedLevelName;
			Attach(rect ? new RectTransform() : new Transform());
			if (!asset) EngineHost.Register(this);
		}

		public Transform transform { get { return (Transform)comps[0]; } }
		public GameObject gameObject { get { return this; } }
		public Scene scene { get { return new Scene { name = level }; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy {
			get { for (Transform t = transform; t != null; t = t.parent) if (!t.go.selfActive) return false; return true; }
		}
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool v) {
			if (selfActive == v) return;
			selfActive = v;
			if (v && !asset && activeInHierarchy) EngineHost.AwakeTree(this);
		}

		internal Component Attach(Component c) {
			c.go = this;
			comps.Add(c);
			return c;
		}
		internal void SwapTransform(Transform t) {
			Transform old = transform;
			t.go = this;
			comps[0] = t;
			t.CopyPose(old);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type t) {
			if (t == typeof(RectTransform)) {
				SwapTransform(new RectTransform());
				return transform;
			}
			Component c = Attach((Component)Activator.CreateInstance(t));
			if (!asset && activeInHierarchy) EngineHost.Awake(c);
			return c;
		}

		public Component GetComponent(Type t) {
			foreach (Component c in comps) if (t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() {
			foreach (Component c in comps) if (c is T r) return r;
			return default;
		}
		// As Unity, the object itself is searched whatever its state; inactive children only with includeInactive.
		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] a = GetComponentsInChildren<T>(includeInactive);
			return a.Length > 0 ? a[0] : GetComponent<T>();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<T> l = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(l, includeInactive);
			return l.ToArray();
		}
		void Collect<T>(List<T> l, bool inactive) {
			if (!inactive && !selfActive) return;
			foreach (Component c in comps) if (c is T r) l.Add(r);
			foreach (Transform ch in transform.children) ch.go.Collect(l, inactive);
		}
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent) {
				T r = t.go.GetComponent<T>();
				if (r != null) return r;
			}
			return default;
		}

		public void SendMessage(string m, object arg = null) {
			foreach (Component c in comps.ToArray())
				if (c is MonoBehaviour b) EngineHost.Call(b, m, arg);
		}

		public static GameObject Find(string name) {
			foreach (GameObject g in EngineHost.Objects()) if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}
		public static GameObject FindGameObjectWithTag(string t) {
			GameObject[] a = FindGameObjectsWithTag(t);
			return a.Length > 0 ? a[0] : null;
		}
		public static GameObject[] FindGameObjectsWithTag(string t) {
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject g in EngineHost.Objects()) if (g.tag == t && g.activeInHierarchy) l.Add(g);
			return l.ToArray();
		}
	}
}

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name;
	}
}
