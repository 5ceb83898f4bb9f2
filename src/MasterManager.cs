/*
 * Acts as the hub that lasts across scenes. On Awake, the first object tagged MasterManager sets
 * up Rewired input and the global localization table, and parents a set of manager singletons
 * under itself. It then seeds audio and language preferences and asks StoryManager to load either
 * the menu level, finishing with SetMainMenu, or the current scene. Static fields cache the
 * player, camera, dialog and cutscene components, and static predicates combine them with
 * GameManager states to tell when play is paused or dangers may act. Each Update reports timing,
 * feeds the mixer, counts played time, handles function and cheat keys unless a level is loading,
 * then reapplies the combined time scale.
 */
using System;
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

public class MasterManager : MonoBehaviour {

	/// <summary>
	/// Overwritten with 1 in Awake, so the inspector value only lasts until then.
	/// </summary>
	public float masterVolume = 0.1f;

	public GUISkin skin;
	public Texture2D cursor;

	public bool showMainMenu;

	[HideInInspector]
	public bool usingGamepad;

	[HideInInspector]
	public bool showMap;

	[HideInInspector]
	public static Player input;

	public AudioMixer masterMixer;

	[HideInInspector]
	public float currentMusicVolume;

	[HideInInspector]
	public bool hideGameHUD;

	/// <summary>
	/// Cache for Get(), filled on its first call.
	/// </summary>
	private static MasterManager masterManager;

	public Material blackWaterMaterial;

	/// <summary>
	/// OnGUI multiplies this by 25 and by the screen height to size the overlay font: at 1080
	/// pixels high that is 27.42, cast down to 27.
	/// </summary>
	public static float fontFactor = 0.001015625f;
	public static bool demoRelease = true;
	public static string firstLevel = "thiefGuild";
	public static string menuLevel = "zephyrIsland";

	public bool showDevNotif = true;
	public bool backgroundZoneLoad = true;
	/// <summary>
	/// A third way, besides a debug build or the editor, to unlock the cheat keys in Update; P, F2
	/// and F3 ignore it and need a debug build.
	/// </summary>
	public static bool allowCheats = false;

	/// <summary>
	/// Real-time frame timings measured in Update and shown by Update and OnGUI; highestDeltaTime
	/// keeps the worst frame until F7 resets it to zero.
	/// </summary>
	private float lastDeltaTime = 0;
	private float lastUpdateTime = 0;
	private float highestDeltaTime = 0;

	public Localization globalLocalization;

	public static GameObject player;
	public static MainCharacterControl playerControl;
	public static CharacterController playerCharacterController;
	public static GameObject mainCamera;
	public static MouseCameraControl mainCameraControl;
	public static DialogPlayer dialogPlayer;
	public static CutSceneManager cutSceneManager;

	/// <summary>
	/// Toggled with F when cheats are allowed.
	/// </summary>
	public static bool showHitbox = false;

	/// <summary>
	/// Two factors multiplied into the engine time scale. timeScale is set by game code through
	/// SetTimeScale. masterTimeScale is changed only by the O and L debug keys and is clamped to
	/// 0.1–3.0, so it is never zero.
	/// </summary>
	private static float masterTimeScale = 1.0f;
	private static float timeScale = 1.0f;
	/// <summary>
	/// Remaining freeze time. While it is positive, SetEngineTimeScale holds Time.timeScale at 0
	/// and subtracts unscaled frame time times masterTimeScale: 0.1 at 60 fps with a master of 1.0
	/// lasts about six frames.
	/// </summary>
	public static float timeFreeze;

	/// <summary>
	/// Applies the new factor at once rather than waiting for the end of Update, which reapplies
	/// the same product every frame.
	/// </summary>
	public static void SetTimeScale(float t) {
		timeScale = t;
		SetEngineTimeScale (timeScale * masterTimeScale);
	}

	public static float GetTimeScale() {
		return timeScale;
	}

	/// <summary>
	/// Only stores the value; the freeze takes hold on the next SetEngineTimeScale call, at the
	/// latest at the end of the next Update that is not skipped by loading.
	/// </summary>
	public static void SetTimeFreeze(float f) {
		timeFreeze = f;
	}

	/// <summary>
	/// fixedDeltaTime follows the scale so physics keeps 50 steps per real second: at 0.5 a step is
	/// 0.01 game seconds, and 0.5 / 0.01 = 50. The freeze branch leaves fixedDeltaTime as it was.
	/// </summary>
	private static void SetEngineTimeScale(float f) {
		if (timeFreeze <= 0) {
			Time.timeScale = f;
			Time.fixedDeltaTime = 0.02F * Time.timeScale;
		} else {
			Time.timeScale = 0;
			timeFreeze -= Time.unscaledDeltaTime * masterTimeScale;
		}
	}

	AsyncOperation async;

	private IEnumerator DelayedMainMenu() {
		yield return new WaitForSeconds(0.05f);
	}

	/// <summary>
	/// True only in the Game state with a Normal in-game state and no cutscene playing; needs
	/// cutSceneManager, which Awake assigns.
	/// </summary>
	public static bool CanDangersBeActive() {
		return GameManager.GetGameState() == GameManager.GameState.Game && 
			GameManager.GetInGameState() == GameManager.InGameState.Normal && 
			!cutSceneManager.IsPlaying();
	}

	/// <summary>
	/// Every instance that wakes while more than one object carries the MasterManager tag destroys
	/// itself, because the count includes itself; only a lone instance runs the setup. The Rewired
	/// manager prefab is created before ReInput.players is queried.
	/// </summary>
	void Awake() {
		Debug.Log ("MasterManager Starts");
		Application.targetFrameRate = 60;

		if (GameObject.FindGameObjectsWithTag ("MasterManager").Length > 1) {
			DestroyImmediate(this.gameObject);
		} else {
			GameObject go = Utils.Instantiate ("Prefabs/Utils/Managers/Rewired Input Manager");
			go.transform.parent = this.transform;
			input = Rewired.ReInput.players.GetPlayer(0);
			// Loads the global text table from a Resources TextAsset; the timing lines and the
			// godMode notification read their localized strings from it.
			globalLocalization = new Localization();
			globalLocalization.LoadFromString (((TextAsset)Resources.Load ("Texts/globalLocalization")).text);

			// Each Get() returns or creates a manager singleton, and parenting keeps them grouped
			// under this object. UIManager is also switched active in case its object starts
			// inactive.
			DayManager.Get ().transform.parent = this.transform;
			ControlManager.Get ().transform.parent = this.transform;
			SaveLoadManager.Get ().transform.parent = this.transform;
			StoryManager.Get ().transform.parent = this.transform;
			GameManager.Get ().transform.parent = this.transform;
			LevelManager.Get ().transform.parent = this.transform;
			NotificationManager.Get ().transform.parent = this.transform;
			PathFindingManager.Get ().transform.parent = this.transform;
			MusicManager.Get ().transform.parent = this.transform;
			UIManager.Get ().transform.parent = this.transform;
			UIManager.Get ().gameObject.SetActive(true);

			// Both components sit on this same object, and the static pause and danger predicates
			// call into them.
			dialogPlayer = GetComponent<DialogPlayer>();
			dialogPlayer.Init();
			cutSceneManager = GetComponent<CutSceneManager>();

			lastUpdateTime = Time.realtimeSinceStartup;

			// Defaults are written only on first run; stored values, including the -80 and 0
			// written by F9 and F10, are kept.
			if (!PlayerPrefs.HasKey ("MasterMusicVolume")) {
				PlayerPrefs.SetFloat ("MasterMusicVolume", 1);
			}
			if (!PlayerPrefs.HasKey ("MasterSoundVolume")) {
				PlayerPrefs.SetFloat ("MasterSoundVolume", 1);
			}

			if (!PlayerPrefs.HasKey ("Language")) {
				PlayerPrefs.SetInt ("Language", 1);
			}

			PlayerPrefs.Save ();

			masterVolume = 1.0f;
			
			Application.backgroundLoadingPriority = ThreadPriority.Low;
			
			// Makes sure a main camera exists before the level load and UpdatePlayerLinks.
			if (!Camera.main) {
				Instantiate (Resources.Load ("Prefabs/Utils/mainCamera"));
			}

			// The menu path loads menuLevel and passes SetMainMenu as the callback. Otherwise
			// player data is reset and the scene already open is loaded again through
			// StoryManager. Both paths use a black fade of 0.01.
			if (showMainMenu) {
				StoryManager.Get ().LoadLevel (menuLevel, SetMainMenu, false, false, Color.black, 0.01f);
			} else {
				StoryManager.Get ().InitPlayerData ();
				StoryManager.Get ().LoadLevel (Application.loadedLevelName, null, true, true, Color.black, 0.01f);
			}
			// The OnGUI overlay starts hidden; H toggles it in cheat mode.
			hideGameHUD = true;

			UpdatePlayerLinks ();
		}
	}

	/// <summary>
	/// Switches to the menu state, opens the main menu UI and resets player data, then places the
	/// player and camera at the title frames. It relies on playerControl and mainCamera having been
	/// found by UpdatePlayerLinks.
	/// </summary>
	public void SetMainMenu() {
		GameManager.SetMenuGameState ();
		UIManager.Get ().MainMenu ();
		StoryManager.Get().InitPlayerData();

		playerControl.SetPosition ("frame_playerTitle");

		Utils.MoveAtCameraFrame (mainCamera, "camera_title");
	}

	
	/// <summary>
	/// Looks for the cached instance first, then for an object tagged MasterManager, and otherwise
	/// creates one from the prefab, whose Awake runs during Instantiate.
	/// </summary>
	public static MasterManager Get (){
		if (MasterManager.masterManager == null){
			GameObject go = GameObject.FindGameObjectWithTag("MasterManager");
			if (go == null){
				go = (GameObject)Instantiate(Resources.Load ("Prefabs/Utils/Managers/masterManager"));
			}
			masterManager = go.GetComponent<MasterManager>() ;
		}
		return masterManager;
	}

	/// <summary>
	/// True while a dialog or cutscene plays, or while the cutscene camera is still in use.
	/// </summary>
	public static bool playerInGamePause() {
		return dialogPlayer.IsPlaying () || cutSceneManager.IsPlaying () || cutSceneManager.IsUsingCutsceneCamera ();
	}

	/// <summary>
	/// The broadest pause check: any state other than Game with a Normal in-game state, plus every
	/// case of playerInGamePause.
	/// </summary>
	public static bool playerMasterPause() {
		return GameManager.GetGameState () != GameManager.GameState.Game || 
			GameManager.GetInGameState () != GameManager.InGameState.Normal || 
			MasterManager.playerInGamePause();
	}

	/// <summary>
	/// Narrower than playerMasterPause: only leaving the Game state or opening the flute, link or
	/// weapon menu counts; dialogs and cutscenes do not.
	/// </summary>
	public static bool playerBossPause() {
		return GameManager.GetGameState () != GameManager.GameState.Game || 
			GameManager.GetInGameState () == GameManager.InGameState.FluteMenu ||
			GameManager.GetInGameState () == GameManager.InGameState.LinkMenu ||
			GameManager.GetInGameState () == GameManager.InGameState.WeaponMenu;
	}


	/// <summary>
	/// Searches only when a cached reference is null. Destroyed Unity objects compare equal to
	/// null, so references left from an unloaded scene are searched again on the next call. With no
	/// Player-tagged object found, playerControl and playerCharacterController keep their previous
	/// values.
	/// </summary>
	public void UpdatePlayerLinks() {
		if (player == null) {
			player = GameObject.FindGameObjectWithTag ("Player");
			if (player != null) {
				playerControl = player.GetComponent<MainCharacterControl> ();
			}
			if (player != null) {
				playerCharacterController = player.GetComponent<CharacterController> ();
			}
		}
		if (mainCamera == null) {
			mainCamera = GameObject.FindGameObjectWithTag ("MainCamera");
			if (mainCamera != null) {
				mainCameraControl = mainCamera.GetComponent<MouseCameraControl> ();
			}
		}
	}

	/// <summary>
	/// Squares the 0–1 input before scaling, so the curve stays gentle near 0: 0 gives 0, 0.5 gives
	/// -20 and 1 gives -80.
	/// </summary>
	private float MapFrom01ToAttenuation(float slider01) {
		return slider01 * slider01 * -80.0f;
	}

	/// <summary>
	/// Frame time comes from realtimeSinceStartup, so it ignores the time scale. A 0.016 second
	/// frame is shown as "0.016 (62.5 fps)".
	/// </summary>
	void Update () {

		// Compute FPS
		lastDeltaTime = (Time.realtimeSinceStartup - lastUpdateTime);
		lastUpdateTime = Time.realtimeSinceStartup;
		if (lastDeltaTime > highestDeltaTime) {
			highestDeltaTime = lastDeltaTime;
		}

		string informations = string.Empty;
		informations = informations + lastDeltaTime.ToString ("f3") + " (" + (1.0f/lastDeltaTime).ToString("f1") + " fps) - ";
		informations = informations + highestDeltaTime.ToString ("f3") + " (" + (1.0f/highestDeltaTime).ToString("f1") + " fps)";

		// Sent every frame, regardless of showDevNotif and hideGameHUD.
		UIManager.Get ().SetAlwaysInfo (informations + "\n" + globalLocalization.GetLine ("gameUnderDev"));

		// P pauses the editor, in debug builds only.
		if (Input.GetKeyDown(KeyCode.P) && Debug.isDebugBuild) {
			Debug.Break();
		}

		// Audio volumes
		masterMixer.SetFloat ("Sound", PlayerPrefs.GetFloat ("MasterSoundVolume"));
		// Preference values go to the mixer unchanged, and F9 and F10 flip them between 0 and -80.
		// Those keys are read later in this method, so a toggle reaches the mixer on the following
		// frame. The master level follows the UI fade alpha, so a full fade gives -80.
		masterMixer.SetFloat ("Music", PlayerPrefs.GetFloat ("MasterMusicVolume"));
		masterMixer.SetFloat ("Master", MapFrom01ToAttenuation (UIManager.Get().GetFadeAlpha()));

		// Update played time
		if (GameManager.GetGameState () == GameManager.GameState.Game) {
			// Uses the scaled deltaTime, so played time slows with the time scale and stops while
			// time is frozen.
			SavedGame.Get().playedTime += Time.deltaTime;
		}

		// Don't do any inputs while loading a level
		if (GameManager.GetGameState() == GameManager.GameState.Loading) {
			// Returning here also skips the SetEngineTimeScale call at the end, so during loading
			// the time scale is not reapplied and timeFreeze does not count down.
			return;
		}

		// All key inputs
		if (Input.GetKeyDown(KeyCode.F1)) {
			// The file name is the local time as the year, then two-digit month, day, hour, minute
			// and second. Builds save through a relative path one folder up, and the editor saves
			// to a fixed folder.
			DateTime time = DateTime.Now;
			string fileName = time.Year + time.Month.ToString("D2") + time.Day.ToString("D2") + "_"+ time.Hour.ToString("D2")+time.Minute.ToString("D2")+time.Second.ToString("D2") + ".png";
			if (!Application.isEditor) {
				Application.CaptureScreenshot ("..\\"+fileName);
			} else {
				Application.CaptureScreenshot ("E:\\tmp\\screenshots\\"+fileName);
			}
		}

		if (Input.GetKeyDown(KeyCode.F2)  && Debug.isDebugBuild) {
			DateTime time = DateTime.Now;
			string fileName = time.Year + time.Month.ToString("D2") + time.Day.ToString("D2") + "_"+ time.Hour.ToString("D2")+time.Minute.ToString("D2")+time.Second.ToString("D2") + ".png";
			// Same name format, captured at twice the screen resolution; debug builds only.
			Application.CaptureScreenshot ("E:\\tmp\\screenshots\\"+fileName, 2);
		}
		
		if (Input.GetKeyDown(KeyCode.F3) && Debug.isDebugBuild) {
			// Time is stopped while the large capture renders, then set back to 1 rather than to
			// its earlier value.
			SetTimeScale(0);

			DateTime time = DateTime.Now;
			string fileName = "E:\\tmp\\screenshots\\" + time.Year + time.Month.ToString("D2") + time.Day.ToString("D2") + "_"+ time.Hour.ToString("D2")+time.Minute.ToString("D2")+time.Second.ToString("D2") + ".png";
			// Six times each screen dimension: 1920 by 1080 becomes 11520 by 6480.
			int resWidthN = 6;
			int resHeightN = 6;

			mainCameraControl.TakeScreenshot(Screen.width * resWidthN, Screen.height * resHeightN);
            byte[] bytes = mainCameraControl.screenShot.EncodeToPNG();
            File.WriteAllBytes(fileName, bytes);
			Debug.Log (string.Format("Took screenshot to: {0}", fileName));

			SetTimeScale(1);
		}
		
		if (Input.GetKeyDown(KeyCode.F4)) {
			// The cheat keys share this test: a debug build, allowCheats or the editor.
			if (Debug.isDebugBuild || allowCheats || Application.isEditor) {
				SavedGame.Get().hero.money+=1000;
			}
		}

		if (Input.GetKeyDown(KeyCode.F5)) {
			if (Debug.isDebugBuild || allowCheats || Application.isEditor) {
				// Doubles the maximum climb force and refills the current value to match.
				SavedGame.Get().hero.climbForceMax*=2;
				SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;

				SavedGame.Get().hero.EnableMission("theStolenMagnetite");
				SavedGame.Get().hero.EnableMission("theEgg");
				SavedGame.Get().hero.EnableMission("theBoDojo");

				SavedGame.Get().story ["redMagnetiteFound"] = string.Empty;
				SavedGame.Get().hero.MissionComplete ("theStolenMagnetite");

				SavedGame.Get().story["aqualumsMap"] = "Found";
				SavedGame.Get().dialogs["lemonade"] = "Said";
				SavedGame.Get().dialogs["wedding"] = "Said";
				SavedGame.Get().dialogs["woofy"] = "Said";
			}
		}

		if (Input.GetKeyDown(KeyCode.F6)) {
			
			// Grants the full item set with ammo, marks maps, keys, collectibles and tutorial
			// dialogs as done, and posts the godMode notification. Pressing it again adds more
			// ammo, doubles the grapple range again and raises the flippyStatue, desertIdol and
			// guardKey counts by one.
			if (Debug.isDebugBuild || allowCheats || Application.isEditor) {

				// Add links
				if (!SavedGame.Get ().story.ContainsKey ("linkFound")) {
					SavedGame.Get ().story.Add ("linkFound", string.Empty);
				}
				if (!SavedGame.Get ().inventory.ContainsKey ("link")) {
					SavedGame.Get ().inventory.Add ("link", 1);
				}

				SavedGame.Get().hero.EnableItem(ItemName.Bo);
				SavedGame.Get().hero.EnableItem(ItemName.Arrow);
				SavedGame.Get().hero.EnableItem(ItemName.Stones);
				SavedGame.Get().hero.EnableItem(ItemName.Grapple);
				SavedGame.Get().hero.EnableItem(ItemName.Bomb);
				SavedGame.Get().hero.EnableItem(ItemName.RegenFruit);
				SavedGame.Get().hero.EnableItem(ItemName.Flute);
				SavedGame.Get().hero.EnableItem(ItemName.MagneticArrow);
				SavedGame.Get().hero.EnableItem(ItemName.Apple);
				SavedGame.Get().hero.EnableItem(ItemName.ConchShell);
				SavedGame.Get().hero.EnableItem(ItemName.MagneticGauntlet);
				SavedGame.Get().hero.EnableItem(ItemName.Fins);

				SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo+=10;
				SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo+=100;
				SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo+=50;
				SavedGame.Get().hero.items[(int)ItemName.Grapple].range*=2;
				Debug.Log("Graple Range "+SavedGame.Get().hero.items[(int)ItemName.Grapple].range);
				SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo+=30;
				SavedGame.Get().hero.items[(int)ItemName.Apple].ammo+=10;

				SavedGame.Get().controls.primary = ItemName.Bo;

				// Remove all map gem
				SavedGame.Get().story["animals"] = string.Empty;
				SavedGame.Get().story["flowers"] = string.Empty;
				SavedGame.Get().story["paintings"] = string.Empty;

				NotificationManager.Get().AddNotif(globalLocalization.GetLine("godMode"));

				// GET TEAR
				SavedGame.Get().animals["turtle"] = 4;
				SavedGame.Get().animals["koi"] = 1;
				SavedGame.Get().animals["seagull"] = 1;
				SavedGame.Get().animals["sheep"] = 3;
				
				SavedGame.Get().paintings["painting1"] = 2;
				SavedGame.Get().paintings["painting2"] = 1;
				SavedGame.Get().paintings["painting4"] = 4;
				SavedGame.Get().paintings["painting7"] = 2;
				SavedGame.Get().paintings["painting10"] = 5;
				
				SavedGame.Get().flowers["lilypad"] = 1;
				SavedGame.Get().flowers["tulip"] = 4;
				SavedGame.Get().flowers["viola"] = 2;
				SavedGame.Get().flowers["whiteLilypad"] = 1;

				SavedGame.Get().story ["scene020_globalAqualumsContestSeen"] = "Seen";

				SavedGame.Get().story["boDungeonMap"] = "Found";
				SavedGame.Get().story["greenIslandMap"] = "Found";
				SavedGame.Get().story["pirateIslandMap"] = "Found";
				SavedGame.Get().story["captainKeyFound"] = "Found";
				SavedGame.Get().story["captainKey2Found"] = "Found";
				SavedGame.Get().story["robotKeyFound"] = "Found";
				SavedGame.Get().story["collectionRoomKeyFound"] = "Found";
				SavedGame.Get().story["robotKey2Found"] = "Found";
				SavedGame.Get().story["prisonMap"] = "Found";
				SavedGame.Get().story["eagleIslandMap"] = "Found";
				SavedGame.Get().story["aqualumsMap"] = "Found";
				SavedGame.Get().story["aqualumsVillaMap"] = "Found";
				SavedGame.Get().story["desertMap"]= "Found";
				SavedGame.Get().story["desertFactoryMap"]= "Found";
				SavedGame.Get().story["fightDemoMap"]= "Found";
				SavedGame.Get().story["guardianWatersMap"]= "Found";
				SavedGame.Get().story["kisugiTowerMap"]= "Found";
				SavedGame.Get().story["oceanHeartMap"]= "Found";
				SavedGame.Get().story["pirateArenaMap"]= "Found";
				SavedGame.Get().story["pirateIslandMap"]= "Found";
				SavedGame.Get().story["pirateWarehouseMap"]= "Found";
				SavedGame.Get().story["villa1Map"]= "Found";
				SavedGame.Get().story["whaleShoreMap"]= "Found";
				SavedGame.Get().story["windGuardianTowerMap"]= "Found";

				SavedGame.Get().inventory["magnetiteCapsule"] = 2;
				SavedGame.Get().inventory["collectionRoomKey"] = 1;
				SavedGame.Get().inventory["leverArm"] = 2;
				SavedGame.Get().inventory["robotKey"] = 1;
				SavedGame.Get().inventory["robotKey2"] = 1;

				SavedGame.Get().inventory["musicLia"] = 1;
				SavedGame.Get().inventory["musicGrow"] = 1;
				SavedGame.Get().inventory["musicDayNight"] = 1;
				SavedGame.Get().inventory["musicSleep"] = 1;

				SavedGame.Get().inventory["animalDetector"] = 1;
				SavedGame.Get().inventory["flowerDetector"] = 1;

				// Flippy
				if(!SavedGame.Get().inventory.ContainsKey("flippyStatue")) {
					// Adds the statue on the first press and increments its count afterwards.
					SavedGame.Get().inventory.Add("flippyStatue",1);
				}else{
					SavedGame.Get().inventory["flippyStatue"]++;
				}

				SavedGame.Get().dialogs["tuto054"] = "Said";
				SavedGame.Get().story["pirateArenaMap"] = "found";
				SavedGame.Get().story["slingshotDungeonMap"] = "found";

				SavedGame.Get().dialogs["talDontGoInWater"] = "Said";
				SavedGame.Get().dialogs["talTurtle1"] = "Said";
				SavedGame.Get().dialogs["apple"] = "Said";
				SavedGame.Get().dialogs["regenFruit"] = "Said";
				SavedGame.Get().dialogs["arrows"] = "Said";
				SavedGame.Get().dialogs["bomb"] = "Said";
				SavedGame.Get().dialogs["talTurtle1"] = "Said";
				SavedGame.Get().dialogs["talReno"] = "Said";

				if (SavedGame.Get().inventory.ContainsKey("desertIdol")) {
					SavedGame.Get().inventory["desertIdol"]++;
				}else{
					SavedGame.Get().inventory["desertIdol"]=1;
				}

				if(!SavedGame.Get().inventory.ContainsKey("guardKey")) {
					SavedGame.Get().inventory.Add("guardKey",1);
				}else{
					SavedGame.Get().inventory["guardKey"]++;
				}

				SavedGame.Get().dialogs["magneticHarmonicCore"] = "Said";
			}
		}

		if (Input.GetKeyDown(KeyCode.F7)) {
			// Resets the worst-frame figure; not gated by the cheat test.
			highestDeltaTime = 0;
		}

		if (Input.GetKeyDown(KeyCode.F8) && (Debug.isDebugBuild || allowCheats || Application.isEditor)) {
			// Removes three of the key items that F6 grants.
			SavedGame.Get ().inventory.Remove ("leverArm");
			SavedGame.Get ().inventory.Remove ("robotKey");
			SavedGame.Get ().inventory.Remove ("robotKey2");
		}

		if (Input.GetKeyDown(KeyCode.F9)) {
			Debug.Log("NO MUSIC");
			// Flips between -80 and 0. The Awake default of 1 is not -80, so the first press sets
			// -80.
			if (PlayerPrefs.GetFloat ("MasterMusicVolume") == -80) {
				PlayerPrefs.SetFloat ("MasterMusicVolume", 0);
			} else {
				PlayerPrefs.SetFloat ("MasterMusicVolume", -80);
			}
		}

		if (Input.GetKeyDown(KeyCode.F10)) {
			if (PlayerPrefs.GetFloat ("MasterSoundVolume") == -80) {
				PlayerPrefs.SetFloat ("MasterSoundVolume", 0);
			} else {
				PlayerPrefs.SetFloat ("MasterSoundVolume", -80);
			}
		}

		if (Input.GetKeyDown(KeyCode.I)) {
			if (Debug.isDebugBuild || allowCheats || Application.isEditor) {
				// Toggles the player's invisibility flag.
				playerControl.invisible = !playerControl.invisible;
			}
		}

		if (input.GetButtonDown ("Fire1")) {
			// Fire1 skips a cutscene only while its help prompt is shown and the scene allows
			// escaping.
			if (UIManager.Get ().IsCutSceneHelpVisible () && CutSceneManager.Get ().IsCurrentSceneEscapable ()) {
				CutSceneManager.Get ().EscapeCurrentCutscene ();
			}
		}

		if (input.GetButtonDown ("UIMenu")) {
			// In the Game state outside the link menu, UIMenu opens the in-game menu; in the Menu
			// state with a menu open, it closes all menus instead.
			if (GameManager.GetGameState () == GameManager.GameState.Game && GameManager.GetInGameState () != GameManager.InGameState.LinkMenu) {
				UIManager.Get ().InGameMenu ();
			}else if(GameManager.GetGameState () == GameManager.GameState.Menu && UIManager.Get().GetMenuState()!= UIManager.MenuState.None){
				UIManager.Get().CloseAllMenus();
			}
		}

		if (input.GetButtonDown ("UICancel") || input.GetButtonDown("HackBack")) {
			// Back is not sent on the Controls screen or when no menu is open.
			if (GameManager.GetGameState () == GameManager.GameState.Menu &&
			    UIManager.Get ().GetMenuState () != UIManager.MenuState.None &&
			    UIManager.Get ().GetMenuState () != UIManager.MenuState.Controls) {
				UIManager.Get ().Back ();
			}
		}

		if (Debug.isDebugBuild || allowCheats || Application.isEditor) {

			if (Input.GetKeyDown (KeyCode.H)) {
				hideGameHUD = !hideGameHUD;
			}

			if (Input.GetKeyDown (KeyCode.F)) {
				showHitbox = !showHitbox;
			}

			if (Input.GetKeyDown (KeyCode.M)) {
				SavedGame.Get().hero.EnableItem(ItemName.Flute);
				SavedGame.Get().inventory["musicLia"] = 1;
				SavedGame.Get().inventory["musicGrow"] = 1;
				SavedGame.Get().inventory["musicDayNight"] = 1;
				SavedGame.Get().inventory["musicSleep"] = 1;
				SavedGame.Get ().hero.items [(int)ItemName.MagneticArrow].ammo += 100;
			}
			if (Input.GetKeyDown (KeyCode.O)) {
				// Steps of 0.1, clamped to 0.1–3.0: O at 3.0 stays at 3.0, and L at 0.1 stays at
				// 0.1.
				masterTimeScale = Mathf.Clamp (masterTimeScale + 0.1f, 0.1f, 3.0f);
				Debug.Log ("Master Time Scale = " + masterTimeScale);
			}

			if (Input.GetKeyDown (KeyCode.L)) {
				masterTimeScale = Mathf.Clamp (masterTimeScale - 0.1f, 0.1f, 3.0f);
				Debug.Log ("Master Time Scale = " + masterTimeScale);
			}

			if (Input.GetKeyDown (KeyCode.B)) {
				((BlackWater)FindObjectOfType (typeof(BlackWater))).SetCured ();
			}
			
			if (Input.GetKeyDown(KeyCode.N)) {
				SaveLoadManager.Get().CreateAndSaveNewSlot(true);
			}
			
			if (Input.GetKeyDown(KeyCode.C)) {
				SavedGame.Get().hero.climbForceMax*=2;
				SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
			}

			if (Input.GetKeyDown (KeyCode.Home)) {
				Debug.Log ("Add world map zones");
				// Marks every loading zone's level as visited by writing story[levelName +
				// "Visited"].
				foreach(GameObject go in GameObject.FindGameObjectsWithTag("LoadingZone")) {
					string s = go.GetComponent<LoadingZone>().levelName;

					SavedGame.Get().story[s+"Visited"] = "Visited";
				}
			}

			if (Input.GetKeyDown (KeyCode.End)) {
				Debug.Log ("PLAY HUB  !");

				// Menus close, player data resets and a new slot is saved before "hub" loads with
				// a white fade of 2.0.
				UIManager.Get().CloseAllMenus();

				StoryManager.Get().InitPlayerData();
                
				SaveLoadManager.Get().CreateAndSaveNewSlot(false);

				StoryManager.Get().LoadLevel("hub", null, true, true, Color.white, 2.0f);
			}

			if (Input.GetKeyDown(KeyCode.Keypad0)) {
				SavedGame.Get().dialogs["tuto054"] = "Said";

				// The first press enables the gauntlet; later presses double the climb force and
				// refill it.
				if(!SavedGame.Get().hero.items[(int)ItemName.MagneticGauntlet].enabled) {
					SavedGame.Get().hero.EnableItem(ItemName.MagneticGauntlet);
				}else{
					SavedGame.Get().hero.climbForceMax*=2;
					SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
				}
				NotificationManager.Get().AddNotif("Magnetic Gauntlet enabled with climb Force "+SavedGame.Get().hero.climbForceMax);
			}
			
			if (Input.GetKeyDown(KeyCode.Keypad1)) {
				NotificationManager.Get().AddNotif("Bo enabled");
				SavedGame.Get().hero.EnableItem(ItemName.Bo);
			}
			
			if (Input.GetKeyDown(KeyCode.Keypad2)) {
				NotificationManager.Get().AddNotif("RegenFruit enabled");
				SavedGame.Get().hero.EnableItem(ItemName.RegenFruit);
				SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo +=30;
			}
			
			
			if (Input.GetKeyDown(KeyCode.Keypad3)) {
				NotificationManager.Get().AddNotif("Stones enabled");
				SavedGame.Get().hero.EnableItem(ItemName.Stones);
			}
			
			if (Input.GetKeyDown(KeyCode.Keypad4)) {
				NotificationManager.Get().AddNotif("Fins/swim enabled");
				SavedGame.Get().hero.EnableItem(ItemName.Fins);
			}
			
			if (Input.GetKeyDown(KeyCode.Keypad5)) {
				NotificationManager.Get().AddNotif("Flute enabled");
				SavedGame.Get().hero.EnableItem(ItemName.Flute);
				SavedGame.Get().inventory["musicLia"] = 1;
			}
			
			
			if (Input.GetKeyDown(KeyCode.Keypad6)) {
				NotificationManager.Get().AddNotif("Arrow enabled");
				SavedGame.Get().hero.EnableItem(ItemName.Arrow);
				SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo+=10;
			}
			
			if (Input.GetKeyDown(KeyCode.Keypad7)) {
				NotificationManager.Get().AddNotif("MagneticArrow enabled");
				SavedGame.Get().hero.EnableItem(ItemName.MagneticArrow);
				SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo+=100;
			}
			
			
			if (Input.GetKeyDown(KeyCode.Keypad8)) {
				NotificationManager.Get().AddNotif("Bomb enabled");
				SavedGame.Get().hero.EnableItem(ItemName.Bomb);
				SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo+=10;
			}
			
			if (Input.GetKeyDown(KeyCode.Keypad9)) {
				// The first press enables the grapple; later presses double its range, and the
				// notification shows the resulting range.
				if(!SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled) {
					SavedGame.Get().hero.EnableItem(ItemName.Grapple);
				}else{
					SavedGame.Get().hero.items[(int)ItemName.Grapple].range*=2;
				}
				NotificationManager.Get().AddNotif("Graple Range "+SavedGame.Get().hero.items[(int)ItemName.Grapple].range);
			}
			
			if (Input.GetKeyDown(KeyCode.KeypadPlus)) {
				NotificationManager.Get().AddNotif("Apple enabled");
				SavedGame.Get().hero.EnableItem(ItemName.Apple);
				SavedGame.Get().hero.items[(int)ItemName.Apple].ammo+=10;
			}
			
			if (Input.GetKeyDown(KeyCode.KeypadEnter)) {
				NotificationManager.Get().AddNotif("Turtle enabled");
				SavedGame.Get().hero.EnableItem(ItemName.ConchShell);
			}
			
			if (Input.GetKeyDown(KeyCode.KeypadMultiply)) {
				NotificationManager.Get().AddNotif("magneticHarmonicCore enabled");
				SavedGame.Get().dialogs["magneticHarmonicCore"] = "Said";
			}

			if (Input.GetKeyDown (KeyCode.KeypadPeriod)) {
				NotificationManager.Get().AddNotif("Link enabled");
				SavedGame.Get ().inventory ["link"] = 1;
				SavedGame.Get ().story ["linkFound"] = string.Empty;
			}
		}

		// Reapplying the combined factor every frame is also what counts timeFreeze down. The test
		// uses the product, not Time.timeScale, so a timeFreeze alone, which zeroes
		// Time.timeScale, does not cause the direct UpdateCamera call.
		SetEngineTimeScale (timeScale * masterTimeScale);
		if (masterTimeScale * timeScale == 0 && mainCameraControl != null) {
            mainCameraControl.UpdateCamera();
		}
	}

	/// <summary>
	/// The cursor is drawn before the hideGameHUD check, so it still shows when the overlay is
	/// hidden.
	/// </summary>
	void OnGUI () {
		int w = Screen.width;
		int h = Screen.height;

		GUI.skin = skin;

		if(Cursor.lockState == CursorLockMode.None) {
			// Depth 6 draws beneath the overlay at depth 2, since lower depths render on top. GUI
			// coordinates start top-left while Input.mousePosition starts bottom-left, hence h
			// minus y; the 50-pixel texture extends down and right from the pointer.
			GUI.depth = 6;
			GUI.DrawTexture(new Rect(Input.mousePosition.x, h-Input.mousePosition.y, 50, 50), cursor);
		}

		if (hideGameHUD) {
			return;
		}
		
		GUI.depth = 2;
		GUI.skin.label.alignment = TextAnchor.LowerRight;
		GUI.skin.label.fontSize = (int) ((fontFactor) * 25 * h);
		
		string informations = string.Empty;
		informations = informations + lastDeltaTime.ToString ("f3") + " (" + (1.0f/lastDeltaTime).ToString("f1") + " fps) - ";
		informations = informations + highestDeltaTime.ToString ("f3") + " (" + (1.0f/highestDeltaTime).ToString("f1") + " fps)";

		if (showDevNotif) {
			informations = informations + "\n" + globalLocalization.GetLine ("gameUnderDev");
		}

		// Lower-right alignment in this rect leaves a margin on the right and at the bottom: at
		// 1920 by 1080 the text ends near x 1900.8 and y 1060.8.
		Utils.OutlinedLabel (new Rect (0, 0, 0.99f * w, h - 0.01f * w), informations);
		// The label style belongs to the shared skin, so its alignment is put back for other GUI
		// code.
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
	}

	void OnLevelWasLoaded(int level) {
		// The credits scene gets a fixed camera position with no rotation.
		if (Application.loadedLevelName == "credits") {
			Camera.main.transform.position = new Vector3(14.59f, 29.6f, -13.83f);
			Camera.main.transform.rotation = Quaternion.identity;
		}
	}
}
