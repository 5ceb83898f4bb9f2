using UnityEngine;

// A door to another level; levelName is also its localization key.
public class LevelLoader : MonoBehaviour {

	public string levelName;
}
