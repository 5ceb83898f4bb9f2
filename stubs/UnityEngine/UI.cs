// Stand-in for the Unity engine (not Unity's code): uGUI graphics and containers (Text, Image, RawImage, ScrollRect, LayoutGroup, CanvasGroup, Canvas).
namespace UnityEngine {
	public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight, LowerRight }

	public class CanvasGroup : Behaviour {
		public float alpha = 1;
		public bool interactable = true, blocksRaycasts = true;
	}

	public class Canvas : Behaviour {
		public static void ForceUpdateCanvases() {}
	}
}

namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = "";
		public Font font;
		public int fontSize = 14;
		public TextAnchor alignment;
	}

	public class Image : Graphic {
		public Sprite sprite;
		float fill = 1;
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
	}

	public class RawImage : Graphic {
		public Texture texture;
		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class ScrollRect : MonoBehaviour {
		float pos = 1;
		public float verticalNormalizedPosition { get => pos; set => pos = Mathf.Clamp01(value); }
	}

	// Stacks its children from its top as rows of one height (Unity's groups size them from their
	// content), moved up by the scroll of the ScrollRect above it.
	public class LayoutGroup : MonoBehaviour {
		const float rowHeight = 100;

		internal Rect RowRect(Rect p, int i) {
			ScrollRect sr = GetComponentInParent<ScrollRect>();
			float scroll = sr == null ? 0 : (1 - sr.verticalNormalizedPosition) * Mathf.Max(0, transform.childCount * rowHeight - p.height);
			return new Rect(p.x, p.yMax - (i + 1) * rowHeight + scroll, p.width, rowHeight);
		}
	}
}
