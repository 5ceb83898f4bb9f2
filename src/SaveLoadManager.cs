/*
 * Writes the current SavedGame to disk and reads it back. Before writing, Save records the
 * player's position, may add a screenshot, and shows the saving icon for one unscaled second. Slot
 * numbers are counted upward from 0. Loading a slot replaces SavedGame.current, then has
 * StoryManager load the saved level and put the player back where it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

// Saves are JSON files of SavedGame under the persistent data path; slots are slot<i>.sav.
public class SaveLoadManager : Manager<SaveLoadManager> {

	[HideInInspector]
	public bool isSaving;

	// Unscaled seconds the saving icon still shows.
	private float savingTimeLeft;

	/// <summary>
	/// IncludeFields is needed because SavedGame and its parts keep their data in public fields,
	/// which System.Text.Json skips by default.
	/// </summary>
	private static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true };

	private static string FilePath(string file) {
		return Path.Combine(Application.persistentDataPath, file);
	}

	private static string SlotFile(int i) {
		return "slot" + i + ".sav";
	}

	void Update() {
		if (isSaving) {
			savingTimeLeft -= Time.unscaledDeltaTime;
			// The flag drops once the second runs out; each Save sets it again.
			isSaving = savingTimeLeft > 0;
		}
	}

	public void Save(string file, bool screenshot) {
		SavedGame game = SavedGame.Get();
		if (MasterManager.player) {
			game.playerPosition = MasterManager.player.transform.position;
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(FilePath(file), JsonSerializer.Serialize(game, json));
		if (screenshot && MasterManager.mainCameraControl) {
			MasterManager.mainCameraControl.TakeScreenshot(256, 144);
			// The image goes beside the save, named after it with .png added, e.g. slot0.sav.png.
			File.WriteAllBytes(FilePath(file) + ".png", MasterManager.mainCameraControl.screenShot.EncodeToPNG());
		}
		Debug.Log("Saved " + file);
		isSaving = true;
		savingTimeLeft = 1f;
	}

	// Null when the file is missing or unreadable.
	private SavedGame Read(string file) {
		try {
			return JsonSerializer.Deserialize<SavedGame>(File.ReadAllText(FilePath(file)), json);
		} catch (Exception) {
			// Any read or parse failure, including a missing file, gives null, so callers check
			// for null rather than catch exceptions.
			return null;
		}
	}

	public bool LoadSaveDataOnly(string file) {
		SavedGame game = Read(file);
		if (game == null) {
			Debug.Log("No readable save in " + file);
			return false;
		}
		SavedGame.current = game;
		return true;
	}

	public List<SavedGame> GetSaves() {
		List<SavedGame> saves = new List<SavedGame>();
		// Counting stops at the first missing slot, so files after a gap are not listed. An
		// unreadable slot still counts and appears as a null entry.
		for (int i = 0; File.Exists(FilePath(SlotFile(i))); i++) {
			saves.Add(Read(SlotFile(i)));
		}
		return saves;
	}

	public void CreateAndSaveNewSlot(bool screenshot) {
		// The new number is the count of slots found, e.g. with slot0 and slot1 present it writes
		// slot2.sav.
		Save(SlotFile(GetSaves().Count), screenshot);
	}

	public void LoadSlot(int i) {
		if (!LoadSaveDataOnly(SlotFile(i))) {
			return;
		}
		// PlacePlayer runs once the level is loaded and its player exists, so the saved position
		// goes to that new player.
		StoryManager.Get().LoadLevel(SavedGame.Get().level, PlacePlayer, true, true, Color.black, 1f);
	}

	private void PlacePlayer() {
		if (MasterManager.player) {
			MasterManager.player.transform.position = SavedGame.Get().playerPosition;
		}
	}
}
