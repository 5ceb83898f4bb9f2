using UnityEngine;

public class EnergySource : MonoBehaviour {

	// Localization key of the action prompt.
	public string actionNameKey = "activate";

	public string GetActionNameKey() {
		return actionNameKey;
	}
}
