/*
 * Looks up the scene's ModalPanel and keeps it until it is destroyed; ClosePanel hides only the
 * referenced panel object.
 */
using UnityEngine;

public class ModalPanel : MonoBehaviour {

	public GameObject modalPanelObject;

	private static ModalPanel modalPanel;

	public static ModalPanel Instance() {
		if (!modalPanel) {
			modalPanel = FindObjectOfType(typeof(ModalPanel)) as ModalPanel;
		}
		return modalPanel;
	}

	public void ClosePanel() {
		modalPanelObject.SetActive(false);
	}
}
