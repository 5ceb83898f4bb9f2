using UnityEngine;

// Something the player picks up in a level; money is its price or value.
public class CollectibleItem : MonoBehaviour {

	public enum CollectibleType { Flower }

	public CollectibleType type;
	public string nameItem;
	public int money;
}
