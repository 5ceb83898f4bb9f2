using UnityEngine;

// Sits on the masterManager object. A level's dialog sets the state fields while it runs.
public class DialogPlayer : MonoBehaviour {

	public bool playing;
	public bool proposingAnswers;
	// -1 until an answer is chosen.
	public int selectedAnswer = -1;

	public void Init() {
		playing = false;
		proposingAnswers = false;
		selectedAnswer = -1;
	}

	public bool IsPlaying() {
		return playing;
	}

	public bool IsProposingAnswers() {
		return proposingAnswers;
	}

	public void SelectAnswer(int i) {
		selectedAnswer = i;
		proposingAnswers = false;
	}
}
