using UnityEngine;

// The main camera (mainCamera prefab, tag MainCamera): in play it follows the player, turned
// by the mouse or the right stick.
public class MouseCameraControl : MonoBehaviour {

	public Texture2D screenShot;
	public float distance = 6f;
	public float height = 1.5f;
	public float sensitivity = 3f;

	private float yaw;
	private float pitch = 20f;

	// Current shake: it fades out over its duration.
	private float buzzAmplitude;
	private float buzzDuration;
	private float buzzFrequency;
	private float buzzTimeLeft;

	// A shake from a hit at position: full strength there, nothing beyond radius.
	public void SetBuzz(Vector3 position, float radius, float amplitude, float duration, float frequency) {
		Vector3 listener = MasterManager.player ? MasterManager.player.transform.position : transform.position;
		float strength = 1f - Vector3.Distance(position, listener) / radius;
		if (strength <= 0f) {
			return;
		}
		buzzAmplitude = amplitude * strength;
		buzzDuration = duration;
		buzzFrequency = frequency;
		buzzTimeLeft = duration;
	}

	void Update() {
		buzzTimeLeft = Mathf.Max(0f, buzzTimeLeft - Time.deltaTime);
	}

	void LateUpdate() {
		if (GameManager.GetGameState() == GameManager.GameState.Game) {
			UpdateCamera();
		}
	}

	public void UpdateCamera() {
		if (!MasterManager.player) {
			return;
		}
		if (MasterManager.input != null && !MasterManager.playerMasterPause()) {
			yaw += MasterManager.input.GetAxis("Mouse X") * sensitivity;
			pitch = Mathf.Clamp(pitch - MasterManager.input.GetAxis("Mouse Y") * sensitivity, -30f, 80f);
		}
		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
		Vector3 target = MasterManager.player.transform.position + Vector3.up * height;
		Vector3 shake = Vector3.zero;
		if (buzzTimeLeft > 0f) {
			float t = buzzDuration - buzzTimeLeft;
			shake = Vector3.up * buzzAmplitude * (buzzTimeLeft / buzzDuration) * Mathf.Sin(2f * Mathf.PI * buzzFrequency * t);
		}
		// Behind the player and above it when pitched down, looking at it.
		transform.rotation = rotation;
		transform.position = target - rotation * Vector3.forward * distance + shake;
	}

	public void TakeScreenshot(int w, int h) {
		Camera cam = GetComponent<Camera>();
		RenderTexture previous = cam.targetTexture;
		cam.targetTexture = new RenderTexture(w, h, 24);
		cam.Render();
		screenShot = new Texture2D(w, h);
		cam.targetTexture = previous;
	}
}
