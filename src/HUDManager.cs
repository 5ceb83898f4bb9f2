/*
 * Draws the in-game HUD with Unity's immediate-mode GUI: life pips, climb and swim gauges,
 * equipped items, a money counter that eases toward the saved amount, a context-action prompt and
 * a radial flute song picker. Update moves a grid cursor, padId, from stick and button edges, but
 * only while a link or weapon menu is open. OnGUI reads SavedGame, MasterManager and GameManager
 * state every frame and draws from it, caching the screen size in w and h for the Draw helpers.
 * DisplayMap projects tagged scene objects through a MapCamera onto a given rectangle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDManager : MonoBehaviour {
	public GUISkin           skin;

	// Textures
	public Texture2D         linkBackground;
	public Texture2D         lifeTex;
	public Texture2D         forceTex;
	public Texture2D         backgroundTex;
	public Texture2D         barBackgroundTex;
	public Texture2D         swimTex;
	public Texture2D         selectedBackgroundTex;
	public Texture2D         avatarCircle;
	public Texture2D         moneyCircle;
	public Texture2D         primaryCircle;
	public Texture2D         secondaryCircle;
	public Texture2D         avatarIcon;
	public Texture2D         moneyIcon;
	public Texture2D         swordIcon;
	public Texture2D         stoneIcon;
	public Texture2D         arrowIcon;
	public Texture2D         boIcon;
	public Texture2D         actionIcon;
	public Texture2D         grapleIcon;
	public Texture2D         bombIcon;
	public Texture2D         regenFruitIcon;
	public Texture2D         appleIcon;
	public Texture2D         fluteIcon;
	public Texture2D         magneticIcon;
	public Texture2D         validIcon;
	public Texture2D         newMailIcon;

	public Texture2D         musicLiaIcon;
	public Texture2D         musicSleepIcon;
	public Texture2D         musicHiddenIcon;
	public Texture2D         musicResonnanceIcon;
	public Texture2D         musicGrowIcon;
	public Texture2D         musicDayNightIcon;


	public Texture2D         mapAvatarIcon;
	public Texture2D         mapGuardIcon;
	public Texture2D         mapNPCIcon;
	public Texture2D         mapAnimalIcon;
	public Texture2D         mapPointIcon;
	public Texture2D         mapActionIcon;
	public GameObject        clickSound;

	/// <summary>
	/// padId indexes a grid split into groups of padIdHIncr consecutive ids, with padIdMax cells in
	/// all. Vertical input steps inside a group and horizontal input jumps by padIdHIncr, keeping
	/// the position within the group.
	/// </summary>
	int                      padId = 0;
	int                      padIdMax = 5;
	int                      padIdHIncr = 1;
	/// <summary>
	/// vertical and horizontal keep last frame's raw axis values, so a held stick counts as one
	/// move rather than one move per frame.
	/// </summary>
	float                    vertical;
	float                    horizontal;
	bool                     click;
	bool                     backClick;
	bool                     weaponMenu;

	public Texture2D         lmbIcon;
	public Texture2D         rmbIcon;
	public Texture2D         keysIcon;
	public Texture2D         shiftIcon;
	public Texture2D         spaceIcon;
	public Texture2D         wheelBackground;
	public Texture2D         gauntletIcon;
	public Texture2D         finsIcon;

	float                    offset;
	float                    w, h;
	/// <summary>
	/// A float so it can step by half a unit per frame; only its integer part is ever shown.
	/// </summary>
	float                    currentMoneyDisplay;
	/// <summary>
	/// -1 means nothing is selected. musicSelection keeps its value across frames and is checked
	/// for range before it is used as an index.
	/// </summary>
	int                      weaponSelection = -1;
	int                      musicSelection = -1;

	Localization             globalLocalization;

	/// <summary>
	/// Maps a flower's item name to its money value. InitFlowerList fills it, and a later prefab
	/// with the same name overwrites an earlier one.
	/// </summary>
	public Dictionary<string, int> flowerPrices = new Dictionary<string, int> ();
	/// <summary>
	/// Also switches the link menu back to its Main page, so the new mission is seen from the
	/// top-level menu.
	/// </summary>
	public void              SetCurrentMission(int m){SavedGame.Get().menu.linkCurrentMission = m;SavedGame.Get().menu.linkCurrentMenu = MenuSaveData.Menu.Main;}

	void                     InitFlowerList()
	{
		// Loads every asset under the flowers folder and keeps only those whose CollectibleItem is
		// typed as a flower.
		UnityEngine.Object[] los = Resources.LoadAll("Prefabs/Nature/Flowers");
			foreach (var o in los)
		{
			GameObject go = o as GameObject;
			var x = go.GetComponent<CollectibleItem>();
			if(x != null && x.type == CollectibleItem.CollectibleType.Flower)
			{
				flowerPrices[x.nameItem] = x.money;
				Debug.Log(x.nameItem+" : "+x.money);
			}
		}
	}
	void                     Awake() {
		// Starts the counter at the saved amount, so the HUD does not count up from zero when the
		// scene loads.
		currentMoneyDisplay = SavedGame.Get().hero.money;
		globalLocalization = MasterManager.Get().globalLocalization;
		InitFlowerList ();
	}

	/// <summary>
	/// Searches the scene by tag on every call; if no object carries the tag, it instantiates the
	/// manager prefab. The caller gets the HUDManager component of whichever object was found or
	/// created.
	/// </summary>
	public static HUDManager Get(){
		var obj = GameObject.FindGameObjectWithTag("HUDManager");
		if( obj == null ) {
			obj = (GameObject) Instantiate(Resources.Load("Prefabs/Utils/Managers/hudManager"));
		}
		return obj.GetComponent<HUDManager>();
	}


	/// <summary>
	/// All four values are multiplied by the screen width w, including y and height, so square
	/// sizes stay square whatever the aspect ratio. At w=1920, x=0.01 gives 19.2 px.
	/// </summary>
	void                     DrawTexture(float x, float y, float w_, float h_, Texture2D tex) {GUI.DrawTexture(new Rect(x*w,y*w,w_*w,h_*w),tex);}
	/// <summary>
	/// (x, y) is a centre and r a radius, both in screen-width units. At w=1920, (0.04, 0.04,
	/// 0.025) gives a 96×96 rect at (28.8, 28.8).
	/// </summary>
	void                     DrawTextureCenter(float x, float y, float r, Texture2D tex) {GUI.DrawTexture(new Rect((x-r)*w,(y-r)*w,r*2*w,r*2*w),tex);}
	/// <summary>
	/// Same as DrawTextureCenter, but the centre and radius are already in pixels.
	/// </summary>
	void                     DrawTextureCenterAbsolute(float x, float y, float r, Texture2D tex) {GUI.DrawTexture(new Rect((x-r),(y-r),r*2,r*2),tex);}
	/// <summary>
	/// icon.x and icon.y are the centre and icon.z is the radius. Ammo items also print their count
	/// from the saved hero items into the text rect; an item with no branch here draws nothing.
	/// </summary>
	void                     DrawItem(ItemName item, Vector3 icon, Rect text) {
		if(item == ItemName.Bo)					{DrawTextureCenter(icon.x, icon.y, icon.z,	boIcon);									}
		if(item == ItemName.Arrow)				{DrawTextureCenter(icon.x, icon.y, icon.z,	arrowIcon); GUI.Label( text, ""+SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo);		}
		if(item == ItemName.Stones)				{DrawTextureCenter(icon.x, icon.y, icon.z,	stoneIcon);									}
		if(item == ItemName.Grapple)			{DrawTextureCenter(icon.x, icon.y, icon.z,	grapleIcon);								}
        if(item == ItemName.Bomb)				{DrawTextureCenter(icon.x, icon.y, icon.z,	bombIcon); GUI.Label(text, ""+SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo);			}
        if(item == ItemName.RegenFruit)			{DrawTextureCenter(icon.x, icon.y, icon.z,	regenFruitIcon); GUI.Label( text, ""+SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo);	}
		if(item == ItemName.Flute)				{DrawTextureCenter(icon.x, icon.y, icon.z,	fluteIcon);									}
        if(item == ItemName.MagneticArrow)		{DrawTextureCenter(icon.x, icon.y, icon.z,	magneticIcon); GUI.Label( text, ""+SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo);		}
    }

	void                     Update() {
		// Moves the shown money 0.5 per frame toward the real value, comparing on the truncated
		// display value. Going down from 14 to 12 gives 13.5, 13, 12.5, and then (int)12.5 == 12
		// stops it. This step runs before the state gate, so it animates in every state.
		if((int) currentMoneyDisplay < SavedGame.Get().hero.money)	{currentMoneyDisplay += 0.5f;}
		else if((int) currentMoneyDisplay > SavedGame.Get().hero.money)	{currentMoneyDisplay -= 0.5f;}

		// Cursor input is read only while playing with the link menu or the weapon menu open.
		if(GameManager.GetGameState() != GameManager.GameState.Play
		   || (    GameManager.GetInGameState() != GameManager.InGameState.LinkMenu
		       && GameManager.GetInGameState() != GameManager.InGameState.WeaponMenu)
		   )
			return;
		// These are button-down edges for this frame only, read by code that checks the fields.
		click = MasterManager.input.GetButtonDown("Fire1");
		backClick = MasterManager.input.GetButtonDown("Fire2");
		weaponMenu = MasterManager.input.GetButtonDown("Item Menu");

		bool sound = false;

		// Moves only when the axis crosses 0.5 this frame. Wrapping past the end returns to the
		// same in-group position in the first group: with padIdHIncr 3 and padIdMax 8, padId 7
		// becomes 10, and 10 % 3 gives 1.
		if(MasterManager.input.GetAxisRaw("Horizontal") > 0.5f && horizontal <= 0.5f) {
			sound = true;
			padId += padIdHIncr;
			if(padId >= padIdMax && padIdMax > 0)
				padId = padId%padIdHIncr;
		}
		if(MasterManager.input.GetAxisRaw("Horizontal") < -0.5f && horizontal >= -0.5f) {
			sound = true;
			// pos keeps the in-group position, so wrapping left lands on the last group that has
			// that position. With padIdHIncr 3 and padIdMax 8, padId 1 becomes 7, because 8 % 3 is
			// greater than 1. padId 2 becomes 5, because the last group holds only 6 and 7.
			int pos = padId % padIdHIncr;
			padId -= padIdHIncr;
			if(padId < 0) {
				if(padIdMax % padIdHIncr > pos)
					padId = ((padIdMax / padIdHIncr) )*padIdHIncr + pos;
				else 
					padId = ((padIdMax / padIdHIncr)-1)*padIdHIncr + pos;
			}
		}
		if(MasterManager.input.GetAxisRaw("Vertical") > 0.5f && vertical <= 0.5f) {
			sound = true;
			// min and max bound the current group, with max clipped to padIdMax. Up wraps from the
			// group's first id to its last: with padIdHIncr 3 and padIdMax 8, padId 6 has bounds 6
			// and 8, so it becomes 7.
			int min = (padId/padIdHIncr)*padIdHIncr;
			int max = Math.Min((padId/padIdHIncr+1)*padIdHIncr, padIdMax);
			--padId;
			if(padId < min)
				padId = max-1;
		}
		if(MasterManager.input.GetAxisRaw("Vertical") < -0.5f && vertical >= -0.5f) {
			sound = true;
			// Down steps forward and wraps from the group's end back to min.
			int min = (padId/padIdHIncr)*padIdHIncr;
			int max = Math.Min((padId/padIdHIncr+1)*padIdHIncr, padIdMax);
			++padId;
			if(padId == max)
				padId = min;
		}
		// On the map page the cursor still moves, but no click sound plays.
		if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu && SavedGame.Get().menu.linkCurrentMenu == MenuSaveData.Menu.Map) {
			sound = false;
		}
		if(sound) {
			Utils.Instantiate(clickSound);
		}
		// Stored after all checks, so the next frame's edge tests compare against this frame's
		// input.
		vertical = MasterManager.input.GetAxisRaw("Vertical");
		horizontal = MasterManager.input.GetAxisRaw("Horizontal");
	}

	/// <summary>
	/// Starts from the generic "use" line and replaces it with the line for the matched action, so
	/// any action not listed keeps "use". The result is a localized string, used both in the corner
	/// label and in the floating prompt.
	/// </summary>
	string GetPlayerActionName(Action playerAction,GameObject playerActionObject)
	{
		string actionName = globalLocalization.GetLine("use");
		if(playerAction == Action.OpenChest || playerAction == Action.OpenDoor
		   || playerAction == Action.OpenDoorFromOtherSide) {
			actionName = globalLocalization.GetLine("open");
		}
		if(playerAction == Action.OpenSwitch) {
			actionName = globalLocalization.GetLine("activate");
		}
		if(playerAction == Action.Save) {
			actionName = globalLocalization.GetLine("save");
		}
		if(playerAction == Action.Speak) {
			actionName = globalLocalization.GetLine("speak");
		}
		if(playerAction == Action.Look) {
			actionName = globalLocalization.GetLine("look");
			// The look text comes from a TextLauncher on the action object's parent. "lookClosely"
			// is chosen only when that launcher names a prerequisite dialog that the save already
			// contains.
			TextLauncher tl = playerActionObject.transform.parent.gameObject.GetComponent<TextLauncher>();
			if(tl == null)
			{
				Debug.Log("No Text Component in "+Utils.GetFullName(playerActionObject));
			}
			if(tl != null
			   && tl.prerequisiteDialogKey != string.Empty
			   && SavedGame.Get().dialogs.ContainsKey(tl.prerequisiteDialogKey)) {
				actionName = globalLocalization.GetLine("lookClosely");
			}
		}
		if(playerAction == Action.Turtle) {
			actionName = globalLocalization.GetLine("callTurtle");
		}
		if(playerAction == Action.Swim) {
			actionName = globalLocalization.GetLine("leaveTurtle");
		}
		if(playerAction == Action.LoadLevel) {
			// Joins the localized verb and the localized level name, taking the level name from
			// the object's LevelLoader.
			actionName = globalLocalization.GetLine("loadLevelTo")+" "+globalLocalization.GetLine(playerActionObject.GetComponent<LevelLoader>().levelName);
		}
		if(playerAction == Action.ActivateEnergySource) {
			// The energy source picks its own localization key, so the verb can follow that
			// object's state.
			actionName = globalLocalization.GetLine(playerActionObject.GetComponent<EnergySource>().GetActionNameKey());
		}
		return actionName;
	}

	void                     OnGUI() {
		// Draws nothing without a player and its controller, or while in the menu or loading
		// states.
		if(!MasterManager.player || !MasterManager.playerControl)
			return;
		if(GameManager.GetGameState() == GameManager.GameState.Menu)
			return;
		if(GameManager.GetGameState() == GameManager.GameState.Loading)
			return;



		// These fields feed DrawTexture and the other helpers, so they are set before any drawing
		// in this frame.
		w = Screen.width;
		h = Screen.height;

		GUI.skin = skin;
		GUI.depth = 12;

		// f scales every font with screen height. Each section sets its own size on the shared
		// skin before drawing, because earlier sections leave their own settings behind.
		float f = MasterManager.fontFactor * Screen.height;
		skin.label.fontSize = (int) (32.0f * f);
		GUI.skin.label.normal.textColor = Color.white;


		// Play status
		if(GameManager.GetInGameState() != GameManager.InGameState.LinkMenu && ! MasterManager.Get().hideGameHUD) {
			float life = 0;
			float lifeMax = 0;
			Action playerAction = Action.None;
			GameObject playerActionObject = null;
			float climb=0, climbMax = 0;
			float swim=0, swimMax = 0;
			if(MasterManager.playerControl) {
				life = MasterManager.playerControl.GetLife();
				lifeMax = MasterManager.playerControl.GetLifeMax();
				playerAction = MasterManager.playerControl.action;
				playerActionObject = MasterManager.playerControl.actionObject;
				climb = MasterManager.playerControl.GetClimbForce();
				climbMax = MasterManager.playerControl.GetClimbForceMax();
				swim = MasterManager.playerControl.GetSwimForce();
				swimMax = MasterManager.playerControl.GetSwimForceMax();
			}
			// Skips the HUD only when a cutscene is playing through its own camera and no dialog
			// is running.
			if( ! MasterManager.cutSceneManager.IsPlaying() || MasterManager.dialogPlayer.IsPlaying() || !MasterManager.cutSceneManager.IsUsingCutsceneCamera()) {
				// Life
				DrawTexture(0.01f,0.01f,0.2f,0.06f,backgroundTex) ;
				DrawTextureCenter(0.04f,0.04f,0.025f,avatarCircle) ;
				DrawTextureCenter(0.04f,0.04f,0.025f,avatarIcon) ;
				// Shows at most five pips, dimming those at or above the whole-number life. With
				// lifeMax 4 and life 2.5, pips 0 and 1 are white and pips 2 and 3 are dim.
				for(int i=0 ; i < (int) lifeMax && i < 5 ; ++i) {
					if(i >= (int) life) {
						GUI.color = new Color(0,0,0,0.5f);
					} else {
						GUI.color = Color.white;
					}
					DrawTexture(0.07f+i*0.025f,0.02f,0.02f,0.02f,lifeTex)  ;
				}
				// Climb bar
				GUI.color = Color.white;
				// The climb gauge appears once the Manipulator is owned, and only while climbing
				// or while climb force is below its maximum. Vertical placement uses h, but
				// thickness uses w.
				if(SavedGame.Get().hero.items[(int)ItemName.Manipulator].enabled) {
					if(MasterManager.playerControl.GetState() == MainCharacterControl.State.Climb
					   || climb < climbMax) {
						GUI.DrawTexture(new Rect(0.4f*w, 0.7f*h, 0.2f*w, 0.03f*w),backgroundTex);
						GUI.DrawTexture(new Rect(0.44f*w, 0.7f*h+0.01f*w, 0.15f*w, 0.01f*w), barBackgroundTex);
						// The fill width is proportional to climb/climbMax: at half force it is
						// 0.075w of a 0.15w track.
						GUI.DrawTexture(new Rect(0.44f*w, 0.7f*h+0.01f*w, 0.15f*w * climb / climbMax, 0.01f*w), forceTex);
						GUI.DrawTexture(new Rect(0.4f*w, 0.7f*h, 0.03f*w, 0.03f*w), gauntletIcon);
					}
				}

				// Swim bar
				if(SavedGame.Get().hero.items[(int)ItemName.Siphon].enabled) {
					// The swim gauge sits 0.04w below the climb gauge and also shows while
					// drowning.
					if(MasterManager.playerControl.GetState() == MainCharacterControl.State.Swim
					   || MasterManager.playerControl.GetState() == MainCharacterControl.State.Drown
					   || swim < swimMax) {
						GUI.DrawTexture(new Rect(0.4f*w, 0.7f*h+0.04f*w, 0.2f*w, 0.03f*w), backgroundTex);
						GUI.DrawTexture(new Rect(0.44f*w, 0.7f*h+0.05f*w, 0.15f*w, 0.01f*w), barBackgroundTex);
						GUI.DrawTexture(new Rect(0.44f*w, 0.7f*h+0.05f*w, 0.15f*w * swim/swimMax, 0.01f*w), swimTex);
						GUI.DrawTexture(new Rect(0.4f*w, 0.7f*h+0.04f*w, 0.03f*w, 0.03f*w), finsIcon);
					}
				}

				// Items
				if(SavedGame.Get().hero.items[(int)ItemName.Sword].enabled) {
					DrawTexture(0.85f, 0.01f, 0.14f, 0.06f,backgroundTex) ;
					DrawTextureCenter(0.9f, 0.039f, 0.025f, primaryCircle);
					DrawTextureCenter(0.865f, 0.050f, 0.015f, lmbIcon);
					skin.label.alignment = TextAnchor.MiddleRight;
					skin.label.fontSize = (int) (28.0f * f);
					// When an action is available, its name is shown right-aligned ending at
					// 0.875w and the action icon takes the primary slot. Otherwise the primary
					// item is shown only in the Normal or Slash state.
					if(playerAction != Action.None) {
						Utils.OutlinedLabel(new Rect(0, 0.002f*w, 0.875f*w, 0.05f*w), GetPlayerActionName(playerAction,playerActionObject));
						DrawTextureCenter(0.9f, 0.039f, 0.025f, actionIcon);
					} else if(MasterManager.playerControl.GetState() == MainCharacterControl.State.Normal
					          || MasterManager.playerControl.GetState() == MainCharacterControl.State.Slash) {
						DrawItem(SavedGame.Get().controls.primary, new Vector3(0.9f, 0.039f, 0.025f), new Rect( 0.85f*w, 0.015f*w, 0.037f*w, 0.03f*w));
					}

					// The secondary slot is drawn only when an item is assigned to it.
					if(SavedGame.Get().controls.secondary != ItemName.NoItem) {
						DrawTextureCenter(0.937f, 0.046f, 0.025f, secondaryCircle);
						DrawTextureCenter(0.967f, 0.036f, 0.012f, rmbIcon);
						skin.label.alignment = TextAnchor.UpperLeft;
						skin.label.fontSize = (int) (24.0f * f);
						DrawItem(SavedGame.Get().controls.secondary,  new Vector3(0.937f, 0.046f, 0.021877501f), new Rect(0.953f*w, 0.047f*w, 0.1f*w, 0.03f*w));
					}
				}


				// Money
				if(SavedGame.Get().story.ContainsKey("magnetiteFound") || SavedGame.Get().hero.money > 0) {
					GUI.DrawTexture(new Rect(0.01f*w, h-0.07f*w, 0.12f*w, 0.06f*w), backgroundTex);
					DrawTextureCenterAbsolute(0.04f*w, h-0.04f*w, 0.025f*w, moneyCircle);
					DrawTextureCenterAbsolute(0.04f*w, h-0.04f*w, 0.025f*w, moneyIcon);
					skin.label.alignment = TextAnchor.MiddleLeft;
					skin.label.fontSize = (int) (32.0f * f);
					GUI.Label( new Rect(0.06f*w, h-0.07f*w, 0.1f*w, 0.06f*w), ""+((int)currentMoneyDisplay));
					skin.label.alignment = TextAnchor.UpperLeft;
				}

				// Played time is shown only in debug builds or when cheats are allowed.
				if(Debug.isDebugBuild || MasterManager.allowCheats) {
					GUI.DrawTexture(new Rect(0.01f*w, h-0.14f*w, 0.12f*w, 0.06f*w), backgroundTex);
					skin.label.fontSize = (int) (32.0f * f);
					GUI.Label( new Rect(0.02f*w, h-0.12f*w, 0.1f*w, 0.02f*w), Utils.FormatSeconds(SavedGame.Get().playedTime));
				}

			}

			// The floating prompt waits until more than 0.1 s after play starts and hides while
			// paused. Its width is guessed from character count: "open" at h=1080 gives 4×43.2 =
			// 172.8 px.
			if(playerAction != Action.None && ! MasterManager.playerMasterPause() && GameManager.timeSincePlay > 0.1f) {
				skin.label.fontSize = (int) (24.0f * f);
				string actionName = GetPlayerActionName(playerAction,playerActionObject);
				float playerActionTextW = actionName.Length*0.04f*h;
				float playerActionTextH = 0.05f *h;
				// screenPos is in screen space, with y measured from the bottom, and is flipped at
				// the button. This default therefore lands near the bottom centre: at w=1920 and
				// h=1080, the top edge is 1080−19.2−54−27 = 979.8.
				Vector3 screenPos = new Vector3(w/2, 0.01f*w + playerActionTextH);
				if(playerActionObject != null) {
					// Lookable objects anchor the prompt at their own position; other objects
					// anchor it one unit above.
					if(playerAction == Action.Look
					   && playerActionObject.CompareTag("Lookable")) {
						screenPos = Utils.GetMainCamera().GetComponent<Camera>().WorldToScreenPoint(playerActionObject.transform.position);
					} else {
						screenPos = Utils.GetMainCamera().GetComponent<Camera>().WorldToScreenPoint(playerActionObject.transform.position + Vector3.up);
					}
				}
				Utils.OutlinedButton(new Rect(screenPos.x-playerActionTextW*0.5f, h-screenPos.y-playerActionTextH*0.5f, playerActionTextW, playerActionTextH), actionName);
				// The mouse-button icon is a square of the prompt's height, drawn at the prompt's
				// left edge.
				GUI.DrawTexture(new Rect(screenPos.x-playerActionTextW*0.5f, h-screenPos.y-playerActionTextH*0.5f, playerActionTextH, playerActionTextH), lmbIcon);
			}
		}

		// Flute menu
		if(GameManager.GetInGameState() == GameManager.InGameState.FluteMenu) {
			// Index i in musicTextures matches index i in musicNames. Only the first musicTot
			// entries are read.
			Texture2D [] musicTextures = new [] {musicLiaIcon,musicSleepIcon,musicHiddenIcon,
				musicResonnanceIcon,musicGrowIcon,musicDayNightIcon,null,null};
			MusicName [] musicNames = new [] {MusicName.Lia,MusicName.Sleep,MusicName.Hidden,
				MusicName.Resonnance,MusicName.Grow,MusicName.DayNight,MusicName.Lia,MusicName.Lia};
			int musicTot = 6;

			float [] cosValue = new float [musicTot];
			float [] sinValue = new float [musicTot];
			float rayon = w*0.15f;
			float mainEltW = w*0.1f;
			float w_2 = w / 2;
			float h_2 = h / 2;
			skin.label.fontSize = (int) (32.0f * f);

			GUI.color = new Color(0.5f,0.3529412f,0,0.5f);
			GUI.color = Color.white;
			NotificationManager.Get().DisplayMusicSelectionHelp();
			// The cursor is relative to the screen centre, with y up, because Input.mousePosition
			// starts at the bottom-left.
			Vector2 cursor = new Vector2(Input.mousePosition.x-w/2,Input.mousePosition.y-h/2);
			Vector2 stick = MasterManager.input.GetAxis("Horizontal")*Vector2.right+MasterManager.input.GetAxis("Vertical")*Vector2.up;
			// The mouse wins once it is more than 25 px from the centre; otherwise a stick pushed
			// far enough selects instead.
			if(cursor.magnitude > 25) {
				// Atan2 gives a counter-clockwise angle from +x, and -a + π/2 turns it into a
				// clockwise angle from straight up in [0, 2π). For a cursor up and to the right at
				// 45°, the result is π/4, and π/4 ÷ 2π × 6 = 0.75 rounds to slot 1.
				float mouseAngle = Mathf.Atan2(cursor.y, cursor.x);
				mouseAngle = -mouseAngle + Mathf.PI/2;
				if(mouseAngle < 0) {
					mouseAngle += Mathf.PI*2;
				}


				// The modulo folds a rounding up to musicTot, near a full turn, back to slot 0.
				int l = Mathf.RoundToInt(mouseAngle/(2.0f*Mathf.PI)*musicTot)%musicTot;
				// Only songs the inventory holds as "music" plus the name can be highlighted, and
				// a click sounds only when the highlight changes.
				if(l != musicSelection && SavedGame.Get().inventory.ContainsKey("music"+musicNames[l])) {
					Utils.Instantiate(clickSound);
					musicSelection = l;
					Debug.Log("Mouse on music "+musicSelection);
				}
			} else if(stick.sqrMagnitude > 0.5f) {
				float mouseAngle = Mathf.Atan2(MasterManager.input.GetAxis("Vertical"), MasterManager.input.GetAxis("Horizontal"));
				mouseAngle = -mouseAngle + Mathf.PI/2;
				if(mouseAngle < 0) {
					mouseAngle += Mathf.PI*2;
				}
				int l = Mathf.RoundToInt(mouseAngle/(2.0f*Mathf.PI)*musicTot)%musicTot;
				if(l != musicSelection && SavedGame.Get().inventory.ContainsKey("music"+musicNames[l])) {
					Utils.Instantiate(clickSound);
					musicSelection = l;
				}
			}
			skin.label.fontSize = (int) (48.0f * f);
			skin.label.alignment = TextAnchor.MiddleCenter;

			for(int i=0 ; i < musicTot ; ++i) {
				// Slot i sits i·60° clockwise from the top. The x factor is sin and the y factor
				// is −cos because GUI y grows downward, so slot 0 sits rayon = 0.15w straight
				// above the centre.
				cosValue[i] = Mathf.Sin(i*2*Mathf.PI/musicTot);
				sinValue[i] = -Mathf.Cos(i*2*Mathf.PI/musicTot);
				// Each slot first draws a full-size background disk. The icon is then drawn on
				// top, 0.8 size and grey, or full size with the hover style when selected.
				GUIStyle style = GUI.skin.GetStyle("PadFunkyButton");
				float size = 0.8f*mainEltW;
				GUI.Button(new Rect(w_2-mainEltW*1/2+rayon*cosValue[i],h_2-mainEltW*1/2+rayon*sinValue[i],mainEltW*1,mainEltW*1),"",style);

				if(musicSelection == i) {
					style = GUI.skin.GetStyle("PadFunkyHoverButton");
					size = 1*mainEltW;
					skin.label.fontSize = (int) (60.0f * f);
					GUI.color = Color.white;
				} else {
					GUI.color = Color.grey;
				}

				// An icon is shown only when there is a texture for it and the song is owned.
				if(musicTextures[i] != null && SavedGame.Get().inventory.ContainsKey("music"+musicNames[i]))
					GUI.Button(new Rect(w_2-size/2+rayon*cosValue[i],h_2-size/2+rayon*sinValue[i],size,size), musicTextures[i],style);
				else
					GUI.Button(new Rect(w_2-size/2+rayon*cosValue[i],h_2-size/2+rayon*sinValue[i],size,size), "",style);
				GUI.color = Color.white;
				skin.label.fontSize = (int) (48.0f * f);
			}
			skin.label.alignment = TextAnchor.UpperLeft;
			// Fire2 or Fire3 leaves without changing the song. Fire1 saves the highlighted song
			// and then leaves. Both checks use held buttons and need a valid owned selection.
			if(musicSelection >= 0 && musicSelection < musicTot && SavedGame.Get().inventory.ContainsKey("music"+musicNames[musicSelection])) {
				if(MasterManager.input.GetButton("Fire2") || MasterManager.input.GetButton("Fire3")) {
					GameManager.SetPlayInGameState();
				}

				if(MasterManager.input.GetButton("Fire1")) {
					SavedGame.Get().controls.music = musicNames[musicSelection];
					Debug.Log("Changing music to "+SavedGame.Get().controls.music);
					GameManager.SetPlayInGameState();
				}
			}
		}
	}

	/// <summary>
	/// The w and h parameters hide the screen-size fields, so inside this method they are the map
	/// rect's size. Icons are projected through the map camera, scaled from its pixel size to the
	/// rect, and flipped to GUI y.
	/// </summary>
	void DisplayMap(float x, float y, float w, float h) {
		// Icons are 8% of the map height.
		float icone_size = h*0.08f;

		GUI.depth = 18;
		Camera mapCam = gameObject.GetComponent<MapCamera> ().GetCamera();
		GUI.DrawTexture(new Rect(x,y,w,h),mapCam.targetTexture);
		Vector2 spri;

		string level = Utils.GetCurrentLevel();
		// The local view draws markers only if this level's map flag is saved, or if the level
		// needs no map.
		bool textureAvailable = SavedGame.Get().story.ContainsKey(level+"Map");
		bool textureNeeded = Utils.CurrentLevelNeedsMap();
		MapCamera mapCamera = gameObject.GetComponent<MapCamera>();
		GUI.skin.button.alignment = TextAnchor.MiddleCenter;
		if(mapCamera.localView) {
			if(textureAvailable || !textureNeeded) {
				GameObject[] npcs = GameObject.FindGameObjectsWithTag ("NPC");
				foreach (var v in npcs) {
					if (!Utils.IsInLevel (v, level) || !mapCamera.IsInCurrentFloor (v.transform.position)) {
						continue;
					}
					
					Vector3 spos = mapCam.WorldToScreenPoint (v.transform.position);
					// Projection example: a 512 px camera and an 800×600 rect turn screen (256,
					// 128) into (400, 600×0.75 = 450).
					spri = new Vector2(spos.x*w/mapCam.pixelWidth, h * (1-spos.y/mapCam.pixelHeight)) ;
					// Strict bounds keep markers that project outside the rect from being drawn.
					if(spri.x > 0 && spri.x < w && spri.y > 0 && spri.y < h) {
						GUI.DrawTexture (new Rect (x + spri.x - icone_size / 2, y + spri.y - icone_size / 2, icone_size, icone_size), mapNPCIcon);
					}
				}

				GameObject[] mapPoints = GameObject.FindGameObjectsWithTag ("MapPoint");
				foreach (var g in mapPoints) {
					if (!Utils.IsInLevel (g, level) || !mapCamera.IsInCurrentFloor (g.transform.position)) {
						continue;
					}
					
					string savePointName = g.GetComponent<MapPoint>().mapName;
					// A map point and its localized label appear only after that point's map flag
					// is saved.
					if(SavedGame.Get().story.ContainsKey(savePointName+"Map")) {
						Vector3 spos = mapCam.WorldToScreenPoint (g.transform.position);
						spri = new Vector2(spos.x*w/mapCam.pixelWidth, h * (1-spos.y/mapCam.pixelHeight)) ;
						if(spri.x > 0 && spri.x < w && spri.y > 0 && spri.y < h) {
							GUI.DrawTexture (new Rect (x + spri.x - icone_size / 2, y + spri.y - icone_size / 2, icone_size, icone_size), mapPointIcon);

							string mapName = MasterManager.Get().globalLocalization.GetLine(g.GetComponent<MapPoint>().nameKey);
							skin.button.fontSize = (int) (24.0f * MasterManager.fontFactor * Screen.height);
							float textW = mapName.Length*0.017f*h;
							float textH = 0.03f*h;
							Utils.OutlinedButton(new Rect(x + spri.x-textW*0.5f, y + spri.y-icone_size/2-textH, textW, textH), mapName);
						}
					}
				}

				// Restores the button font size that the map point labels changed.
				skin.button.fontSize = (int) (32.0f * MasterManager.fontFactor * Screen.height);

				GameObject[] savePoints = GameObject.FindGameObjectsWithTag ("SavePoint");
				foreach (var g in savePoints) {
					if (!Utils.IsInLevel (g, level) || !mapCamera.IsInCurrentFloor (g.transform.position)) {
						continue;
					}
					Vector3 spos = mapCam.WorldToScreenPoint (g.transform.position);
					spri = new Vector2(spos.x*w/mapCam.pixelWidth, h *(1-spos.y/mapCam.pixelHeight)) ;
					if(spri.x > 0 && spri.x < w && spri.y > 0 && spri.y < h) {
						GUI.DrawTexture (new Rect (x + spri.x - icone_size / 2, y + spri.y - icone_size / 2, icone_size, icone_size), mapActionIcon);
					}
				}



				// The floor list is shown only for multi-floor levels. The current floor takes the
				// hover text colour, the rest are grey, and the avatar icon marks the floor
				// holding the player.
				int levels = mapCamera.GetFloorsTotal ();
				if (levels > 1) {
					for (int currentLevel = 0; currentLevel < levels; currentLevel++) {
						if (currentLevel == (mapCamera.GetFloor ())) {
							GUI.skin.label.normal.textColor = GUI.skin.GetStyle("PadHoverButton").normal.textColor;
						} else {
							GUI.skin.label.normal.textColor = Color.gray;
						}
						Utils.OutlinedButton (new Rect (x + 0.01f * w, (0.02f + 0.01f * currentLevel) * w + y + 0.05f * Screen.height * (currentLevel + 1), 0.2f * w, 0.05f * Screen.height), globalLocalization.GetLine ("mapFloorLevel") + " " + globalLocalization.GetLine (gameObject.GetComponent<MapCamera> ().GetMapFloorName (currentLevel)));

						if (mapCamera.IsInFloor (MasterManager.player.transform.position, currentLevel)) {
							GUI.DrawTexture (new Rect (x + 0.01f * w, (0.02f + 0.01f * currentLevel) * w + y + 0.05f * Screen.height * (currentLevel + 1), 0.05f * Screen.height, 0.05f * Screen.height), mapAvatarIcon);
							GUI.color = Color.white;
						}
					}
					// Resets the label colour changed in the loop so later labels draw white.
					GUI.skin.label.normal.textColor = Color.white;
				}
			} else {
				if (mapCamera.localView) {
					float textH = 0.05f*Screen.height;
					// Shown instead of markers when the level needs a map that has not been found.
					Utils.OutlinedButton (new Rect (x + 0.35f * w, 0.3f * h + y, 0.3f * w, textH), globalLocalization.GetLine ("missingMap"));
				}

			}
		} else {
			Rect rect;
			rect = new Rect ();
			// Projects opposite corners of the ±TeleportUtils.size world square to get a backdrop
			// rect. The rect is clipped to the map area and then offset by x and y.
			Vector3 pos = mapCam.WorldToScreenPoint(new Vector3(-TeleportUtils.size, 0,TeleportUtils.size));
			Vector3 pos2 = mapCam.WorldToScreenPoint(new Vector3(TeleportUtils.size, 0, -TeleportUtils.size));
			rect.x = pos.x*w/mapCam.pixelWidth;
			rect.y = h * (1-pos.y/mapCam.pixelHeight);
			float rect_x2 = pos2.x*w/mapCam.pixelWidth;
			float rect_y2 = h * (1-pos2.y/mapCam.pixelHeight);

			if (rect.x < 0) {
				rect.x = 0;
			}
			if (rect.y < 0) {
				rect.y = 0;
			}
			if (rect_x2 > w) {
				rect_x2 = w;
			}
			if (rect_y2 > h) {
				rect_y2 = h;
			}
			rect.width = rect_x2 - rect.x;
			rect.height = rect_y2 - rect.y;
			rect.x += x;
			rect.y += y;

			GUI.DrawTexture (rect,backgroundTex);

			GameObject[] gos = GameObject.FindGameObjectsWithTag ("LoadingZone");
			foreach (var v in gos) {
				string levelName = v.GetComponent<LoadingZone> ().levelName;
				// A loading zone is labelled once its level is visited or mapped.
				if (SavedGame.Get().story.ContainsKey (levelName + "Visited") || SavedGame.Get().story.ContainsKey (levelName + "Map")) {
					Vector3 spos = mapCam.WorldToScreenPoint (v.transform.position);
					spri = new Vector2(spos.x*w/mapCam.pixelWidth, h *(1-spos.y/mapCam.pixelHeight)) ;
					if (spri.x > 0 && spri.x < w && spri.y > 0 && spri.y < h) {
						GUI.DrawTexture (new Rect (x + spri.x - icone_size / 2, y + spri.y - icone_size / 2, icone_size, icone_size), mapPointIcon);

						string mapName = MasterManager.Get().globalLocalization.GetLine(levelName);
						skin.button.fontSize = (int) (24.0f * MasterManager.fontFactor * Screen.height);
						float textW = mapName.Length*0.015f*h;
						float textH = 0.03f*h;
						Utils.OutlinedButton(new Rect(x + spri.x-textW*0.5f, y + spri.y-icone_size/2-textH, textW, textH), mapName);
					}
				}
			}
			skin.button.fontSize = (int) (32.0f * MasterManager.fontFactor * Screen.height);
		}




		// Shifts the player's x and z by one period of 2·size when outside ±size, so the arrow
		// falls inside the square. With size 100, x=130 becomes −70. Only one shift is applied per
		// axis.
		Vector3 playerP = MasterManager.player.transform.position;
		if(playerP.x < -TeleportUtils.size) {
			playerP.x += 2*TeleportUtils.size;
		}
		if(playerP.x > TeleportUtils.size) {
			playerP.x -= 2*TeleportUtils.size;
		}
		if(playerP.z < -TeleportUtils.size) {
			playerP.z += 2*TeleportUtils.size;
		}
		if(playerP.z > TeleportUtils.size) {
			playerP.z -= 2*TeleportUtils.size;
		}
		Vector3 pla_pos = mapCam.WorldToScreenPoint (playerP);
		spri = new Vector2(pla_pos.x*w/mapCam.pixelWidth, h * (1-pla_pos.y/mapCam.pixelHeight)) ;
		// The floor test uses the unshifted position.
		if (	spri.x > 0 && spri.x < w && spri.y > 0 && spri.y < h
		      && mapCamera.IsInCurrentFloor (MasterManager.player.transform.position)) {
			// Rotates the GUI matrix by the player's yaw around the icon centre. It is reset to
			// identity afterwards so that later drawing is not rotated.
			GUIUtility.RotateAroundPivot (MasterManager.player.transform.rotation.eulerAngles.y, new Vector2 (x + spri.x, y + spri.y));
			GUI.DrawTexture (new Rect (x + spri.x - icone_size / 2, y + spri.y - icone_size / 2, icone_size, icone_size), mapAvatarIcon);
			GUI.matrix = Matrix4x4.identity;
			GUI.color = Color.white;
		}

		// The zoom grows as the orthographic size shrinks: a size of 500 shows "2.0 X".
		float zoom = 1000f / mapCam.GetComponent<Camera>().orthographicSize;
		Utils.OutlinedButton (new Rect (x + 0.01f * w, 0.01f * w + y, 0.2f * w, 0.05f * Screen.height), globalLocalization.GetLine ("zoom") + " " + zoom.ToString ("f1") + " X");
		NotificationManager.Get().DisplayMapHelp();
	}
	/// <summary>
	/// Pairs a localization key with the link menu page it opens.
	/// </summary>
	struct LinkMenuItem
	{
		public string localisationLine;
		public MenuSaveData.Menu menu;
		public LinkMenuItem(string line, MenuSaveData.Menu m){localisationLine=line;menu = m;}
	}}
