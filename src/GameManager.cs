using UnityEngine;

public class GameManager : Manager<GameManager> {

	public enum GameState { Menu, Loading, Game, Play = Game }
	public enum InGameState { Normal, Dialog, WeaponMenu, FluteMenu, LinkMenu, Play = Normal }

	// Seconds of game time since the Game state was entered (0 outside it).
	public static float timeSincePlay;
	// Frames since the in-game state last changed.
	public static int frameSinceInGameStateStart;

	private GameState gameState = GameState.Menu;
	private InGameState inGameState = InGameState.Normal;
	// Fire2 went down in normal play: only its release then opens the flute wheel.
	private bool fire2DownInPlay;

	void Awake() {
		timeSincePlay = 0;
		frameSinceInGameStateStart = 0;
	}

	public static GameState GetGameState() {
		return Get().gameState;
	}

	public static InGameState GetInGameState() {
		return Get().inGameState;
	}

	public static void SetMenuGameState() {
		Get().SetGameState(GameState.Menu);
	}

	public static void SetLoadingGameState() {
		Get().SetGameState(GameState.Loading);
	}

	public static void SetGameGameState() {
		Get().SetGameState(GameState.Game);
	}

	public static void SetPlayInGameState() {
		Get().SetInGameState(InGameState.Normal);
	}

	private void SetGameState(GameState s) {
		if (s == GameState.Game && gameState != GameState.Game) {
			timeSincePlay = 0;
		}
		gameState = s;
	}

	private void SetInGameState(InGameState s) {
		if (s != inGameState) {
			frameSinceInGameStateStart = 0;
		}
		inGameState = s;
	}

	void Update() {
		frameSinceInGameStateStart++;
		if (gameState != GameState.Game) {
			timeSincePlay = 0;
		} else {
			timeSincePlay += Time.deltaTime;
		}

		Rewired.Player input = MasterManager.input;
		// As UICancel, Item Menu closes the weapon menu, but not on the frame that opened it.
		if (gameState == GameState.Game && inGameState == InGameState.WeaponMenu && frameSinceInGameStateStart > 0 && input.GetButtonDown("Item Menu")) {
			SetInGameState(InGameState.Normal);
			return;
		}
		// The Link, weapon and flute menus open from normal play only.
		if (gameState != GameState.Game || inGameState != InGameState.Normal) {
			fire2DownInPlay = false;
			return;
		}
		if (input.GetButtonDown("Inventory") && SavedGame.Get().inventory.ContainsKey("link")) {
			SavedGame.Get().story["linkUsed"] = string.Empty;
			SetInGameState(InGameState.LinkMenu);
		} else if (input.GetButtonDown("Item Menu")) {
			SavedGame.Get().story["itemMenuOpened"] = string.Empty;
			SetInGameState(InGameState.WeaponMenu);
		} else if (input.GetButtonDown("Fire2")) {
			fire2DownInPlay = true;
		} else if (fire2DownInPlay && !input.GetButton("Fire2")) {
			// Released.
			fire2DownInPlay = false;
			if (SavedGame.Get().controls.secondary == ItemName.Flute) {
				SetInGameState(InGameState.FluteMenu);
			}
		}
	}
}
