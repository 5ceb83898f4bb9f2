using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : Manager<NotificationManager> {

	private class Notif {
		public string text;
		public float timeLeft;
	}

	private List<Notif> notifs = new List<Notif>();

	public void AddNotif(string text) {
		Debug.Log(text);
		notifs.Add(new Notif { text = text, timeLeft = 3f });
	}

	void Update() {
		// Unscaled, so notifications also go away while the game time is stopped.
		foreach (Notif n in notifs) {
			n.timeLeft -= Time.unscaledDeltaTime;
		}
		notifs.RemoveAll(n => n.timeLeft <= 0);
	}

	void OnGUI() {
		float w = Screen.width;
		float h = Screen.height;
		for (int i = 0; i < notifs.Count; i++) {
			GUI.Label(new Rect(0.01f * w, 0.1f * h + i * 0.04f * h, 0.5f * w, 0.04f * h), notifs[i].text);
		}
	}

	// The two help lines are drawn by the HUD's OnGUI while its flute wheel or map shows.
	public void DisplayMusicSelectionHelp() {
		DisplayHelp("helpMusicSelection");
	}

	public void DisplayMapHelp() {
		DisplayHelp("helpMap");
	}

	private void DisplayHelp(string key) {
		float w = Screen.width;
		float h = Screen.height;
		GUI.Label(new Rect(0.2f * w, 0.9f * h, 0.6f * w, 0.08f * h), MasterManager.Get().globalLocalization.GetLine(key));
	}
}
