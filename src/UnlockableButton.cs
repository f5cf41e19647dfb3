/*
 * Shows a button as locked, unlocking with a filling bar, or unlocked, fading labels and the bar
 * through each object's CanvasGroup. SetUnlockProgress enters Unlocking and either snaps the bar
 * or starts SetUnlockProgressCo. That coroutine waits half a second, then tweens the bar width and
 * an FMOD parameter together at progressSpeed. On reaching 1 it switches to Unlocked with a
 * one-shot sound and particles. progressCurrent holds the last fill, so each animation starts from
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class UnlockableButton : MonoBehaviour
{
	public enum State { Locked, Unlocking, Unlocked}

	public Button button;

	[Header("Audio Events")]
	[EventRef]
	public string progressEvent;
	/// <summary>
	/// Handle to the progress sound, created for each animated fill and released after it.
	/// </summary>
	private FMOD.Studio.EventInstance progress;
	public string progressParam = "Juice";
	[EventRef]
	public string progressCompleteEvent;

	[Header("Labels")]
	public GameObject labelUnlocked;
	public GameObject labelLocked;

	[Header("Unlock Progress Bar")]
	public GameObject unlockProgressBar;
	public Image unlockProgressImg;
	private RectTransform unlockProgressImgRectTransform;
	/// <summary>
	/// Full bar width read in Awake; fill values from 0 to 1 scale it.
	/// </summary>
	private float unlockProgressImgOrigWidth;
	public ParticleSystem particles;
	public float progressSpeed = .3f;
	private float progressCurrent = 0f;
	public bool animatingLock = false;

	[Header("fade transitions")]
	public float fadeTime = .5f;
	public State state;

	private void Awake()
	{
		unlockProgressImgRectTransform = unlockProgressImg.GetComponent<RectTransform>();
		unlockProgressImgOrigWidth = unlockProgressImgRectTransform.sizeDelta.x;

		// Everything starts hidden without fading. The button's interactable flag is untouched
		// until a state is set.
		SetUnlockProgressVisual(0f);
		Hide(labelLocked, true);
		Hide(labelUnlocked, true);
		Hide(unlockProgressBar, true);
	}

	void Start() {}

	void SetState(State newState, bool immediate = false) {
		switch (newState)
		{
			case State.Locked:
				button.interactable = false;
				Show(labelLocked, immediate);
				Hide(labelUnlocked, immediate);
				Hide(unlockProgressBar, immediate);
				SetUnlockProgressVisual(0f);
			break;

			case State.Unlocking:
				button.interactable = false;
				Show(unlockProgressBar, immediate);
				Hide(labelUnlocked, immediate);
				Hide(labelLocked, immediate);
				break;

			// Any other value falls through to Unlocked.
			default:
			case State.Unlocked:
				button.interactable = true;
				Show(labelUnlocked, immediate);
				Hide(labelLocked, immediate);
				Hide(unlockProgressBar, immediate);
				break;
		}

		state = newState;
	}

	void Show(GameObject go, bool immediate = false)
	{
		// Fades only when visibility actually changes. An immediate call, or an object already
		// active, goes straight to full alpha.
		if(!immediate && !go.activeSelf)
		{
			SetActiveAnimated(go, true, fadeTime);
		}
		else
		{
			go.SetActive(true);
			// Every object passed to Show or Hide needs a CanvasGroup.
			go.GetComponent<CanvasGroup>().alpha = 1f;
		}
	}

	void Hide(GameObject go, bool immediate = false)
	{
		if (!immediate && go.activeSelf)
		{
			SetActiveAnimated(go, false, fadeTime);
		}
		else
		{
			go.SetActive(false);
			go.GetComponent<CanvasGroup>().alpha = 0f;
		}
	}

	void SetActiveAnimated(GameObject go, bool active, float time)
    {
		// Activated even for a fade out so the tween can be seen; the requested active state is
		// applied on completion.
		go.SetActive(true);
		LeanTween.cancel(go);
		CanvasGroup cg = go.GetComponent<CanvasGroup>();
		LeanTween.value(go, cg.alpha, active ? 1f : 0f, time).setEase(LeanTweenType.linear)
													.setIgnoreTimeScale(true)
													.setOnUpdate((float v) => {
														cg.alpha = v;
													})
													.setOnComplete(()=> { go.SetActive(active); });
	}

	void SetUnlockProgressVisual(float val)
	{
		Vector2 newWH = unlockProgressImgRectTransform.sizeDelta;
		// Only width changes: a 200 wide bar at 0.25 becomes 50 wide, and its height is kept.
		unlockProgressImgRectTransform.sizeDelta = new Vector2(unlockProgressImgOrigWidth * val, newWH.y);

		progressCurrent = val;
	}

	public void SetLocked(bool immediate = false)
	{
		SetState(State.Locked, immediate);
	}

	public void SetUnlocked(bool immediate = false)
	{
		SetState(State.Unlocked, immediate);
	}

	public void SetUnlockProgress(float val, bool immedidate = false)
	{
		val = Mathf.Clamp01(val);

		// A full request when already unlocked is ignored, so the unlock sound and particles do
		// not replay.
		if (state == State.Unlocked && val == 1f) return;

		SetState(State.Unlocking, immedidate);

		if (immedidate)
		{
			SetUnlockProgressVisual(val);

			//so we can set production code to immediate set to 1f...
			if (val == 1f)
			{
				// An immediate request at 1 unlocks at once, with no sound or particles.
				SetState(State.Unlocked, immedidate);
			}
		}
		else
		{
			StartCoroutine(SetUnlockProgressCo(val));
		}
	}

	public IEnumerator SetUnlockProgressCo(float val)
	{
		animatingLock = true;

		val = Mathf.Clamp01(val);

		if (state == State.Unlocked && val == 1f) yield break;

		LeanTween.cancel(unlockProgressBar);

		// Duration keeps the fill speed constant: from 0.2 to 0.8 at progressSpeed 0.3 takes 2
		// seconds of unscaled time.
		float time = (val - progressCurrent) / progressSpeed;

		SetState(State.Unlocking);

		// A real-time wait, so the bar shows for half a second before filling even at time scale
		// zero.
		yield return new WaitForSecondsRealtime(.5f);

		// An earlier run's sound still playing is stopped before its handle is replaced.
		progress.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		progress.release();
		progress = RuntimeManager.CreateInstance(progressEvent);
		SetSoundParam(0f);
		progress.start();

		// One tween drives both the width and the sound parameter, so the sound tracks the fill.
		int LTID = LeanTween.value(unlockProgressBar, progressCurrent, val, time).setEase(LeanTweenType.easeOutCubic)
																				 .setIgnoreTimeScale(true)
																				 .setOnUpdate
																				 (
																					 (v) =>
																					 {
																						 SetUnlockProgressVisual(v);
																						 SetSoundParam(v);
																					 }
																				 ).id;
		
		yield return StartCoroutine(LTID.WaitForLeanTween());

		// The sound fades out and its handle is cleared once the fill ends, before the closing
		// pause.
		progress.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		progress.release();
		progress.clearHandle();

		yield return new WaitForSecondsRealtime(.5f);
		
		//so we can animate to full and unlock..
		if (val == 1f)
		{
			// A fill that ends at 1 unlocks with fades, plays the completion sound and fires the
			// particles.
			SetUnlocked();
			RuntimeManager.PlayOneShot(progressCompleteEvent);
			particles.Play();
		}
		animatingLock = false;

	}

	void SetSoundParam(float v)
	{
		progress.setParameterValue(progressParam, v);
	}
}
