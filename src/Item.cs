using System;

[Serializable]
public class Item {
	public bool enabled;
	// -1 for an item that uses no ammo.
	public int ammo = -1;
	public float range = 20f;
	// Seconds of aiming to reach a full charge.
	public float charge = 1f;
}
