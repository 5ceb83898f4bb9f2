/*
 * Boots the game through GameTest and checks what the boot leaves behind: game and menu states,
 * the loaded level, default player preferences, the player, the camera and the manager hierarchy.
 * A second case edits the cached masterManager prefab before booting so that play starts in the
 * open level. A third runs the separate start program with piped commands and reads its printed
 * frames.
 */
using UnityEngine;
using Xunit;

// The boot, in-process and through the start program.
public class BootTests : GameTest {
	[Fact]
	public void BootEndsOnTheMainMenuWithDefaultPrefs() {
		Boot();
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		Assert.Equal("zephyrIsland", Application.loadedLevelName);
		Assert.Equal(UIManager.MenuState.MainMenu, UIManager.Get().GetMenuState());
		Assert.Equal(1, PlayerPrefs.GetInt("Language"));
		Assert.Equal(1f, PlayerPrefs.GetFloat("MasterMusicVolume"));
		Assert.NotNull(MasterManager.player);
		Assert.NotNull(Camera.main);
		Assert.Same(UIManager.Get().transform.parent, MasterManager.Get().transform);
		string screen = Screen();
		Assert.Contains("mainMenu [FadeIn]", screen);
		Assert.Contains("mainMenu/buttons/play/text \"New game\"", screen);

		// A second masterManager is destroyed at once.
		Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
		// No frame runs between Instantiate and this lookup, so the duplicate must already be gone
		// during the instantiation itself.
		Assert.Single(GameObject.FindGameObjectsWithTag("MasterManager"));
	}

	[Fact]
	public void WithoutTheMainMenuTheOpenLevelReloadsIntoPlay() {
		// The prefab edited on the next line is the cached object that Resources.Load returns, so
		// any later load of that path gets showMainMenu already false.
		Application.loadedLevelName = "hub";
		((GameObject)Resources.Load("Prefabs/Utils/Managers/masterManager")).GetComponent<MasterManager>().showMainMenu = false;
		// Money is set before the boot, which then resets it to 0 for the reloaded play.
		SavedGame.Get().hero.money = 5;
		Boot();
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Equal("hub", SavedGame.Get().level);
		Assert.Equal(0, SavedGame.Get().hero.money);
	}

	[Fact]
	public void StartProgramShowsTheMainMenu() {
		string output = StartProgram("frames 30\nprint\nclick mainMenu/buttons/quit\nframes 1\nprint\n");
		Assert.Contains("state Menu/Normal", output);
		Assert.Contains("mainMenu/buttons/options/text \"Options\"", output);
		// Quit ends the program before the last print.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "== frame"));
	}
}
