using UnityEngine;

// A lookable text; once the prerequisite dialog was said, the player can look closely.
public class TextLauncher : MonoBehaviour {

	public string prerequisiteDialogKey = "";
}
