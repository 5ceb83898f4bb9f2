// Stand-in for the Unity engine (not Unity's code): uGUI controls (Selectable, Button, ColorBlock, Slider, Dropdown).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	/// <summary>
	/// Controls gated by CanvasGroups up the parent chain; Button fires onClick on click or submit,
	/// while Slider and Dropdown clamp values and notify only on change.
	/// </summary>
	[Serializable]
	public struct ColorBlock {
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
		public float colorMultiplier, fadeDuration;
	}

	// As Unity: interactable when its own flag is on and no enabled CanvasGroup on it or above it is off.
	public class Selectable : MonoBehaviour {
		public bool interactable = true;
		/// <summary>
		/// Starts all-zero here, unlike Unity, whose Selectable starts with
		/// ColorBlock.defaultColorBlock.
		/// </summary>
		public ColorBlock colors;
		public bool IsInteractable() {
			for (Transform t = transform; t != null; t = t.parent)
				if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.enabled && !g.interactable) return false;
			return interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
		public UnityEvent onClick = new UnityEvent();
		public void OnPointerClick(PointerEventData eventData) => Press();
		public void OnSubmit(BaseEventData eventData) => Press();
		void Press() {
			if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
		}
	}

	public class Slider : Selectable {
		public float minValue, maxValue = 1;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();
		float v;
		public float value {
			get => v;
			set {
				float n = Mathf.Clamp(value, minValue, maxValue);
				if (n == v) return;
				v = n;
				onValueChanged.Invoke(n);
			}
		}
	}

	public class Dropdown : Selectable {
		[Serializable]
		public class OptionData {
			public string text;
			public OptionData() {}
			public OptionData(string text) { this.text = text; }
		}

		public List<OptionData> options = new List<OptionData>();
		public Text captionText;
		public UnityEvent<int> onValueChanged = new UnityEvent<int>();
		int v;
		// As Unity: ignored while there are no options.
		public int value {
			get => v;
			set {
				if (options.Count == 0) return;
				int n = Math.Clamp(value, 0, options.Count - 1);
				if (n == v) return;
				v = n;
				RefreshShownValue();
				onValueChanged.Invoke(n);
			}
		}

		public void AddOptions(List<OptionData> list) {
			options.AddRange(list);
			RefreshShownValue();
		}

		public void RefreshShownValue() {
			if (captionText) captionText.text = v < options.Count ? options[v].text : "";
		}
	}
}
