using UnityEngine;

// Sits on the masterManager object. A level's cut-scene sets the state fields while it runs.
public class CutSceneManager : MonoBehaviour {

	public bool playing;
	public bool usingCutsceneCamera;
	public bool escapable;

	public static CutSceneManager Get() {
		if (MasterManager.cutSceneManager) {
			return MasterManager.cutSceneManager;
		}
		return FindObjectOfType(typeof(CutSceneManager)) as CutSceneManager;
	}

	public bool IsPlaying() {
		return playing;
	}

	public bool IsUsingCutsceneCamera() {
		return usingCutsceneCamera;
	}

	// The scene or its camera; a dialog alone leaves the HUD up (UIManager shows it in the Dialog
	// state, and priced answers show the money counter).
	public bool IsAnythingPlaying() {
		return playing || usingCutsceneCamera;
	}

	public bool IsCurrentSceneEscapable() {
		return playing && escapable;
	}

	public void EscapeCurrentCutscene() {
		if (IsCurrentSceneEscapable()) {
			playing = false;
			usingCutsceneCamera = false;
		}
	}
}
