/*
 * Shows the saved audio setting on a toggle and, when the toggle changes, stores the new value
 * through GameManager and plays a feedback emitter.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class ToggleAudio : MonoBehaviour {

	public Toggle toggle;
	public StudioEventEmitter emitter;
	private bool suppressAudio;

	void OnEnable () {
		// Setting isOn fires the toggle's change event, so this flag keeps that sync from playing
		// the emitter.
		suppressAudio = true;

		toggle.isOn = Singleton<GameInfo>.Instance.playAudio;

		suppressAudio = false;
	}

	public void Toggle(bool newVal)
	{
		Singleton<GameManager>.Instance.SetPlayAudio(newVal);

		AudioFeedback();
	}

	private void AudioFeedback() {
		if(!suppressAudio) { emitter.Play(); }
	}
}
