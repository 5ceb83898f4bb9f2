/*
 * Drives the game's menus end to end through a scripted input runner. Each test boots the game or
 * starts a new one, then feeds clicks, key presses, hovers and frame counts through Run or
 * StartProgram. It then reads back UIManager's menu state, GameManager's game state, animator
 * states, widget text and PlayerPrefs. Several tests depend on slot files that
 * CreateAndSaveNewSlot writes to the data folder, and on frame counts long enough for fades and
 * level loads to finish.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menus, options, new game, save slots, fade, menu keys and level links.
public class MenuTests : GameTest {
	/// <summary>
	/// Path prefix of a save row; the row index is appended with no separator, so row 1 is
	/// "…/slot1".
	/// </summary>
	const string Rows = "Scroll View/Viewport/Content/slot";

	/// <summary>
	/// Expression-bodied, so these re-query the singletons on every read and each assert sees the
	/// state after the last Run.
	/// </summary>
	static UIManager UI => UIManager.Get();
	static UIManager.MenuState Menu => UI.GetMenuState();
	static GameManager.GameState State => GameManager.GetGameState();
	/// <summary>
	/// Caption of the zero-based row i, e.g. Row(2) reads Rows + "2/label".
	/// </summary>
	static string Row(int i) => Find<Text>(Rows + i + "/label").text;

	[Fact]
	public void MainMenuOpensOptionsControlsAndLoadAndBackReturnsToIt() {
		Boot();
		Run("click mainMenu/buttons/options", "frames 2");
		Assert.Equal(UIManager.MenuState.Options, Menu);
		Assert.Equal("FadeIn", Anim("canvas/optionsMenu"));
		Run("click optionsMenu/buttons/controls", "frames 2");
		// Opening Controls fades Options out while the mapper stays open.
		Assert.True(UI.controlMapper.isOpen);
		Assert.Equal("FadeOut", Anim("canvas/optionsMenu"));
		// Back is not sent in Controls: only the mapper's own cancel closes it, then Options come back.
		Run("press mouse1", "frames 2");
		Assert.True(UI.controlMapper.isOpen);
		Run("press Backspace", "frames 2");
		Assert.False(UI.controlMapper.isOpen);
		Assert.Equal(UIManager.MenuState.Options, Menu);
		// Back in Options, mouse1 works as Back again and returns to the main menu.
		Run("press mouse1", "frames 2");
		Assert.Equal(UIManager.MenuState.MainMenu, Menu);
		Run("click mainMenu/buttons/load", "frames 2");
		Assert.Equal("FadeIn", Anim("canvas/saveMenu"));
		Run("click saveMenu/back", "frames 2");
		Assert.Equal(UIManager.MenuState.MainMenu, Menu);
		Assert.Equal("FadeIn", Anim("canvas/mainMenu"));
		Assert.Equal(GameManager.GameState.Menu, State);
		// No frames follow; quitting only sets the host's quit flag, which is asserted directly.
		Run("click mainMenu/buttons/quit");
		Assert.True(EngineHost.quit);
	}

	[Fact]
	public void OptionsAreSavedAndComeBackInTheNextStartOfTheProgram() {
		// Runs a whole program from a newline-separated script and returns its printed output;
		// each print dumps widget values and texts that the Contains checks below search.
		string first = StartProgram("frames 30\nclick mainMenu/buttons/options\nframes 2\nprint\n" +
			"slider optionsMenu/buttons/musicSlider 0.3\nslider optionsMenu/buttons/soundSlider 0.6\n" +
			"dropdown optionsMenu/buttons/languageDropdown 1\ndropdown optionsMenu/buttons/qualityDropdown 1\n" +
			"dropdown optionsMenu/buttons/resolutionDropdown 2\nclick optionsMenu/buttons/back\nframes 2\nprint\n" +
			"click mainMenu/buttons/website\nclick mainMenu/buttons/quit\n");
		// Sizes the engine lists twice in a row (800x600, 1024x768, 1920x1080) come once.
		Assert.Contains("resolutionDropdown value:6 (1920x1080)", first);
		// Relocalized at once; the second entry (French) is stored as language 0.
		Assert.Contains("mainMenu/buttons/play/text \"Nouvelle partie\"", first);
		Assert.Contains("OpenURL http", first);
		Assert.Equal(0, PlayerPrefs.GetInt("Language"));
		// The sound slider's 0.6 is stored under MasterSoundVolume; the music slider is checked
		// only through the second run.
		Assert.Equal(0.6f, PlayerPrefs.GetFloat("MasterSoundVolume"));
		Assert.Equal(1, PlayerPrefs.GetInt("UnityGraphicsQuality"));

		// The second start reads the PlayerPrefs left by the first, so the chosen values must
		// reappear in the widgets.
		string second = StartProgram("frames 30\nclick mainMenu/buttons/options\nframes 2\nprint\n");
		Assert.Contains("musicSlider value:0.3", second);
		Assert.Contains("soundSlider value:0.6", second);
		Assert.Contains("languageDropdown value:1 (Français)", second);
		Assert.Contains("qualityDropdown value:1 (Fast)", second);
		// Index 2 chosen in the first run comes back as index 2 of the de-duplicated list.
		Assert.Contains("resolutionDropdown value:2 (1280x720)", second);
		// A localized Back label shows the stored language is applied at startup, not only on
		// change.
		Assert.Contains("optionsMenu/buttons/back/text \"Retour\"", second);
	}

	[Fact]
	public void PlaySavesANewSlotAndLoadsTheFirstLevelThroughTheFade() {
		Boot();
		SaveLoadManager.Get().CreateAndSaveNewSlot(false);
		// A marker on the current game; Play must replace it with a fresh one whose money is 0.
		SavedGame.Get().hero.money = 50;
		Run("click mainMenu/buttons/play", "frames 30");
		Assert.Equal(UIManager.MenuState.MainMenu, Menu);
		Assert.Equal("FadeOut", Anim("canvas/mainMenu"));
		Assert.Equal(0, SavedGame.Get().hero.money);
		Assert.True(File.Exists(Path.Combine(data, "slot1.sav")));
		// Half a second of a two-second fade to white; the level waits for it.
		Assert.Equal(GameManager.GameState.Loading, State);
		Assert.Equal("zephyrIsland", Application.loadedLevelName);
		// From the fade test, 15 frames are 0.25 s, so 30 frames are 0.5 s, and 0.5 s of 2 s gives
		// alpha 0.25.
		Assert.Equal(0.25f, UI.GetFadeAlpha(), 2);
		// Alpha is forced to 1 so only the fade's hue is compared.
		Assert.Equal(Color.white, Find<Image>("canvas/fade").color with { a = 1 });
		// 300 frames, 5 s, cover the rest of the fade and the level load.
		Run("frames 300");
		Assert.Equal(GameManager.GameState.Game, State);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal("thiefGuild", SavedGame.Get().level);
		Assert.Equal("FadeIn", Anim("canvas/hud"));
		Assert.Equal(0f, UI.GetFadeAlpha());
	}

	[Fact]
	public void SaveRowsNameEachSlotAndAClickedRowLoadsItsGame() {
		NewGame();
		Run("frames 100");
		// A loading zone to the hub, then a save point there.
		StoryManager.Get().LoadLevel("hub", null, true, true, Color.black, 0.1f);
		Run("frames 20");
		SaveLoadManager.Get().CreateAndSaveNewSlot(false);
		// Read right after the save so the second row's formatted time matches it.
		float played = SavedGame.Get().playedTime;
		Run("press Escape", "frames 2", "click inGameMenu/buttons/load", "frames 5");
		// Rows read "number - level title played time"; the first slot has no played time.
		Assert.Equal("1 - Thieves' guild 0:00:00", Row(0));
		Assert.Equal("2 - Crossroads " + Utils.FormatSeconds(played), Row(1));
		Run("hover " + Rows + "1");
		// The preview is a fixed prefix followed by the raw, unformatted played seconds.
		Assert.Equal("Youpalala" + played, Find<Text>("saveMenu/infos").text);
		Assert.Equal(Color.white, Find<Image>("saveMenu/thumbnail").color);
		// A slot with no played time previews as empty.
		Run("hover " + Rows + "0");
		Assert.Equal("", Find<Text>("saveMenu/infos").text);
		// Clicking a row in the Load panel starts loading at once and brings back that slot's
		// played time of 0.
		Run("click " + Rows + "0", "frames 2");
		Assert.Equal(GameManager.GameState.Loading, State);
		Assert.Equal(0f, SavedGame.Get().playedTime);
		Run("frames 150");
		Assert.Equal(GameManager.GameState.Game, State);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
	}

	[Fact]
	public void UnreadableSavesStrayPreviewsAndNewSlotsKeepThePanelRight() {
		NewGame();
		SaveLoadManager.Get().CreateAndSaveNewSlot(false);
		// Invalid text in this file makes the third row an unreadable slot.
		File.WriteAllText(Path.Combine(data, "slot2.sav"), "{not a save");
		// Marker that must survive the failed load at the end.
		SavedGame.Get().hero.money = 7;
		Run("press Escape", "frames 2", "click inGameMenu/buttons/save", "frames 5");
		Assert.Equal("Save the game", Find<Text>("saveMenu/title").text);
		Assert.Equal("3 - Unreadable Save", Row(2));
		Run("hover " + Rows + "1");
		string preview = Find<Text>("saveMenu/infos").text;
		Assert.StartsWith("Youpalala", preview);
		// An index past the rows leaves the shown preview unchanged.
		UI.UpdateSavePreview(9);
		Assert.Equal(preview, Find<Text>("saveMenu/infos").text);
		Run("hover " + Rows + "2");
		Assert.Equal("", Find<Text>("saveMenu/infos").text);
		// A fourth save while the panel shows: the rows are rebuilt.
		SaveLoadManager.Get().CreateAndSaveNewSlot(false);
		Run("frames 2");
		Assert.StartsWith("4 - Thieves' guild", Row(3));
		// In the Load panel the unreadable row closes the menus and the game goes on as it was.
		Run("press Escape", "frames 2", "press Escape", "frames 2", "click inGameMenu/buttons/load", "frames 5", "click " + Rows + "2", "frames 100");
		Assert.Equal(GameManager.GameState.Game, State);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		// Money still 7 proves the unreadable slot changed nothing.
		Assert.Equal(7, SavedGame.Get().hero.money);
	}

	[Fact]
	public void ARowOfTheSavePanelTakesThePlayedGameAndTheLoadPanelGivesItBack() {
		NewGame();
		SaveLoadManager.Get().CreateAndSaveNewSlot(false);
		Run("frames 120");
		SavedGame.Get().hero.money = 42;
		Run("press Escape", "frames 2", "click inGameMenu/buttons/save", "frames 5");
		float played = SavedGame.Get().playedTime;
		// In the Save panel a click overwrites that row's slot with the current game, and the
		// panel stays open.
		Run("click " + Rows + "1", "frames 5");
		Assert.Equal(UIManager.MenuState.SaveMenu, Menu);
		Assert.Equal(42, SaveLoadManager.Get().GetSaves()[1].hero.money);
		// The other slot keeps its data.
		Assert.Equal(0, SaveLoadManager.Get().GetSaves()[0].playedTime);
		Assert.Equal("2 - Thieves' guild " + Utils.FormatSeconds(played), Row(1));
		Run("hover " + Rows + "1");
		Assert.Equal("Youpalala" + played, Find<Text>("saveMenu/infos").text);
		// Cleared so that 42 at the end can only come from loading the slot.
		SavedGame.Get().hero.money = 0;
		Run("press Escape", "frames 2", "press Escape", "frames 2", "click inGameMenu/buttons/mainMenu", "frames 60");
		Run("click mainMenu/buttons/load", "frames 5", "click " + Rows + "1", "frames 200");
		Assert.Equal(GameManager.GameState.Game, State);
		Assert.Equal(42, SavedGame.Get().hero.money);
	}

	[Fact]
	public void RowsDoNothingWhileThePanelReadsTheSaves() {
		NewGame();
		// The row is clicked in the same step as the panel opens, before any frame runs, and is
		// ignored.
		Run("press Escape", "frames 2", "click inGameMenu/buttons/save", "click " + Rows + "0", "frames 5");
		Assert.Equal(GameManager.GameState.Menu, State);
		Run("press Escape", "frames 2", "press Escape", "frames 2", "click inGameMenu/buttons/load", "click " + Rows + "0", "frames 5");
		Assert.Equal(GameManager.GameState.Menu, State);
	}

	[Fact]
	public void FadeMovesTowardItsGoalInItsSeconds() {
		Boot();
		// Opaque red over 0.5 s: 15 frames at 60 per second are half of it, so alpha is 0.5.
		UI.SetFadeGoal(new Color(1, 0, 0, 1), 0.5f);
		Run("frames 15");
		Assert.Equal(0.5f, UI.GetFadeAlpha(), 3);
		// The goal's hue is applied at once, not blended.
		Assert.Equal(1f, Find<Image>("canvas/fade").color.r);
		Run("frames 20");
		Assert.Equal(1f, UI.GetFadeAlpha());
		// With no duration, 30 frames (0.5 s) take alpha from 1 to 0.5, one unit per second.
		UI.SetFadeGoal(new Color(1, 0, 0, 0));
		Run("frames 30");
		Assert.Equal(0.5f, UI.GetFadeAlpha(), 3);
	}

	[Fact]
	public void MenuKeysOpenAndCloseTheInGameMenuAndSkipCutScenes() {
		NewGame();
		Run("press Escape", "frames 2");
		Assert.Equal(UIManager.MenuState.InGameMenu, Menu);
		Assert.Equal("FadeIn", Anim("canvas/inGameMenu"));
		Run("press Escape", "frames 2");
		Assert.Equal(GameManager.GameState.Game, State);
		Assert.Equal("FadeOut", Anim("canvas/inGameMenu"));
		// The pad's Start opens the menu and B closes it, like Escape twice.
		Run("press pad:Start", "frames 2", "press pad:B", "frames 2");
		Assert.Equal(GameManager.GameState.Game, State);
		// mouse1 also works as Back from the in-game menu.
		Run("press Escape", "frames 2", "press mouse1", "frames 2");
		Assert.Equal(GameManager.GameState.Game, State);
		// Back from Options and Load returns to the in-game menu; resume closes it.
		Run("press Escape", "frames 2", "click inGameMenu/buttons/options", "frames 2", "press Backspace", "frames 2");
		Assert.Equal(UIManager.MenuState.InGameMenu, Menu);
		Run("click inGameMenu/buttons/load", "frames 2", "press mouse1", "frames 2");
		Assert.Equal(UIManager.MenuState.InGameMenu, Menu);
		Run("click inGameMenu/buttons/play", "frames 2");
		Assert.Equal(GameManager.GameState.Game, State);

		// Fire1 shows the skip hint of an escapable cut-scene; Fire1 again while it shows skips it.
		CutSceneManager cut = MasterManager.cutSceneManager;
		// The cut-scene's flags are set directly, with no scene played.
		cut.playing = cut.escapable = true;
		Run("press mouse0", "frames 2");
		Assert.True(cut.IsPlaying());
		Assert.True(UI.IsCutSceneHelpVisible());
		// No frames pass in between, so the skip happens on this press.
		Run("press mouse0");
		Assert.False(cut.IsPlaying());
	}

	[Fact]
	public void LevelLoadsRelinkThePlayerAndCameraAndCreditsPlaceTheCamera() {
		NewGame();
		// The old level's player and camera go with it; the next level holds its own camera.
		Object.Destroy(MasterManager.player);
		Object.Destroy(MasterManager.mainCamera);
		GameObject cam = Utils.Instantiate("Prefabs/Utils/mainCamera");
		// Returning to the menu loads the menu level, which brings a new player.
		Run("press Escape", "frames 2", "click inGameMenu/buttons/mainMenu", "frames 30");
		Assert.Equal("zephyrIsland", Application.loadedLevelName);
		Assert.Equal(UIManager.MenuState.MainMenu, Menu);
		Assert.Equal(GameManager.GameState.Menu, State);
		// The camera created before the load is the one linked, not a new one.
		Assert.Same(cam, MasterManager.mainCamera);
		Assert.True(MasterManager.player != null);
		Assert.Same(MasterManager.player, MasterManager.playerControl.gameObject);

		// The credits load with a very short fade, so five frames are enough.
		StoryManager.Get().LoadLevel("credits", null, false, false, Color.black, 0.01f);
		Run("frames 5");
		Assert.Equal("credits", Application.loadedLevelName);
		// The credits place the linked camera at a fixed position.
		Assert.Equal(new Vector3(14.59f, 29.6f, -13.83f), cam.transform.position);
	}
}
