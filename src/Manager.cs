using UnityEngine;

// Shared singleton lookup of the managers: the one in the scene, else a new object holding it.
public class Manager<T> : MonoBehaviour where T : Manager<T> {

	private static T instance;

	public static T Get() {
		// A destroyed instance reads as null, so a new scene gets its own manager.
		if (!instance) {
			instance = FindObjectOfType(typeof(T)) as T;
			if (!instance) {
				instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
		}
		return instance;
	}
}
