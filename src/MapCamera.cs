using UnityEngine;

// The top-down map camera of the Link map (and the HUD map), with the level's floors.
public class MapCamera : MonoBehaviour {

	// Local view shows the level around the player, the world view the whole world square.
	public bool localView = true;
	public string[] floorNames;
	// Floor i spans floorHeights[i] up to floorHeights[i+1].
	public float[] floorHeights;

	private Camera mapCamera;
	private int floor;

	// Made on first use: UIManager.Awake may ask before this component's Awake.
	public Camera GetCamera() {
		if (!mapCamera) {
			GameObject go = new GameObject("mapCamera");
			go.transform.SetParent(transform, false);
			go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			mapCamera = go.AddComponent<Camera>();
			mapCamera.orthographic = true;
			mapCamera.orthographicSize = 100f;
			mapCamera.targetTexture = new RenderTexture(512, 512, 16);
			// It renders only when asked to.
			mapCamera.enabled = false;
			CenterOnPlayer();
		}
		return mapCamera;
	}

	private void CenterOnPlayer() {
		if (MasterManager.player) {
			mapCamera.transform.position = MasterManager.player.transform.position + Vector3.up * 500f;
		}
	}

	private void CenterOnWorld() {
		mapCamera.transform.position = new Vector3(0f, mapCamera.transform.position.y, 0f);
	}

	void Update() {
		Camera cam = GetCamera();
		if (GameManager.GetGameState() != GameManager.GameState.Game
		    || GameManager.GetInGameState() != GameManager.InGameState.LinkMenu
		    || UIManager.Get().linkState != UIManager.LinkState.Map) {
			// Closed: the local view opens over the player, the world view centred.
			if (localView) {
				CenterOnPlayer();
			} else {
				CenterOnWorld();
			}
			return;
		}
		float size = cam.orthographicSize;
		float wheel = MasterManager.input.GetAxis("Mouse ScrollWheel");
		if (MasterManager.input.GetButtonDown("UIZoomIn") || wheel > 0f) {
			size *= 0.8f;
		}
		if (MasterManager.input.GetButtonDown("UIZoomOut") || wheel < 0f) {
			size *= 1.25f;
		}
		cam.orthographicSize = Mathf.Clamp(size, 50f, 1000f);
		// The world square of +-TeleportUtils.size needs the larger sizes; it opens centred.
		bool wasLocal = localView;
		localView = cam.orthographicSize < 500f;
		if (wasLocal && !localView) {
			CenterOnWorld();
		}
	}

	public void Render() {
		GetCamera().Render();
	}

	public int GetFloorsTotal() {
		return floorNames == null ? 1 : Mathf.Max(1, floorNames.Length);
	}

	public int GetFloor() {
		return floor;
	}

	public void ChangeMapFloor() {
		floor = (floor + 1) % GetFloorsTotal();
	}

	public string GetMapFloorName(int i) {
		return floorNames[i];
	}

	// A single floor holds everything; the lowest floor has no bottom, the highest no top.
	public bool IsInFloor(Vector3 position, int i) {
		if (GetFloorsTotal() == 1 || floorHeights == null) {
			return true;
		}
		float bottom = (i > 0 && i < floorHeights.Length) ? floorHeights[i] : float.NegativeInfinity;
		float top = (i + 1 < GetFloorsTotal() && i + 1 < floorHeights.Length) ? floorHeights[i + 1] : float.PositiveInfinity;
		return position.y >= bottom && position.y < top;
	}

	public bool IsInCurrentFloor(Vector3 position) {
		return IsInFloor(position, floor);
	}
}
