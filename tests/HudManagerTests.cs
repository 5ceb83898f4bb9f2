using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The older IMGUI HUD (HUDManager), its flute wheel and pad navigation.
public class HudManagerTests : GameTest {
	static string Gui() {
		return string.Join("\n", GUI.drawn);
	}

	static int Count(string end) {
		return GUI.drawn.Count(d => d.EndsWith(end));
	}

	// padId is the pad navigation's output besides its click sound; nothing draws it.
	static int PadId() {
		return (int)typeof(HUDManager).GetField("padId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(HUDManager.Get());
	}

	const string Money = "Label [115.2,945.6,192,115.2] ";

	[Fact]
	public void HudIsBuiltOnceAtTheSavedMoneyWithTheFlowerPrices() {
		Debug.isDebugBuild = true;
		Boot();
		Assert.Null(GameObject.FindGameObjectWithTag("HUDManager"));
		// A later flower of an earlier name overwrites its price; an asset with no collectible is left out.
		((GameObject)Resources.Load("Prefabs/Nature/Flowers/whiteLilypad")).GetComponent<CollectibleItem>().nameItem = "tulip";
		Object.DestroyImmediate(((GameObject)Resources.Load("Prefabs/Nature/Flowers/viola")).GetComponent<CollectibleItem>());
		SavedGame.Get().hero.money = 1000;
		SaveLoadManager.Get().CreateAndSaveNewSlot(false);
		Run("click mainMenu/buttons/load", "frames 10", "click Content/slot0", "frames 200", "press H");
		HUDManager hud = HUDManager.Get();
		Assert.Same(hud, HUDManager.Get());
		Assert.Contains(Money + "1000", Gui());
		Assert.Equal(2, hud.flowerPrices.Count);
		Assert.Equal(15, hud.flowerPrices["lilypad"]);
		Assert.Equal(25, hud.flowerPrices["tulip"]);

		// The next game level finds it.
		Run("press Escape", "frames 5", "click inGameMenu/buttons/mainMenu", "frames 100", "click mainMenu/buttons/play", "frames 200");
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Same(hud, HUDManager.Get());
		Assert.Single(GameObject.FindGameObjectsWithTag("HUDManager"));
	}

	[Fact]
	public void InPlayTheHudDrawsLifeBarsItemsMoneyTimeAndThePrompt() {
		Debug.isDebugBuild = true;
		NewGame();
		Run("press F6", "press H", "press E", "frames 2", "click itemMenu/button (5)");
		Hero hero = SavedGame.Get().hero;
		hero.lifeMax = 7;
		hero.life = 2.5f;
		hero.climbForce = 50;
		MainCharacterControl pc = MasterManager.playerControl;
		pc.state = MainCharacterControl.State.Swim;
		Run("frames 1");
		string gui = Gui();
		Assert.Equal(2, Count("] heart"));
		Assert.Equal(3, Count("] heart (0,0,0,0.5)"));
		Assert.Contains("Texture [844.8,775.2,144,19.2] force", gui);
		Assert.Contains("Texture [768,756,57.6,57.6] gauntlet", gui);
		Assert.Contains("Texture [844.8,852,288,19.2] swim", gui);
		Assert.Contains("Texture [768,832.8,57.6,57.6] fins", gui);
		// Swimming hides the primary item; the secondary shows with its ammo.
		Assert.Equal(0, Count("] bo"));
		Assert.Equal(1, Count("] arrow"));
		Assert.Contains("Label [1829.76,90.24,192,57.6] 10", gui);
		Assert.DoesNotContain("] money", gui);
		Assert.Contains("Label [38.4,849.6,192,38.4] " + Utils.FormatSeconds(SavedGame.Get().playedTime), gui);

		// Bars full and no swimming: no bars; the Bo shows; the money counts 0.5 a frame.
		hero.climbForce = 100;
		pc.state = MainCharacterControl.State.Normal;
		hero.money = 3;
		Run("frames 1");
		gui = Gui();
		Assert.DoesNotContain("gauntlet", gui);
		Assert.DoesNotContain("fins", gui);
		Assert.Equal(1, Count("] bo"));
		Assert.Contains(Money + "0", gui);
		Run("frames 4");
		Assert.Contains(Money + "2", Gui());
		Run("frames 1");
		Assert.Contains(Money + "3", Gui());
		// Down from 3 to 1 it stops at 1.5, whose integer part is the amount.
		hero.money = 1;
		Run("frames 1");
		Assert.Contains(Money + "2", Gui());
		Run("frames 2");
		Assert.Contains(Money + "1", Gui());

		// An action replaces the primary item by its name and icon, and prompts near its object.
		GameObject npc = new GameObject("npc");
		npc.transform.position = new Vector3(2, 0, 10);
		pc.action = Action.Speak;
		pc.actionObject = npc;
		Run("frames 1");
		gui = Gui();
		Assert.Equal(0, Count("] bo"));
		Assert.Equal(1, Count("] action"));
		Assert.Contains("Label [0,3.84,1680,96] Speak", gui);
		Vector3 p = Camera.main.WorldToScreenPoint(npc.transform.position + Vector3.up);
		Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Button [{0:0.##},{1:0.##},216,54] Speak", p.x - 108, 1080 - p.y - 27), gui);

		// No prompt in the first 0.1 s of play, nor while paused (the weapon menu).
		GameManager.timeSincePlay = 0;
		Run("frames 1");
		Assert.DoesNotContain("Button", Gui());
		Assert.Contains("Label [0,3.84,1680,96] Speak", Gui());
		Run("frames 6", "press E", "frames 1");
		Assert.Equal(GameManager.InGameState.WeaponMenu, GameManager.GetInGameState());
		Assert.DoesNotContain("Button", Gui());
		Assert.Contains("Speak", Gui());

		// The played time is for development builds; H hides the HUD again.
		Debug.isDebugBuild = false;
		Run("frames 1");
		Assert.Contains("heart", Gui());
		Assert.DoesNotContain("Label [38.4,849.6", Gui());
		Debug.isDebugBuild = true;
		Run("press H");
		Assert.DoesNotContain("heart", Gui());
	}

	[Fact]
	public void PromptNamesTheLookAndLevelActionsFromTheirObject() {
		Debug.isDebugBuild = true;
		NewGame();
		Run("press H");
		GameObject sign = new GameObject("sign");
		sign.AddComponent<TextLauncher>().prerequisiteDialogKey = "lemonade";
		GameObject look = new GameObject("look");
		look.tag = "Lookable";
		look.transform.SetParent(sign.transform);
		look.transform.position = new Vector3(0, 1, 10);
		MainCharacterControl pc = MasterManager.playerControl;
		pc.action = Action.Look;
		pc.actionObject = look;
		Run("frames 1");
		// A Lookable anchors at its own position.
		Vector3 p = Camera.main.WorldToScreenPoint(look.transform.position);
		Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Button [{0:0.##},{1:0.##},172.8,54] Look", p.x - 86.4, 1080 - p.y - 27), Gui());
		SavedGame.Get().dialogs["lemonade"] = "Said";
		Run("frames 1");
		Assert.Contains("] Look closely", Gui());

		GameObject door = new GameObject("door");
		door.AddComponent<LevelLoader>().levelName = "thiefGuild";
		pc.action = Action.LoadLevel;
		pc.actionObject = door;
		Run("frames 1");
		Assert.Contains("] Go to Thieves' guild", Gui());
	}

	[Fact]
	public void FluteWheelPicksAnOwnedSongAndPlaysOrKeepsIt() {
		Debug.isDebugBuild = true;
		NewGame();
		// M gives the flute and the songs Lia, Sleep, Grow and DayNight; the weapon menu makes it the secondary item.
		Run("press F6", "press M", "press E", "frames 2", "click itemMenu/button (2)", "frames 2");
		Assert.Equal(ItemName.Flute, SavedGame.Get().controls.secondary);
		System.Func<int> clicks = () => EngineHost.roots.Count(g => g.name.StartsWith("clickSound"));
		Run("mouse 960 560", "press mouse1", "frames 1");
		Assert.Equal(GameManager.InGameState.FluteMenu, GameManager.GetInGameState());
		Assert.Contains("Pick a song, click to play it", Gui());
		// Inside the dead zone nothing is picked, and Fire1 plays nothing.
		Run("press mouse0");
		Assert.Equal(GameManager.InGameState.FluteMenu, GameManager.GetInGameState());
		Assert.Equal(0, clicks());

		// Upper right of the centre is slot 1, Sleep: drawn full size and untinted.
		Run("mouse 1133 640", "frames 3");
		Assert.Contains("Button [1113.42,300,192,192] musicSleep", Gui());
		Assert.Equal(1, clicks());
		// Lower right is Hidden, not held: the selection stays.
		Run("mouse 1133 440", "frames 1");
		Assert.Contains("Button [1113.42,300,192,192] musicSleep", Gui());
		Assert.Equal(1, clicks());

		// The stick picks when the mouse is at the centre: up left is slot 5, DayNight.
		Run("mouse 960 540", "axis Left Stick X -0.8", "axis Left Stick Y 0.46", "frames 1");
		Assert.Contains("Button [614.58,300,192,192] musicDayNight", Gui());
		Assert.Equal(2, clicks());
		Run("axis Left Stick X 0", "axis Left Stick Y 0", "press mouse0");
		Assert.Equal(MusicName.DayNight, SavedGame.Get().controls.music);
		Assert.Equal(GameManager.InGameState.Normal, GameManager.GetInGameState());

		// Reopened, Fire3 or Fire2 held close it keeping the music; releasing that Fire2 does not reopen it.
		foreach (string close in new[] { "mouse2", "mouse1" }) {
			Run("mouse 1133 640", "press mouse1", "frames 1");
			Assert.Equal(GameManager.InGameState.FluteMenu, GameManager.GetInGameState());
			Run("hold " + close, "frames 3", "release " + close, "frames 2");
			Assert.Equal(GameManager.InGameState.Normal, GameManager.GetInGameState());
			Assert.Equal(MusicName.DayNight, SavedGame.Get().controls.music);
		}
	}

	[Fact]
	public void PadAxesMovePadIdInTheLinkAndWeaponMenus() {
		Debug.isDebugBuild = true;
		NewGame();
		Run("press F6");
		System.Action<string, string> push = (axis, v) => Run("axis " + axis + " " + v, "frames 3", "axis " + axis + " 0", "frames 1");
		// Not in play's normal state.
		push("Left Stick X", "0.8");
		Assert.Equal(0, PadId());

		Run("press E");
		Assert.Equal(GameManager.InGameState.WeaponMenu, GameManager.GetInGameState());
		// One move per push; five single-id groups wrapping both ways; vertical moves stay in the group.
		push("Left Stick X", "0.8");
		Assert.Equal(1, PadId());
		push("Left Stick X", "-0.8");
		push("Left Stick X", "-0.8");
		Assert.Equal(4, PadId());
		push("Left Stick X", "0.8");
		Assert.Equal(0, PadId());
		push("Left Stick Y", "0.8");
		push("Left Stick Y", "-0.8");
		Assert.Equal(0, PadId());

		Run("press Backspace", "frames 1", "press Tab");
		Assert.Equal(GameManager.InGameState.LinkMenu, GameManager.GetInGameState());
		push("Left Stick X", "-0.8");
		Assert.Equal(4, PadId());
	}

	[Fact]
	public void SetCurrentMissionReturnsTheLinkToItsMainPage() {
		NewGame();
		SavedGame.Get().menu.linkCurrentMenu = MenuSaveData.Menu.Map;
		HUDManager.Get().SetCurrentMission(2);
		Assert.Equal(2, SavedGame.Get().menu.linkCurrentMission);
		Assert.Equal(MenuSaveData.Menu.Main, SavedGame.Get().menu.linkCurrentMenu);
	}
}
