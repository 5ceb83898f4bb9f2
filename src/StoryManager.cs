/*
 * Starts new game data and loads levels behind a fade. The state goes to Loading and the screen
 * fades fully to the given colour. Then the scene loads, a player is created if the scene has
 * none, and the links are updated. The callback runs last, then the fade clears.
 */
using System.Collections;
using UnityEngine;

public class StoryManager : Manager<StoryManager> {

	public void InitPlayerData() {
		SavedGame.current = new SavedGame();
	}

	// Game levels end in normal play with the HUD; the menu level's callback sets its own state.
	public void LoadLevel(string level, System.Action onLoaded, bool gameLevel, bool withHud, Color fade, float seconds) {
		StartCoroutine(LoadLevelCoroutine(level, onLoaded, gameLevel, withHud, fade, seconds));
	}

	private IEnumerator LoadLevelCoroutine(string level, System.Action onLoaded, bool gameLevel, bool withHud, Color fade, float seconds) {
		GameManager.SetLoadingGameState();
		UIManager.Get().SetFadeGoal(new Color(fade.r, fade.g, fade.b, 1f), seconds);
		// Waits for a fully opaque screen, so the scene change is never seen.
		while (UIManager.Get().GetFadeAlpha() < 1f) {
			yield return null;
		}

		yield return Application.LoadLevelAsync(level);

		// A level without its own player gets one from the prefab before the player links are
		// refreshed.
		if (GameObject.FindGameObjectWithTag("Player") == null) {
			Instantiate(Resources.Load("Prefabs/Player/player"));
		}
		MasterManager.Get().UpdatePlayerLinks();

		if (gameLevel) {
			SavedGame.Get().level = level;
			GameManager.SetGameGameState();
			GameManager.SetPlayInGameState();
		}
		if (withHud) {
			HUDManager.Get();
		}
		if (onLoaded != null) {
			onLoaded();
		}

		UIManager.Get().SetFadeGoal(new Color(fade.r, fade.g, fade.b, 0f), seconds);
	}
}
