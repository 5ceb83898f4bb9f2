/*
 * Static helpers for the game's scripts: loading prefabs from Resources, naming objects by
 * hierarchy path, checking the loaded level and whether it has a map, placing a camera at a frame
 * object, drawing outlined IMGUI text, formatting times and stepping colours. CurrentLevelNeedsMap
 * matches the loaded level's name against the fixed levelsWithMap list, and GetMainCamera tries
 * MasterManager's field before a tag search.
 */
using UnityEngine;

public static class Utils {

	// The levels that have a map to find: their "<level>Map" story key shows their local map.
	private static readonly string[] levelsWithMap = {
		"aqualums", "aqualumsVilla", "boDungeon", "desert", "desertFactory", "eagleIsland",
		"fightDemo", "greenIsland", "guardianWaters", "kisugiTower", "oceanHeart", "pirateArena",
		"pirateIsland", "pirateWarehouse", "prison", "slingshotDungeon", "villa1", "whaleShore",
		"windGuardianTower"
	};

	public static GameObject Instantiate(string path) {
		// The resource at path must be a GameObject prefab, or the cast throws.
		return (GameObject)Object.Instantiate(Resources.Load(path));
	}

	public static Object Instantiate(Object original) {
		return Object.Instantiate(original);
	}

	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		return Object.Instantiate(original, position, rotation);
	}

	// The object's path in its hierarchy, e.g. "uiManager/menus/play".
	public static string GetFullName(GameObject go) {
		string name = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent) {
			// Each parent is prepended, so the root comes first; unlike Play.PathOf, " (Clone)"
			// suffixes stay in the name.
			name = t.name + "/" + name;
		}
		return name;
	}

	public static string GetCurrentLevel() {
		return Application.loadedLevelName;
	}

	public static bool IsInLevel(GameObject go, string level) {
		return go.scene.name == level;
	}

	public static bool CurrentLevelNeedsMap() {
		// An exact, case-sensitive match against the list; a level missing from it gets false.
		return System.Array.IndexOf(levelsWithMap, GetCurrentLevel()) >= 0;
	}

	// Puts the camera at the level's frame object of that name, when there is one.
	public static void MoveAtCameraFrame(GameObject camera, string frameName) {
		GameObject frame = GameObject.Find(frameName);
		if (camera != null && frame != null) {
			camera.transform.position = frame.transform.position;
			camera.transform.rotation = frame.transform.rotation;
		}
	}

	public static void OutlinedLabel(Rect r, string text) {
		DrawOutline(r, text, GUI.skin.label);
		GUI.Label(r, text);
	}

	public static bool OutlinedButton(Rect r, string text) {
		DrawOutline(r, text, GUI.skin.button);
		return GUI.Button(r, text, GUI.skin.button);
	}

	// The text in black one pixel off on each side; the text itself goes on top.
	private static void DrawOutline(Rect r, string text, GUIStyle style) {
		Color color = GUI.color;
		GUI.color = Color.black;
		// Four copies, one pixel off on x or y only, with GUI.color restored afterwards so the
		// caller's colour is used for the text drawn on top.
		GUI.Label(new Rect(r.x - 1, r.y, r.width, r.height), text, style);
		GUI.Label(new Rect(r.x + 1, r.y, r.width, r.height), text, style);
		GUI.Label(new Rect(r.x, r.y - 1, r.width, r.height), text, style);
		GUI.Label(new Rect(r.x, r.y + 1, r.width, r.height), text, style);
		GUI.color = color;
	}

	// As h:mm:ss.
	public static string FormatSeconds(float seconds) {
		int s = (int)seconds;
		// The fraction is dropped and hours are not padded: 3725.9 gives s = 3725, so 1, 62 % 60 =
		// 2 and 5, that is "1:02:05".
		return (s / 3600) + ":" + (s / 60 % 60).ToString("D2") + ":" + (s % 60).ToString("D2");
	}

	public static GameObject GetMainCamera() {
		// A destroyed camera reads as false under Unity's null rule, so the lookup falls back to
		// the MainCamera tag.
		if (MasterManager.mainCamera) {
			return MasterManager.mainCamera;
		}
		return GameObject.FindGameObjectWithTag("MainCamera");
	}

	public static Color MoveTowardsColor(Color from, Color to, float maxDelta) {
		// Each channel moves by at most maxDelta on its own, so channels with smaller gaps arrive
		// sooner.
		return new Color(Mathf.MoveTowards(from.r, to.r, maxDelta), Mathf.MoveTowards(from.g, to.g, maxDelta),
			Mathf.MoveTowards(from.b, to.b, maxDelta), Mathf.MoveTowards(from.a, to.a, maxDelta));
	}
}
