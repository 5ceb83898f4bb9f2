using UnityEngine;
using UnityEngine.EventSystems;

// Tells its listeners, with info, when its object is selected (pad, keyboard) or hovered (mouse).
public class TriggerEventJoypad : MonoBehaviour, ISelectHandler, IPointerEnterHandler {

	public int info;

	public event System.Action<int> select;
	public event System.Action<int> pointerEnter;

	public void OnSelect(BaseEventData eventData) {
		if (select != null) {
			select(info);
		}
	}

	public void OnPointerEnter(PointerEventData eventData) {
		if (pointerEnter != null) {
			pointerEnter(info);
		}
	}
}
