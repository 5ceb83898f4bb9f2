// Stand-in for the Rewired input plug-in (not Rewired's code): the ControlMapper remapping screen (opens and closes; no remapping UI) and its LanguageData.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper {
	[Serializable]
	public class LanguageData {
		public string language;
	}

	public class ControlMapper : MonoBehaviour {
		public LanguageData language;
		public bool isOpen { get; private set; }
		public event Action ScreenClosedEvent;

		public void Open() { isOpen = true; }

		public void Close(bool save) {
			if (!isOpen) return;
			isOpen = false;
			ScreenClosedEvent?.Invoke();
		}

		// As the real screen, its cancel action closes it.
		void Update() {
			if (isOpen && ReInput.players.GetPlayer(0).GetButtonDown("UICancel")) Close(true);
		}
	}
}
