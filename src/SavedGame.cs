/*
 * Keeps the whole state in public fields so the JSON serializer can write and read it. Get creates
 * a fresh game on first use. Loading or starting a game replaces current outright, so references
 * to the old object go stale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The game being played; SaveLoadManager writes and reads it whole.
[Serializable]
public class SavedGame {

	public static SavedGame current;

	public Hero hero = new Hero();
	public MenuSaveData menu = new MenuSaveData();
	public Controls controls = new Controls();
	public Dictionary<string, string> story = new Dictionary<string, string>();
	public Dictionary<string, string> dialogs = new Dictionary<string, string>();
	public Dictionary<string, int> inventory = new Dictionary<string, int>();
	public Dictionary<string, int> animals = new Dictionary<string, int>();
	public Dictionary<string, int> paintings = new Dictionary<string, int>();
	public Dictionary<string, int> flowers = new Dictionary<string, int>();
	public float playedTime;
	/// <summary>
	/// A new game starts at MasterManager.firstLevel; each game-level load stores its level here,
	/// and loading a slot returns to it.
	/// </summary>
	public string level = MasterManager.firstLevel;
	public Vector3 playerPosition;

	public static SavedGame Get() {
		if (current == null) {
			current = new SavedGame();
		}
		return current;
	}
}
