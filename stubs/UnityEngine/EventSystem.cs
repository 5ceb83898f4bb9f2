// Stand-in for the Unity engine (not Unity's code): EventSystem (selection; the host's Click, Hover and Submit), event data and handler interfaces.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler {}
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public class BaseEventData {
		public GameObject selectedObject;
		public BaseEventData(EventSystem eventSystem) { selectedObject = eventSystem ? eventSystem.currentSelectedGameObject : null; }
	}

	public class PointerEventData : BaseEventData {
		public GameObject pointerPress;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {}
	}

	public class EventSystem : MonoBehaviour {
		static EventSystem cur;
		// A destroyed one reads as null (Unity's null rule).
		public static EventSystem current { get => cur ? cur : null; set => cur = value; }
		public GameObject currentSelectedGameObject { get; private set; }

		void Awake() { cur = this; }

		public void SetSelectedGameObject(GameObject go) {
			if (go == currentSelectedGameObject) return;
			currentSelectedGameObject = go;
			var d = new BaseEventData(this);
			Send<ISelectHandler>(go, h => h.OnSelect(d));
		}

		// Host side. As Unity, a click goes to the nearest object up the hierarchy that handles it.
		public void Click(GameObject go) {
			if (!go || !go.activeInHierarchy) return;
			var d = new PointerEventData(this);
			for (var t = go.transform; t; t = t.parent) {
				d.pointerPress = t.gameObject;
				if (Send<IPointerClickHandler>(t.gameObject, h => h.OnPointerClick(d))) return;
			}
		}

		GameObject hovered;

		// The pointer leaves the object it was over and enters the new one.
		public void Hover(GameObject go) {
			var d = new PointerEventData(this);
			if (hovered != go) Send<IPointerExitHandler>(hovered, h => h.OnPointerExit(d));
			hovered = go;
			Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(d));
		}

		public void Submit(GameObject go) {
			var d = new BaseEventData(this) { selectedObject = go };
			Send<ISubmitHandler>(go, h => h.OnSubmit(d));
		}

		// As Unity's ExecuteEvents: only an active object, only its enabled behaviours.
		static bool Send<T>(GameObject go, Action<T> f) where T : class {
			if (!go || !go.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in go.comps.ToArray()) {
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) {
					f(h);
					any = true;
				}
			}
			return any;
		}
	}

	public enum EventTriggerType { PointerEnter, PointerExit }

	// Calls set by the prefab for the pointer entering or leaving its object.
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> {}
		[Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
		public List<Entry> triggers = new List<Entry>();

		void Raise(EventTriggerType id, BaseEventData d) {
			foreach (Entry e in triggers) if (e.eventID == id) e.callback.Invoke(d);
		}
		public void OnPointerEnter(PointerEventData d) { Raise(EventTriggerType.PointerEnter, d); }
		public void OnPointerExit(PointerEventData d) { Raise(EventTriggerType.PointerExit, d); }
	}
}
