using UnityEngine;

// The player (player prefab, tag Player, with a CharacterController). Its movement, fights and
// aiming set the public fields; the HUDs read them.
public class MainCharacterControl : MonoBehaviour {

	public enum State { Normal, Slash, Climb, Swim, Drown }

	public State state = State.Normal;
	public Action action = Action.None;
	public GameObject actionObject;
	public bool invisible;
	public bool showTarget;
	public ItemName selectedItem = ItemName.NoItem;
	// Distance to what the player aims at; 0 or less when nothing is aimed at.
	public float weaponDistance;
	public float swimForce = 100f;
	public float swimForceMax = 100f;

	// Seconds the aiming button has been held, per item.
	private float[] timeSinceDown;

	void Awake() {
		timeSinceDown = new float[SavedGame.Get().hero.items.Length];
	}

	void Update() {
		bool aiming = showTarget && MasterManager.input != null && MasterManager.input.GetButton("Fire2");
		for (int i = 0; i < timeSinceDown.Length; i++) {
			timeSinceDown[i] = (aiming && i == (int)selectedItem) ? timeSinceDown[i] + Time.deltaTime : 0f;
		}
	}

	public State GetState() {
		return state;
	}

	public float GetLife() {
		return SavedGame.Get().hero.life;
	}

	public float GetLifeMax() {
		return SavedGame.Get().hero.lifeMax;
	}

	public float GetClimbForce() {
		return SavedGame.Get().hero.climbForce;
	}

	public float GetClimbForceMax() {
		return SavedGame.Get().hero.climbForceMax;
	}

	public float GetSwimForce() {
		return swimForce;
	}

	public float GetSwimForceMax() {
		return swimForceMax;
	}

	public float[] GetTimeSinceDown() {
		return timeSinceDown;
	}

	public Vector3 GetCurrentTargetPosition() {
		return transform.position + transform.forward * weaponDistance;
	}

	// Moves to the level's frame object of that name; a level without it leaves the player.
	public void SetPosition(string frameName) {
		GameObject frame = GameObject.Find(frameName);
		if (frame != null) {
			transform.position = frame.transform.position;
			transform.rotation = frame.transform.rotation;
		}
	}

	// Stops using the item: its aim and charge go away.
	public void ActionNo(ItemName item) {
		if (item == selectedItem) {
			showTarget = false;
			timeSinceDown[(int)item] = 0f;
		}
	}
}
