using UnityEngine;

// A pool of black water; once cured it no longer harms the player.
public class BlackWater : MonoBehaviour {

	public bool cured;

	public void SetCured() {
		cured = true;
	}
}
