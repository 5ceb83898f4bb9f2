using UnityEngine;

// A zone of the world map (tag LoadingZone) leading to a level; levelName is also its
// localization key.
public class LoadingZone : MonoBehaviour {

	public string levelName;
}
