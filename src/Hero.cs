/*
 * Stats of the saved hero: money, life, climb force, one Item for each ItemName value, and three
 * fixed missions. The constructor sets up a new game. Items that use ammo start at 0 instead of
 * the -1 that means no ammo. Missions are found by name. Enabling or completing a name that is not
 * in the list only logs it.
 */
using System;
using System.Linq;

[Serializable]
public class Hero {
	public int money = 0;
	public float life = 3f;
	public float lifeMax = 3f;
	public float climbForce = 100f;
	public float climbForceMax = 100f;
	public Item[] items;
	public Mission[] missions;

	// The hero of a new game: every item known but none enabled, and the missions not yet given.
	public Hero() {
		// Slots run from 0 to the largest enum value, Fins at 13, so there are 14; aliases such as
		// Sword reuse an existing value and add no slot.
		items = new Item[(int)Enum.GetValues(typeof(ItemName)).Cast<ItemName>().Max() + 1];
		for (int i = 0; i < items.Length; i++) {
			items[i] = new Item();
		}
		foreach (ItemName i in new[] { ItemName.Arrow, ItemName.Bomb, ItemName.RegenFruit, ItemName.MagneticArrow, ItemName.MagneticArrow2, ItemName.Apple }) {
			items[(int)i].ammo = 0;
		}
		items[(int)ItemName.Grapple].range = 15f;

		missions = new[] {
			NewMission("theStolenMagnetite", "terry", 100),
			NewMission("theEgg", "eagle", 50),
			NewMission("theBoDojo", "boris", 0)
		};
	}

	private static Mission NewMission(string name, string avatar, int money) {
		Mission m = new Mission();
		m.name = name;
		// The who, where and what keys are built from the mission name, e.g. theEggWho,
		// theEggWhere, theEggWhat.
		m.who = name + "Who";
		m.where = name + "Where";
		m.what = name + "What";
		m.avatar = avatar;
		m.money = money;
		return m;
	}

	private Mission GetMission(string name) {
		Mission m = Array.Find(missions, x => x.name == name);
		if (m == null) {
			UnityEngine.Debug.Log("Unknown mission " + name);
		}
		return m;
	}

	public void EnableItem(ItemName item) {
		items[(int)item].enabled = true;
	}

	public void EnableMission(string name) {
		Mission m = GetMission(name);
		if (m != null) {
			m.enabled = true;
		}
	}

	// A finished mission is one the hero has, even if it was never given.
	public void MissionComplete(string name) {
		Mission m = GetMission(name);
		if (m != null) {
			m.enabled = true;
			m.done = true;
		}
	}

	public bool HasUnreadMission() {
		// Drives the unread-mission cue: true while any given mission has not been read.
		return missions.Any(m => m.enabled && !m.read);
	}
}
