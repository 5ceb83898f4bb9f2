using UnityEngine;

// The echo of a loud sound: it spreads to its radius in half a second, then goes away. With
// unscaledTime it also spreads while the game time is frozen.
public class SoundEcho : MonoBehaviour {

	public float radius;
	public bool unscaledTime;

	private float age;

	void Update() {
		age += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
		transform.localScale = Vector3.one * 2f * radius * Mathf.Min(age / 0.5f, 1f);
		if (age >= 0.5f) {
			Destroy(gameObject);
		}
	}
}
