/*
 * Runs the game's screen interface from one scene object reached through Get(): title and pause
 * pages, options, save and load slots, the gameplay HUD, the radial item menu, dialog answers,
 * control hints and the tabbed link menu with its collection grids and map. Awake finds child
 * widgets by path and builds the save rows, help widgets, link panels and resolution list.
 * LateUpdate then caches GameManager's state each frame and calls the Update routines in a fixed
 * order. Most panels are shown or hidden by crossfading an Animator between "FadeIn" and "FadeOut"
 * rather than by deactivating objects. Public methods are mostly button or event targets that
 * change menuState, linkState or a help key, which the per-frame routines then render from
 * SavedGame.Get().
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired.UI.ControlMapper;

/// <summary>
/// Scene-wide UI controller. Awake must run before any fade, help, dialog or link method is used,
/// because those methods read the components Awake caches.
/// </summary>
public class UIManager : MonoBehaviour
{
	/// <summary>
	/// Lazy singleton lookup. It returns the cached instance, or else the first UIManager found in
	/// the loaded scenes, or else instantiates the uiManager prefab from Resources and keeps its
	/// component. Unity's overloaded bool test also treats a destroyed instance as absent, so a
	/// manager removed with its scene is searched for again.
	/// </summary>
	public static UIManager Get()
	{
		if( !uiManager ) {
			uiManager = FindObjectOfType( typeof(UIManager) ) as UIManager;
			if( !uiManager ) {
				GameObject uiManagerObject = (GameObject)Instantiate( Resources.Load( "Prefabs/Utils/Managers/uiManager" ) );
				uiManager = uiManagerObject.GetComponent<UIManager>();
			}
		}

		return uiManager;
	}

	/// <summary>
	/// Backing field for Get(). Being static, it keeps its reference across scene loads until the
	/// object it points to is destroyed.
	/// </summary>
	private static UIManager uiManager = null;

	/// <summary>
	/// Which menu page is current. Back() and UpdateHelpBar branch on it, and the slot rows use it
	/// to choose between saving and loading.
	/// </summary>
	public enum MenuState {
		MainMenu = 0,
		InGameMenu = 1,
		SaveMenu = 2,
		LoadMenu = 3,
		Options = 4,
		Controls = 5,
		None = 6
	}

	/// <summary>
	/// Current page. menuStartState records the root page the player came from (MainMenu or
	/// InGameMenu), so Back() from Options or from the load screen returns to that page.
	/// </summary>
	private MenuState menuState = MenuState.MainMenu;
	private MenuState menuStartState = MenuState.MainMenu;

	// Fade Screen
	[Header("Fade Screen")]
	public GameObject fadeScreen = null;
	/// <summary>
	/// Fade rate in colour units per second, set to 1 / duration by SetFadeGoal. LateUpdate moves
	/// fadeImage.color toward fadeGoal with a step of fadeSpeed * Time.deltaTime, as its last
	/// action. Example: a duration of 2 gives 0.5 per second, about 0.008 per frame at 60 fps.
	/// Until SetFadeGoal is first called the speed is zero, so no fade progresses.
	/// </summary>
	private float fadeSpeed = 0f;
	private Image fadeImage = null;
	/// <summary>
	/// Awake copies this colour straight onto the fade image, so the screen starts at it (black by
	/// default) without fading.
	/// </summary>
	public Color fadeGoal = Color.black;

	/// <summary>
	/// Fades over one second.
	/// </summary>
	public void SetFadeGoal( Color goal )
	{
		SetFadeGoal( goal, 1f );
	}

	/// <summary>
	/// The RGB channels jump to the goal at once while the current alpha is kept, so the visible
	/// transition is mainly alpha moving toward goal.a. fadeImage is only set in Awake, so calling
	/// this earlier throws a NullReferenceException.
	/// </summary>
	public void SetFadeGoal( Color goal, float duration )
	{
		this.fadeGoal = goal;
		this.fadeSpeed = 1f / duration;
		fadeImage.color = new Color( goal.r, goal.g, goal.b, fadeImage.color.a );
		Debug.Log( "Set Fade Color " + goal );
	}

	/// <summary>
	/// Reports the current alpha, not the target. UpdateMessageHUD treats any value above zero as a
	/// fade in progress and holds quest banners.
	/// </summary>
	public float GetFadeAlpha()
	{
		return fadeImage.color.a;
	}

	// Main Menu
	public GameObject mainMenu = null;
	private Animator mainMenuAnimator = null;

	// In Game Menu
	public GameObject inGameMenu = null;
	private Animator inGameMenuAnimator = null;

	// Options Menu
	public GameObject optionsMenu;
	private Animator optionsMenuAnimator = null;

	// Save Menu
	public GameObject saveMenu = null;
	private Animator saveMenuAnimator = null;

	// Common
	public Font font = null;

	// Show Always
	public Text alwaysInfo = null;

	public void SetAlwaysInfo( string t )
	{
		alwaysInfo.text = t;
	}

	// Controls
	public ControlMapper controlMapper;

	// Default selection
	public bool autoDefaultSelect;
	/// <summary>
	/// Subtree from which UpdateAutoDefautSelect picks a fallback selection for keyboard and
	/// gamepad. autoDefaultSelectTempRoot takes precedence when it is set.
	/// </summary>
	public GameObject autoDefaultSelectRoot = null;
	[HideInInspector]
	public GameObject autoDefaultSelectTempRoot = null;

	// General Init
	private void Awake()
	{
		// Check if the master manager is here
		if( MasterManager.input == null ) {
			// Without MasterManager's input the manager removes itself at once. The return stops
			// the rest of the setup from running on the destroyed object.
			DestroyImmediate( this.gameObject );
			return;
		}

		// Show All Vanilla Menus for later initiation
		mainMenu.SetActive( true );
		// The four pages are activated so their Animators and children can be fetched. ShowNone
		// then fades them out instead of deactivating them; from then on, visibility is left to
		// animator state.
		optionsMenu.SetActive( true );
		inGameMenu.SetActive( true );
		saveMenu.SetActive( true );

		// Get All Animators
		mainMenuAnimator = mainMenu.GetComponent<Animator>();
		inGameMenuAnimator = inGameMenu.GetComponent<Animator>();
		optionsMenuAnimator = optionsMenu.GetComponent<Animator>();
		saveMenuAnimator = saveMenu.GetComponent<Animator>();

		// Show No Vanilla Menu
		ShowNone();

		// Init Menus
		mainMenuInit = mainMenu.transform.Find( "buttons/play" ).gameObject;
		optionsMenuInit = optionsMenu.transform.Find( "buttons/controls" ).gameObject;
		// Closing the Rewired control mapper raises this event, which reopens the options page.
		// Leaving the Controls page therefore lands back on Options.
		controlMapper.ScreenClosedEvent += OptionsMenu;
		inGameMenuInit = inGameMenu.transform.Find( "buttons/play" ).gameObject;
		optionsMenuMusic = optionsMenu.transform.Find( "buttons/musicSlider" ).GetComponent<Slider>();
		optionsMenuSound = optionsMenu.transform.Find( "buttons/soundSlider" ).GetComponent<Slider>();
		optionsMenuLanguage = optionsMenu.transform.Find( "buttons/languageDropdown" ).GetComponent<Dropdown>();
		optionsMenuResolution = optionsMenu.transform.Find( "buttons/resolutionDropdown" ).GetComponent<Dropdown>();
		optionsMenuQuality = optionsMenu.transform.Find( "buttons/qualityDropdown" ).GetComponent<Dropdown>();
		saveContainer = saveMenu.transform.Find( "Scroll View/Viewport/Content" ).gameObject;
		savePreviewImage = saveMenu.transform.Find( "thumbnail" ).GetComponent<Image>();
		savePreviewText = saveMenu.transform.Find( "infos" ).GetComponent<Text>();

		// Init Save
		CreateSaveSlotsUI();

		// Init Help
		InitHelp();

		// Init Link
		InitLink();

		// Init Resolutions
		foreach( Resolution r in Screen.resolutions ) {
			// Screen.resolutions can list one size several times with different refresh rates, for
			// example 1920x1080 at 60 Hz and again at 144 Hz. An entry is skipped when its width
			// and height equal the last kept entry, so only neighbouring duplicates collapse. A
			// dropdown index then equals an index into this.resolutions, which SetResolution and
			// OptionsMenu rely on.
			if( this.resolutions.Count > 0 ) {
				if( r.width == this.resolutions[this.resolutions.Count-1].width ) {
					if( r.height == this.resolutions[this.resolutions.Count-1].height ) {
						continue;
					}
				}
			}
			this.resolutions.Add( r );
		}
		List<Dropdown.OptionData> allOptions = new List<Dropdown.OptionData>();
		for( int i = 0; i < this.resolutions.Count; i++ ) {
			allOptions.Add( new Dropdown.OptionData( "" + resolutions[i].width + "x" + resolutions[i].height ) );
		}
		// AddOptions appends entries. If the dropdown already held options, its indices would no
		// longer line up with this.resolutions.
		optionsMenuResolution.AddOptions( allOptions );
		optionsMenuResolution.RefreshShownValue();

		// Fade Screen
		fadeImage = fadeScreen.GetComponent<Image>();
		fadeImage.color = fadeGoal;

		// Init Dialog UI
		InitDialogUI();

		// HUD
		InitHUD();

		// Show Cursor
		ShowCursor();

		// Applies the stored language to registered texts and to the control mapper once setup is
		// done. It returns without effect if MasterManager has no localization yet.
		UpdateLocalization();
	}

	// Main Menu
	private GameObject mainMenuInit = null;

	// In Game Menu
	private GameObject inGameMenuInit = null;

	// Options Menu
	private GameObject optionsMenuInit = null;
	private Slider optionsMenuMusic = null;
	private Slider optionsMenuSound = null;
	private Dropdown optionsMenuLanguage = null;
	private Dropdown optionsMenuResolution = null;
	private Dropdown optionsMenuQuality = null;
	private List<Resolution> resolutions = new List<Resolution>();

	// Save
	private GameObject saveContainer = null;
	private Image savePreviewImage = null;
	private Text savePreviewText = null;

	/// <summary>
	/// Per-slot preview record filled by ReadSavesCoroutine. The default constructor builds the
	/// empty-slot placeholder: playedTime 0 is what the save screen treats as empty, and screenshot
	/// and sprite stay null.
	/// </summary>
	private class SaveDisplayData {
		public bool empty;
		public string name;
		public float playedTime;
		public string place;
		public Vector3 position;
		public Texture2D screenshot;
		public Sprite sprite;

		public SaveDisplayData()
		{
			this.empty = true;
			this.name = "-";
			this.playedTime = 0f;
			this.place = "-";
			this.position = Vector3.zero;
			this.screenshot = null;
		}

		public override string ToString()
		{
			return "" + this.name + "\n" + this.playedTime + "\n" + this.position;
		}
	}

	// HUD
	[Header("HUD")]
	public GameObject hudMenu = null;
	private Animator hudMenuAnimator = null;
	public GameObject life = null;
	public Animator lifeAnimator = null;
	private Image[] lifeHearts = null;
	public GameObject money = null;
	private Text moneyText = null;
	/// <summary>
	/// Money figure currently on screen. UpdateHUD moves it by one toward the saved amount each
	/// frame, so a gain of 50 counts up over 50 frames instead of jumping.
	/// </summary>
	private int hudMoney = 0;
	/// <summary>
	/// Starting far in the past makes Time.time &gt; lastTimeMoneyUse + delayMoneyUsed true from
	/// the first frame, so the money panel starts faded out.
	/// </summary>
	private float lastTimeMoneyUse = -1000f;
	/// <summary>
	/// Seconds the money panel stays faded in after SetLastTimeMoneyUse.
	/// </summary>
	public float delayMoneyUsed = 3f;
	public GameObject items = null;
	private Image itemsMain = null;
	public Sprite appleSprite = null;
	public Sprite stoneSprite = null;
	public Sprite arrowSprite = null;
	public Sprite grappleSprite = null;
	public Sprite magneticSprite = null;
	public Sprite fluteSprite = null;
	public Sprite bombSprite = null;
	public Sprite fruitSprite = null;
	public GameObject itemMenu = null;
	// climb energy HUD
	public Animator climbAnimator = null;
	public Image climbForce = null;
	// target HUD
	public GameObject target = null;

	// saving icon
	public Animator savingAnimator = null;

	// mainQuest
	public Animator mainQuestMessageAnimator = null;
	public Animator hasUnreadMessageAnimator = null;

	// Game and InGame State
	private GameManager.GameState gameState;
	/// <summary>
	/// Copies taken at the start of LateUpdate. UpdateCursorVisibility, UpdateItemMenuHUD,
	/// UpdateHelp and UpdateSideHelp read these fields, while some other routines query GameManager
	/// directly.
	/// </summary>
	private GameManager.InGameState inGameState;

	// Link
	public string newQuestColor = "#9360CA";
	public string doneQuestColor = "#6ACA61";

	// Dialogs
	[Header("Dialogs")]
	public GameObject dialogUI = null;
	public GameObject dialogPanel = null;
	public Text characterName = null;
	public Text dialogLine = null;
	public Image avatar = null;
	private Dictionary<string,Texture2D> avatars = new Dictionary<string, Texture2D>();
	private Dictionary<string,Sprite> avatarSprites = new Dictionary<string, Sprite>();
	/// <summary>
	/// UpdateMessageHUD scrubs the banner clip to questTime / 3. A start value of 4 gives about
	/// 1.33, a position past the clip's end.
	/// </summary>
	private float questTime = 4f; // initialized high so no trigger can happen
	public GameObject answerPrefab = null;
	public GameObject answerAnchor = null;
	private RectTransform dialogPanelRect;
	/// <summary>
	/// Answer row count, taken from answerAnchor's child count in InitDialogUI. SetAnswer indices
	/// must stay below it.
	/// </summary>
	private int maxAnswer = 0;
	/// <summary>
	/// Panel height measured once in InitDialogUI, before any resize. SetAnswerNb grows the panel
	/// from this base.
	/// </summary>
	private float defaultDialogPanelSize = 0f;
	private List<Text> answerTexts;
	private List<Text> answerMoneyTexts;
	private List<GameObject> answerMoneyGameObjects;

	// Help
	[Header("Help")]
	public GameObject help = null;
	/// <summary>
	/// Key stored by SetHelp(string). UpdateHelp turns it into a binding hint every frame; an empty
	/// key means no static hint.
	/// </summary>
	private string helpKey;
	private Animator helpAnimator = null;
	private Text helpText = null;
	private Image helpImage = null;
	public Animator helpBarAnimator = null;
	private string leftHelpKey;
	public Animator leftHelpAnimator = null;
	private string rightHelpKey;
	public Animator rightHelpAnimator = null;
	/// <summary>
	/// Rich-text wrapper put around each control name in hints, so bindings show in orange before
	/// the localized text.
	/// </summary>
	public string commandPre = "<color=\"#ff8000\">";
	public string commandPost = "</color>";
	public Sprite mouseSprite = null;
	public Sprite lmbSprite = null;
	public Sprite rmbSprite = null;
	public Sprite mmbSprite = null;
	/// <summary>
	/// Suffixes that SimplifyName strips from Rewired element names, matched case-insensitively at
	/// the end of the name.
	/// </summary>
	private string[] simplifyableStrings = new string[]{ " X", " Y", " Horizontal", " Vertical" };

	// Infos
	[Header("Infos")]
	public GameObject info = null;
	private string infoKey;
	private Animator infoAnimator = null;
	private Text infoText = null;
	private Image infoImage = null;
	/// <summary>
	/// Countdown in seconds for the skip-sequence hint. UpdateHelp sets it to 2 on a qualifying
	/// press, decrements it each frame and clamps it at 0.
	/// </summary>
	private float timeBeforeCutSceneHelpDisappears = 0f;

	// Link Menu
	[Header("Link")]
	public GameObject linkMenu = null;
	private Animator linkMenuAnimator = null;
	public GameObject mainMessageIcon = null;

	private Animator linkMainAnimator = null;
	private Animator linkMissionsAnimator = null;
	private Animator linkMapAnimator = null;
	private Animator linkAnimalsAnimator = null;
	private Animator linkFlowersAnimator = null;
	private Animator linkPaintingsAnimator = null;
	private Animator linkInventoryAnimator = null;
	private Animator linkMainHelpAnimator = null;

	public GameObject inventoryItemPrefab = null;
	public GameObject animalItemPrefab = null;
	public GameObject flowerItemPrefab = null;
	public GameObject paintingItemPrefab = null;
	public GameObject missionItemPrefab = null;

	public Transform inventoryGridLayout = null;
	public Transform animalGridLayout = null;
	public Transform flowerGridLayout = null;
	public Transform paintingGridLayout = null;
	public Transform missionGridLayout = null;

	/// <summary>
	/// Last chosen row for each link tab, with -1 meaning none yet. The SetLink*State methods
	/// reopen a tab on this row, and CenterScrollViewToSelectedElement scrolls toward it.
	/// </summary>
	int inventorySelectedItem = -1;
	int animalsSelectedItem = -1;
	int flowersSelectedItem = -1;
	int paintingsSelectedItem = -1;
	int missionsSelectedItem = -1;

	private GameObject flowersButton = null;
	private GameObject paintingsButton = null;
	private GameObject animalsButton = null;

	public Camera linkCamera = null;
	public ParticleSystem heroMaskParticles = null;
	public Camera avatarCamera = null;

	/// <summary>
	/// Pool of map markers. UpdateLinkMap hides them all each frame, then GetPOI reactivates them
	/// by index and grows the pool when more are needed.
	/// </summary>
	List<GameObject> mapPOIs = new List<GameObject>();
	public GameObject mapPOIPrefab = null;
	public enum LinkState {
		Main = 0,
		Inventory = 1,
		Messages = 2,
		Map = 3,
		Animals = 4,
		Flowers = 5,
		Paintings = 6
	}
	public LinkState linkState = LinkState.Main;
	public RawImage linkMapRawImage = null;
	/// <summary>
	/// MapCamera on this same GameObject, fetched in InitLink. mapCamera caches its camera, and
	/// UpdateLinkMap fetches it again if it is null.
	/// </summary>
	MapCamera map;
	Camera mapCamera;
	/// <summary>
	/// Floor buttons under the map panel's "ground" child, in child order. UpdateLinkMap uses
	/// grounds[i] for floor i, so there must be at least as many as MapCamera.GetFloorsTotal
	/// returns.
	/// </summary>
	List<Transform> grounds = new List<Transform>();
	RectTransform groundAvatar;
	/// <summary>
	/// Legend rows under the map's "legend" child. UpdateLinkMap fills them front to back from a
	/// twelve-entry table and hides the rest.
	/// </summary>
	List<Transform> legends = new List<Transform>();
	/// <summary>
	/// Marker half-sizes in UI units. SetPOIPos offsets the marker by plus and minus this value
	/// around its anchor, so 65 gives a 130-unit square for level markers in the world view.
	/// </summary>
	public float levelSize = 65f;
	public float defautSize = 30f;
	public float avatarSize = 50f;
	public float npcSize = 40f;
	public Color animalColor;
	public Color flowerColor;
	public Color paintingColor;
	public Color npcColor;
	public Color actionColor;
	public Color avatarColor;

	// Link Main
	public GameObject linkLife = null;
	private Image[] linkLifeHearts = null;
	public Text linkMoneyText = null;
	public Transform linkItemMenu = null;

	/// <summary>
	/// True while ReadSavesCoroutine runs. Slot buttons ignore clicks during that time.
	/// </summary>
	private bool isSaving = false;

	// Save Settings
	[Header("Save Settings")]
	public ColorBlock buttonColorBlock;
	public GameObject uiSlotPrefab = null;
	/// <summary>
	/// CreateSaveSlotsUI overwrites this with the number of saves SaveLoadManager reports.
	/// ReadSavesCoroutine probes that many slot files, and FillSaveSlotsUI labels that many rows.
	/// </summary>
	private int nbSaveSlots = 10;
	/// <summary>
	/// Preview data per slot, rebuilt by ReadSavesCoroutine. Index i matches the i-th row under
	/// saveContainer.
	/// </summary>
	private List<SaveDisplayData> saves = new List<SaveDisplayData>();
	private string saveExtension = ".sav";

	// Localization
	[Header("Localization Settings")]
	public LanguageData[] languages;
	private Localization localization = null;
	public GameObject localizationRoot = null;
	private Text[] texts = null;
	private Dropdown[] dropdowns = null;
	/// <summary>
	/// Texts registered through AddTextLocalization. UpdateLocalization refreshes each one when the
	/// language changes.
	/// </summary>
	private List<TextLocalization> textLocalizations = new List<TextLocalization>();
	/// <summary>
	/// Device flags recomputed by UpdateUseMouse from the last active Rewired controller. After an
	/// update at most one of them is true; while no controller has been active they keep their
	/// previous values.
	/// </summary>
	[HideInInspector]
	public bool useMouse = true;
	[HideInInspector]
	public bool useKeyboard = true;
	[HideInInspector]
	public bool useJoystick = true;
	/// <summary>
	/// Holds useMouse as it was before the latest UpdateUseMouse, so code comparing the two can
	/// detect the frame on which the device changed.
	/// </summary>
	[HideInInspector]
	public bool lastUseMouse = true;

	public MenuState GetMenuState()
	{
		return menuState;
	}

	/// <summary>
	/// Restarts the money panel's visible period. SetAnswer calls it when an answer has a cost.
	/// </summary>
	public void SetLastTimeMoneyUse()
	{
		lastTimeMoneyUse = Time.time;
	}

	// Avatars
	private void InitAvatarList()
	{
		// Keys the textures by asset name, then adds aliases that reuse another entry.
		// Dictionary.Add throws on a duplicate key. An asset already named like one of the
		// aliases, or no "terry" or "codeKey" texture, therefore stops initialisation with an
		// exception.
		UnityEngine.Object[] textures = Resources.LoadAll( "Textures/Avatars" );
		foreach( UnityEngine.Object o in textures ) {
			avatars.Add( o.name, (Texture2D)o );
		}
		avatars.Add( "eddy", avatars["terry"] );
		avatars.Add( "garry", avatars["terry"] );
		avatars.Add( "barry", avatars["terry"] );
		avatars.Add( "jerry", avatars["terry"] );
		avatars.Add( "collectionRoomKey", avatars["codeKey"] );
		avatars.Add( "anaysRoomKey", avatars["codeKey"] );
		avatars.Add( "pirateIslandKey", avatars["codeKey"] );
	}

	private void InitAvatarSpriteList()
	{
		// Same scheme as InitAvatarList, applied to sprites from NewAvatars, with one extra alias.
		// The menus, grids and map markers read this table through GetAvatarSprite.
		Sprite[] sprites = Resources.LoadAll<Sprite>( "Textures/NewAvatars" );
		for( int i = 0; i < sprites.Length; i++ ) {
			avatarSprites.Add( sprites[i].name, sprites[i] );
		}
		avatarSprites.Add( "eddy", avatarSprites["terry"] );
		avatarSprites.Add( "garry", avatarSprites["terry"] );
		avatarSprites.Add( "barry", avatarSprites["terry"] );
		avatarSprites.Add( "jerry", avatarSprites["terry"] );
		avatarSprites.Add( "boris", avatarSprites["eagle"] );
		avatarSprites.Add( "collectionRoomKey", avatarSprites["codeKey"] );
		avatarSprites.Add( "anaysRoomKey", avatarSprites["codeKey"] );
		avatarSprites.Add( "pirateIslandKey", avatarSprites["codeKey"] );
		Debug.Log( "Avatar Sprite LIST " + avatarSprites.Count );
	}

	/// <summary>
	/// Lookup order: exact name, then any name containing "book" in any letter case (for example
	/// "OldBook" returns the "book" texture), then "missingAvatar". Both fallback entries must
	/// exist in the resources, or the indexer throws KeyNotFoundException. A null name throws at
	/// ContainsKey.
	/// </summary>
	public Texture2D GetAvatar( string n )
	{
		if( avatars == null ) {
			return null;
		}
		if( avatars.ContainsKey( n ) ) {
			return avatars[n];
		}
		if( n.ToLower().Contains( "book" ) ) {
			return avatars["book"];
		}
		return avatars["missingAvatar"];
	}

	/// <summary>
	/// Same fallback chain as GetAvatar, applied to the sprite table. The empty sprite names in the
	/// map legend table also arrive here and fall through to "missingAvatar".
	/// </summary>
	public Sprite GetAvatarSprite( string n )
	{
		if( avatarSprites == null ) {
			return null;
		}
		if( avatarSprites.ContainsKey( n ) ) {
			return avatarSprites[n];
		}
		if( n.ToLower().Contains( "book" ) ) {
			return avatarSprites["book"];
		}
		return avatarSprites["missingAvatar"];
	}

	// HUD
	private void InitHUD()
	{
		// Life
		List<Image> tempList = new List<Image>( life.GetComponentsInChildren<Image>() );
		// GetComponentsInChildren returns the root's own Image first. Removing index 0 relies on
		// the life object carrying an Image, so that only the heart images remain, in hierarchy
		// order.
		tempList.RemoveAt( 0 );
		lifeHearts = tempList.ToArray();

		moneyText = money.GetComponentInChildren<Text>(); // Money

		// The secondary-item icon is the first Image under the items object's first child.
		// UpdateHUD swaps its sprite.
		itemsMain = items.transform.GetChild( 0 ).GetComponentInChildren<Image>(); // Items

		hudMenu.SetActive( true );
		hudMenuAnimator = hudMenu.GetComponent<Animator>();

		InitAvatarList();
		InitAvatarSpriteList();
	}

	/// <summary>
	/// Refreshes the gameplay overlay each frame: overall visibility, hearts, money counter,
	/// secondary item icon, climb gauge and aiming reticle. When the HUD should be hidden it fades
	/// out and returns early, so nothing below it updates in menus, during loading or during cut
	/// scenes.
	/// </summary>
	private void UpdateHUD()
	{
		// General HUD Show / Hide
		GameManager.GameState gamestate = GameManager.GetGameState();
		GameManager.InGameState ingamestate = GameManager.GetInGameState();
		// The HUD is visible only in Game state during Play, WeaponMenu or Dialog, and only while
		// no cut scene is playing.
		if( ( gamestate == GameManager.GameState.Game && ( ingamestate == GameManager.InGameState.Play || ingamestate == GameManager.InGameState.WeaponMenu || ingamestate ==  GameManager.InGameState.Dialog ) ) &&  ! CutSceneManager.Get().IsAnythingPlaying() ) {
			hudMenuAnimator.CrossFade( "FadeIn", 0.1f );
		} else {
			hudMenuAnimator.CrossFade( "FadeOut", 0.1f );
			return;
		}

		// Hearts below lifeMax are shown. Those with an index below life are opaque and the rest
		// are half transparent. Example with life 2.5 and lifeMax 4: hearts 0 to 2 are full (2 <
		// 2.5), heart 3 is dimmed, and hearts from index 4 on are hidden.
		for( int i = 0; i < lifeHearts.Length; i++ ) {
			if( i < SavedGame.Get().hero.lifeMax ) {
				lifeHearts[i].gameObject.SetActive( true );
				if( i < SavedGame.Get().hero.life ) {
					lifeHearts[i].color = Color.white;
				}
				else {
					lifeHearts[i].color = new Color( 1f, 1f, 1f, 0.5f );
				}
			}
			else {
				lifeHearts[i].gameObject.SetActive( false );
			}
		}
		// The heart bar stays faded in only while life is below its maximum.
		if( SavedGame.Get().hero.life < SavedGame.Get().hero.lifeMax ) {
			lifeAnimator.CrossFade( "FadeIn", 0.1f );
		}
		else {
			lifeAnimator.CrossFade( "FadeOut", 0.5f );
		}

		// Money
		if( Time.time > lastTimeMoneyUse + delayMoneyUsed ) {
			// Money fades out once delayMoneyUsed seconds have passed since the last
			// SetLastTimeMoneyUse.
			money.GetComponent<Animator>().CrossFade( "FadeOut", 0.5f );
		}
		else {
			money.GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		}
		// The text shows the value before this frame's step. The counter then moves one unit
		// toward the saved amount and stops changing once the two are equal.
		moneyText.text = "" + hudMoney;
		if( hudMoney > SavedGame.Get().hero.money ) {
			hudMoney--;
		}
		else if( hudMoney < SavedGame.Get().hero.money ) {
			hudMoney++;
		}

		// Inventory
		if( SavedGame.Get().controls.secondary == ItemName.Stones ) {
			// Only the listed secondary items change the icon. Any other value, such as Apple,
			// leaves the previous sprite in place.
			itemsMain.sprite = stoneSprite;
		}
		else if( SavedGame.Get().controls.secondary == ItemName.Arrow ) {
			itemsMain.sprite = arrowSprite;
		}
		else if( SavedGame.Get().controls.secondary == ItemName.Bomb ) {
			itemsMain.sprite = bombSprite;
		}
		else if( SavedGame.Get().controls.secondary == ItemName.Grapple ) {
			itemsMain.sprite = grappleSprite;
		}
		else if( SavedGame.Get().controls.secondary == ItemName.RegenFruit ) {
			itemsMain.sprite = fruitSprite;
		}
		else if( SavedGame.Get().controls.secondary == ItemName.Flute ) {
			itemsMain.sprite = fluteSprite;
		}
		else if( SavedGame.Get().controls.secondary == ItemName.MagneticArrow || SavedGame.Get().controls.secondary == ItemName.MagneticArrow2 ) {
			itemsMain.sprite = magneticSprite;
		}

		// Climb Energy
		climbForce.fillAmount = SavedGame.Get().hero.climbForce / SavedGame.Get().hero.climbForceMax;
		// The gauge is shown only while climb force is below its maximum and fades out once it is
		// full again.
		if( SavedGame.Get().hero.climbForce < SavedGame.Get().hero.climbForceMax ) {
			climbAnimator.CrossFade( "FadeIn", 0.1f );
		}
		else {
			climbAnimator.CrossFade( "FadeOut", 0.3f );
		}

		// Target
		if( MasterManager.playerControl.showTarget ) {
			// Hold times are indexed by the selected item's ItemName value, the same index used
			// below into hero.items.
			float[] times = MasterManager.playerControl.GetTimeSinceDown();
			int itemIndex = (int)MasterManager.playerControl.selectedItem;
	
			// Icones
			Transform anims = target.transform.Find( "targetAnim" );
			// All reticle variants are hidden first, and at most one is re-enabled for the
			// selected item. An item with no variant leaves them all hidden.
			for( int i = 0; i < anims.childCount; i++ ) { 
				anims.GetChild( i ).gameObject.SetActive( false );
			}
			Transform nextAnim = null;
			if( MasterManager.playerControl.selectedItem == ItemName.Arrow ) {
				nextAnim = anims.Find( "targetBow" );
			}
			if( MasterManager.playerControl.selectedItem == ItemName.Bomb ) {
				nextAnim = anims.Find( "targetBomb" );
			}
			if( MasterManager.playerControl.selectedItem == ItemName.Stones ) {
				nextAnim = anims.Find( "targetStone" );
			}
			if( MasterManager.playerControl.selectedItem == ItemName.MagneticArrow || MasterManager.playerControl.selectedItem == ItemName.MagneticArrow2 ) {
				nextAnim = anims.Find( "targetMagneticBow" );
			}
			if( MasterManager.playerControl.selectedItem == ItemName.Grapple ) {
				nextAnim = anims.Find( "targetGrapple" );
			}
			if( MasterManager.playerControl.selectedItem == ItemName.RegenFruit ) {
				nextAnim = anims.Find( "targetFruit" );
			}
			if( nextAnim != null ) {
				nextAnim.gameObject.SetActive( true );
			}

			// Munitions
			int muni = SavedGame.Get().hero.items[itemIndex].ammo;
			// An ammo value of -1 prints nothing instead of a number.
			target.GetComponentInChildren<Text>().text = ( muni == -1 ) ? "" : "" + muni;

			// Radiu
			float r = Mathf.Clamp( times[itemIndex] / SavedGame.Get().hero.items[itemIndex].charge, 0f, 1f );
			// r is the charge fraction, clamped to 0..1. The reticle shrinks from triple size to
			// normal as it charges: r = 0 gives scale 3, r = 0.5 gives 2 and r = 1 gives 1.
			float scale = 1f + ( 1f - r ) * 2f;
			target.transform.localScale = scale * Vector3.one;

			// Ennemie
			Vector3 worldPos = MasterManager.playerControl.GetCurrentTargetPosition();
			Vector3 pos = MasterManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint( worldPos );

			// Cacher si trop derrière le joueur
			if( pos.z < 0 ) {
				// A negative z from WorldToScreenPoint means the target is behind the camera.
				// Returning here skips the colour and alpha updates below, so the reticle keeps
				// last frame's values.
				return;
			}

			// Bouger target
           	float x = pos.x;
           	float y = Screen.height - pos.y;


			float z = 0.1f * Screen.width;
			Color c;
			c = new Color( 1f, 0f, 0f );
			// Colour by weapon distance: red when the distance is zero or less, white when it is
			// positive and below the item's range, orange at or beyond the range.
			float distance = MasterManager.playerControl.weaponDistance;
			if( distance > 0 && distance < SavedGame.Get().hero.items[itemIndex].range ) {
				c = new Color( 1f, 1f, 1f );
			}
			if( distance >= SavedGame.Get().hero.items[itemIndex].range ) {
				c = new Color( 1f, 0.5f, 0f );
			}
			nextAnim.GetComponent<Image>().color = c;
			// The reticle is fully opaque only when the charge is complete (r exactly 1), and a
			// quarter opaque otherwise.
			target.GetComponent<CanvasGroup>().alpha = ( r == 1f ? 1f : 0.25f );
		}
		else {
			target.GetComponent<CanvasGroup>().alpha = 0f;
		}
	}

	// HUD Menu
	private void SetActiveItemButton( GameObject go, bool b )
	{
		// The Button stays enabled whatever b is. Every child is shown or hidden to match b, then
		// "spirals" is re-shown, so that decoration stays visible on locked slots as well.
		go.GetComponent<Button>().enabled = true;
		for( int i = 0; i < go.transform.childCount; i++ ) {
			go.transform.GetChild( i ).gameObject.SetActive( b );
		}
		go.transform.Find( "spirals" ).gameObject.SetActive( true );
	}

	/// <summary>
	/// Runs the radial item menu while the in-game state is WeaponMenu: ammo counts, unlocked
	/// slots, closing input and stick selection. In any other state it only fades the menu out; the
	/// object stays active so the Animator can play the fade.
	/// </summary>
	private void UpdateItemMenuHUD()
	{
		if( gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.WeaponMenu ) {
			// Fade In Weapon Menu
			itemMenu.GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
	
			// Ammo
			itemMenu.transform.Find( "button (1)" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo; // fruit ( 5 / 5 )
			// Child names map to items: "button" is stone, (1) fruit, (2) flute, (3) grapple, (4)
			// apple, (5) arrow, (6) magnetic arrow and (7) bomb. The angle table below uses the
			// same mapping.
			itemMenu.transform.Find( "button (4)" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.Apple].ammo; // apple ( 5 / 5 )
			itemMenu.transform.Find( "button (5)" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo; // arrow ( 5 / 5 )
			itemMenu.transform.Find( "button (6)" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo; // magnetic arrow ( 5 / 5 )
			itemMenu.transform.Find( "button (7)" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo; // bomb ( 5 / 5 )

			// Icons
			SetActiveItemButton( itemMenu.transform.Find( "button" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.Stones].enabled ); // stone ( inf 1 / 5 )
			SetActiveItemButton( itemMenu.transform.Find( "button (1)" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.RegenFruit].enabled ); // fruit ( 5 / 5 )
			SetActiveItemButton( itemMenu.transform.Find( "button (2)" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.Flute].enabled ); // flute ( inf 1 / 5 )
			SetActiveItemButton( itemMenu.transform.Find( "button (3)" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled ); // grapple ( 5 / 5 )
			SetActiveItemButton( itemMenu.transform.Find( "button (4)" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.Apple].enabled ); // apple ( 5 / 5 )
			SetActiveItemButton( itemMenu.transform.Find( "button (5)" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled ); // arrow ( 5 / 5 )
			SetActiveItemButton( itemMenu.transform.Find( "button (6)" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].enabled ); // magnetic arrow ( 5 / 5 )
			SetActiveItemButton( itemMenu.transform.Find( "button (7)" ).gameObject, SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled ); // bomb ( 5 / 5 )

			// Show weapon menu
			itemMenu.SetActive( true );

			// Menu controls
			if( MasterManager.input.GetButtonDown( "UICancel" ) && GameManager.frameSinceInGameStateStart > 0 ) {
				GameManager.SetPlayInGameState();
			}
			// Both cancel buttons resume play, but only when
			// GameManager.frameSinceInGameStateStart is above zero. This keeps a press on the
			// state's first frame from closing the menu at once.
			if( MasterManager.input.GetButtonDown( "HackBack" ) && GameManager.frameSinceInGameStateStart > 0 ) {
				GameManager.SetPlayInGameState();
			}

			// Joystick and Keyboard item selection
			Vector2 axis = new Vector2( MasterManager.input.GetAxis( "Horizontal" ), MasterManager.input.GetAxis( "Vertical" ) );
			// Stick direction in degrees, in the range -180 to 180, with 0 pointing right and 90
			// pointing up.
			float angle = Mathf.Atan2( axis.y, axis.x ) / Mathf.PI * 180f;
			// Stick input shorter than 0.2 is a dead zone and leaves the current selection alone,
			// so the mouse or UI navigation can still choose.
			if( axis.magnitude > 0.2f ) {
				float angleSensitivity = 22.5f;
				// Eight 45-degree sectors, each running from centre - 22.5 inclusive to centre +
				// 22.5 exclusive. Example: axis (0.7, 0.7) gives 45 degrees and selects "button
				// (5)"; straight up gives 90 and selects "button".
				if( angle < angleSensitivity && angle >= -angleSensitivity ) {
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button (2)" ).gameObject );
				}
				else if( angle < 45f + angleSensitivity && angle >= 45f - angleSensitivity ) {
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button (5)" ).gameObject );
				}
				else if( angle < 90f + angleSensitivity && angle >= 90f - angleSensitivity ) {
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button" ).gameObject );
				}
				else if( angle < 135f + angleSensitivity && angle >= 135f - angleSensitivity ) {
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button (4)" ).gameObject );
				}
				else if( angle < -45f + angleSensitivity && angle >= -45f - angleSensitivity ) {
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button (6)" ).gameObject );
				}
				else if( angle < -90f + angleSensitivity && angle >= -90f - angleSensitivity ) {
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button (1)" ).gameObject );
				}
				else if( angle < -135f + angleSensitivity && angle >= -135f - angleSensitivity ) {
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button (7)" ).gameObject );
				}
				else {
					// What remains is the sector around 180/-180 degrees, pointing left, which
					// selects "button (3)".
					EventSystem.current.SetSelectedGameObject( itemMenu.transform.Find( "button (3)" ).gameObject );
				}
			}
		}
		else {
			// Fade Out Weapon Menu
			itemMenu.GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
			itemMenu.SetActive( true );
		}
	}

	// Message Hud
	public void SetMainHelp( string l )
	{
		// Builds the details text on the link main page: a yellow line "linkTitleHelp - <l>", then
		// the entry l + "Help" on the next line. For l = "map", the keys read are "linkTitleHelp",
		// "map" and "mapHelp".
		string t = "<color=\"#ffff00\">" + MasterManager.Get().globalLocalization.GetLine( "linkTitleHelp" ) + " - " + MasterManager.Get().globalLocalization.GetLine( l ) + "</color>\n" + MasterManager.Get().globalLocalization.GetLine( l + "Help" );

		linkMainHelpAnimator.GetComponentInChildren<Text>().text = t;
		linkMainHelpAnimator.CrossFade( "FadeIn", 0.15f );
	}

	public void UnsetMainHelp()
	{
		linkMainHelpAnimator.CrossFade( "FadeOut", 0.15f );
	}

	/// <summary>
	/// Puts mission i's localized name on the quest banner and fades it in. UpdateMessageHUD drives
	/// the same banner animator every frame.
	/// </summary>
	public void SetNewMission( int i )
	{
		mainQuestMessageAnimator.GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( SavedGame.Get().hero.missions[i].name );
		mainQuestMessageAnimator.CrossFade( "FadeIn", 0.1f );
	}

	/// <summary>
	/// Manages the quest banner and the unread-mission hint. The banner clip is not played in real
	/// time: its speed is zeroed and its position is set from questTime each frame, so holding
	/// questTime freezes it. A new banner starts only after the current one has passed the clip's
	/// end. Finished quests take priority over new ones, and at most one banner starts per frame.
	/// </summary>
	private void UpdateMessageHUD()
	{
		Mission[] m = SavedGame.Get().hero.missions;

		// test if has unread quests
		bool hasUnread = false;
		for( int i = 0; i < m.Length; i++ ) {
			// The hint counts missions that are enabled, unread and announced at least 2 seconds
			// of played time ago, so it follows the banner rather than appearing with it.
			if( m[i].enabled && ! m[i].read && m[i].advertisedNew && SavedGame.Get().playedTime > m[i].advertisedNewTime + 2f ) {
				hasUnread = true;
			}
		}
		if( hasUnread ) {
			// Reuses the help formatter to put the Inventory binding and the "newQuest" text into
			// the hint widget.
			SetHelp( "Inventory", "", "newQuest", hasUnreadMessageAnimator.transform.Find( "image" ).GetComponentInChildren<Image>(), hasUnreadMessageAnimator.GetComponentInChildren<Text>() );
			hasUnreadMessageAnimator.CrossFade( "FadeIn", 0.1f );
		}
		else {
			hasUnreadMessageAnimator.CrossFade( "FadeOut", 0.1f );
		}

		// Quest Messages
		mainQuestMessageAnimator.speed = 0f;
		// Clip position is questTime / 3, so a banner lasts 3 seconds; at questTime 1.5 the clip
		// is at its midpoint.
		mainQuestMessageAnimator.Play( "Appear", 0, questTime / 3f );

		// If is paused do nothing
		if( MasterManager.playerMasterPause() || this.GetFadeAlpha() > 0f ) {
			// While the player pause is on, or while the fade screen has any alpha, questTime does
			// not advance and no banner can start.
			return;
		}
		questTime += Time.deltaTime;

		// No Mater what quest has new information goes to it
		bool isAnyQuestDone = false;
		for( int i = 0; i < m.Length; i++ ) {
			if( m[i].enabled && m[i].done && ! m[i].advertisedDone ) {
				// A finished quest waits until the previous banner has ended; otherwise it is
				// announced on a later frame.
				if( mainQuestMessageAnimator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime > 1f ) {
					Debug.Log( "Finished Quest " + m[i].name );
					mainQuestMessageAnimator.GetComponentInChildren<Text>().text = "<color=\"" + doneQuestColor + "\">" + MasterManager.Get().globalLocalization.GetLine( "finishedQuest" ) + "</color>\n" + MasterManager.Get().globalLocalization.GetLine( SavedGame.Get().hero.missions[i].name );
					questTime = 0f;
					mainQuestMessageAnimator.Play( "Appear", 0, 0f );
					// Marks the quest fully handled, as announced done, announced new and read, so
					// neither the new-quest pass nor the unread hint picks it up again.
					m[i].advertisedDone = true;
					m[i].advertisedNew = true;
					m[i].read = true;
					// Setting i past the end stops the loop after the first quest announced this
					// frame.
					i = m.Length;
					isAnyQuestDone = true;
				}
			}
		}
		// A finished-quest banner started this frame, so the new-quest pass is skipped and cannot
		// overwrite it.
		if( isAnyQuestDone ) {
			return;
		}
		for( int i = 0; i < m.Length; i++ ) {
			if( m[i].enabled && ! m[i].read && ! m[i].advertisedNew ) {
				if( mainQuestMessageAnimator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime > 1f ) {
					Debug.Log( "Appear Quest " + m[i].name + " " + Time.time + " " + m.Length + " " + i + " " + Time.frameCount + " " + mainQuestMessageAnimator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime.ToString( "f3" ) );
					mainQuestMessageAnimator.GetComponentInChildren<Text>().text = "<color=\"" + newQuestColor + "\">" + MasterManager.Get().globalLocalization.GetLine( "newQuest" ) + "</color>\n" + MasterManager.Get().globalLocalization.GetLine( SavedGame.Get().hero.missions[i].name );
					questTime = 0f;
					mainQuestMessageAnimator.Play( "Appear", 0, 0f );
					// advertisedNewTime starts the 2-second delay before the unread hint may count
					// this quest.
					m[i].advertisedNew = true;
					m[i].advertisedNewTime = SavedGame.Get().playedTime;
					i = m.Length;
				}
			}
		}
	}
	// General menu functions

	private void ShowOnly( Animator a )
	{
		// Requests FadeOut on the four main pages, then FadeIn on the chosen one, so its last
		// request this frame is FadeIn. A null argument fades everything out. Only the animators
		// change; the GameObjects stay active.
		mainMenuAnimator.CrossFade( "FadeOut", 0.1f );
		optionsMenuAnimator.CrossFade( "FadeOut", 0.1f );
		saveMenuAnimator.CrossFade( "FadeOut", 0.1f );
		inGameMenuAnimator.CrossFade( "FadeOut", 0.1f );

		if( a != null ) {
			a.CrossFade( "FadeIn", 0.1f );
		}
	}

	private void ShowNone()
	{
		ShowOnly( null );
	}

	/// <summary>
	/// Leaves every menu layer (the pages, the control mapper and the modal panel) and sets
	/// GameManager back to Game state.
	/// </summary>
	public void CloseAllMenus()
	{
		ShowNone();
		controlMapper.Close( !false );
		ModalPanel.Instance().ClosePanel();
		GameManager.SetGameGameState();
	}

	/// <summary>
	/// Root pages set both menuState and menuStartState, which is how Back() later knows where
	/// Options and Load return. Clearing the selection lets UpdateAutoDefautSelect pick a fresh
	/// default.
	/// </summary>
	public void MainMenu()
	{
		ShowOnly( mainMenuAnimator );
		GameManager.SetMenuGameState();
		menuState = MenuState.MainMenu;
		menuStartState = MenuState.MainMenu;
		EventSystem.current.SetSelectedGameObject( null );
	}

	public void InGameMenu()
	{
		ShowOnly( inGameMenuAnimator );
		GameManager.SetMenuGameState();
		menuState = MenuState.InGameMenu;
		menuStartState = MenuState.InGameMenu;
		EventSystem.current.SetSelectedGameObject( null );
	}

	/// <summary>
	/// Back routing by page. Controls closes the mapper if it is open, and its close event then
	/// shows Options. Options and LoadMenu return to the root page stored in menuStartState.
	/// InGameMenu closes everything. MainMenu, SaveMenu and None have no branch, so Back leaves
	/// them unchanged.
	/// </summary>
	public void Back()
	{
		if( menuState == MenuState.Controls ) {
			if( controlMapper.isOpen ) {
				controlMapper.Close( ! false );
			}
		}
		else if( menuState == MenuState.Options ) {
			if( menuStartState == MenuState.MainMenu ) {
				MainMenu();
			}
			else {
				InGameMenu();
			}
		}
		else if( menuState == MenuState.InGameMenu ) {
			CloseAllMenus();
		}
		else if( menuState == MenuState.LoadMenu ) {
			if( menuStartState == MenuState.MainMenu ) {
				MainMenu();
			}
			else {
				InGameMenu();
			}
		}
	}

	// Menu Options
	public void OptionsMenu()
	{
		// Every control is reloaded from stored settings each time the page opens, so the page
		// reflects values changed elsewhere.
		ShowOnly( optionsMenuAnimator );
		// Turns keyboard and gamepad default selection back on; OpenControlMapper turns it off.
		autoDefaultSelect = true;
		menuState = MenuState.Options;
		optionsMenuMusic.value = PlayerPrefs.GetFloat( "MasterMusicVolume" );
		optionsMenuSound.value = PlayerPrefs.GetFloat( "MasterSoundVolume" );
		optionsMenuQuality.value = QualitySettings.GetQualityLevel();
		// The stored language and the dropdown index are inverse: preference 0 shows index 1, and
		// any other value shows index 0. SetLanguage writes the reverse mapping. With no stored
		// key, GetInt returns its default of 0.
		int lang = PlayerPrefs.GetInt( "Language" );
		if( lang == 0 ) {
			optionsMenuLanguage.value = 1; // French
		}
		else {
			optionsMenuLanguage.value = 0; // English
		}
		// Selects the entry whose size matches the current resolution. If none matches, the
		// dropdown keeps its previous value.
		for( int i = 0; i < resolutions.Count; i++ ) {
			if( resolutions[i].width == Screen.currentResolution.width ) {
				if( resolutions[i].height == Screen.currentResolution.height ) {
					optionsMenuResolution.value = i;
				}
			}
		}
	}

	/// <summary>
	/// Hides the pages and disables auto selection, so UpdateAutoDefautSelect does not override the
	/// mapper's own navigation each frame.
	/// </summary>
	public void OpenControlMapper()
	{
		ShowNone();
		autoDefaultSelect = false;
		controlMapper.Open();
		menuState = MenuState.Controls;
	}

	// Save Menu
	public void Load()
	{
		// Load and Save share the slot page and differ only in its title. menuState tells the row
		// click handler whether to load or write a slot. Both start ReadSaves to refresh the
		// previews.
		ShowOnly( saveMenuAnimator );
		menuState = MenuState.LoadMenu;
		saveMenu.transform.Find( "title" ).GetComponent<Text>().text = MasterManager.Get().globalLocalization.GetLine( "loadTitle" );
		ReadSaves();
	}

	/// <summary>
	/// Unlike Load, this also switches GameManager to Menu state.
	/// </summary>
	public void Save()
	{
		ShowOnly( saveMenuAnimator );
		GameManager.SetMenuGameState();
		menuState = MenuState.SaveMenu;

		saveMenu.transform.Find( "title" ).GetComponent<Text>().text = MasterManager.Get().globalLocalization.GetLine( "saveTitle" );
		ReadSaves();
	}

	// New Game
	public void Play()
	{
		// New-game order: close the menus, reset player data, write it to a new save slot, then
		// load the first level with a 2-second white fade. Saving before the load means the new
		// slot is written from the freshly reset data.
		CloseAllMenus();
		Debug.Log( "PLAY  !" );
		StoryManager.Get().InitPlayerData();
		SaveLoadManager.Get().CreateAndSaveNewSlot( false );
		StoryManager.Get().LoadLevel( MasterManager.firstLevel, null, true, true, Color.white, 2f );
	}

	public void Website()
	{
		Application.OpenURL( "http://www.studio.example/" );
	}

	public void Quit()
	{
		Application.Quit();
	}

	public void BackToMainMenu()
	{
		// Returns to the menu scene with a near-instant black fade and passes MasterManager's
		// SetMainMenu as the callback for LoadLevel.
		StoryManager.Get().LoadLevel( MasterManager.menuLevel, MasterManager.Get().SetMainMenu, false, false, Color.black, 0.01f );

	}

	/// <summary>
	/// Volumes are stored only in PlayerPrefs, under "MasterMusicVolume" and "MasterSoundVolume",
	/// and saved at once. OptionsMenu reads the same keys back.
	/// </summary>
	public void SetMusicVolume( float f )
	{
		Debug.Log( "Set Music volume to " + f );
		PlayerPrefs.SetFloat( "MasterMusicVolume", f );
		PlayerPrefs.Save();
	}

	public void SetSoundVolume( float f )
	{
		Debug.Log ( "Set SFX volume to " + f );
		PlayerPrefs.SetFloat( "MasterSoundVolume", f );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Dropdown index 0 stores preference 1 and index 1 stores 0. Any other index leaves the
	/// preference unchanged but still saves and refreshes localization.
	/// </summary>
	public void SetLanguage( int i )
	{
		if( i == 0 ) {
			PlayerPrefs.SetInt( "Language", 1 ); // French
		}
		else if( i == 1 ) {
			PlayerPrefs.SetInt( "Language", 0 ); // English
		}
		PlayerPrefs.Save();
		UpdateLocalization();
	}

	/// <summary>
	/// QualitySettings applies the level immediately. The PlayerPrefs.Save call flushes prefs but
	/// writes no quality key here.
	/// </summary>
	public void SetQuality( int i )
	{
		QualitySettings.SetQualityLevel( i );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// i indexes the deduplicated list built in Awake, so it must be below its Count. This method
	/// always passes fullscreen.
	/// </summary>
	public void SetResolution( int i )
	{
		Debug.Log( "Set res " + resolutions[i].width + "x" + resolutions[i].height );
		Screen.SetResolution( resolutions[i].width, resolutions[i].height, true );
		PlayerPrefs.Save();
	}

	// Cursor
	private void ShowCursor()
	{
		// Clears the cursor lock (CursorLockMode.None); ShowNoCursor below locks the cursor to the
		// centre of the view.
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.None;
	}

	private void ShowNoCursor()
	{
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Locked;
	}

	/// <summary>
	/// The lock is cleared only for mouse users, and only in Menu state, the item, flute and link
	/// menus, or a dialog that is offering answers. Loading and ordinary play lock the cursor.
	/// </summary>
	private void UpdateCursorVisibility()
	{
		if( gameState == GameManager.GameState.Menu ) {
			if( useMouse ) {
				ShowCursor();
			}
			else {
				ShowNoCursor();
			}
		}
		else if( gameState == GameManager.GameState.Loading ) {
			ShowNoCursor();
		}
		else if( inGameState == GameManager.InGameState.WeaponMenu || inGameState == GameManager.InGameState.FluteMenu || inGameState == GameManager.InGameState.LinkMenu || ( inGameState == GameManager.InGameState.Dialog && MasterManager.dialogPlayer.IsProposingAnswers() ) ) {
			if( useMouse ) {
				ShowCursor();
			}
			else {
				ShowNoCursor();
			}
		}
		else {
			ShowNoCursor();
		}
	}

	// Input device
	private void UpdateUseMouse()
	{
		// GetLastActiveController can return null before any input; the flags then keep their
		// previous values.
		Rewired.Controller controller = MasterManager.input.controllers.GetLastActiveController();
		// Stored before the new value is computed, so lastUseMouse and useMouse differ on exactly
		// the frame the player switches to or from the mouse.
		lastUseMouse = useMouse;
		if( controller != null ) {
			useKeyboard = controller.type == Rewired.ControllerType.Keyboard;
			useMouse = controller.type == Rewired.ControllerType.Mouse;
			useJoystick = controller.type == Rewired.ControllerType.Joystick;
		}
	}

	/// <summary>
	/// Keeps a keyboard or gamepad selection alive in menus. During loading and plain gameplay it
	/// clears the selection, so submit presses reach no button. With the mouse in use it also
	/// clears the selection and leaves choice to pointer hover.
	/// </summary>
	private void UpdateAutoDefautSelect()
	{
		// In Game state, only Dialog, FluteMenu, LinkMenu and WeaponMenu count as menus. Other
		// in-game states clear the selection and return.
		if( GameManager.GetGameState() == GameManager.GameState.Loading || ( GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() != GameManager.InGameState.Dialog && GameManager.GetInGameState() != GameManager.InGameState.FluteMenu && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu && GameManager.GetInGameState() != GameManager.InGameState.WeaponMenu ) ) {
			EventSystem.current.SetSelectedGameObject( null );
			return;
		}
		if( !autoDefaultSelect ) {
			return;
		}
		if( useMouse ) {
			EventSystem.current.SetSelectedGameObject( null );
		}
		if( !useMouse ) {
			GameObject selected = EventSystem.current.currentSelectedGameObject;
			GameObject root = autoDefaultSelectRoot;
			if( autoDefaultSelectTempRoot != null ) {
				root = autoDefaultSelectTempRoot;
			}
			// A new default is needed when nothing is selected, when the selection is inactive or
			// not interactable, or when it lies outside the current root. The interactable test
			// expects a Selectable on the selected object or below it.
			if( selected == null || !selected.activeInHierarchy || !selected.GetComponentInChildren<Selectable>().IsInteractable() || !selected.transform.IsChildOf( root.transform ) ) {
				Selectable[] selectables = root.GetComponentsInChildren<Selectable>();
				// Each interactable Selectable is selected in turn, and later ones overwrite
				// earlier ones, so the last interactable in hierarchy order ends up selected. If
				// none is interactable, the old selection remains.
				for( int i = 0; i < selectables.Length; i++ ) {
					if( selectables[i].IsInteractable() ) {
						EventSystem.current.SetSelectedGameObject( selectables[i].gameObject );
					}
				}
			}
		}
	}

	// General Update
	private void LateUpdate()
	{
		// Runs after gameplay Update, so the UI reflects the frame's final state. Order matters:
		// state is cached first for routines that read the fields, UpdateUseMouse runs before the
		// cursor, selection and help routines that read the device flags, and the fade image is
		// stepped last.
		gameState = GameManager.GetGameState();
		inGameState = GameManager.GetInGameState();

		// Relabels the save rows every frame and rebuilds them when SaveLoadManager's save count
		// changes.
		FillSaveSlotsUI();
		UpdateUseMouse();
		UpdateCursorVisibility();
		UpdateAutoDefautSelect();
		UpdateHUD();
		UpdateItemMenuHUD();
		UpdateHelp();
		UpdateLink();
		UpdateMessageHUD();

		// Saving icon
		if( SaveLoadManager.Get().isSaving ) {
			// The saving icon follows SaveLoadManager.isSaving, not this class's own isSaving
			// flag.
			savingAnimator.CrossFade( "FadeIn", 0.1f );
		}
		else {
			savingAnimator.CrossFade( "FadeOut", 0.1f );
		}

		// Fade Screen
		fadeImage.color = Utils.MoveTowardsColor( fadeImage.color, fadeGoal, fadeSpeed * Time.deltaTime );
	}

	// Item selection
	public void SelectItem( int i )
	{
		// The apple is eaten at once rather than equipped. If it has ammo and the hero is hurt, it
		// plays a sound, adds one life clamped to lifeMax and spends one apple; otherwise nothing
		// happens and the menu stays open. Example: life 2.5 of 3 becomes 3, not 3.5.
		if( i == (int)ItemName.Apple ) {
			if( SavedGame.Get().hero.items[i].ammo > 0 && SavedGame.Get().hero.life < SavedGame.Get().hero.lifeMax ) {
				Utils.Instantiate( "Prefabs/Sounds/appleSound" );
				SavedGame.Get().hero.life = Mathf.Clamp( SavedGame.Get().hero.life + 1f, 0f, SavedGame.Get().hero.lifeMax );
				SavedGame.Get().hero.items[i].ammo--;
			}
		}
		else if( SavedGame.Get().hero.items[i].enabled ) {
			// The item equipped before gets ActionNo before the swap. The chosen item then becomes
			// the secondary and play resumes. Locked items are ignored.
			MasterManager.playerControl.ActionNo( SavedGame.Get().controls.secondary );
			SavedGame.Get().controls.secondary = (ItemName)i;
			GameManager.SetPlayInGameState();
		}
	}

	// Dialogs
	public void InitDialogUI()
	{
		// Each answer row is a child of answerAnchor and must contain "label", "money" and
		// "money/labelMoney". SetAnswerNb(0) runs before dialogPanelRect is set, so it only hides
		// the rows and does not resize the panel.
		maxAnswer = answerAnchor.transform.childCount;
		SetAnswerNb( 0 );
		dialogPanelRect = dialogPanel.GetComponent<RectTransform>();
		// Base height is recorded here, before any resize by SetAnswerNb.
		defaultDialogPanelSize = dialogPanelRect.rect.height;
		dialogUI.SetActive( true );
		dialogPanel.SetActive( true );
		answerTexts = new List<Text>();
		answerMoneyTexts = new List<Text>();
		answerMoneyGameObjects = new List<GameObject>();
		for( int i = 0; i < maxAnswer; i++ ) {
			answerTexts.Add( answerAnchor.transform.GetChild( i ).Find( "label" ).GetComponent <Text>() );
			answerMoneyGameObjects.Add( answerAnchor.transform.GetChild( i ).Find( "money" ).gameObject );
			answerMoneyTexts.Add( answerAnchor.transform.GetChild( i ).Find( "money/labelMoney" ).GetComponent <Text>() );
		}
	}

	public void ShowDialogPanel()
	{
		dialogPanel.GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		dialogUI.SetActive( true );
	}

	public void CloseDialogPanel()
	{

		// The fade is requested only when the animator is active and enabled, so CrossFade is
		// never called on an inactive panel.
		if( dialogPanel.GetComponent<Animator>().isActiveAndEnabled ) {
			dialogPanel.GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
		}
	}

	/// <summary>
	/// Shows the first n answer rows, hides the rest and eases the panel top toward a height that
	/// fits them. Two answers fit the base height, each further answer adds 65 units, and a 25-unit
	/// margin is added. Example n = 4: target top = bottom + base + 130 + 25. The Lerp factor is 10
	/// * deltaTime, so the panel reaches the target only when this is called over several frames.
	/// </summary>
	public void SetAnswerNb( int n )
	{
		for( int i = 0; i < maxAnswer; i++ ) {
			if( i < n ) {
				answerAnchor.transform.GetChild( i ).gameObject.SetActive( true );

			}
			else {
				answerAnchor.transform.GetChild( i ).gameObject.SetActive( false );

			}
		}
		if( dialogPanelRect != null ) {
			n -= 2;
			if( n < 0 ) {
				n = 0;
			}
			dialogPanelRect.offsetMax = Vector2.Lerp( dialogPanelRect.offsetMax, new Vector2( dialogPanelRect.offsetMax.x, dialogPanelRect.offsetMin.y + defaultDialogPanelSize + n * 65f + 25f ), 10f * Time.deltaTime );
		}
	}

	public void Answer( int i )
	{
		Debug.Log( "Choose Answer " + i );
		MasterManager.dialogPlayer.SelectAnswer( i );
	}

	public void SetAnswer( int i, string text, int money )
	{
		answerTexts[i].text = text;
		// An answer is affordable when money <= hero.money. If it is not, the cost shows red and
		// the row's Button becomes non-interactable.
		answerMoneyTexts[i].text = ( money <= SavedGame.Get().hero.money ) ? "" + money : "<color=\"#ff0000\">" + money + "</color>";
		// Only a positive cost shows the coin box, and it also keeps the HUD money panel visible
		// for delayMoneyUsed seconds.
		if( money > 0 ) {
			answerMoneyGameObjects[i].SetActive ( true );
			SetLastTimeMoneyUse( );
		}
		else {
			answerMoneyGameObjects[i].SetActive ( false );
		}
		answerTexts[i].GetComponentInParent<Button>().interactable = ( money <= SavedGame.Get().hero.money );
	}

	// Help
	public bool IsCutSceneHelpVisible()
	{
		// True while the skip-sequence hint countdown is running.
		return ( timeBeforeCutSceneHelpDisappears > 0f );
	}

	/// <summary>
	/// These setters only store keys. UpdateHelp and UpdateSideHelp rebuild the hint text and icons
	/// from them each frame.
	/// </summary>
	public void SetHelp( string helpLabel )
	{
		this.helpKey = helpLabel;
	}

	public void SetLeftHelp( string helpLabel )
	{
		this.leftHelpKey = helpLabel;
	}

	public void SetRightHelp( string helpLabel )
	{
		this.rightHelpKey = helpLabel;
	}

	public void SetInfo( string infoLabel )
	{
		this.infoKey = infoLabel;
	}

	/// <summary>
	/// Also hides the help icon at once; with an empty key, UpdateHelp only clears the text and
	/// does not touch the icon.
	/// </summary>
	public void ClearHelp()
	{
		this.helpKey = "";
		helpImage.gameObject.SetActive( false );
	}

	public void ClearLeftHelp()
	{
		this.leftHelpKey = "";
	}

	public void ClearRightHelp()
	{
		this.rightHelpKey = "";
	}

	public void ClearInfo()
	{
		this.infoKey = "";
		infoImage.gameObject.SetActive( false );
	}

	/// <summary>
	/// Caches the help and info widgets and clears the help. It also starts with the three left
	/// tutorial rows hidden; UpdateSideHelp enables them for "tutoBo".
	/// </summary>
	private void InitHelp()
	{
		helpAnimator = help.GetComponent<Animator>();
		helpText = help.GetComponentInChildren<Text>();
		helpImage = help.transform.Find( "image" ).GetComponentInChildren<Image>();
		ClearHelp();
		infoAnimator = info.GetComponent<Animator>();
		infoText = info.GetComponentInChildren<Text>();
		infoImage = info.transform.Find( "image" ).GetComponentInChildren<Image>();
		info.transform.parent.gameObject.SetActive( true );

		leftHelpAnimator.transform.GetChild( 0 ).gameObject.SetActive( false );
		leftHelpAnimator.transform.GetChild( 1 ).gameObject.SetActive( false );
		leftHelpAnimator.transform.GetChild( 2 ).gameObject.SetActive( false );
	}

	/// <summary>
	/// The default verb is "use". The checks run in sequence and the last match wins. Look becomes
	/// "lookClosely" when the parent TextLauncher has a prerequisite dialog the player has already
	/// seen. LoadLevel and ActivateEnergySource read a component on the action object, which must
	/// be present.
	/// </summary>
	private string GetPlayerActionName( Action playerAction, GameObject playerActionObject )
	{
		string t = MasterManager.Get().globalLocalization.GetLine( "use" );
		if( playerAction == Action.OpenChest || playerAction == Action.OpenDoor || playerAction == Action.OpenDoorFromOtherSide ) {
			t = MasterManager.Get().globalLocalization.GetLine( "open" );
		}
		if( playerAction == Action.OpenSwitch ) {
			t = MasterManager.Get().globalLocalization.GetLine( "activate" );
		}
		if( playerAction == Action.Save ) {
			t = MasterManager.Get().globalLocalization.GetLine( "save" );
		}
		if( playerAction == Action.Speak ) {
			t = MasterManager.Get().globalLocalization.GetLine( "speak" );
		}
		if( playerAction == Action.Look ) {
			t = MasterManager.Get().globalLocalization.GetLine( "look" );
			// The TextLauncher is looked up on the parent, not on the action object. When the
			// parent has none, this is only logged and the plain "look" verb is kept.
			TextLauncher tl = playerActionObject.transform.parent.gameObject.GetComponent<TextLauncher>();
			if( tl == null ) {
				Debug.Log( "No Text Component in " + Utils.GetFullName( playerActionObject ) );
			}
			if( tl != null && tl.prerequisiteDialogKey != "" ) {
				if( SavedGame.Get().dialogs.ContainsKey( tl.prerequisiteDialogKey ) ) {
					t = MasterManager.Get().globalLocalization.GetLine( "lookClosely" );
				}
			}
		}
		if( playerAction == Action.Turtle ) {
			t = MasterManager.Get().globalLocalization.GetLine( "callTurtle" );
		}
		if( playerAction == Action.Swim ) {
			t = MasterManager.Get().globalLocalization.GetLine( "leaveTurtle" );
		}
		if( playerAction == Action.LoadLevel ) {
			t = MasterManager.Get().globalLocalization.GetLine( "loadLevelTo" ) + " " + MasterManager.Get().globalLocalization.GetLine( playerActionObject.GetComponent<LevelLoader>().levelName );
		}
		if( playerAction == Action.ActivateEnergySource ) {
			t = MasterManager.Get().globalLocalization.GetLine( playerActionObject.GetComponent<EnergySource>().GetActionNameKey() );
		}
		return t;
	}

	/// <summary>
	/// Builds the main hint each frame. A pending interaction overrides everything; otherwise
	/// helpKey picks a static hint, then two one-off reminders are tried, and else the text is
	/// cleared. The hint fades in only during normal play with non-empty text. This method also
	/// drives the skip-sequence hint, the help bar and the side panels.
	/// </summary>
	private void UpdateHelp()
	{
		// Dynamic help
		if( MasterManager.playerControl != null && MasterManager.playerControl.action != Action.None ) {
			// The verb is already localized, so it is passed with localize set to false and shown
			// as is after the Fire1 binding.
			SetHelp( "Fire1", "", GetPlayerActionName( MasterManager.playerControl.action, MasterManager.playerControl.actionObject ), helpImage, helpText, false );
		}
		else {
			// Static Help
			if( helpKey == "move" ) {
				SetHelp( "Horizontal", "Vertical", "helpMove", helpImage, helpText );
			}
			else if( helpKey == "jump" ) {
				SetHelp( "Jump", "", "helpJump", helpImage, helpText );
			}
			else if( helpKey == "crouch" ) {
				SetHelp( "Crouch", "", "helpCrouch", helpImage, helpText );
			}
			else if( helpKey == "look" && !SavedGame.Get().dialogs.ContainsKey( "intro002" ) && !CutSceneManager.Get().IsAnythingPlaying () ) {
				// The look hint stops once dialog "intro002" has been seen, and is skipped while a
				// cut scene plays. The chain then continues to the later branches.
				SetHelp( "Mouse X", "Mouse Y", "helpLook", helpImage, helpText );
			}
			else if( helpKey == "action" ) {
				SetHelp( "Fire1", "", "activate", helpImage, helpText );
			}
			else if( helpKey == "climbDown" && SavedGame.Get().hero.items[(int)ItemName.MagneticArrow2].enabled ) {
				// climbDown applies only once MagneticArrow2 is enabled; before that, the key
				// falls through to the later branches.
				SetHelp( "Crouch", "", "helpClimbDown", helpImage, helpText );
			}
			else if( helpKey == "climbFall" ) {
				SetHelp( "Crouch", "", "helpClimbFall", helpImage, helpText );
			}
			else if( helpKey == "attack" ) {
				SetHelp( "Fire1", "", "helpAttack", helpImage, helpText );
			}
			else if( helpKey == "megaAttack" ) {
				SetHelp( "Fire1", "", commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine( "helpHold" ) + " ] " + commandPost + MasterManager.Get().globalLocalization.GetLine( "helpMegaAttack" ), helpImage, helpText, false );
			}
			else if( helpKey == "shield" ) {
				SetHelp( "Block", "", "helpBlock", helpImage, helpText );
			}
			else if( ( SavedGame.Get().inventory.ContainsKey( "link" ) && !SavedGame.Get().story.ContainsKey( "linkUsed" ) ) ) {
				// Reminders shown until a story flag is set: the link hint until "linkUsed", and
				// the item-menu hint until "itemMenuOpened".
				SetHelp( "Inventory", "", "helpLink", helpImage, helpText );
			}
			else if( ( SavedGame.Get().inventory.ContainsKey( "apple" ) && !SavedGame.Get().story.ContainsKey( "itemMenuOpened" ) ) ) {
				SetHelp( "Item Menu", "", "helpApple", helpImage, helpText );
			}
			else {
				// An empty text is what hides the hint in the visibility check below.
				helpText.text = "";
			}
		}

		// Show help
		if( gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.Play && helpText.text != "" ) {
			helpAnimator.CrossFade( "FadeIn", 0.1f );
			help.SetActive( true );
		}
		else {
			helpAnimator.CrossFade( "FadeOut", 0.1f );
			help.SetActive( true );
		}

		// Show Skip Sequence Help
		if( MasterManager.input.GetButtonDown( "Fire1" ) && MasterManager.cutSceneManager.IsPlaying() && GameManager.GetGameState() == GameManager.GameState.Game && CutSceneManager.Get().IsCurrentSceneEscapable() ) {
			// A Fire1 press in a skippable cut scene, in Game state, restarts the 2-second window.
			// When no cut scene is playing, the window is cleared.
			timeBeforeCutSceneHelpDisappears = 2f;
		}
		else if( ! MasterManager.cutSceneManager.IsPlaying() ) {
			timeBeforeCutSceneHelpDisappears = 0f;
		}
		timeBeforeCutSceneHelpDisappears -= Time.deltaTime;
		if( timeBeforeCutSceneHelpDisappears < 0f ) {
			timeBeforeCutSceneHelpDisappears = 0f;
		}
		if( timeBeforeCutSceneHelpDisappears > 0f ) {
			// The skip hint uses the info widget, so it can show alongside the regular help.
			SetHelp( "Fire1", "", "helpSkipSequence", infoImage, infoText );
			if( infoAnimator.isActiveAndEnabled ) {
				infoAnimator.CrossFade( "FadeIn", 0.1f );
			}
			info.SetActive( true );
		}
		else {
			if( infoAnimator.isActiveAndEnabled ) {
				infoAnimator.CrossFade( "FadeOut", 0.1f );
			}
			info.SetActive( true );
		}

		// Show Help Bar
		UpdateHelpBar();

		// Update Sides Helps
		UpdateSideHelp();
	}

	/// <summary>
	/// Left panel: fills three tutorial rows for "tutoBo" and is shown only in normal play. Right
	/// panel: fills up to four rows for the item chosen in the link inventory and is shown only on
	/// that tab. Other key values leave the rows as they were last filled.
	/// </summary>
	private void UpdateSideHelp()
	{
		if( leftHelpKey == "tutoBo" ) {
			SetHelp( "Fire1", "", "helpAttack", leftHelpAnimator.transform.GetChild( 0 ).Find( "image" ).GetComponent<Image>(), leftHelpAnimator.transform.GetChild( 0 ).Find( "text" ).GetComponent<Text>() );
			string t = commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine( "helpHold" ) + " ] " + commandPost + MasterManager.Get().globalLocalization.GetLine( "helpMegaAttack" );
			SetHelp( "Fire1", "", t, leftHelpAnimator.transform.GetChild( 1 ).Find( "image" ).GetComponent<Image>(), leftHelpAnimator.transform.GetChild( 1 ).Find( "text" ).GetComponent<Text>(), false );
			SetHelp( "Block", "", "helpBlock", leftHelpAnimator.transform.GetChild( 2 ).Find( "image" ).GetComponent<Image>(), leftHelpAnimator.transform.GetChild( 2 ).Find( "text" ).GetComponent<Text>() );
			leftHelpAnimator.transform.GetChild( 0 ).gameObject.SetActive( true );
			leftHelpAnimator.transform.GetChild( 1 ).gameObject.SetActive( true );
			leftHelpAnimator.transform.GetChild( 2 ).gameObject.SetActive( true );
		}
		// The fade depends only on the state and a non-empty key, so an unrecognised left key
		// still fades the panel in with its previous rows.
		if( gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.Play && leftHelpKey != "" ) {
			leftHelpAnimator.CrossFade( "FadeIn", 0.1f );
			help.SetActive( true );
		}
		else {
			leftHelpAnimator.CrossFade( "FadeOut", 0.1f );
			help.SetActive( true );
		}

		if( rightHelpKey == "apple" ) {
			SetHelp( "", "", "helpManual", rightHelpAnimator.transform.GetChild( 0 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 0 ).Find( "text" ).GetComponent<Text>() );
			SetHelp( "Item Menu", "", "helpWeaponSelectionMenu", rightHelpAnimator.transform.GetChild( 1 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 1 ).Find( "text" ).GetComponent<Text>() );
			rightHelpAnimator.transform.GetChild( 0 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 1 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 2 ).gameObject.SetActive( false );
			rightHelpAnimator.transform.GetChild( 3 ).gameObject.SetActive( false );
		}
		else if( rightHelpKey == "regenFruit" ) {
			SetHelp( "", "", "helpManual", rightHelpAnimator.transform.GetChild( 0 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 0 ).Find( "text" ).GetComponent<Text>() );
			SetHelp( "Item Menu", "", "helpWeaponSelectionMenu", rightHelpAnimator.transform.GetChild( 1 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 1 ).Find( "text" ).GetComponent<Text>() );
			string t = commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine( "helpHold" ) + " ] " + commandPost + MasterManager.Get().globalLocalization.GetLine( "helpAim" );
			SetHelp( "Fire2", "", t, rightHelpAnimator.transform.GetChild( 2 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 2 ).Find( "text" ).GetComponent<Text>(), false );
			rightHelpAnimator.transform.GetChild( 0 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 1 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 2 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 3 ).gameObject.SetActive( false );
		}
		else if( rightHelpKey == "bo" ) {
			SetHelp( "", "", "helpManual", rightHelpAnimator.transform.GetChild( 0 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 0 ).Find( "text" ).GetComponent<Text>() );
			SetHelp( "Fire1", "", "helpAttack", rightHelpAnimator.transform.GetChild( 1 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 1 ).Find( "text" ).GetComponent<Text>() );
			string t = commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine( "helpHold" ) + " ] " + commandPost + MasterManager.Get().globalLocalization.GetLine( "helpMegaAttack" );
			SetHelp( "Fire1", "", t, rightHelpAnimator.transform.GetChild( 2 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 2 ).Find( "text" ).GetComponent<Text>(), false );
			rightHelpAnimator.transform.GetChild( 0 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 1 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 2 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 3 ).gameObject.SetActive( false );
		}
		else if( rightHelpKey == "magneticGauntlet" ) {
			SetHelp( "", "", "helpManual", rightHelpAnimator.transform.GetChild( 0 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 0 ).Find( "text" ).GetComponent<Text>() );
			SetHelp( "Jump", "", "helpClimbUp", rightHelpAnimator.transform.GetChild( 1 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 1 ).Find( "text" ).GetComponent<Text>() );
			SetHelp( "Crouch", "", "helpClimbDown", rightHelpAnimator.transform.GetChild( 2 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 2 ).Find( "text" ).GetComponent<Text>() );
			SetHelp( "Crouch", "", "helpClimbFall", rightHelpAnimator.transform.GetChild( 3 ).Find( "image" ).GetComponent<Image>(), rightHelpAnimator.transform.GetChild( 3 ).Find( "text" ).GetComponent<Text>() );
			rightHelpAnimator.transform.GetChild( 0 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 1 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 2 ).gameObject.SetActive( true );
			rightHelpAnimator.transform.GetChild( 3 ).gameObject.SetActive( true );
		}
		if( gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.LinkMenu && linkState == LinkState.Inventory && rightHelpKey != "" ) {
			rightHelpAnimator.CrossFade( "FadeIn", 0.1f );
			help.SetActive( true );
		}
		else {
			rightHelpAnimator.CrossFade( "FadeOut", 0.1f );
			help.SetActive( true );
		}
	}

	/// <summary>
	/// Only keyboard and gamepad users get this bar; with the mouse, the bar keeps whatever fade it
	/// already had.
	/// </summary>
	private void UpdateWeaponMenuHelpBar()
	{
		if( useKeyboard || useJoystick ) {
			SetHelp( "UISubmit", "", "helpMenuSelect", helpBarAnimator.transform.Find( "bar/help/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help/text" ).GetComponent<Text>() );
			SetHelp( "UICancel", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help2/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help2/text" ).GetComponent<Text>() );
			helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( true );
			helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( true );
			SetHelp( "Item Menu", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help3/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help3/text" ).GetComponent<Text>() );
			helpBarAnimator.transform.Find( "bar/help4" ).gameObject.SetActive( false );
			helpBarAnimator.CrossFade( "FadeIn", 0.1f );
		}
	}

	/// <summary>
	/// Picks bar entries for the current link tab and device. For keyboard and gamepad, Main offers
	/// select and back, Map offers zoom in, zoom out and back, and other tabs only back. Mouse
	/// users see the scroll-wheel and "HackBack" bindings instead.
	/// </summary>
	private void UpdateLinkMenuHelpBar()
	{
		if( useKeyboard || useJoystick ) {
			if( linkState == LinkState.Main ) {
				SetHelp( "UISubmit", "", "helpMenuSelect", helpBarAnimator.transform.Find( "bar/help/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help/text" ).GetComponent<Text>() );
				SetHelp( "UICancel", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help2/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help2/text" ).GetComponent<Text>() );
				helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( true );
				helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( false );
				helpBarAnimator.transform.Find( "bar/help4" ).gameObject.SetActive( false );
				helpBarAnimator.CrossFade( "FadeIn", 0.1f );
			}
			else if( linkState == LinkState.Map ) {
				SetHelp( "UIZoomIn", "", "helpMapZoomIn", helpBarAnimator.transform.Find( "bar/help/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help/text" ).GetComponent<Text>() );
				SetHelp( "UIZoomOut", "", "helpMapZoomOut", helpBarAnimator.transform.Find( "bar/help2/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help2/text" ).GetComponent<Text>() );
				SetHelp( "UICancel", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help3/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help3/text" ).GetComponent<Text>() );
				helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( true );
				helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( true );
				helpBarAnimator.transform.Find( "bar/help4" ).gameObject.SetActive( false );
				helpBarAnimator.CrossFade( "FadeIn", 0.1f );
			}
			else {
				SetHelp( "UICancel", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help/text" ).GetComponent<Text>() );
				helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( false );
				helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( false );
				helpBarAnimator.transform.Find( "bar/help4" ).gameObject.SetActive( false );
				helpBarAnimator.CrossFade( "FadeIn", 0.1f );
			}
		}
		else if( useMouse ) {
			if( linkState == LinkState.Map ) {
				SetHelp( "Mouse ScrollWheel", "", "helpMapZoom", helpBarAnimator.transform.Find( "bar/help/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help/text" ).GetComponent<Text>() );
				SetHelp( "HackBack", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help2/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help2/text" ).GetComponent<Text>() );
				helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( true );
				helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( false );
				helpBarAnimator.transform.Find( "bar/help4" ).gameObject.SetActive( false );
				helpBarAnimator.CrossFade( "FadeIn", 0.1f );
			}
			else {
				SetHelp( "HackBack", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help/text" ).GetComponent<Text>() );
				helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( false );
				helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( false );
				helpBarAnimator.transform.Find( "bar/help4" ).gameObject.SetActive( false );
				helpBarAnimator.CrossFade( "FadeIn", 0.1f );
			}
		}
		else {
			helpBarAnimator.CrossFade( "FadeOut", 0.1f );
		}
	}

	/// <summary>
	/// Chooses the help bar for the current screen. It fades out outside Game and Menu states, and
	/// during gameplay with no menu open.
	/// </summary>
	private void UpdateHelpBar()
	{
		if( GameManager.GetGameState() == GameManager.GameState.Game ) {
			if( GameManager.GetInGameState() == GameManager.InGameState.LinkMenu ) {
				UpdateLinkMenuHelpBar();
			}
			else if( GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu ) {
				UpdateWeaponMenuHelpBar();
			}
			else {
				helpBarAnimator.CrossFade( "FadeOut", 0.1f );
			}
		}
		else if( GameManager.GetGameState() == GameManager.GameState.Menu ) {
			if( useKeyboard || useJoystick ) {
				SetHelp( "UISubmit", "", "helpMenuSelect", helpBarAnimator.transform.Find( "bar/help/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help/text" ).GetComponent<Text>() );
				// The title page has nowhere to go back to, so only the select entry is shown
				// there.
				if( menuState == MenuState.MainMenu ) {
					helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( false );
					helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( false );
				}
				else {
					SetHelp( "UICancel", "", "helpMenuBack", helpBarAnimator.transform.Find( "bar/help2/image" ).GetComponent<Image>(), helpBarAnimator.transform.Find( "bar/help2/text" ).GetComponent<Text>() );
					helpBarAnimator.transform.Find( "bar/help2" ).gameObject.SetActive( true );
					helpBarAnimator.transform.Find( "bar/help3" ).gameObject.SetActive( false );
				}
				helpBarAnimator.transform.Find( "bar/help4" ).gameObject.SetActive( false );
				helpBarAnimator.CrossFade( "FadeIn", 0.1f );
			}
			else {
				helpBarAnimator.CrossFade( "FadeOut", 0.1f );
			}
		}
		else {
			helpBarAnimator.CrossFade( "FadeOut", 0.1f );
		}
	}

	private void SetHelp( string command1, string command2, string textLine, Image image, Text text )
	{
		SetHelp( command1, command2, textLine, image, text, true );
	}

	/// <summary>
	/// Formats one hint row. It looks up the bound controls for one action or a pair, writes the
	/// text (localized unless localize is false), then chooses between an icon and inline key text
	/// by searching the lowercase binding labels. Mouse bindings get a sprite; otherwise the icon
	/// is hidden and the bindings are put before the text.
	/// </summary>
	private void SetHelp( string command1, string command2, string textLine, Image image, Text text, bool localize )
	{
		string t = "";
		if( command2 == "" ) {
			t = AllCommands( command1 );
		}
		else {
			t = AllCommandsDouble( command1, command2 );
		}
		// Matching runs on lowercase text built from Rewired element names, each followed by a
		// space; the keyboard test below relies on those spaces.
		string tc = t.ToLower();
		image.gameObject.SetActive( true );
		text.text = textLine;
		if( localize ) {
			text.text = MasterManager.Get().globalLocalization.GetLine( textLine );
		}
		// Checks go from specific to general: "left mouse button" and "right mouse button" would
		// also match "mouse", so they come first.
		if( tc.Contains( "left mouse button") ) {
			image.sprite = lmbSprite;
		}
		else if( tc.Contains( "right mouse button" ) ) {
			image.sprite = rmbSprite;
		}
		else if( tc.Contains( "mouse wheel" ) ) {
			image.sprite = mmbSprite;
		}
		else if( tc.Contains( "mouse") ) {
			image.sprite = mouseSprite;
		}
		else if( tc.Contains( "q " ) && tc.Contains( "d " ) && tc.Contains( "z " ) && tc.Contains( "s " ) && tc.Contains( "a " ) && tc.Contains( "w " ) ) {
			// A label list containing Q, D, Z, S, A and W, each followed by a space, is treated as
			// movement on both keyboard layouts and replaced with the fixed "W A S D | Z Q S D"
			// text.
			image.gameObject.SetActive( false );
			text.text = commandPre + "W A S D" + commandPost + " | " + commandPre + "Z Q S D" + commandPost + " " + text.text;
		} 
		else {
			image.gameObject.SetActive( false );
			text.text = t + text.text;
		}
	}

	string AllCommands( string actionName )
	{
		// Joystick labels are used only when the last device was a gamepad; otherwise keyboard and
		// mouse bindings are combined.
		if( useJoystick ) {
			return AllCommandsJoystick( actionName );
		}
		else {
			return AllCommandsMouseKeyboard( actionName );
		}
	}

	string AllCommandsDouble( string actionName, string actionName2 )
	{
		if( useJoystick ) {
			return AllCommandsDoubleJoystick( actionName, actionName2 );
		}
		else {
			return AllCommandsDoubleMouseKeyboard( actionName, actionName2 );
		}
	}

	string AllCommandsJoystick( string actionName )
	{
		return commandPre + AllCommandsLabel( actionName, Rewired.ControllerType.Joystick ) + commandPost;
	}

	string AllCommandsDoubleJoystick( string actionName, string actionName2 )
	{
		string s = AllCommandsLabel( actionName, Rewired.ControllerType.Joystick );
		string s2 = AllCommandsLabel( actionName2, Rewired.ControllerType.Joystick );

		// Two axes bound to the same stick give the same label after SimplifyName, and the label
		// is then shown once. Example: "Left Stick X" and "Left Stick Y" both become "Left Stick".
		if( s != s2 ) {
			s = s + s2;
		}

		return commandPre + s + commandPost;
	}

	string AllCommandsMouseKeyboard( string actionName )
	{
		string k = AllCommandsLabel( actionName, Rewired.ControllerType.Keyboard );
		string m = AllCommandsLabel( actionName, Rewired.ControllerType.Mouse );

		string text = k;
		// When both keyboard and mouse bindings exist, the result reads "keys or mouse", each part
		// wrapped in the command colour. With neither, the result is just the empty colour tags.
		if( m != "" && k != "" ) {
			text = commandPre + k + commandPost + " or " + commandPre + m + commandPost;
		} else if( m != "" ) {
			text = commandPre + m + commandPost;
		} else {
			text = commandPre + k + commandPost;
		}

		return text;
	}

	string AllCommandsDoubleMouseKeyboard( string actionName, string actionName2 )
	{
		string k = AllCommandsLabel( actionName, Rewired.ControllerType.Keyboard );
		string k2 = AllCommandsLabel( actionName2, Rewired.ControllerType.Keyboard );

		// Equal labels merge as in the joystick case, and different ones are joined end to end.
		// Example: labels "A D " and "W S " give "A D W S ".
		if( k != k2 ) {
			k = k + k2;
		}

		string m = AllCommandsLabel( actionName, Rewired.ControllerType.Mouse );
		string m2 = AllCommandsLabel( actionName2, Rewired.ControllerType.Mouse );

		if( m != m2 ) {
			m = m + m2;
		}

		string text = k;
		if( m != "" && text != "" ) {
			text = commandPre + text + commandPost + " or " + commandPre + m + commandPost;
		} else if( m != "" ) {
			text = commandPre + m + commandPost;
		} else {
			text = commandPre + text + commandPost;
		}

		return text;
	}

	string AllCommandsLabel( string actionName, Rewired.ControllerType t )
	{
		string text = "";
		// Lists each element mapped to the action for that controller type, simplified and
		// followed by a space. An action with no mapping gives an empty string.
		foreach( Rewired.ActionElementMap action in MasterManager.input.controllers.maps.ElementMapsWithAction( t, actionName, true ) ) {
			text = text + SimplifyName( action.elementIdentifierName ) + " ";
		}

		return text;
	}

	private string SimplifyName( string s )
	{
		for( int i = 0; i < simplifyableStrings.Length; i++ ) {
			// Only the first matching suffix is removed, and a name shorter than a suffix skips
			// that suffix. Example: "Right Stick Horizontal" becomes "Right Stick".
			if( s.Length >= simplifyableStrings[i].Length ) {
				string u = s.Substring( s.Length - simplifyableStrings[i].Length, simplifyableStrings[i].Length );
				if( u.ToLower() == simplifyableStrings[i].ToLower() ) {
					return s.Substring( 0, s.Length - simplifyableStrings[i].Length );
				}
			}
		}
		return s;
	}

	// Link Menu
	private void InitLink()
	{
		// Activates the link menu and its seven tab panels, caches their Animators, starts on the
		// Main tab and creates render textures for the background and avatar cameras. It also
		// collects the map's floor buttons and legend rows, plus the link page's hearts and
		// collection tab buttons, by child path.
		linkMenu.gameObject.SetActive( true );
		linkMenuAnimator = linkMenu.GetComponent<Animator>();
		linkMenu.transform.Find( "main" ).gameObject.SetActive( true );
		linkMenu.transform.Find( "missions" ).gameObject.SetActive( true );
		linkMenu.transform.Find( "map" ).gameObject.SetActive( true );
		linkMenu.transform.Find( "animals" ).gameObject.SetActive( true );
		linkMenu.transform.Find( "flowers" ).gameObject.SetActive( true );
		linkMenu.transform.Find( "paintings" ).gameObject.SetActive( true );
		linkMenu.transform.Find( "inventory" ).gameObject.SetActive( true );

		linkMainAnimator = linkMenu.transform.Find( "main" ).GetComponent<Animator>();
		linkMissionsAnimator = linkMenu.transform.Find( "missions" ).GetComponent<Animator>();
		linkMapAnimator = linkMenu.transform.Find( "map" ).GetComponent<Animator>();
		linkAnimalsAnimator = linkMenu.transform.Find( "animals" ).GetComponent<Animator>();
		linkFlowersAnimator = linkMenu.transform.Find( "flowers" ).GetComponent<Animator>();
		linkPaintingsAnimator = linkMenu.transform.Find( "paintings" ).GetComponent<Animator>();
		linkInventoryAnimator = linkMenu.transform.Find( "inventory" ).GetComponent<Animator>();
		linkMainHelpAnimator = linkMenu.transform.Find( "main/details" ).GetComponent<Animator>();

		// Start with Main
		linkState = LinkState.Main;
		LinkShowOnly( linkMainAnimator );
		UnsetMainHelp();

		// Link Camera
		linkCamera.targetTexture = new RenderTexture( Screen.width, Screen.height, 16 );
		// The background camera renders into a texture the size of the screen at startup, shown by
		// the "background" RawImage. UpdateLink calls Render on it explicitly.
		linkCamera.backgroundColor = new Color( 1f, 1f, 1f, 1f );
		RawImage background = linkMenu.transform.Find( "background" ).GetComponent<RawImage>();
		background.texture = linkCamera.targetTexture;

		// Avatar backgroudn
		avatarCamera.targetTexture = new RenderTexture( Screen.height, Screen.height, 16, RenderTextureFormat.ARGB32 );
		// A square texture, Screen.height on each side, with a transparent clear colour, so only
		// the avatar is drawn over the main page.
		avatarCamera.backgroundColor = new Color( 0f, 0f, 0f, 0f );
		background = linkMenu.transform.Find( "main/backgroundAvatar" ).GetComponent<RawImage>();
		background.texture = avatarCamera.targetTexture;

		// Map
		map = gameObject.GetComponent<MapCamera>();
		mapCamera = map.GetCamera();

		// Fetch all grounds
		Transform t = linkMapAnimator.transform.Find( "ground" );
		// The order of the "ground" children is the floor order UpdateLinkMap uses.
		for( int i = 0; i < t.childCount; i++ ) {
			grounds.Add( t.GetChild( i ) );
		}
		groundAvatar = linkMapAnimator.transform.Find( "groundAvatar" ).GetComponent<RectTransform>();

		// Fetch all legends
		t = linkMapAnimator.transform.Find( "legend" );
		for( int i = 0; i < t.childCount; i++ ) {
			legends.Add( t.GetChild( i ) );
		}

		// Link Life
		List<Image> tempList = new List<Image>( linkLife.GetComponentsInChildren<Image>() );
		// Same root-image removal as for the HUD hearts.
		tempList.RemoveAt( 0 );
		linkLifeHearts = tempList.ToArray();
		Debug.Log( "Init Life Heart Link " + linkLifeHearts.Length );

		// Link Buttons
		flowersButton = linkMenu.transform.Find( "main/buttons/flowers" ).gameObject;
		animalsButton = linkMenu.transform.Find( "main/buttons/animals" ).gameObject;
		paintingsButton = linkMenu.transform.Find( "main/buttons/paintings" ).gameObject;
	}

	private void HideLinkMenu()
	{
		linkMenuAnimator.Play( "FadeOut" );
	}

	private void ShowLinkMenu()
	{
		linkMenuAnimator.Play( "FadeIn" );
	}

	/// <summary>
	/// Back from a sub-tab goes to Main. Back from Main leaves the link menu and resumes play.
	/// </summary>
	private void LinkBack()
	{
		Debug.Log( "Link Back" );
		if( linkState == LinkState.Main ) {
			GameManager.SetPlayInGameState();
		}
		else {
			SetLinkMainState();
		}
	}

	public void SetLinkMainState()
	{
		linkState = LinkState.Main;
		LinkShowOnly( linkMainAnimator );
	}

	public void SetLinkMessageState()
	{
		linkState = LinkState.Messages;
		LinkShowOnly( linkMissionsAnimator );
		// Reopening a tab restores its preview and its keyboard selection from the last chosen
		// row, if there is one.
		if( missionsSelectedItem != -1 ) {
			UpdateLinkMissionsPreview( missionsSelectedItem );
			EventSystem.current.SetSelectedGameObject( missionGridLayout.GetChild( missionsSelectedItem ).gameObject );
		}
	}

	public void SetLinkInventoryState()
	{
		linkState = LinkState.Inventory;
		LinkShowOnly( linkInventoryAnimator );
		if( inventorySelectedItem != -1 ) {
			UpdateLinkInventoryPreview( inventorySelectedItem );
			EventSystem.current.SetSelectedGameObject( inventoryGridLayout.GetChild( inventorySelectedItem ).gameObject );
		}
	}

	public void SetLinkMapState()
	{
		linkState = LinkState.Map;
		LinkShowOnly( linkMapAnimator );
	}

	public void SetLinkAnimalsState()
	{
		linkState = LinkState.Animals;
		LinkShowOnly( linkAnimalsAnimator );
		if( animalsSelectedItem != -1 ) {
			UpdateLinkAnimalsPreview( animalsSelectedItem );
			EventSystem.current.SetSelectedGameObject( animalGridLayout.GetChild( animalsSelectedItem ).gameObject );
		}
	}

	public void SetLinkFlowersState()
	{
		linkState = LinkState.Flowers;
		LinkShowOnly( linkFlowersAnimator );
		if( flowersSelectedItem != -1 ) {
			UpdateLinkFlowersPreview( flowersSelectedItem );
			EventSystem.current.SetSelectedGameObject( flowerGridLayout.GetChild( flowersSelectedItem ).gameObject );
		}
	}

	public void SetLinkPaintingsState()
	{
		linkState = LinkState.Paintings;
		LinkShowOnly( linkPaintingsAnimator );
		if( paintingsSelectedItem != -1 ) {
			UpdateLinkPaintingsPreview( paintingsSelectedItem );
			EventSystem.current.SetSelectedGameObject( paintingGridLayout.GetChild( paintingsSelectedItem ).gameObject );
		}
	}

	/// <summary>
	/// Same pattern as ShowOnly, applied to the seven link tabs.
	/// </summary>
	private void LinkShowOnly( Animator a )
	{
		// Link stuff
		linkMissionsAnimator.CrossFade( "FadeOut", 0.1f );
		linkMapAnimator.CrossFade( "FadeOut", 0.1f );
		linkAnimalsAnimator.CrossFade( "FadeOut", 0.1f );
		linkFlowersAnimator.CrossFade( "FadeOut", 0.1f );
		linkPaintingsAnimator.CrossFade( "FadeOut", 0.1f );
		linkInventoryAnimator.CrossFade( "FadeOut", 0.1f );
		linkMainAnimator.CrossFade( "FadeOut", 0.1f );

		if( a != null ) {
			a.CrossFade( "FadeIn", 0.1f );
		}
	}

	private void LinkShowNone()
	{
		ShowOnly( null );
	}

	/// <summary>
	/// i indexes the inventory keys in dictionary enumeration order, the same order
	/// UpdateGridLayoutWithDictionnary uses for rows. The preview fills the image, and the name and
	/// description from key + "InventoryName" and key + "InventoryDesc", and chooses the right-hand
	/// help set for the item.
	/// </summary>
	private void UpdateLinkInventoryPreview( int i )
	{
		List<string> keys = new List<string>( SavedGame.Get().inventory.Keys );
		ScrollRect sr = inventoryGridLayout.GetComponentInParent<ScrollRect>();

		inventorySelectedItem = i;

		sr.transform.parent.Find( "image" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( keys[i] );
		sr.transform.parent.Find( "image" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "label" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] + "InventoryName" );
		sr.transform.parent.Find( "label" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "desc" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] + "InventoryDesc" );
		sr.transform.parent.Find( "desc" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );

		// Right-hand help sets: "apple" for the apple, "regenFruit" for the fruit and the ranged
		// or thrown items, and "bo" and "magneticGauntlet" for those items. Any other key clears
		// the right panel.
		if( keys[i] == "apple" ) {
			SetRightHelp( "apple" );
		}
		else if( keys[i] == "regenFruit" || keys[i] == "bow" || keys[i] == "slingshot"  || keys[i] == "magneticBow" || keys[i] == "bomb" || keys[i] == "grapple" ) {
			SetRightHelp( "regenFruit" );
		}
		else if( keys[i] == "bo" ) {
			SetRightHelp ( "bo" );
		}
		else if( keys[i] == "magneticGauntlet" ) {
			SetRightHelp( "magneticGauntlet" );
		}
		else {
			ClearRightHelp();
		}
	}

	private void UpdateLinkMissionsPreview( int i )
	{
		Mission[] missions = SavedGame.Get().hero.missions;
		// iterator maps a visible row to a mission index by skipping disabled missions, exactly as
		// UpdateGridLayoutWithMissions does. Example: enabled flags [true, false, true] give [0,
		// 2], so row 1 is mission 2.
		List<int> iterator = new List<int>();
		for( int j = 0; j < missions.Length; j++ ) {
			if( missions[j].enabled ) {
				iterator.Add ( j );
			}
		}
		ScrollRect sr = missionGridLayout.GetComponentInParent<ScrollRect>();

		missionsSelectedItem = i;

		// Opening a mission's details marks it read; UpdateGridLayoutWithMissions then hides that
		// row's "message" marker.
		missions[iterator[missionsSelectedItem]].read = true;
		string t1 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[missionsSelectedItem]].name );
		string t2 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[missionsSelectedItem]].who );
		string t3 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[missionsSelectedItem]].where );
		string t4 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[missionsSelectedItem]].what );
		int t5 = missions[iterator[missionsSelectedItem]].money;

		sr.transform.parent.Find( "image" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( missions[iterator[missionsSelectedItem]].avatar );
		sr.transform.parent.Find( "image" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "label" ).GetComponentInChildren<Text>().text = missions[iterator[missionsSelectedItem]].done ? "<color=\"" + doneQuestColor + "\">" + t1 + "</color>" : "<color=\"" + newQuestColor + "\">" + t1 + "</color>";
		sr.transform.parent.Find( "label" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "desc" ).GetComponentInChildren<Text>().text = t4;
		sr.transform.parent.Find( "desc" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "where" ).GetComponentInChildren<Text>().text = t3;
		sr.transform.parent.Find( "where" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "who" ).GetComponentInChildren<Text>().text = t2;
		sr.transform.parent.Find( "who" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		// The reward field is emptied and faded out when the mission pays nothing.
		sr.transform.parent.Find( "howMuch" ).GetComponentInChildren<Text>().text = ( t5 == 0 ) ? "" : "" + t5;
		sr.transform.parent.Find( "howMuch" ).GetComponent<Animator>().CrossFade( t5 == 0 ? "FadeOut" : "FadeIn", 0.1f );
	}

	/// <summary>
	/// Animals, flowers and paintings share one preview layout and differ only in the dictionary
	/// and in the description key suffix.
	/// </summary>
	private void UpdateLinkAnimalsPreview( int i )
	{
		List<string> keys = new List<string>( SavedGame.Get().animals.Keys );
		ScrollRect sr = animalGridLayout.GetComponentInParent<ScrollRect>();

		animalsSelectedItem = i;

		sr.transform.parent.Find( "image" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( keys[i] );
		sr.transform.parent.Find( "image" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "label" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] );
		sr.transform.parent.Find( "label" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "desc" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] + "AnimalDesc" );
		sr.transform.parent.Find( "desc" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
	}

	private void UpdateLinkFlowersPreview( int i )
	{
		List<string> keys = new List<string>( SavedGame.Get().flowers.Keys );
		ScrollRect sr = flowerGridLayout.GetComponentInParent<ScrollRect>();

		flowersSelectedItem = i;

		sr.transform.parent.Find( "image" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( keys[i] );
		sr.transform.parent.Find( "image" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "label" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] );
		sr.transform.parent.Find( "label" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "desc" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] + "FlowerDesc" );
		sr.transform.parent.Find( "desc" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
	}

	private void UpdateLinkPaintingsPreview( int i )
	{
		List<string> keys = new List<string>( SavedGame.Get().paintings.Keys );
		ScrollRect sr = paintingGridLayout.GetComponentInParent<ScrollRect>();

		paintingsSelectedItem = i;

		sr.transform.parent.Find( "image" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( keys[i] );
		sr.transform.parent.Find( "image" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "label" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] );
		sr.transform.parent.Find( "label" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
		sr.transform.parent.Find( "desc" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( keys[i] + "PaintingDesc" );
		sr.transform.parent.Find( "desc" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
	}

	/// <summary>
	/// Keeps a grid of rows in step with a name-to-count dictionary, one row per key in enumeration
	/// order. Existing children are reused, surplus ones are destroyed from the end, and new ones
	/// are instantiated and wired so that click, select and pointer-enter all pass the row index to
	/// updateSelection. UpdateLink calls this every frame while the tab is open.
	/// </summary>
	private void UpdateGridLayoutWithDictionnary( Dictionary <string, int> data, Transform gridLayout, GameObject prefab, System.Action<int> updateSelection )
	{
		ScrollRect sr = gridLayout.GetComponentInParent<ScrollRect>();
		LayoutGroup lg = gridLayout.GetComponent<LayoutGroup>();
		
		List<string> keys = new List<string>( data.Keys );
		int t1 = gridLayout.childCount;
		// Destroy takes effect at the end of the frame, so surplus rows still exist during the
		// loop below; the loop only touches indices below keys.Count.
		if( keys.Count < t1 ) {
			for( int i = t1 - 1; i >= keys.Count; i-- ) {
				Destroy( gridLayout.GetChild( i ).gameObject );
			}
		}

		for( int i = 0; i < keys.Count; i++ ) {
			// New List of Objects
			Transform t;
			if( i < t1 ) {
				t = gridLayout.GetChild( i );
			}
			else {
				GameObject g = Instantiate( prefab );
				g.transform.SetParent ( gridLayout );
				t = g.transform;
				g.transform.localScale = Vector3.one;
				// Per-iteration copy for the lambda. A for-loop variable is one shared variable,
				// so capturing i would make every button report its final value.
				int j = i;
				Button b = g.GetComponent<Button>();

				b.onClick.AddListener( delegate () {
					updateSelection( j );
				});
				// The row index is stored in info for the TriggerEventJoypad select and
				// pointerEnter callbacks, which also go to updateSelection.
				TriggerEventJoypad te = g.AddComponent <TriggerEventJoypad>();
				te.info = i;
				te.select += updateSelection;
				te.pointerEnter += updateSelection;
			}

			// Update list objects
			t.Find( "avatar" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( keys[i] );
			// Counts above 1 are printed; a single item shows no number.
			if( data[ keys[i] ] > 1 ) {
				t.Find( "label" ).GetComponent<Text>().text = "" + data[ keys[i] ];
			}
			else {
				t.Find( "label" ).GetComponent<Text>().text = "";
			}
		}

		// Forces a layout pass so that positions read afterwards, such as in
		// CenterScrollViewToSelectedElement, reflect the updated rows.
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Mission version of the grid update. Rows follow enabled missions only, through the same
	/// iterator mapping, and click, select and hover open UpdateLinkMissionsPreview.
	/// </summary>
	private void UpdateGridLayoutWithMissions()
	{
		ScrollRect sr = missionGridLayout.GetComponentInParent<ScrollRect>();
		LayoutGroup lg = missionGridLayout.GetComponent<LayoutGroup>();

		Mission[] missions = SavedGame.Get().hero.missions;
		List<int> iterator = new List<int>();
		for( int i = 0; i < missions.Length; i++ ) {
			if( missions[i].enabled ) {
				iterator.Add ( i );
			}
		}
		
		int t1 = missionGridLayout.childCount;
		if( iterator.Count < t1 ) {
			for( int i = t1 - 1; i >= iterator.Count; i-- ) {
				Destroy( missionGridLayout.GetChild( i ).gameObject );
			}
		}

		for( int i = 0; i < iterator.Count; i++ ) {
			// New List of Objects
			Transform t;
			if( i < t1 ) {
				t = missionGridLayout.GetChild( i );
			}
			else {
				GameObject g = Instantiate( missionItemPrefab );
				g.transform.SetParent ( missionGridLayout );
				t = g.transform;
				g.transform.localScale = Vector3.one;
				int j = i;
				
				Button b = g.GetComponent<Button>();

				b.onClick.AddListener( delegate () {
					UpdateLinkMissionsPreview( j );
				});
				TriggerEventJoypad te = g.AddComponent <TriggerEventJoypad>();
				te.info = i;
				te.select += UpdateLinkMissionsPreview;
				te.pointerEnter += UpdateLinkMissionsPreview;
			}

			string temp1 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[i]].name );
			string temp2 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[i]].name + "Who" );
			string temp3 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[i]].name + "Where" );
			string temp4 = MasterManager.Get().globalLocalization.GetLine( missions[iterator[i]].name + "What" );

			// Update list objects
			t.Find( "avatar" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( missions[iterator[i]].avatar );
			t.Find( "avatar" ).gameObject.SetActive( false );
			// The "message" marker shows while the mission is unread and "done" while it is
			// complete. The avatar, "notdone" and the V/X label are kept hidden.
			t.Find( "message" ).gameObject.SetActive( ! missions[iterator[i]].read );
			t.Find( "notdone" ).gameObject.SetActive( false );
			t.Find( "done" ).gameObject.SetActive( missions[iterator[i]].done );
			t.Find( "text" ).GetComponent<Text>().text = missions[iterator[i]].done ? "<color=\"" + doneQuestColor + "\">" + temp1 + "</color>" : "<color=\"" + newQuestColor + "\">" + temp1 + "</color>";
			t.Find( "label" ).GetComponent<Text>().text = missions[iterator[i]].done ? "<color=\"#00ff00\">V</color>" : "<color=\"#ff0000\">X</color>";
			t.Find ("label").gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// For keyboard and gamepad users, nudges the scroll by 0.1 of its range per frame until the
	/// selected row lies inside the viewport; mouse users scroll themselves. GetWorldCorners
	/// returns bottom-left, top-left, top-right, bottom-right, so index 0 compares the bottoms and
	/// index 1 the tops.
	/// </summary>
	private void CenterScrollViewToSelectedElement( ScrollRect sr, int selectedElement )
	{
		LayoutGroup lg = sr.GetComponentInChildren<LayoutGroup>();
		if( selectedElement >= 0 ) {
			if( useJoystick || useKeyboard ) {
				Vector3[] corners = new Vector3[4];
				Vector3[] screenCorners = new Vector3[4];
				lg.transform.GetChild( selectedElement ).GetComponent<RectTransform>().GetWorldCorners( corners );
				sr.transform.Find( "Viewport" ).GetComponent<RectTransform>().GetWorldCorners( screenCorners );
				// A row below the viewport lowers verticalNormalizedPosition, which scrolls down;
				// a row above it raises the value, which scrolls up.
				if( corners[0].y < screenCorners[0].y ) {
					sr.verticalNormalizedPosition -= 0.1f;
				}
				else if( corners[1].y > screenCorners[1].y ) {
					sr.verticalNormalizedPosition += 0.1f;
				}
			}
		}
	}
		
	// Link Menus
	private void UpdateLink()
	{
		// Buttons
		flowersButton.SetActive ( SavedGame.Get().flowers.Count > 0 );
		// Each frame: shows each collection tab button only when that collection has entries,
		// hides the link menu outside the LinkMenu state, and otherwise renders its cameras and
		// refreshes the open tab. The back buttons are read last, after the tab has been
		// refreshed.
		animalsButton.SetActive ( SavedGame.Get().animals.Count > 0 );
		paintingsButton.SetActive( SavedGame.Get().paintings.Count > 0 );

		// Link menu
		if( ! ( GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.LinkMenu ) ) {
			HideLinkMenu();
			return;
		}
		ShowLinkMenu();

		// Render
		linkCamera.Render();
		// Hero mask particles emit only on the Main tab.
		if( linkState == LinkState.Main ) {
			heroMaskParticles.emissionRate = 100f;
		}
		else {
			heroMaskParticles.emissionRate = 0f;
		}
		avatarCamera.Render();
		
		// Update Inventory
		if( linkState == LinkState.Inventory ) {
			UpdateGridLayoutWithDictionnary( SavedGame.Get().inventory, inventoryGridLayout, inventoryItemPrefab, UpdateLinkInventoryPreview );
			CenterScrollViewToSelectedElement( inventoryGridLayout.GetComponentInParent<ScrollRect>(), inventorySelectedItem );
		}
		else if( linkState == LinkState.Animals ) {
			ScrollRect sr = animalGridLayout.GetComponentInParent<ScrollRect>();
			// An empty collection shows the localized "nothing" message and hides the grid instead
			// of building it.
			if( SavedGame.Get().animals.Keys.Count == 0 ) {
				sr.transform.parent.Find( "nothing" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( "noAnimals" );
				sr.transform.parent.Find( "nothing" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
				sr.GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
			}
			else {
				sr.transform.parent.Find( "nothing" ).GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
				sr.GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
				UpdateGridLayoutWithDictionnary( SavedGame.Get().animals, animalGridLayout, animalItemPrefab, UpdateLinkAnimalsPreview );
				CenterScrollViewToSelectedElement( animalGridLayout.GetComponentInParent<ScrollRect>(), animalsSelectedItem );
			}
		}
		else if( linkState == LinkState.Flowers ) {
			ScrollRect sr = flowerGridLayout.GetComponentInParent<ScrollRect>();
			if( SavedGame.Get().flowers.Keys.Count == 0 ) {
				sr.transform.parent.Find( "nothing" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( "noFlowers" );
				sr.transform.parent.Find( "nothing" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
				sr.GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
			}
			else {
				sr.transform.parent.Find( "nothing" ).GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
				sr.GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
				UpdateGridLayoutWithDictionnary( SavedGame.Get().flowers, flowerGridLayout, flowerItemPrefab, UpdateLinkFlowersPreview );
				CenterScrollViewToSelectedElement( flowerGridLayout.GetComponentInParent<ScrollRect>(), flowersSelectedItem );
			}
		}
		else if( linkState == LinkState.Paintings ) {
			ScrollRect sr = paintingGridLayout.GetComponentInParent<ScrollRect>();
			if( SavedGame.Get().paintings.Keys.Count == 0 ) {
				sr.transform.parent.Find( "nothing" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( "noPaintings" );
				sr.transform.parent.Find( "nothing" ).GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
				sr.GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
			}
			else {
				sr.transform.parent.Find( "nothing" ).GetComponent<Animator>().CrossFade( "FadeOut", 0.1f );
				sr.GetComponent<Animator>().CrossFade( "FadeIn", 0.1f );
				UpdateGridLayoutWithDictionnary( SavedGame.Get().paintings, paintingGridLayout, paintingItemPrefab, UpdateLinkPaintingsPreview );
				CenterScrollViewToSelectedElement( paintingGridLayout.GetComponentInParent<ScrollRect>(), paintingsSelectedItem );
			}
		}
		// Update Messages
		else if( linkState == LinkState.Messages ) {
			UpdateGridLayoutWithMissions();
			CenterScrollViewToSelectedElement( missionGridLayout.GetComponentInParent<ScrollRect>(), missionsSelectedItem );
		}
		// Update Map
		else if( linkState == LinkState.Map ) {
			UpdateLinkMap();
		}
		// Update Life
		else if( linkState == LinkState.Main ) {
			// The Main tab mirrors the HUD: hearts, money, item counts and which items are
			// unlocked, plus the unread-message icon.
			for( int i = 0; i < linkLifeHearts.Length; i++ ) {
				if( i < SavedGame.Get().hero.lifeMax ) {
					linkLifeHearts[i].gameObject.SetActive( true );
					if( i < SavedGame.Get().hero.life ) {
						linkLifeHearts[i].color = Color.white;
					}
					else {
						linkLifeHearts[i].color = new Color( 1f, 1f, 1f, 0.5f );
					}
				}
				else {
					linkLifeHearts[i].gameObject.SetActive( false );
				}
			}

			// update money
			linkMoneyText.text = "" + SavedGame.Get().hero.money;

			// Update Link Items
			linkItemMenu.Find( "regenFruit" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo; // fruit ( 5 / 5 )
			linkItemMenu.Find( "apple" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.Apple].ammo; // apple ( 5 / 5 )
			linkItemMenu.Find( "arrow" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo; // arrow ( 5 / 5 )
			linkItemMenu.Find( "magneticArrow" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo; // magnetic arrow ( 5 / 5 )
			linkItemMenu.Find( "bomb" ).GetComponentInChildren<Text>( true ).text = "" + SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo; // bomb ( 5 / 5 )

			// Link Icons
			linkItemMenu.Find( "slingshot" ).gameObject.SetActive( SavedGame.Get().hero.items[(int)ItemName.Stones].enabled ); // stone ( inf 1 / 5 )
			linkItemMenu.Find( "regenFruit" ).gameObject.SetActive ( SavedGame.Get().hero.items[(int)ItemName.RegenFruit].enabled ); // fruit ( 5 / 5 )
			linkItemMenu.Find( "flute" ).gameObject.SetActive( SavedGame.Get().hero.items[(int)ItemName.Flute].enabled ); // flute ( inf 1 / 5 )
			linkItemMenu.Find( "grapple" ).gameObject.SetActive( SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled ); // grapple ( 5 / 5 )
			linkItemMenu.Find( "apple" ).gameObject.SetActive( SavedGame.Get().hero.items[(int)ItemName.Apple].enabled ); // apple ( inf 1 / 5 )
			linkItemMenu.Find( "arrow" ).gameObject.SetActive( SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled ); // arrow ( 5 / 5 )
			linkItemMenu.Find( "magneticArrow" ).gameObject.SetActive( SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].enabled ); // magnetic arrow ( 5 / 5 )
			linkItemMenu.Find( "bomb" ).gameObject.SetActive( SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled ); // bomb ( 5 / 5 )

			// Main Message Icon
			mainMessageIcon.SetActive ( SavedGame.Get().hero.HasUnreadMission() );
		}

		// Back from link
		if( MasterManager.input.GetButtonDown( "HackBack" ) || MasterManager.input.GetButtonDown( "UICancel" ) ) {
			// Either back button runs LinkBack on the frame the tab was refreshed.
			Debug.Log( "LINK BAAAAAAAAAAAAAAAAAAAACK" );
			LinkBack();
		}
	}

	/// <summary>
	/// New markers are parented under the map panel's "map" child and added to the pool.
	/// </summary>
	private GameObject AddMapPOI()
	{
		GameObject t = Instantiate( mapPOIPrefab );
		mapPOIs.Add( t );
		t.transform.SetParent ( linkMapAnimator.transform.Find( "map" ) );
		return t;
	}

	/// <summary>
	/// Returns the n-th pooled marker, activated, instantiating markers until the pool holds n + 1.
	/// </summary>
	private GameObject GetPOI( int n )
	{
		while( mapPOIs.Count <= n ) {
			AddMapPOI();
		}
		mapPOIs[n].SetActive( true );
		return mapPOIs[n];
	}

	/// <summary>
	/// Places a marker by projecting a world position through the map camera into viewport
	/// coordinates and using them as the marker's anchor. The map image shows only a centred strip
	/// of the camera texture, aspectRatio high, so y is remapped into that strip. Example at
	/// 1920x1080: aspectRatio is 0.5625 and the strip spans 0.21875 to 0.78125, so viewport y
	/// 0.21875 maps to 0 and 0.5 maps to 0.5.
	/// </summary>
	private void SetPOIPos( Vector3 pos3D, GameObject poi, string image, string text, Color c, float size )
	{
		float aspectRatio = (float)Screen.height / (float)Screen.width;
		Vector3 pos2D = mapCamera.WorldToViewportPoint( pos3D );
		float posY = ( pos2D.y - ( 0.5f - aspectRatio / 2f ) ) / aspectRatio;
		Image img = poi.GetComponent<Image>();
		img.sprite = Get().GetAvatarSprite( image );
		img.color = c;
		RectTransform rt = poi.GetComponent<RectTransform>();
		rt.localScale = Vector3.one;
		rt.anchorMin = new Vector2( pos2D.x, posY );
		rt.anchorMax = new Vector2( pos2D.x, posY );
		// Offsets of minus and plus size around the anchor give a square 2 * size units wide.
		rt.offsetMin = -Vector2.one * size;
		rt.offsetMax = Vector2.one * size;
		rt.rotation = Quaternion.identity;
		// The label background is shown only when there is text.
		if( text == "" ) {
			poi.transform.Find( "background" ).gameObject.SetActive ( false );
		}
		else {
			poi.transform.Find( "background" ).gameObject.SetActive ( true );
			poi.GetComponentInChildren<Text>().text = text;
		}
	}

	/// <summary>
	/// Shorter overloads fill in defautSize, a white colour or an empty label.
	/// </summary>
	private void SetPOIPos( Vector3 position3D, GameObject poi, string image, string text, Color c )
	{
		SetPOIPos( position3D, poi, image, text, c, defautSize );
	}

	private void SetPOIPos( Vector3 position3D, GameObject poi, string image )
	{
		SetPOIPos( position3D, poi, image, "", Color.white );
	}

	private void SetPOIPos( Vector3 position3D, GameObject poi, string image, Color c )
	{
		SetPOIPos( position3D, poi, image, "", c );
	}

	private void SetPOIPos( Vector3 position3D, GameObject poi, string image, string t )
	{
		SetPOIPos( position3D, poi, image, t, Color.white );
	}
	
	/// <summary>
	/// Runs the map tab: mouse drag, stick pan and floor switching, then markers for the current
	/// level in local view or for levels in the world view, then the player arrow, the zoom label
	/// and the legend. Markers are rebuilt from scene tags every frame.
	/// </summary>
	private void UpdateLinkMap()
	{
		float aspectRatio = (float)Screen.height / (float)Screen.width;
		if( linkMapRawImage.texture == null ) {
			linkMapRawImage.texture = base.GetComponent<MapCamera>().GetCamera().targetTexture as RenderTexture;
			// Crops the camera texture to a centred horizontal band with the screen's aspect
			// ratio, so a square texture shows undistorted. This runs only while the RawImage has
			// no texture yet.
			linkMapRawImage.uvRect = new Rect( 0f, ( 1f - aspectRatio ) / 2f, 1f, aspectRatio );
		}

		if( mapCamera == null ) {
			mapCamera = map.GetCamera();
		}

		if( MasterManager.input.GetButton( "Fire1" ) ) {
			Vector3 fingerMove = new Vector3( MasterManager.input.GetAxis( "Mouse X" ), 0f, MasterManager.input.GetAxis( "Mouse Y" ) );
			// Converts drag input to world units: one unit of Mouse X or Y moves orthographicSize
			// * 20 / Screen.height. Example: size 100 on a 1000-pixel-high screen moves 2 world
			// units per unit of input.
			fingerMove = fingerMove / Screen.height * mapCamera.orthographicSize * 2f * 10f;
			mapCamera.transform.position -= fingerMove;
		}
		// "Item Menu" switches the map floor.
		if( MasterManager.input.GetButtonDown( "Item Menu" ) ) {
			map.ChangeMapFloor();
		}
		if( base.GetComponent<MapCamera>().localView ) {
			linkMapAnimator.transform.Find( "title" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( Utils.GetCurrentLevel() );
			Vector3 fingerMove = new Vector3( MasterManager.input.GetAxis( "Horizontal" ), 0f, MasterManager.input.GetAxis( "Vertical" ) );
			fingerMove = fingerMove / Screen.height * mapCamera.orthographicSize * 2f * 10f;
			mapCamera.transform.position += fingerMove;

			// In local view, the camera is kept within 500 units of the player on x and z.
			float x = Mathf.Clamp( mapCamera.transform.position.x, MasterManager.player.transform.position.x - 500f, MasterManager.player.transform.position.x + 500f );
			float z = Mathf.Clamp( mapCamera.transform.position.z, MasterManager.player.transform.position.z - 500f, MasterManager.player.transform.position.z + 500f );
			mapCamera.transform.position = new Vector3( x, mapCamera.transform.position.y, z );
		}
		else {
			linkMapAnimator.transform.Find( "title" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( "worldMap" );
		}
		map.Render();

		string level = Utils.GetCurrentLevel();
		// Local markers require the level's "<level>Map" story flag, unless Utils reports that the
		// current level needs no map.
		bool enabledMap = SavedGame.Get().story.ContainsKey( level + "Map" );
		bool levelNeedsMap = Utils.CurrentLevelNeedsMap();
		int poiCount = 0;
		Transform nomap = linkMapAnimator.transform.Find( "nothing" );
		// Reset pass: markers, floor buttons and the player-floor marker start hidden, and only
		// what this frame places is shown again.
		for( int i = 0; i < mapPOIs.Count; i++ ) {
			mapPOIs[i].SetActive( false );
		}
		for( int i = 0; i < grounds.Count; i++ ) {
			grounds[i].gameObject.SetActive( false );
		}
		groundAvatar.gameObject.SetActive( false );
		if( base.GetComponent<MapCamera>().localView && ( enabledMap || !levelNeedsMap ) ) {
			nomap.gameObject.SetActive ( false );
			GameObject[] objs;
			objs = GameObject.FindGameObjectsWithTag( "NPC" );
			foreach( GameObject obj in objs ) {
				// Objects in other levels or on other floors are skipped, for each marker type.
				if( !Utils.IsInLevel( obj, level ) || !map.IsInCurrentFloor( obj.transform.position ) ) {
					continue;
				}
				SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMapNPCOutline", "", npcColor, npcSize );
				poiCount++;
			}
			objs = GameObject.FindGameObjectsWithTag( "MapPoint" );
			foreach( GameObject obj in objs ) {
				if( !Utils.IsInLevel( obj, level ) || !map.IsInCurrentFloor( obj.transform.position ) ) {
					continue;
				}
				string mapName = obj.GetComponent <MapPoint>().mapName;
				// A map pin appears only when its own "<mapName>Map" flag is set.
				if( SavedGame.Get().story.ContainsKey ( mapName + "Map" ) ) {
					SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMapPinOutline", MasterManager.Get().globalLocalization.GetLine( obj.GetComponent <MapPoint>().nameKey ) );
					poiCount++;
				}
			}
			objs = GameObject.FindGameObjectsWithTag( "LevelLoader" );
			foreach( GameObject obj in objs ) {
				if( !Utils.IsInLevel( obj, level ) || !map.IsInCurrentFloor( obj.transform.position ) ) {
					continue;
				}
				SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMapEntrance", MasterManager.Get().globalLocalization.GetLine( "loadLevelTo" ) + " " + MasterManager.Get().globalLocalization.GetLine( obj.GetComponent <LevelLoader>().levelName ) );
				poiCount++;
			}
			// Animal, flower and painting markers each require owning the matching detector item.
			if( SavedGame.Get().inventory.ContainsKey( "animalDetector" ) ) {
				objs = GameObject.FindGameObjectsWithTag( "Animal" );
				foreach( GameObject obj in objs ) {
					if( !Utils.IsInLevel( obj, level ) || !map.IsInCurrentFloor( obj.transform.position ) ) {
						continue;
					}
					SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMapAnimalOutline", animalColor );
					poiCount++;
				}
			}
			if( SavedGame.Get().inventory.ContainsKey( "flowerDetector" ) ) {
				objs = GameObject.FindGameObjectsWithTag( "Flower" );
				foreach( GameObject obj in objs ) {
					if( !Utils.IsInLevel( obj, level ) || !map.IsInCurrentFloor( obj.transform.position ) ) {
						continue;
					}
					SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMapFlowerOutline", flowerColor );
					poiCount++;
				}
			}
			if( SavedGame.Get().inventory.ContainsKey( "paintingDetector" ) ) {
				objs = GameObject.FindGameObjectsWithTag( "Painting" );
				foreach( GameObject obj in objs ) {
					if( !Utils.IsInLevel( obj, level ) || !map.IsInCurrentFloor( obj.transform.position ) ) {
						continue;
					}
					SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMapPaintingOutline", paintingColor );
					poiCount++;
				}
			}

			objs = GameObject.FindGameObjectsWithTag( "SavePoint" );
			foreach( GameObject obj in objs ) {
				if( !Utils.IsInLevel( obj, level ) || !map.IsInCurrentFloor( obj.transform.position ) ) {
					continue;
				}
				SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMapActionOutline", actionColor );
				poiCount++;
			}

			// Check if multiple floors
			int floors = map.GetFloorsTotal();
			// Floor buttons show only for maps with more than one floor. The current floor is
			// highlighted orange and the others are dark, and the player-floor marker is parented
			// under the floor the player stands on.
			if( floors > 1 ) {
				for( int i = 0; i < floors; i++ ) {
					grounds[i].gameObject.SetActive( true );
					grounds[i].GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( base.GetComponent<MapCamera>().GetMapFloorName( i ) );
					if( i == map.GetFloor() ) {
						grounds[i].GetComponentInChildren<Image>().color = new Color( 0.8f, 0.4f, 0.0f, 1f );
					}
					else {
						grounds[i].GetComponentInChildren<Image>().color = new Color( 0.0f, 0.0f, 0.0f, 0.65f );
					}

					// Check if is here
					if( map.IsInFloor( MasterManager.player.transform.position, i ) ) {
						groundAvatar.SetParent( grounds[i].GetComponent<RectTransform>() );
						groundAvatar.anchorMin = Vector3.zero;
						groundAvatar.anchorMax = new Vector3( 0.5f, 1f );
						groundAvatar.offsetMin = Vector3.zero;
						groundAvatar.offsetMax = Vector3.zero;
						groundAvatar.gameObject.SetActive( true );
					}
				}
			}	
		}
		else {
			// Tell that no map available
			if( base.GetComponent<MapCamera>().localView ) { 
				nomap.gameObject.SetActive ( true );
				linkMapAnimator.transform.Find( "nothing" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( "missingMap" );
			}
			else {
				// World view: one marker per LoadingZone whose level was visited or mapped, using
				// the sprite "hudMap_<level>Outline" and the localized level name, sized by
				// levelSize.
				nomap.gameObject.SetActive ( false );
				GameObject[] objs;
				objs = GameObject.FindGameObjectsWithTag( "LoadingZone" );
				foreach( GameObject obj in objs ) {
					string templevel = obj.GetComponent<LoadingZone>().levelName;
					if( SavedGame.Get().story.ContainsKey ( templevel + "Visited" ) || SavedGame.Get().story.ContainsKey ( templevel + "Map" ) ) {
						SetPOIPos( obj.transform.position, GetPOI ( poiCount ), "hudMap_" + templevel + "Outline", MasterManager.Get().globalLocalization.GetLine( templevel ), Color.white, levelSize );
						poiCount++;
					}
				}
			}
		}

		
			// Update Location
			Vector3 pos = MasterManager.player.transform.position;
			// Wraps the player position into -size..size on x and z by one period of 2 *
			// TeleportUtils.size. Example: with size 1000, x = 1200 becomes -800. At most one
			// shift is applied per axis.
			if( pos.x < -TeleportUtils.size ) {
				pos.x += 2f * TeleportUtils.size;
			}
			if( pos.x > TeleportUtils.size ) {
				pos.x -= 2f * TeleportUtils.size;
			}
			if( pos.z < -TeleportUtils.size ) {
				pos.z += 2f * TeleportUtils.size;
			}
			if( pos.z > TeleportUtils.size ) {
				pos.z -= 2f * TeleportUtils.size;
			}
			// The view cone is rotated by minus the main camera's y angle, so it turns with the
			// camera's yaw. The avatar dot then takes the next pool index.
			SetPOIPos( pos, GetPOI ( poiCount ), "hudMapView", "", avatarColor, 150f );
			GetPOI( poiCount ).GetComponent<RectTransform>().rotation = Quaternion.Euler( 0f, 0f, -MasterManager.mainCamera.transform.rotation.eulerAngles.y );
			poiCount++;
			SetPOIPos( pos, GetPOI ( poiCount ), "hudMapAvatarOutline", "", avatarColor, avatarSize );

			// Zoom
			float zoomfactor = 1000f / base.GetComponent<MapCamera>().GetCamera().GetComponent<Camera>().orthographicSize;
			// The zoom label is 1000 / orthographic size; for example, a size of 400 shows "2.5
			// X".
			linkMapAnimator.transform.Find( "zoom" ).GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( "zoom" ) + " " + zoomfactor.ToString( "f1" ) + " X";
			// Legend
			int screenWidth = Screen.width;
			int screenHeight = Screen.height;
			float totalHeight = StripesManager.stripeLengthFactor * screenHeight + 0.01f * screenWidth;
			// Four parallel tables, one entry per legend row: label key, sprite name, required
			// inventory key (empty means no requirement) and colour. Rows that pass are packed
			// into the first legend slots in table order, and the remaining slots are hidden.
			string[] labels = new string[]{ "mapHeroIcon", "mapPOIIcon", "mapNPCIcon", "mapActionIcon", "mapMagnetiteIcon", "mapChestIcon", "mapGuardIcon", "mapRobotIcon", "mapAnimalIcon", "mapFlowerIcon", "mapPaintingIcon", "mapEntranceExit" };
			string[] avatarNames = new string[]{ "hudMapAvatarOutline", "hudMapPinOutline", "hudMapNPCOutline", "hudMapActionOutline", "", "", "", "", "hudMapAnimalOutline", "hudMapFlowerOutline", "", "hudMapEntrance" };
			string[] inventoryKeys = new string[]{ "", "", "", "", "magnetiteDetector", "chestDetector", "guardDetector", "robotDetector", "animalDetector", "flowerDetector", "paintingDetector", "" };
			Color[] cols = new Color[]{ avatarColor, Color.white, npcColor, actionColor, Color.white, Color.white, Color.white, Color.white, animalColor, flowerColor, Color.white, Color.white };
			int curLeg = 0;
			for( int i = 0; i < labels.Length; i++ ) {
				if( inventoryKeys[i] == "" || SavedGame.Get().inventory.ContainsKey( inventoryKeys[i] ) ) {
					legends[curLeg].gameObject.SetActive( true );
					legends[curLeg].Find( "image" ).GetComponent<Image>().sprite = Get().GetAvatarSprite( avatarNames[i] );
					legends[curLeg].Find( "image" ).GetComponent<Image>().color = cols[i];
					legends[curLeg].GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine( labels[i] );
					curLeg++;
				}
			}
			for( int i = curLeg; i < legends.Count; i++ ) {
				legends[i].gameObject.SetActive( false );
			}
		
	}

	// Save / Load
	private string GetSaveName( SavedGame d )
	{
		// Row title: the localized level name followed by the formatted played time.
		return MasterManager.Get().globalLocalization.GetLine( d.level ) + " " + Utils.FormatSeconds( d.playedTime );
	}

	/// <summary>
	/// Reads the SavedGame currently loaded, so it describes a slot only right after
	/// LoadSaveDataOnly has loaded it.
	/// </summary>
	private SaveDisplayData GetSaveDisplayData()
	{
		SaveDisplayData d = new SaveDisplayData();
		d.empty = false;
		d.name = "Rock";
		d.playedTime = SavedGame.Get().playedTime;
		d.place = SavedGame.Get().level;
		d.position = SavedGame.Get().playerPosition;
		return d;
	}

	private void ReadSaves()
	{
		StartCoroutine( ReadSavesCoroutine() );
	}

	private IEnumerator ReadSavesCoroutine()
	{
		isSaving = true;
		saves.Clear();
		Debug.Log( "Read saves start" );

		SaveLoadManager saveload = SaveLoadManager.Get();

		saveload.Save( "backup" + saveExtension, ! true );
		int i = 0;
		while( i < nbSaveSlots ) {
			// A slot that fails to load gets the empty placeholder, so preview indices stay
			// aligned with row indices.
			if( saveload.LoadSaveDataOnly( "slot" + i + saveExtension ) ) {
				Debug.Log( "slot" + i + " is OK" );
				SaveDisplayData temp = GetSaveDisplayData();
				// The screenshot is read from "slot<i>.sav.png". The coroutine waits for the
				// request, then makes a sprite covering the whole texture, pivoted at its centre.
				WWW www = new WWW( "file://slot" + i + saveExtension + ".png" );
				yield return www;
				temp.screenshot = www.texture;
				temp.sprite = Sprite.Create( temp.screenshot, new Rect( 0, 0, temp.screenshot.width, temp.screenshot.height ), new Vector2( 0.5f, 0.5f ) );
				saves.Add( temp );
			}
			else {
				Debug.Log( "slot" + i + " is empty" );
				saves.Add( new SaveDisplayData() );
			}
			i++;
		}
		saveload.LoadSaveDataOnly( "backup" + saveExtension );

		Debug.Log ( "Read saves end" );
		isSaving = false;
		yield return null;
	}

	/// <summary>
	/// Pointer-click and submit variants find the slot from the row's sibling index; this matches
	/// the saves index because rows are created in slot order.
	/// </summary>
	private void SaveEmptyCheckFromPointerClick( PointerEventData data )
	{
		Debug.Log ( Utils.GetFullName( data.pointerPress ) );
		int s = data.pointerPress.transform.GetSiblingIndex();
		if( saves[s].playedTime == 0f ) {
			SaveNoCheck( s );
		}
		else {
			SaveModalCheck( s );
		}
	}

	private void SaveEmptyCheckFromSubmit( BaseEventData data )
	{
		int s = data.selectedObject.transform.GetSiblingIndex();
		if( saves[s].playedTime == 0f ) {
			SaveNoCheck( s );
		}
		else {
			SaveModalCheck( s );
		}
	}

	/// <summary>
	/// A playedTime of 0 marks an empty slot, which is written straight away. Occupied slots go
	/// through SaveModalCheck, which also ends in SaveNoCheck.
	/// </summary>
	private void SaveEmptyCheck( int i )
	{
		Debug.Log( i );
		if( saves[i].playedTime == 0f ) {
			SaveNoCheck( i );
		}
		else {
			SaveModalCheck( i );
		}
	}

	private void SaveModalCheck( int s )
	{
		SaveNoCheck ( s );
	}

	/// <summary>
	/// Writes the current game to "slot&lt;s&gt;.sav", then re-reads all previews so the row shows
	/// the new data.
	/// </summary>
	private void SaveNoCheck( int s )
	{
		SaveLoadManager.Get().Save( "slot" + s + saveExtension, true );
		ReadSaves();
	}

	/// <summary>
	/// Menus close before the slot loads.
	/// </summary>
	private void LoadSaveSlot( int i )
	{
		CloseAllMenus();
		SaveLoadManager.Get().LoadSlot( i );
	}

	/// <summary>
	/// Rebuilds one row per save that SaveLoadManager reports. Rows are 45 units tall and placed
	/// every 60 units, from the top of a container sized to fit them. Example with 3 slots: the
	/// container is 165 high, row 0 spans 120 to 165, row 1 spans 60 to 105, and row 2 spans 0 to
	/// 45.
	/// </summary>
	private void CreateSaveSlotsUI()
	{
		// Children are collected first and destroyed afterwards, so removal does not rely on child
		// indices while the hierarchy is changing.
		List <Transform> c = new List<Transform>();
		for( int i = 0; i < saveContainer.transform.childCount; i++ ) {
			c.Add( saveContainer.transform.GetChild( i ) );
		}
		for( int i = 0; i < c.Count; i++ ) {
			Destroy( c[i].gameObject );
		}

		List <SavedGame> savesData = SaveLoadManager.Get().GetSaves();
		nbSaveSlots = savesData.Count;

		// Container Size
		RectTransform hack = saveContainer.GetComponent<RectTransform>();
		hack.offsetMin = new Vector2( hack.offsetMin.x, 0f );
		hack.offsetMax = new Vector2( hack.offsetMax.x, ( nbSaveSlots - 1 ) * 60f + 45f );

		for( int i = 0; i < nbSaveSlots; i++ ) {
			// Button Container
			int j = i;
			GameObject s = Instantiate( uiSlotPrefab );
			s.name = "slot" + i;
			RectTransform m = s.GetComponent <RectTransform>();
			s.transform.SetParent( saveContainer.transform );
			Button b = s.GetComponent<Button>();
			b.colors = buttonColorBlock;
			m.anchorMin = new Vector2( 0f, 0f );
			m.anchorMax = new Vector2( 1f, 0f );
			float startY = ( nbSaveSlots - 1 ) * 60f + 45f;
			m.offsetMin = new Vector2( 0f, startY - i * 60f - 45f );
			m.offsetMax = new Vector2( 0f, startY - i * 60f );
			m.localScale = Vector3.one;
			// One handler serves both pages: menuState decides whether slot j is written or
			// loaded.
			b.onClick.AddListener( delegate () {
				// Rows wait for ReadSaves, which swaps each slot into the live game while it reads.
				if( isSaving ) {
					return;
				}
				if( menuState == MenuState.SaveMenu ) {
					SaveEmptyCheck( j );
					return;
				}
				LoadSaveSlot( j );
			} );
			// Select and hover both show the slot's preview through UpdateSavePreview.
			TriggerEventJoypad te = s.AddComponent <TriggerEventJoypad>();
			te.info = i;
			te.select += UpdateSavePreview;
			te.pointerEnter += UpdateSavePreview;

			// Save Contents
			GameObject u = s.transform.Find( "label" ).gameObject;
			RectTransform v = u.GetComponent<RectTransform>();
			Text w = u.GetComponent<Text>();
			w.alignment = TextAnchor.MiddleCenter;
			w.font = font;
			w.fontSize = 30;
			v.anchorMin = new Vector2( 0f, 0f );
			v.anchorMax = new Vector2( 1f, 1f );
			v.offsetMin = new Vector2( 0f, 0f );
			v.offsetMax = new Vector2( 0f, 0f );
			v.localScale = Vector3.one;
		}
		saveMenu.GetComponent<CanvasGroup>().interactable = true;
		saveMenu.GetComponent<CanvasGroup>().interactable = false;

		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Writes "&lt;n&gt; - &lt;level and time&gt;" labels, numbered from 1, and "Unreadable Save"
	/// for null entries. A save count that differs from the row count first triggers a rebuild.
	/// </summary>
	private void FillSaveSlotsUI()
	{
		List <SavedGame> savesData = SaveLoadManager.Get().GetSaves();
		if( savesData.Count != saveContainer.transform.childCount ) {
			CreateSaveSlotsUI();
		}
		for( int i = 0; i < nbSaveSlots; i++ ) {
			Transform u = saveContainer.transform.GetChild( i );
			if( i >= savesData.Count ) {
				return;
			}
			Text w = u.GetComponentInChildren<Text>();
			if( savesData[i] == null ) {
				w.text = "" + (i+1) + " - Unreadable Save";
			}
			else {
				w.text = "" + (i+1) + " - " + GetSaveName( savesData[i] );
			}
		}
	}

	/// <summary>
	/// The index is checked because saves fills over several frames after ReadSaves starts. A slot
	/// with played time shows its screenshot; an empty one shows a transparent image.
	/// </summary>
	public void UpdateSavePreview( int i )
	{
		if( i >= saves.Count ) {
			return;
		}
		if( saves[i].playedTime > 0f ) {
			savePreviewText.text = "Youpalala" + saves[i].playedTime;
			savePreviewImage.sprite = saves[i].sprite;
			savePreviewImage.color = Color.white;
		}
		else {
			savePreviewText.text = "";
			savePreviewImage.sprite = null;
			savePreviewImage.color = new Color( 0f, 0f, 0f, 0f );
		}
	}

	// Localization
	public void AddTextLocalization( TextLocalization t )
	{
		textLocalizations.Add( t );
	}

	/// <summary>
	/// Fetches the global localization on first use and returns if it is still null. The control
	/// mapper language is languages[stored preference], so that array needs an entry for each value
	/// that can be stored.
	/// </summary>
	public void UpdateLocalization()
	{
		if( localization == null ) {
			localization = MasterManager.Get().globalLocalization;
		}
		if( localization == null ) {
			return;
		}
		for( int i = 0; i < textLocalizations.Count; i++ ) {
			textLocalizations[i].UpdateLocalization();
		}
		controlMapper.language = languages[PlayerPrefs.GetInt( "Language" )];
	}
}
