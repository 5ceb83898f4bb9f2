/*
 * Drives the Link device with scripted input and checks its UI against the saved game it reads.
 * Small static helpers turn page names into scene paths under linkMenu/ and read a row's text, a
 * child's active flag or a map marker's label. Each test starts from NewGame or Boot, writes
 * SavedGame fields directly, then runs a frame or two before asserting, because the menus are
 * expected to pick up such changes on the next frames rather than at once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using IGS = GameManager.InGameState;

// The Link device's pages, its map, and AvatarMapRequirements as a loading zone.
public class LinkTests : GameTest {
	const string L = "linkMenu/", M = L + "main/", Map = L + "map/";

	/// <summary>
	/// Rows keeps the trailing slash so a row name such as "itemRow#16" can be appended; Row trims
	/// it to find the content object and indexes its children in sibling order, which the tests
	/// take as list order.
	/// </summary>
	static string Rows(string page) { return L + page + "/Scroll View/Viewport/Content/"; }
	static Transform Row(string page, int i) { return Find(Rows(page).TrimEnd('/')).transform.GetChild(i); }
	static string RowText(string page, int i, string child) { return Row(page, i).Find(child).GetComponent<Text>().text; }
	static bool On(string path) { return Find(path).activeSelf; }
	static bool RowOn(string page, int i, string child) { return Row(page, i).Find(child).gameObject.activeSelf; }
	/// <summary>
	/// Index i counts every child of the map, shown or hidden, unlike Markers, which skips inactive
	/// children.
	/// </summary>
	static string Marker(int i) { return Find(Map + "map").transform.GetChild(i).GetComponentInChildren<Text>().text; }
	static string Line(string key) { return MasterManager.Get().globalLocalization.GetLine(key); }
	/// <summary>
	/// Gives n separate copies of one command, e.g. Times(5, "press R") is five presses.
	/// </summary>
	static string[] Times(int n, string c) { return Enumerable.Repeat(c, n).ToArray(); }

	// A level's object: tagged, where the level puts it.
	static GameObject Make(string tag, Vector3 at) {
		GameObject go = new GameObject(tag);
		go.tag = tag;
		go.transform.position = at;
		return go;
	}

	// The shown map markers' sprites, in the map's order.
	static string Markers() {
		Transform map = Find(Map + "map").transform;
		// Only active children count, and the two name parts are stripped, so a sprite named
		// hudMapNPC or hudMapNPCOutline reads as NPC.
		return string.Join(" ", Enumerable.Range(0, map.childCount).Select(map.GetChild)
			.Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Image>().sprite.name)).Replace("hudMap", "").Replace("Outline", "");
	}

	[Fact]
	public void LinkMainPageAndMissions() {
		NewGame();
		SavedGame g = SavedGame.Get();
		// Without the link in the inventory, Tab is expected to leave the game in Normal.
		Run("press Tab", "frames 2");
		Assert.Equal(IGS.Normal, GameManager.GetInGameState());
		g.inventory["link"] = 1;
		// With life 2 of 4, hearts 0 to 3 exist, heart4 stays hidden and heart2 is the first empty
		// one, drawn at half alpha.
		g.hero.lifeMax = 4;
		g.hero.life = 2;
		g.hero.money = 42;
		g.hero.EnableItem(ItemName.Apple);
		g.hero.items[(int)ItemName.Apple].ammo = 3;
		// Row order follows the hero's missions array, not the call order: theEgg ends up at index
		// 1, as the read check below shows, and the completed theStolenMagnetite is row 0.
		g.hero.EnableMission("theEgg");
		g.hero.MissionComplete("theStolenMagnetite");
		// A mouse user: no default selection reads a mission before the click.
		Run("press Tab", "mouse 5 5", "frames 2");
		Assert.Equal(IGS.LinkMenu, GameManager.GetInGameState());
		Assert.True(g.story.ContainsKey("linkUsed"));
		Assert.True(On(M + "life/heart3") && !On(M + "life/heart4"));
		Assert.Equal(0.5f, Find<Image>(M + "life/heart2").color.a);
		Assert.Equal("42", Txt(M + "money/text"));
		Assert.Equal("3", Txt(M + "items/apple/text"));
		Assert.False(On(M + "items/bomb"));
		// The new-message badge is expected while theEgg is still unread.
		Assert.True(On(M + "newMessage"));
		Assert.False(On(M + "buttons/animals"));
		// One frame after the first animal entry, the animals button is expected to appear, so the
		// main page re-reads the collections while open.
		g.animals["koi"] = 1;
		Run("frames 1");
		Assert.True(On(M + "buttons/animals"));

		Run("hover " + M + "buttons/map");
		Assert.Equal("FadeIn", Anim(M + "details"));
		Assert.Contains(Line("linkMapHelp"), Txt(M + "details/text"));
		Run("hover " + M + "title");
		Assert.Equal("FadeOut", Anim(M + "details"));

		// A row per enabled mission: done ones green with the mark, unread ones with the icon.
		Run("click " + M + "buttons/missions", "frames 2");
		Assert.Equal(2, Row("missions", 0).parent.childCount);
		Assert.True(RowOn("missions", 0, "done"));
		Assert.Contains("#6ACA61", RowText("missions", 0, "text"));
		Assert.True(!RowOn("missions", 1, "done") && RowOn("missions", 1, "message"));
		// Opening a mission's detail is what marks it read and clears its row icon.
		Run("click " + Rows("missions") + "missionRow#1", "frames 1");
		Assert.Contains("The egg", Txt(L + "missions/label/text"));
		// The detail fields are joined in this order; 50 is the reward shown in howMuch.
		Assert.Equal("The eagle|Eagle island|" + Line("theEggWhat") + "|50",
			string.Join("|", new[] { "who", "where", "desc", "howMuch" }.Select(k => Txt(L + "missions/" + k + "/text"))));
		Assert.Equal("FadeIn", Anim(L + "missions/howMuch"));
		Assert.True(g.hero.missions[1].read);
		Assert.False(RowOn("missions", 1, "message"));

		// Back to main and in again: the selection comes back.
		Run("press Backspace", "frames 1");
		Assert.Equal("FadeIn", Anim(L + "main"));
		Run("click " + M + "buttons/missions", "frames 1");
		Assert.Same(Row("missions", 1).gameObject, EventSystem.current.currentSelectedGameObject);
		// A mission enabled later gets its row; no reward hides the reward box.
		g.hero.EnableMission("theBoDojo");
		// theBoDojo is enabled while the page is open and is expected as row 2 a frame later.
		Run("frames 1", "click " + Rows("missions") + "missionRow#2", "frames 1");
		Assert.Equal("FadeOut", Anim(L + "missions/howMuch"));
		// HackBack to main, then (a counted item not held) to play.
		Run("press mouse1", "frames 1", "press mouse1", "frames 1");
		Assert.Equal(IGS.Normal, GameManager.GetInGameState());
	}

	[Fact]
	public void LinkInventoryAndCollections() {
		NewGame();
		SavedGame g = SavedGame.Get();
		// Five named items plus key0 to key11 give the 17 rows checked below; apple is the only
		// count above 1.
		foreach (string k in new[] { "link", "apple", "bow", "bo", "magneticGauntlet" }.Concat(Enumerable.Range(0, 12).Select(i => "key" + i))) {
			g.inventory[k] = k == "apple" ? 3 : 1;
		}
		Run("press Tab", "mouse 5 5", "frames 1", "click " + M + "buttons/inventory", "frames 1");
		Assert.Equal(17, Row("inventory", 0).parent.childCount);
		Assert.Equal("link", Row("inventory", 0).Find("avatar").GetComponent<Image>().sprite.name);
		// A count of 1 leaves the label empty; the apple's 3 is shown.
		Assert.Equal("", RowText("inventory", 0, "label"));
		Assert.Equal("3", RowText("inventory", 1, "label"));

		// The right help's rows per item kind, none for others.
		int[] helpRows = { 0, 2, 3, 3, 4 };
		for (int i = 0; i < helpRows.Length; i++) {
			Run("hover " + Rows("inventory") + "itemRow#" + i, "frames 1");
			Assert.Equal(helpRows[i] == 0 ? "FadeOut" : "FadeIn", Anim("canvas/rightHelp"));
			// The first helpRows[i] of the four rows are on and the rest off.
			for (int r = 0; r < 4 && helpRows[i] > 0; r++) {
				Assert.Equal(r < helpRows[i], On("rightHelp/row" + r));
			}
			// Of these five items, only the bo (index 3) puts the attack help in row1.
			Assert.Equal(i == 3, Txt("rightHelp/row1/text").Contains(Line("helpAttack")));
		}
		Run("hover " + Rows("inventory") + "itemRow#1", "frames 1");
		Assert.Equal("Apples", Txt(L + "inventory/label/text"));
		Assert.Equal(Line("appleInventoryDesc"), Txt(L + "inventory/desc/text"));

		// A pad user's selection below the view scrolls it into sight, and back up.
		ScrollRect scroll = Find<ScrollRect>(L + "inventory/Scroll View");
		Run("axis Left Stick Y 0", "select " + Rows("inventory") + "itemRow#16", "frames 30");
		Vector3[] row = new Vector3[4];
		// Corner 0 of GetWorldCorners is the bottom-left, so y >= 0 means the last row's lower
		// edge is on screen.
		Row("inventory", 16).GetComponent<RectTransform>().GetWorldCorners(row);
		// The view is the screen's height.
		Assert.True(scroll.verticalNormalizedPosition < 1f && row[0].y >= 0);
		Run("select " + Rows("inventory") + "itemRow#0", "frames 30");
		Assert.Equal(1f, scroll.verticalNormalizedPosition);
		Run("press Backspace", "mouse 5 5", "frames 1");

		// Page name, its SavedGame dictionary, a key, that key's shown name, and the localization
		// suffix, e.g. "turtle" + "AnimalDesc".
		var pages = new[] {
			("animals", g.animals, "turtle", "Turtle", "AnimalDesc"),
			("flowers", g.flowers, "tulip", "Tulip", "FlowerDesc"),
			("paintings", g.paintings, "painting1", "The harbour", "PaintingDesc")
		};
		foreach (var (page, d, key, name, desc) in pages) {
			Assert.False(On(M + "buttons/" + page));
			// The extra "other" entry gives a second row, so row 0 holding the key's count of 4 is
			// checked against a non-trivial list.
			d[key] = 4;
			d["other"] = 1;
			Run("frames 1", "click " + M + "buttons/" + page, "frames 1", "click " + Rows(page) + "itemRow", "frames 1");
			Assert.Equal("4", RowText(page, 0, "label"));
			Assert.Equal(name, Txt(L + page + "/label/text"));
			Assert.Equal(Line(key + desc), Txt(L + page + "/desc/text"));
			d.Remove("other");
			Run("frames 2");
			Assert.Equal(1, Row(page, 0).parent.childCount);
			d.Clear();
			Run("frames 1");
			// The empty text key is "no" plus the capitalized page, e.g. "noAnimals".
			Assert.Equal(Line("no" + char.ToUpper(page[0]) + page.Substring(1)), Txt(L + page + "/nothing/text"));
			Assert.Equal("FadeIn", Anim(L + page + "/nothing"));
			Assert.Equal("FadeOut", Anim(L + page + "/Scroll View"));
			// The right click returns to main, where the next page's button must start hidden
			// because its dictionary is still empty.
			Run("press mouse1", "frames 1");
		}
	}

	[Fact]
	public void LinkMapLocalView() {
		Boot();
		Make("NPC", Vector3.zero);
		Run("click mainMenu/buttons/play", "frames 200");
		SavedGame g = SavedGame.Get();
		g.inventory["link"] = 1;
		g.inventory["animalDetector"] = 1;
		g.story["foundMap"] = "Found";
		Vector3 p = MasterManager.player.transform.position;
		Make("NPC", p + new Vector3(50, 0, 0));
		Make("NPC", p + new Vector3(0, 20, 0));
		// Only "found" has its map story key set, so one Pin is expected; nameKey desert gives the
		// label Desert.
		foreach (string m in new[] { "found", "lost" }) {
			MapPoint point = Make("MapPoint", p).AddComponent<MapPoint>();
			point.mapName = m;
			point.nameKey = "desert";
		}
		Make("LevelLoader", p).AddComponent<LevelLoader>().levelName = "desert";
		foreach (string t in new[] { "Animal", "Flower", "SavePoint" }) {
			Make(t, p);
		}
		MapCamera mc = UIManager.Get().GetComponent<MapCamera>();
		mc.floorNames = new[] { "floor0", "floor1" };
		mc.floorHeights = new[] { 0f, 10f };
		Run("press Tab", "frames 1", "click " + M + "buttons/map", "frames 1");
		Assert.Equal("NPC Pin Entrance Animal Action View Avatar", Markers());
		Assert.Equal("Desert|Go to Desert", Marker(1) + "|" + Marker(2));
		Assert.Equal("Thieves' guild|Zoom 10.0 X|Animal|Entrance / exit|Ground floor",
			string.Join("|", new[] { "title/text", "zoom/text", "legend/row4/text", "legend/row5/text", "ground/floor0/text" }.Select(k => Txt(Map + k))));
		Assert.False(On(Map + "legend/row6"));
		// The colour marking the floor being shown.
		Color current = new Color(0.8f, 0.4f, 0f, 1f);
		Assert.Equal(current, Find<Image>(Map + "ground/floor0").color);
		// Two floor names give floor0 and floor1; floor2 stays hidden.
		Assert.True(On(Map + "ground/floor1") && !On(Map + "ground/floor2"));
		Assert.True(On(Map + "ground/floor0/groundAvatar"));

		// Item Menu shows the next floor; the player's floor stays marked.
		Run("press E", "frames 1");
		Assert.Equal("NPC View Avatar", Markers());
		Assert.Equal(current, Find<Image>(Map + "ground/floor1").color);
		Assert.True(On(Map + "ground/floor0/groundAvatar"));

		// Zoom stops at 50 units; Fire1 drags the view, the stick pans it, 500 units at most from
		// the player.
		Camera cam = mc.GetCamera();
		Run(Times(5, "press R"));
		Assert.Equal("Zoom 20.0 X", Txt(Map + "zoom/text"));
		// A 108-pixel drag to the right is expected to move the camera 100 units toward -x.
		Run("mouse 0 0", "frames 1", "hold mouse0", "mouse 108 0", "frames 1", "release mouse0");
		Assert.Equal(p.x - 100f, cam.transform.position.x, 2);
		Run(Times(10, "press F"));
		Run("axis Left Stick X 1", "frames 100", "axis Left Stick X 0");
		// 100 frames at full stick overshoot the limit, so the camera settles at exactly p.x +
		// 500.
		Assert.Equal(p.x + 500f, cam.transform.position.x, 2);

		// A level whose map is missing shows none of it, nor another level's objects.
		StoryManager.Get().LoadLevel("aqualums", null, true, true, Color.white, 0f);
		Run("frames 5", "press Tab", "frames 1");
		Assert.Equal("You don't have the map of this place.", Txt(Map + "nothing/text"));
		Assert.True(On(Map + "nothing"));
		// Finding the map is picked up on the next frame, and only the view and avatar markers
		// remain.
		g.story["aqualumsMap"] = "Found";
		Run("frames 1");
		Assert.False(On(Map + "nothing"));
		Assert.Equal("View Avatar", Markers());
	}

	[Fact]
	public void AvatarMapRequirementsIsAWorldMapZone() {
		NewGame();
		SavedGame g = SavedGame.Get();
		g.inventory["link"] = 1;
		Make("LoadingZone", new Vector3(300, 0, 0)).AddComponent<AvatarMapRequirements>().levelName = "desert";
		// Without a development build Home is expected to leave desertVisited unset.
		Run("press Home", "frames 1");
		Assert.False(g.story.ContainsKey("desertVisited"));
		Debug.isDebugBuild = true;
		Run("press Home", "frames 1");
		Assert.Equal("Visited", g.story["desertVisited"]);
		Make("LoadingZone", Vector3.zero).AddComponent<LoadingZone>().levelName = "prison";
		Make("LoadingZone", Vector3.zero).AddComponent<LoadingZone>().levelName = "greenIsland";
		// Desert is expected as visited and green island by its found map; prison has neither and
		// gets no marker.
		g.story["greenIslandMap"] = "Found";
		// Wrapped into the world square, (1200, -1300) becomes (-800, 700): each axis moves by
		// 2000 into the range around 0.
		MasterManager.player.transform.position = new Vector3(1200, 0, -1300);
		Run("press Tab", "frames 1", "click " + M + "buttons/map", "frames 1");
		Run(Times(8, "press F"));
		Assert.Equal("World map", Txt(Map + "title/text"));
		Assert.Equal("missingAvatar missingAvatar View Avatar", Markers());
		Assert.Equal("Desert|Green island", Marker(0) + "|" + Marker(1));
		// Closed and opened again, the world view is still centred on the world square.
		Run("press Backspace", "frames 1", "press Backspace", "frames 5", "press Tab", "frames 1", "click " + M + "buttons/map", "frames 1");
		Vector3 c = UIManager.Get().GetComponent<MapCamera>().GetCamera().transform.position;
		Assert.Equal((0f, 0f), (c.x, c.z));
		// The player and its view cone are shown wrapped into the world square.
		Vector3 v = UIManager.Get().GetComponent<MapCamera>().GetCamera().WorldToViewportPoint(new Vector3(-800, 0, 700));
		// The map keeps a square band of the viewport's height; for a 1920x1080 screen a is
		// 0.5625, so viewport y 0.21875 to 0.78125 maps to anchor y 0 to 1.
		float a = (float)UnityEngine.Screen.height / UnityEngine.Screen.width;
		// Children 2 and 3 are the View and Avatar markers, in the order Markers expects.
		foreach (int i in new[] { 2, 3 }) {
			Vector2 at = Find(Map + "map").transform.GetChild(i).GetComponent<RectTransform>().anchorMin;
			Assert.Equal(v.x, at.x, 3);
			Assert.Equal((v.y - (0.5f - a / 2)) / a, at.y, 3);
		}
	}
}
