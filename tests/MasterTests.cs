/*
 * Checks MasterManager's per-frame work by driving keys and mouse through Run: the info line and
 * debug overlay, mixer levels, played time, function-key and keypad cheats, time scale and
 * freezes, pause queries, and IaEvents hit zones. Most cheat tests turn on Debug.isDebugBuild to
 * reach development-only keys, and one runs the same keys without it and compares a JSON snapshot
 * of the save. Static MasterManager values changed by a test are put back in Dispose so later
 * tests start from time scale 1, no freeze and hitboxes hidden.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MasterManager;
using Object = UnityEngine.Object;

// MasterManager's frame work, keys, cheats, time and pauses, and IaEvents.
public class MasterTests : GameTest, IDisposable {
	/// <summary>
	/// Private static, reached by reflection so Dispose can set it back to 1.
	/// </summary>
	static readonly FieldInfo masterTimeScale = typeof(MasterManager).GetField("masterTimeScale", BindingFlags.NonPublic | BindingFlags.Static);

	// MasterManager's statics outlive the scene reset.
	void IDisposable.Dispose() {
		masterTimeScale.SetValue(null, 1f);
		timeFreeze = 0;
		SetTimeScale(1);
		showHitbox = false;
		// The inherited cleanup runs after the statics are reset.
		Dispose();
	}

	static SavedGame Game { get { return SavedGame.Get(); } }

	static float Mixer(string name) {
		Get().masterMixer.GetFloat(name, out float v);
		return v;
	}

	// The commands' console output (Debug.Log).
	static string Logged(params string[] commands) {
		// Only output written while these commands run is returned; the previous writer is put
		// back afterwards.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Run(commands);
		Console.SetOut(console);
		return log.ToString();
	}

	// What a level would hold: a black water pool and a loading zone to the desert.
	static BlackWater Level() {
		// Only the pool is returned; the loading zone stays in the scene for cheats that act on
		// loading zones.
		GameObject zone = new GameObject("zone") { tag = "LoadingZone" };
		zone.AddComponent<LoadingZone>().levelName = "desert";
		return new GameObject("pool").AddComponent<BlackWater>();
	}

	static float[] Volumes() {
		return new[] { PlayerPrefs.GetFloat("MasterMusicVolume"), PlayerPrefs.GetFloat("MasterSoundVolume") };
	}

	static int[] PngSize(string file) {
		byte[] b = File.ReadAllBytes(file);
		// The low 16 bits of the big-endian IHDR width and height, which start at offsets 16 and
		// 20; 1920 is bytes 0x07 and 0x80, so 7 << 8 | 128.
		return new[] { b[18] << 8 | b[19], b[22] << 8 | b[23] };
	}

	[Fact]
	public void InfoLineEachFrameOverlayOnHAndCursorWhileUnlocked() {
		Boot();
		Run("mouse 100 200", "frames 1");
		// Frame time and fps twice: frames of 1/60 s give 0.017 and 60.0.
		string info = "0.017 (60.0 fps) - 0.017 (60.0 fps)";
		Text always = Find<Text>("canvas/alwaysInfo");
		Assert.Equal(info + "\nGame under development", always.text);
		// With the mouse at y 200 on a 1080-pixel screen, the 50x50 cursor is drawn at GUI y 880,
		// since GUI y counts from the top.
		Assert.Equal(new[] { "Texture [100,880,50,50] cursor" }, GUI.drawn);
		Run("click mainMenu/buttons/options", "dropdown languageDropdown 1", "frames 1");
		Assert.EndsWith("\nJeu en cours de développement", always.text);
		// H needs a development build: the first press does nothing.
		Run("press H");
		Debug.isDebugBuild = true;
		Run("press H");
		// The newline appears escaped as \n in the drawn record.
		Assert.Contains("Label [0,0,1900.8,1060.8] " + info + "\\nJeu en cours de développement LowerRight", GUI.drawn);
		// In play the cursor is locked.
		Run("click optionsMenu/buttons/back", "frames 1", "click mainMenu/buttons/play", "frames 200");
		Assert.Contains(GUI.drawn, d => d.Contains(info));
		Assert.DoesNotContain(GUI.drawn, d => d.Contains("cursor"));
	}

	[Fact]
	public void MixerTakesVolumesFromPrefsAndMasterFromTheFade() {
		Boot();
		Run("click mainMenu/buttons/options", "slider musicSlider 0.25", "slider soundSlider 0.75", "frames 1");
		Assert.Equal(new[] { 0.25f, 0.75f, 0f }, new[] { Mixer("Music"), Mixer("Sound"), Mixer("Master") });
		Run("click optionsMenu/buttons/back", "frames 1", "click mainMenu/buttons/play", "frames 60");
		float a = UIManager.Get().GetFadeAlpha();
		Run("frames 1");
		Assert.InRange(a, 0.1f, 0.9f);
		// The master level follows -80 times the squared alpha read one frame earlier, e.g. alpha
		// 0.5 gives -20.
		Assert.Equal(-80 * a * a, Mixer("Master"), 4);
	}

	[Fact]
	public void PlayedTimeGrowsInTheGameStateOnly() {
		Boot();
		Run("frames 60");
		Assert.Equal(0f, Game.playedTime);
		Run("click mainMenu/buttons/play", "frames 200");
		float t = Game.playedTime;
		Run("frames 60");
		// 60 frames of 1/60 s add one second.
		Assert.Equal(t + 1, Game.playedTime, 3);
		// The in-game menu: Menu state.
		Run("press Escape");
		t = Game.playedTime;
		Run("frames 60");
		Assert.Equal(t, Game.playedTime);
		Run("press Escape", "frames 1");
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		// A time scale of 0 stops the count even in the Game state.
		SetTimeScale(0);
		t = Game.playedTime;
		Run("frames 60");
		Assert.Equal(t, Game.playedTime);
	}

	[Fact]
	public void FunctionKeysScreenshotsWorstFrameKeysAndMutes() {
		string cwd = Directory.GetCurrentDirectory();
		// The working directory is a folder under data, so F1's capture one level up lands
		// directly in data.
		string dir = Directory.CreateDirectory(Path.Combine(data, "cwd")).FullName;
		Directory.SetCurrentDirectory(dir);
		try {
			NewGame();
			DateTime before = DateTime.Now.AddSeconds(-1);
			// F1 goes one folder up; F2 and F3 need a development build.
			Run("press F1", "press F2", "press F3");
			string shot = Assert.Single(Directory.GetFiles(data, "*.png", SearchOption.AllDirectories));
			Assert.Equal(data, Path.GetDirectoryName(shot));
			Assert.Equal(new[] { 1920, 1080 }, PngSize(shot));
			// The name holds whole seconds, so the window starts one second early.
			Assert.InRange(DateTime.ParseExact(Path.GetFileName(shot), "yyyyMMdd_HHmmss'.png'", null), before, DateTime.Now);
			Debug.isDebugBuild = true;
			// At time scale 0.5 with a development build, F2 and F3 are expected to write 2x and
			// 6x captures of the 1920x1080 screen, e.g. 1920 * 6 = 11520.
			SetTimeScale(0.5f);
			Run("press F2", "press F3");
			string[] big = Directory.GetFiles(dir, "*.png", SearchOption.AllDirectories);
			Assert.Equal(new[] { 3840, 2160 }, PngSize(big.Single(f => f.Contains("E:/tmp/screenshots/"))));
			// File.WriteAllBytes: on Linux the backslashes stay in the name.
			Assert.Equal(new[] { 11520, 6480 }, PngSize(big.Single(f => f.Contains("E:\\tmp\\screenshots\\"))));
			// Back at 1 after the captures, not at the 0.5 set before them.
			Assert.Equal(1f, GetTimeScale());
		} finally {
			Directory.SetCurrentDirectory(cwd);
		}
		// The worst frame shows reset in the overlay of the frame of F7.
		Run("press H", "press F7");
		// With the worst frame reset to 0, the second reading prints 0.000 and 1/0, which is
		// Infinity.
		Assert.Contains(GUI.drawn, d => d.Contains("0.017 (60.0 fps) - 0.000 (Infinity fps)"));
		Game.inventory["leverArm"] = 2;
		Game.inventory["robotKey"] = Game.inventory["robotKey2"] = Game.inventory["guardKey"] = 1;
		Run("press F8");
		// F8 is expected to remove leverArm and both robot keys, leaving guardKey as the only key.
		Assert.Equal(new[] { "guardKey" }, Game.inventory.Keys);
		Run("press F9");
		// F9 mutes music to -80 and leaves sound at 1; a second F9 sets music to 0, not its
		// earlier value, and F10 mutes sound.
		Assert.Equal(new[] { -80f, 1f }, Volumes());
		Run("press F9", "press F10", "frames 1");
		Assert.Equal(new[] { 0f, -80f }, Volumes());
		Assert.Equal(-80f, Mixer("Sound"));
	}

	[Fact]
	public void KeypadAndDataCheatsInADevelopmentBuild() {
		NewGame();
		Debug.isDebugBuild = true;
		Hero hero = Game.hero;
		// Each key's notification; 0 and 9 again double the climb force and the grapple range.
		string[] notifs = { "Magnetic Gauntlet enabled with climb Force 100", "Bo enabled", "RegenFruit enabled", "Stones enabled",
			"Fins/swim enabled", "Flute enabled", "Arrow enabled", "MagneticArrow enabled", "Bomb enabled", "Graple Range 15",
			"Apple enabled", "Turtle enabled", "magneticHarmonicCore enabled", "Link enabled", "Magnetic Gauntlet enabled with climb Force 200", "Graple Range 30" };
		// Sixteen presses matching notifs by index; the second 0 and 9 double the values from
		// their first press.
		string[] keys = "0 1 2 3 4 5 6 7 8 9 Plus Enter Multiply Period 0 9".Split(' ');
		for (int i = 0; i < keys.Length; i++) {
			Run("press Keypad" + keys[i]);
			Assert.Contains(GUI.drawn, d => d.EndsWith("] " + notifs[i]));
		}
		string items = "MagneticGauntlet Bo RegenFruit Stones Fins Flute Arrow MagneticArrow Bomb Grapple Apple ConchShell";
		Assert.All(items.Split(' '), i => Assert.True(hero.items[(int)Enum.Parse<ItemName>(i)].enabled));
		// Ammo per item index, in ItemName order.
		Assert.Equal(new[] { 10, 10, 30, 100, 10 }, new[] { 2, 5, 6, 8, 10 }.Select(i => hero.items[i].ammo));
		Assert.Equal(new[] { "Said", "Said" }, new[] { Game.dialogs["tuto054"], Game.dialogs["magneticHarmonicCore"] });
		Assert.True(Game.inventory["link"] == 1 && Game.story.ContainsKey("linkFound"));

		Run("press F4", "press F5", "press C");
		Assert.Equal(1000, hero.money);
		Assert.Equal(new[] { 800f, 800f }, new[] { hero.climbForce, hero.climbForceMax });
		Assert.All(hero.missions.Take(3), m => Assert.True(m.enabled));
		Assert.True(hero.missions[0].done);
		Assert.Equal(new[] { "Found", "Said" }, new[] { Game.story["aqualumsMap"], Game.dialogs["woofy"] });
		Run("press F6", "press F6");
		Assert.Contains(GUI.drawn, d => d.EndsWith("] God mode on"));
		Assert.Equal(new[] { 30, 300, 110, 90, 30 }, new[] { 2, 8, 5, 6, 10 }.Select(i => hero.items[i].ammo));
		Assert.Equal(120f, hero.items[4].range);
		Assert.Equal(ItemName.Bo, Game.controls.primary);
		Assert.Equal(new[] { 4, 5, 4, 2, 2, 2 }, new[] { Game.animals["turtle"], Game.paintings["painting10"], Game.flowers["tulip"],
			Game.inventory["flippyStatue"], Game.inventory["desertIdol"], Game.inventory["guardKey"] });
		Assert.Equal(new[] { "Found", "Found" }, new[] { Game.story["windGuardianTowerMap"], Game.story["robotKey2Found"] });
		Run("press M");
		Assert.Equal(400, hero.items[8].ammo);
	}

	[Fact]
	public void WorldCheatsAndTogglesInADevelopmentBuild() {
		NewGame();
		Debug.isDebugBuild = true;
		BlackWater pool = Level();
		// The asserts below follow the key order, one effect per key.
		string log = Logged("press I", "press H", "press F", "press O", "press B", "press N", "press Home", "press P");
		Assert.True(playerControl.invisible);
		Assert.False(Get().hideGameHUD);
		Assert.True(showHitbox);
		Assert.Equal(1.1f, Time.timeScale, 4);
		Assert.True(pool.cured);
		Assert.True(File.Exists(Path.Combine(data, "slot1.sav")));
		Assert.Equal("Visited", Game.story["desertVisited"]);
		Assert.Contains("Debug.Break", log);

		// Without a BlackWater in the level B throws: logged, and the frame goes on.
		Object.Destroy(pool.gameObject);
		Run("frames 1");
		log = Logged("press B");
		Assert.Contains("NullReferenceException", log);
		Assert.Contains(GUI.drawn, d => d.Contains("fps"));

		// End: a new game in the hub; no key works while it loads.
		Game.hero.money = 7;
		// F4 is pressed during the load, and money 0 afterwards shows it had no effect.
		Run("press End", "press F4", "frames 300");
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Equal("hub", Game.level);
		Assert.Equal(0, Game.hero.money);
		Assert.True(File.Exists(Path.Combine(data, "slot2.sav")));
		// Each O press adds 0.1 (1 becomes 1.1 above); 25 presses would reach 3.5, and the scale
		// stops at 3.
		Run(Enumerable.Repeat("press O", 25).ToArray());
		Assert.Equal(3f, Time.timeScale, 4);
		// 35 presses take it below zero, and it stops at 0.1.
		Run(Enumerable.Repeat("press L", 35).ToArray());
		Assert.Equal(0.1f, Time.timeScale, 4);
	}

	[Fact]
	public void CheatsStayOffWithoutADevelopmentBuild() {
		NewGame();
		BlackWater pool = Level();
		// Fields are included so the save's state is compared in full; playedTime is zeroed on
		// both sides because frames pass while the keys are pressed.
		JsonSerializerOptions json = new() { IncludeFields = true, IgnoreReadOnlyProperties = true };
		Game.playedTime = 0;
		Game.inventory["leverArm"] = 2;
		string before = JsonSerializer.Serialize(Game, json);
		string keys = "F4 F5 F6 F8 I H F M O B N C Home End P KeypadPlus KeypadEnter KeypadMultiply KeypadPeriod";
		string log = Logged(keys.Split(' ').Concat(Enumerable.Range(0, 10).Select(i => "Keypad" + i)).Select(k => "press " + k).ToArray());
		Game.playedTime = 0;
		Assert.Equal(before, JsonSerializer.Serialize(Game, json));
		Assert.False(playerControl.invisible);
		Assert.True(Get().hideGameHUD);
		Assert.False(showHitbox);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(pool.cured);
		Assert.False(File.Exists(Path.Combine(data, "slot1.sav")));
		Assert.DoesNotContain("Debug.Break", log);
		// No Label drawn means neither the overlay nor any cheat notification appeared.
		Assert.DoesNotContain(GUI.drawn, d => d.StartsWith("Label"));
		Run("press L");
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TimeScaleFreezeAndTheCameraWhileTimeIsStopped() {
		Boot();
		SetTimeScale(0.5f);
		// fixedDeltaTime scales with the time scale: 0.01 at 0.5.
		Assert.Equal(new[] { 0.5f, 0.5f, 0.01f }, new[] { GetTimeScale(), Time.timeScale, Time.fixedDeltaTime });
		// A freeze of 0.1 s holds the engine at 0 for six frames of 1/60 s.
		SetTimeFreeze(0.1f);
		Run("frames 5");
		Assert.Equal(0f, Time.timeScale);
		// Eight frames in all pass the 0.1 s freeze, and both values are back.
		Run("frames 3");
		Assert.Equal(new[] { 0.5f, 0.01f }, new[] { Time.timeScale, Time.fixedDeltaTime });

		// In the menu the camera stands still, unless time is stopped.
		Transform cam = Camera.main.transform, me = player.transform;
		Vector3 at = cam.position;
		me.position += new Vector3(10, 0, 0);
		Run("frames 1");
		Assert.Equal(at, cam.position);
		SetTimeScale(0);
		Run("frames 1");
		// With time stopped, the camera is expected 6 units from a point 1.5 above the player.
		Assert.Equal(6f, Vector3.Distance(cam.position, me.position + Vector3.up * 1.5f), 4);
	}

	// The state, then 1 or 0 for: dangers active, in-game pause, master pause, boss pause.
	static string Pauses() {
		return GameManager.GetGameState() + "/" + GameManager.GetInGameState() + " " + string.Concat(new[] { CanDangersBeActive(),
			playerInGamePause(), playerMasterPause(), playerBossPause() }.Select(b => b ? 1 : 0));
	}

	[Fact]
	public void PauseQueriesInEachState() {
		Boot();
		// Digits in order: dangers active, in-game pause, master pause, boss pause.
		Assert.Equal("Menu/Normal 0011", Pauses());
		Run("click mainMenu/buttons/play", "frames 1");
		Assert.Equal("Loading/Normal 0011", Pauses());
		Run("frames 200");
		Assert.Equal("Game/Normal 1000", Pauses());
		dialogPlayer.playing = true;
		Assert.Equal("Game/Normal 1110", Pauses());
		dialogPlayer.playing = false;
		cutSceneManager.usingCutsceneCamera = true;
		Assert.Equal("Game/Normal 1110", Pauses());
		cutSceneManager.playing = true;
		// A playing cutscene turns dangers off; the cutscene camera alone does not.
		Assert.Equal("Game/Normal 0110", Pauses());
		cutSceneManager.playing = cutSceneManager.usingCutsceneCamera = false;
		Run("press E", "frames 1");
		Assert.Equal("Game/WeaponMenu 0011", Pauses());
		Game.inventory["link"] = 1;
		// With the flute as secondary, the right click after leaving the Link menu opens the flute
		// menu.
		Game.controls.secondary = ItemName.Flute;
		Run("press Backspace", "frames 1", "press Tab", "frames 1");
		Assert.Equal("Game/LinkMenu 0011", Pauses());
		Run("press Backspace", "frames 1", "press mouse1", "frames 1");
		Assert.Equal("Game/FluteMenu 0011", Pauses());
	}

	[Fact]
	public void AnimationEventsCreateHitZonesAtTheEnemy() {
		NewGame();
		Transform cam = Camera.main.transform, me = player.transform;
		GameObject enemy = new GameObject("enemy");
		enemy.AddComponent<IaEvents>();
		enemy.transform.position = me.position + new Vector3(1, 0, 0);
		enemy.transform.rotation = Quaternion.Euler(0, 90, 0);
		GameObject prefab = (GameObject)Resources.Load("Prefabs/Utils/hitZone");
		// Where the camera would sit: 6 units back along its forward from a point 1.5 above the
		// player; the y of the difference is the vertical shake.
		Func<float> shake = () => (cam.position - (me.position + Vector3.up * 1.5f - cam.rotation * Vector3.forward * 6)).y;

		enemy.SendMessage("CreatePreHitZone", prefab);
		Run("frames 2");
		Transform zone = enemy.transform.GetChild(0);
		Assert.Equal(enemy.transform.position, zone.position);
		Assert.Equal(0f, Vector3.Distance(enemy.transform.forward, zone.forward), 4);
		Assert.Null(Object.FindObjectOfType<SoundEcho>());
		// A pre-hit zone spawns no echo and gives no shake.
		Assert.Equal(0f, shake(), 4);

		enemy.SendMessage("CreateHitZone", prefab);
		Assert.Equal(enemy.transform.position, enemy.transform.GetChild(1).position);
		SoundEcho echo = Object.FindObjectOfType<SoundEcho>();
		Assert.Equal(enemy.transform.position + new Vector3(0, 0, 3), echo.transform.position);
		Assert.Equal(5f, echo.radius);
		Assert.True(echo.unscaledTime);
		Run("frames 2");
		// Two frames after the hit zone, the camera is expected slightly off its resting height.
		Assert.InRange(shake(), 0.001f, 0.1f);
	}
}
