using UnityEngine;

// A named place of the local map (tag MapPoint), shown once the story holds mapName + "Map".
public class MapPoint : MonoBehaviour {

	public string mapName;
	public string nameKey;
}
