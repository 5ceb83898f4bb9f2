// Stand-in for the Unity engine (not Unity's code): Transform and RectTransform.
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component {
		internal Transform par;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal void CopyPose(Transform o) {
			par = o.par;
			if (par != null) par.children[par.children.IndexOf(o)] = this;
			children.AddRange(o.children);
			foreach (Transform c in children) c.par = this;
			localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale;
		}

		public Transform parent { get { return par; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays = true) {
			Vector3 pos = position, sc = lossyScale;
			Quaternion rot = rotation;
			if (par != null) par.children.Remove(this);
			else EngineHost.rootList.Remove(go);
			par = p;
			if (p != null) p.children.Add(this);
			else if (!go.asset) EngineHost.rootList.Add(go);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(sc.x, ps.x), Div(sc.y, ps.y), Div(sc.z, ps.z));
			}
			if (go.activeInHierarchy && !go.asset) EngineHost.AwakeTree(go);
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public Vector3 lossyScale { get { return par == null ? localScale : Vector3.Scale(par.lossyScale, localScale); } }
		public Quaternion rotation {
			get { return par == null ? localRotation : par.rotation * localRotation; }
			set { localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}
		public Vector3 position {
			get { return par == null ? localPosition : par.TransformPoint(localPosition); }
			set { localPosition = par == null ? value : par.InverseTransformPoint(value); }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		/// <summary>
		/// The point is scaled by lossyScale and then turned by the world rotation. Unity's
		/// TransformPoint uses the full local-to-world matrix, which keeps the skew that a
		/// non-uniform parent scale under a rotated child produces. This stub drops that skew, so
		/// the two match only when no such case occurs.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }
		public int GetSiblingIndex() { return par == null ? EngineHost.rootList.IndexOf(go) : par.children.IndexOf(this); }
		public bool IsChildOf(Transform p) {
			for (Transform t = this; t != null; t = t.par) if (t == p) return true;
			return false;
		}
		public Transform Find(string path) {
			Transform t = this;
			foreach (string n in path.Split('/')) {
				Transform f = null;
				foreach (Transform c in t.children) if (c.go.name == n) { f = c; break; }
				if (f == null) return null;
				t = f;
			}
			return t;
		}
	}

	// Layout only: the rect comes from the anchors and offsets inside the parent's rect (the root's is the screen),
	// or from the parent's LayoutGroup.
	public class RectTransform : Transform {
		public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, pivot = new Vector2(.5f, .5f);

		// The rectangle in screen pixels (origin bottom-left).
		internal Rect ScreenRect() {
			Rect p = par is RectTransform r ? r.ScreenRect() : new Rect(0, 0, Screen.width, Screen.height);
			UI.LayoutGroup g = par != null ? par.GetComponent<UI.LayoutGroup>() : null;
			if (g != null) return g.RowRect(p, GetSiblingIndex());
			float x0 = p.x + anchorMin.x * p.width + offsetMin.x, y0 = p.y + anchorMin.y * p.height + offsetMin.y;
			float x1 = p.x + anchorMax.x * p.width + offsetMax.x, y1 = p.y + anchorMax.y * p.height + offsetMax.y;
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}
		public Rect rect {
			get { Rect s = ScreenRect(); return new Rect(-pivot.x * s.width, -pivot.y * s.height, s.width, s.height); }
		}
		public void GetWorldCorners(Vector3[] c) {
			Rect s = ScreenRect();
			c[0] = new Vector3(s.x, s.y); c[1] = new Vector3(s.x, s.yMax);
			c[2] = new Vector3(s.xMax, s.yMax); c[3] = new Vector3(s.xMax, s.y);
		}
	}
}
