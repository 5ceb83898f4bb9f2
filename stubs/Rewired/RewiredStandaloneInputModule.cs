// Stand-in for the Rewired input plug-in (not Rewired's code): the UI input module, which submits the selected object on the player's UISubmit.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired {
	public class RewiredStandaloneInputModule : MonoBehaviour {
		void Update() {
			EventSystem es = EventSystem.current;
			if (es != null && es.currentSelectedGameObject != null && ReInput.players.GetPlayer(0).GetButtonDown("UISubmit"))
				es.Submit(es.currentSelectedGameObject);
		}
	}
}
