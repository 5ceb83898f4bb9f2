// What the player can do with the object in front of it.
public enum Action {
	None,
	OpenChest,
	OpenDoor,
	OpenDoorFromOtherSide,
	OpenSwitch,
	Save,
	Speak,
	Look,
	Turtle,
	Swim,
	LoadLevel,
	ActivateEnergySource
}
