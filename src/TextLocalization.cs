using UnityEngine;
using UnityEngine.UI;

// Gives its Text the line of key in the current language, again each time the language changes.
public class TextLocalization : MonoBehaviour {

	public string key;

	void Start() {
		UIManager.Get().AddTextLocalization(this);
		UpdateLocalization();
	}

	public void UpdateLocalization() {
		GetComponent<Text>().text = MasterManager.Get().globalLocalization.GetLine(key);
	}
}
