/*
 * Drives UIManager's uGUI HUD through the start program's commands after a boot or a new game,
 * then reads Text, Image, Animator and CanvasGroup states at named paths. Each case writes hero,
 * save or player-control fields directly through the short static accessors and runs frames so the
 * per-frame update picks them up. It then compares animator state names such as FadeIn and
 * FadeOut. Key names in help strings are wrapped in the orange tags C and E. Mouse, key, axis and
 * pad commands also set the last-used device, whose bindings the help texts follow.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// UIManager's HUD, weapon menu, help, banners, dialog, avatars, texts, devices.
public class HudTests : GameTest {
	/// <summary>
	/// Expected help lines are built from these, e.g. C + "Tab " + E + "Open the Link" for the Link
	/// hint.
	/// </summary>
	const string C = "<color=\"#ff8000\">", E = "</color>";

	/// <summary>
	/// These shorthands are looked up again on each use, so they follow whichever UIManager,
	/// SavedGame and player control exist after the boot.
	/// </summary>
	static UIManager UI => UIManager.Get();
	static SavedGame G => SavedGame.Get();
	static Hero H => G.hero;
	static string Help => Txt("canvas/help/text");
	static MainCharacterControl P => MasterManager.playerControl;
	/// <summary>
	/// Name of the sprite on the Image at the path; a missing Image or sprite throws instead of
	/// returning null.
	/// </summary>
	static string Spr(string path) => Find<Image>(path).sprite.name;
	/// <summary>
	/// The EventSystem's current selection, null when nothing is picked; the device checks rely on
	/// that null.
	/// </summary>
	static GameObject Sel => EventSystem.current.currentSelectedGameObject;
	static GameManager.InGameState In => GameManager.GetInGameState();
	/// <summary>
	/// The aiming reticle; the alpha of its CanvasGroup is read as how visible the aim is.
	/// </summary>
	static Transform Target => Find("hud/target").transform;
	static float Alpha => Target.GetComponent<CanvasGroup>().alpha;

	[Fact]
	public void HudShowsHeartsGaugesMoneyItemReticleAndSaving() {
		NewGame();
		// Partial life and a half-used climb gauge make both panels fade in; full values set
		// further down make them fade out.
		H.lifeMax = 4; H.life = 2.5f; H.climbForce = 50; H.money = 5;
		G.controls.secondary = ItemName.Bomb;
		Run("frames 1");
		Assert.Equal(Color.white, Find<Image>("hud/life/heart2").color);
		Assert.Equal(0.5f, Find<Image>("hud/life/heart3").color.a);
		Assert.False(Find("hud/life/heart4").activeSelf);
		Assert.Equal("FadeInFadeIn", Anim("hud/life") + Anim("hud/climb"));
		Assert.Equal(0.5f, Find<Image>("hud/climb/force").fillAmount);
		Assert.Equal("bomb", Spr("hud/items/secondary"));

		// One unit a frame; shown delayMoneyUsed seconds after a use.
		Assert.Equal("FadeOut", Anim("hud/money"));
		// Marks a money use, which shows the money panel so its displayed amount can count toward
		// the hero's money.
		UI.SetLastTimeMoneyUse();
		Run("frames 3");
		Assert.Equal("3", Txt("hud/money/text"));
		Assert.Equal("FadeIn", Anim("hud/money"));
		H.money = 2;
		Run("frames 2");
		Assert.Equal("3", Txt("hud/money/text"));
		// 180 frames outlast the delay after the last use, so the panel fades out again.
		Run("frames 180");
		Assert.Equal("FadeOut", Anim("hud/money"));

		H.life = 4; H.climbForce = 100;
		Run("frames 1");
		Assert.Equal("FadeOutFadeOut", Anim("hud/life") + Anim("hud/climb"));

		// Aiming: ammo, scale from the charge, colour from the range.
		P.showTarget = true; P.selectedItem = ItemName.Arrow; P.weaponDistance = 5; H.items[2].ammo = 7;
		Run("frames 1");
		Assert.Equal("7", Txt("hud/target/ammo"));
		Assert.True(Find("targetAnim/targetBow").activeSelf);
		Assert.Equal(3f, Target.localScale.x);
		Assert.Equal(Color.white, Find<Image>("targetBow").color);
		Assert.Equal(0.25f, Alpha);
		Run("hold mouse1", "frames 30");
		// With precision 1, xUnit rounds both values to one decimal, so any mid-charge scale from
		// 1.95 up to 2.05 passes.
		Assert.Equal(2f, Target.localScale.x, 1);
		Run("frames 40");
		Assert.Equal(1f, Target.localScale.x);
		Assert.Equal(1f, Alpha);
		// The range sets the colour: distance 5 gives white, 25 gives orange (1, 0.5, 0) and 0
		// gives red.
		P.weaponDistance = 25;
		Run("frames 1");
		Assert.Equal(new Color(1, 0.5f, 0), Find<Image>("targetBow").color);
		P.weaponDistance = 0;
		Run("frames 1");
		Assert.Equal(new Color(1, 0, 0), Find<Image>("targetBow").color);
		P.selectedItem = ItemName.Stones;
		Run("release mouse1", "frames 1");
		Assert.Equal("", Txt("hud/target/ammo"));
		Assert.False(Find("targetAnim/targetBow").activeSelf);
		P.showTarget = false;
		Run("frames 1");
		Assert.Equal(0f, Alpha);

		Assert.Equal("FadeOut", Anim("canvas/saving"));
		// A save through SaveLoadManager, outside the HUD's own calls, still lights the saving
		// indicator on the next frame.
		SaveLoadManager.Get().Save("slot9.sav", false);
		Run("frames 1");
		Assert.Equal("FadeIn", Anim("canvas/saving"));
	}

	[Fact]
	public void WeaponMenuOpensShowsItemsSelectsBySectorAndEatsApples() {
		NewGame();
		H.EnableItem(ItemName.Arrow); H.EnableItem(ItemName.Apple);
		// items[2] is arrow ammo and items[10] apple ammo, matching button (5)'s "4" and the apple
		// count below; life 2.5 leaves room to heal.
		H.items[2].ammo = 4; H.items[10].ammo = 2; H.life = 2.5f;
		// The press that opens it cannot close it.
		Run("hold E", "hold Backspace", "frames 1", "release E", "release Backspace", "frames 1");
		Assert.Equal(GameManager.InGameState.WeaponMenu, In);
		Assert.True(G.story.ContainsKey("itemMenuOpened"));
		Assert.Equal("FadeIn", Anim("canvas/itemMenu"));
		Assert.Equal("4", Txt("itemMenu/button (5)/text"));
		Assert.True(Find("itemMenu/button (5)/icon").activeSelf);
		Assert.False(Find("itemMenu/button (3)/icon").activeSelf);

		(string x, string y, string button)[] sectors = { ("0.7", "0.7", "button (5)"), ("-1", "0", "button (3)"), ("-0.5", "-0.6", "button (7)"), ("0.1", "0", "button (7)") };
		// Each stick direction selects its sector's button: (0.7, 0.7) gives button (5), (-1, 0)
		// gives button (3), (-0.5, -0.6) gives button (7). (0.1, 0) lies in the dead zone, so the
		// previous pick, button (7), stays.
		foreach (var s in sectors) {
			Run("axis Left Stick X " + s.x, "axis Left Stick Y " + s.y, "frames 1");
			Assert.Equal(s.button, Sel.name);
		}
		Run("axis Left Stick X 0", "axis Left Stick Y 0");

		// An apple: life +1 capped, only when hurt and holding apples; a disabled item: nothing.
		Run("click itemMenu/button (4)", "click itemMenu/button (4)", "click itemMenu/button (3)");
		// The first apple takes life from 2.5 to 3.5, capped at the maximum, here 3. The second
		// click finds life full and eats nothing, so one apple of two is left.
		Assert.Equal(3f, H.life);
		Assert.Equal(1, H.items[10].ammo);
		H.life = 1; H.items[10].ammo = 0;
		Run("click itemMenu/button (4)", "frames 1");
		Assert.Equal(1f, H.life);
		// Clicking an apple never closes the menu, even when nothing is eaten.
		Assert.Equal(GameManager.InGameState.WeaponMenu, In);

		Run("press mouse1", "frames 1");
		Assert.Equal("FadeOut", Anim("canvas/itemMenu"));
		// Pad: the stick's button, then A.
		Run("press pad:Y", "axis Left Stick X 0.7", "axis Left Stick Y 0.7", "frames 1", "press pad:A", "frames 1");
		// Y opens the menu, the up-right stick sector picks button (5), the arrows, and A confirms
		// it as the secondary item and returns to play.
		Assert.Equal(ItemName.Arrow, G.controls.secondary);
		Assert.Equal(GameManager.InGameState.Normal, In);
		// Item Menu opens it and, from the next frame, closes it as UICancel does.
		Run("press E", "frames 1");
		Assert.Equal(GameManager.InGameState.WeaponMenu, In);
		Run("press E", "frames 1");
		Assert.Equal(GameManager.InGameState.Normal, In);
		Assert.Equal(ItemName.Arrow, G.controls.secondary);
	}

	[Fact]
	public void HelpLabelsComeFromTheBindingsOfTheLastDevice() {
		NewGame();
		(string key, string text, string sprite)[] keyboard = {
			("move", C + "W A S D" + E + " | " + C + "Z Q S D" + E + " Move", null),
			("jump", C + "Space " + E + "Jump", null),
			("look", "Look around", "mouse"), ("attack", "Attack", "lmb") };
		// A key press makes the keyboard the last device, so labels show keyboard bindings; move
		// lists both the WASD and ZQSD layouts.
		Run("press W");
		foreach (var k in keyboard) {
			UI.SetHelp(k.key);
			Run("frames 1");
			Assert.Equal(k.text, Help);
			// The image is active only for entries with a sprite (mouse, lmb); keyboard entries
			// are text only.
			Assert.Equal(k.sprite != null, Find("canvas/help/image").activeSelf);
			if (k.sprite != null) Assert.Equal(k.sprite, Spr("canvas/help/image"));
		}
		Assert.Equal("FadeIn", Anim("canvas/help"));
		// Even a 0.1 stick deflection switches the last device to the pad, after which move names
		// the Left Stick.
		Run("axis Left Stick X 0.1");
		UI.SetHelp("move");
		Run("frames 1");
		Assert.Equal(C + "Left Stick " + E + "Move", Help);
		UI.ClearHelp();
		Run("frames 1");
		Assert.Equal("FadeOut", Anim("canvas/help"));
	}

	[Fact]
	public void LinkAndAppleHintsShowUntilUsedAndTheActionPromptNamesTheAction() {
		NewGame();
		// Owning the Link and an apple enables their hints. Each hint stays until its item is
		// used, which is recorded in story keys such as linkUsed.
		G.inventory["link"] = 1;
		G.inventory["apple"] = 1;
		Run("press W", "frames 1");
		Assert.Equal(C + "Tab " + E + "Open the Link", Help);
		Run("press Tab", "frames 1");
		Assert.True(G.story.ContainsKey("linkUsed"));
		// Back in play, the next hint, the item menu's, can show.
		GameManager.SetPlayInGameState();
		Run("frames 2");
		Assert.Equal(C + "E " + E + "Item menu", Help);
		// Opening and closing the item menu uses up the last hint, leaving the help empty.
		Run("press E", "press Backspace", "frames 1");
		Assert.Equal("", Help);

		GameObject sign = new GameObject("sign"), spot = new GameObject("spot");
		spot.transform.SetParent(sign.transform);
		sign.AddComponent<TextLauncher>().prerequisiteDialogKey = "intro005";
		spot.AddComponent<LevelLoader>().levelName = "hub";
		spot.AddComponent<EnergySource>().actionNameKey = "callTurtle";
		// The parent sign carries the TextLauncher and the spot carries the LevelLoader and
		// EnergySource, so one action object serves all four prompts. Level hub is named
		// Crossroads, and actionNameKey callTurtle reads "Call the turtle".
		P.actionObject = spot;
		(Action action, string text)[] prompts = { (Action.Speak, "Speak"), (Action.Look, "Look"),
			(Action.LoadLevel, "Go to Crossroads"), (Action.ActivateEnergySource, "Call the turtle") };
		foreach (var a in prompts) {
			P.action = a.action;
			Run("frames 1");
			Assert.Equal(a.text, Help);
			Assert.Equal("lmb", Spr("canvas/help/image"));
		}
		// Once the TextLauncher's prerequisite dialog intro005 is marked Said, Look becomes Look
		// closely.
		G.dialogs["intro005"] = "Said";
		P.action = Action.Look;
		Run("frames 1");
		Assert.Equal("Look closely", Help);
	}

	[Fact]
	public void HelpBarSidePanelsAndSkipHintFollowMenuAndDevice() {
		Boot();
		// Backspace counts as keyboard use, which fades the help bar in on the main menu.
		Run("press Backspace", "frames 1");
		Assert.Equal("FadeIn", Anim("canvas/helpBar"));
		Assert.Equal(C + "Return " + E + "Select", Txt("bar/help/text"));
		Assert.False(Find("bar/help2").activeSelf);
		Run("click mainMenu/buttons/options", "frames 1");
		Assert.True(Find("bar/help2").activeSelf);
		// A mouse move switches the device to the mouse, and the help bar fades out.
		Run("mouse 5 5", "frames 1");
		Assert.Equal("FadeOut", Anim("canvas/helpBar"));
		// The main menu hides the Back line for keyboard users; the weapon menu shows it again.
		Run("click optionsMenu/buttons/back", "press W", "click mainMenu/buttons/play", "frames 240", "press E", "frames 1");
		Assert.Equal("FadeIn", Anim("canvas/helpBar"));
		Assert.Equal(C + "E " + E + "Back", Txt("bar/help3/text"));
		Assert.True(Find("bar/help2").activeSelf);
		Assert.Equal(C + "Backspace " + E + "Back", Txt("bar/help2/text"));
		Run("press Backspace", "frames 1");

		// tutoBo shows on the left during play, while regenFruit on the right waits for the Link's
		// inventory page.
		UI.SetLeftHelp("tutoBo");
		UI.SetRightHelp("regenFruit");
		Run("frames 1");
		Assert.Equal("FadeIn", Anim("canvas/leftHelp"));
		Assert.Equal("Attack", Txt("leftHelp/row0/text"));
		Assert.Equal(C + "Left Shift " + E + "Block", Txt("leftHelp/row2/text"));
		Assert.Equal("FadeOut", Anim("canvas/rightHelp"));
		G.inventory["link"] = 1;
		Run("press Tab", "frames 1");
		// On the inventory page the left panel fades out and the right one fades in, with its row3
		// hidden.
		UI.SetLinkInventoryState();
		Run("frames 1");
		Assert.Equal("FadeOut", Anim("canvas/leftHelp"));
		Assert.Equal("FadeIn", Anim("canvas/rightHelp"));
		Assert.Equal("rmb", Spr("rightHelp/row2/image"));
		Assert.False(Find("rightHelp/row3").activeSelf);
		UI.SetLinkMapState();
		// With the mouse as device on the map page, the bar shows mmb on its first line and rmb on
		// its second.
		Run("mouse 9 9", "frames 1");
		Assert.Equal("mmb", Spr("bar/help/image"));
		Assert.Equal("rmb", Spr("bar/help2/image"));

		// Fire1 in an escapable cut-scene: the skip hint for 2 s.
		GameManager.SetPlayInGameState();
		// playing alone gives no skip hint; the cut-scene must also be escapable.
		MasterManager.cutSceneManager.playing = true;
		Run("press mouse0", "frames 1");
		Assert.Equal("FadeOut", Anim("infoPanel/info"));
		MasterManager.cutSceneManager.escapable = true;
		// After the press on an escapable scene, the hint is still up 100 frames later and gone 30
		// frames after that.
		Run("press mouse0", "frames 100");
		Assert.Equal("FadeIn", Anim("infoPanel/info"));
		Assert.Equal("Skip the sequence", Txt("info/text"));
		Run("frames 30");
		Assert.Equal("FadeOut", Anim("infoPanel/info"));
	}

	[Fact]
	public void QuestBannersAnnounceFinishedThenNewMissionsOneAtATime() {
		NewGame();
		Run("frames 60");
		H.EnableMission("theEgg");
		H.MissionComplete("theStolenMagnetite");
		// Not while paused.
		Run("press Escape", "frames 300");
		Assert.Equal("", Txt("hud/questBanner/text"));
		Run("press Escape", "frames 1");
		// The completion banner comes first although theEgg was enabled before it; theEgg's banner
		// follows about 185 frames later, and only then is advertisedNew set.
		Assert.Equal("<color=\"#6ACA61\">Mission complete</color>\nThe stolen magnetite", Txt("hud/questBanner/text"));
		Run("frames 170");
		Assert.False(H.missions[1].advertisedNew);
		Run("frames 15");
		Assert.Equal("<color=\"#9360CA\">New mission</color>\nThe egg", Txt("hud/questBanner/text"));
		Assert.True(H.missions[1].advertisedNew);
		// The unread hint: 2 s of played time after the banner, until read.
		Run("frames 110");
		Assert.Equal("FadeOut", Anim("hud/unread"));
		Run("frames 20");
		Assert.Equal("FadeIn", Anim("hud/unread"));
		Assert.Equal(C + "Tab " + E + "New mission", Txt("hud/unread/text"));
		H.missions[1].read = true;
		Run("frames 1");
		Assert.Equal("FadeOut", Anim("hud/unread"));

		// Not while the screen is faded.
		UI.SetFadeGoal(Color.black, 0.01f);
		H.EnableMission("theBoDojo");
		Run("frames 300");
		// While the fade covers the screen, even 300 frames leave the new mission unannounced; it
		// is announced once the fade clears.
		Assert.False(H.missions[2].advertisedNew);
		UI.SetFadeGoal(new Color(0, 0, 0, 0), 0.01f);
		Run("frames 70");
		Assert.True(H.missions[2].advertisedNew);

		// SetNewMission writes the mission's title straight into the banner, without the coloured
		// heading.
		UI.SetNewMission(0);
		Assert.Equal("The stolen magnetite", Txt("hud/questBanner/text"));
	}

	[Fact]
	public void EveryQuestBannerShowsWhileTheUnreadHintIsUp() {
		NewGame();
		H.MissionComplete("theStolenMagnetite");
		H.EnableMission("theEgg");
		H.EnableMission("theBoDojo");
		// After 400 frames the unread hint is up, yet the queue continues: 200 frames later the
		// third banner, theBoDojo as The staff dojo, shows.
		Run("frames 400");
		Assert.Equal("FadeIn", Anim("hud/unread"));
		Run("frames 200");
		Assert.Equal("<color=\"#9360CA\">New mission</color>\nThe staff dojo", Txt("hud/questBanner/text"));
	}

	[Fact]
	public void DialogPanelShowsAnswersWithPricesAndSendsTheChosenOne() {
		NewGame();
		H.money = 30;
		DialogPlayer dialog = MasterManager.dialogPlayer;
		// The dialog player is put directly into its answering state so the panel can be driven
		// without a dialog asset.
		dialog.playing = dialog.proposingAnswers = true;
		UI.ShowDialogPanel();
		Assert.Equal("FadeIn", Anim("dialogUI/dialogPanel"));
		// Three answers activate answer0 to answer2 only and grow the panel until its top offset
		// passes 220.
		UI.SetAnswerNb(3);
		Assert.True(Find("answerAnchor/answer2").activeSelf);
		Assert.False(Find("answerAnchor/answer3").activeSelf);
		Assert.True(Find<RectTransform>("dialogUI/dialogPanel").offsetMax.y > 220f);
		// With 30 money, the 50 price shows in red as unaffordable, 30 stays plain, and a price of
		// 0 hides the money line.
		UI.SetAnswer(0, "A cake", 50);
		UI.SetAnswer(1, "Bread", 30);
		UI.SetAnswer(2, "Bye", 0);
		Assert.Equal("A cake", Txt("answer0/label"));
		Assert.Equal("<color=\"#ff0000\">50</color>", Txt("answer0/money/labelMoney"));
		Assert.Equal("30", Txt("answer1/money/labelMoney"));
		Assert.False(Find("answer2/money").activeSelf);
		Run("frames 1");
		// Priced answers bring the money panel in.
		Assert.Equal("FadeIn", Anim("hud/money"));

		// A click on the unaffordable answer0 leaves selectedAnswer at -1; a click on answer1's
		// label, a child, selects answer 1.
		Run("click answerAnchor/answer0");
		Assert.Equal(-1, dialog.selectedAnswer);
		Run("click answerAnchor/answer1/label");
		Assert.Equal(1, dialog.selectedAnswer);
		UI.CloseDialogPanel();
		Assert.Equal("FadeOut", Anim("dialogUI/dialogPanel"));
	}

	[Fact]
	public void AvatarsFallBackToSharedPortraitsBookAndMissingAvatar() {
		Boot();
		// GetAvatar maps terry and jerry to the shared terry portrait, pirateIslandKey to codeKey,
		// oldBook2 to book and boris to missingAvatar. GetAvatarSprite gives boris as eagle, eddy
		// as terry, BOOKshelf as book and an unknown name as missingAvatar.
		Assert.Equal("terry terry codeKey book missingAvatar", string.Join(" ", new[] { "terry", "jerry", "pirateIslandKey", "oldBook2", "boris" }.Select(n => UI.GetAvatar(n).name)));
		Assert.Equal("eagle terry book missingAvatar", string.Join(" ", new[] { "boris", "eddy", "BOOKshelf", "nobody" }.Select(n => UI.GetAvatarSprite(n).name)));
	}

	[Fact]
	public void UpdateLocalizationRelocalizesRegisteredTextsAndTheControlMapper() {
		Boot();
		GameObject label = new GameObject("label");
		label.AddComponent<Text>();
		label.AddComponent<TextLocalization>().key = "helpJump";
		// One frame first, so the new TextLocalization is registered when UpdateLocalization runs.
		Run("frames 1");
		// Language 0 is French and 1 is English, as the control mapper's language name confirms.
		PlayerPrefs.SetInt("Language", 0);
		UI.UpdateLocalization();
		Assert.Equal("Sauter", label.GetComponent<Text>().text);
		Assert.Equal("Nouvelle partie", Txt("mainMenu/buttons/play/text"));
		Assert.Equal("French", UI.controlMapper.language.language);
		PlayerPrefs.SetInt("Language", 1);
		UI.UpdateLocalization();
		Assert.Equal("English", UI.controlMapper.language.language);
	}

	[Fact]
	public void LastDeviceSetsTheFlagsTheCursorAndADefaultSelection() {
		Boot();
		Run("mouse 10 10", "click mainMenu/buttons/options", "frames 1");
		Assert.True(UI.useMouse && !UI.useKeyboard && !UI.useJoystick);
		Assert.Equal(CursorLockMode.None, Cursor.lockState);
		Assert.Null(Sel);
		Run("press W", "frames 1");
		Assert.True(UI.useKeyboard && !UI.useMouse);
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		// Switching to the keyboard locks the cursor and picks a default button inside the shown
		// options menu.
		Assert.True(Sel.transform.IsChildOf(Find("canvas/optionsMenu").transform));
		Run("axis Left Stick X 0.5", "frames 1", "axis Left Stick X 0");
		Assert.True(UI.useJoystick && !UI.useKeyboard);
		// Back: the hidden menu's buttons are no longer interactable, so the pick moves to the shown one.
		Run("press Backspace", "frames 2");
		Assert.True(Sel.transform.IsChildOf(Find("canvas/mainMenu").transform));

		Run("mouse 3 3", "click mainMenu/buttons/play", "frames 240");
		// In play the cursor stays locked even after a mouse move.
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		Run("press E", "mouse 3 3", "frames 1");
		// In the weapon menu a mouse move frees the cursor and clears the selection; the stick
		// then locks it and selects again, and closing the menu clears the selection.
		Assert.Equal(CursorLockMode.None, Cursor.lockState);
		Assert.Null(Sel);
		Run("axis Left Stick X 0.5", "frames 1");
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		Assert.NotNull(Sel);
		Run("press Backspace", "frames 1");
		Assert.Null(Sel);
	}
}
