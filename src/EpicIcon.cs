/*
 * Shows one epic-bird slot as empty or collected, in either the regret popup or the main menu,
 * which SetIconIndex selects. RefreshState reads the released flag for iconIndex from GameInfo. A
 * slot released in the story round just played and not yet marked collected is animated, while any
 * other slot snaps to its state. AnimateCollected waits on the music beat, plays a sound chosen by
 * context, shows the icon and a glow, and holds animatingLock while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

public class EpicIcon : MonoBehaviour
{
    [Header("Sounds")]
    [EventRef]
    public string awardEpicEvent;
    [EventRef]
    public string awardEpicRepeatEvent;
    [EventRef]
    public string awardEpicOnMainMenuEvent;

    private enum DisplayContext { RegretPopup, MainMenu }
    /// <summary>
    /// Defaults to RegretPopup, the first enum value, until SetIconIndex is called.
    /// </summary>
    private DisplayContext displayContext;

    [Header("refs")]
    public GameObject iconCollected;
    public GameObject iconEmpty;
    public GameObject glowRoot;
    public GameObject particlesRoot;
    public CanvasGroup iconCollectedCG;
    public ColourCycler colorOverlayCycler;

    public GameObject menuBacking; // only shown in main menu dispaly context

    [Header("Scale anim")]
    public float scaleAnimTime = 1f;
    public AnimationCurve scaleAnim;

    private int iconIndex = -1;

    private bool collected = false;

    [HideInInspector]
    public bool animatingLock = false;

    public bool GetCollected() {
        return collected;
    }

    private void OnDisable() {
        // Turning the effects off on disable keeps a later enable from showing a leftover glow or
        // particles.
        glowRoot.SetActive(false);
        particlesRoot.SetActive(false);
    }

    public void SetUncollected() {
        iconCollected.SetActive(false);
        iconEmpty.SetActive(true);
        glowRoot.SetActive(false);
        particlesRoot.SetActive(false);
        collected = false;
    }

    public void SetCollected() {
        iconCollected.SetActive(true);
        menuBacking.SetActive(displayContext == DisplayContext.MainMenu);
        iconEmpty.SetActive(false);
        glowRoot.SetActive(false);
        particlesRoot.SetActive(false); 
        collected = true;
    }

    public void SetIconIndex(int i) {
        displayContext = DisplayContext.MainMenu;
        iconIndex = i;
        // Example: index 2 gives an offset of 0.4; the cycler uses it the next time it runs Reset.
        colorOverlayCycler.offset = i * 1f/5f; // hard coded for 5 types of bird
        iconCollectedCG.alpha = 0.6f; // hard coded for dark main menu background
        glowRoot.GetComponent<CanvasGroup>().alpha = 0.4f;
    }

    public void RefreshState(bool allowAnimation) {
        bool released = Singleton<GameInfo>.Instance.epicsReleased[iconIndex];

        if (!collected && released && Singleton<GameInfo>.Instance.PlayerJustCompletedAStoryRound()) {
            
            // Without animation the slot shows empty and collected stays false, so a later call
            // that allows animation can still play it.
            if (!allowAnimation) {
                SetUncollected();
            } else {
                // Marked collected before the coroutine starts, so a repeated RefreshState snaps
                // to collected instead of starting a second animation.
                collected = true;
                StartCoroutine(AnimateCollected());
            }
            
            
        } else {
            if (released) {
                SetCollected();
            } else {
                SetUncollected();
            }
        }

        
    }

    public IEnumerator AnimateCollected() {
        animatingLock = true;

        // Waits three beat lengths in real time and then for the next beat, so the reveal lands on
        // the music.
        yield return new WaitForSecondsRealtime(Singleton<GameManagerAudio>.Instance.GetBeatTiming() * 3);
        yield return StartCoroutine(Singleton<GameManagerAudio>.Instance.WaitForABeat(true));

        // When started from RefreshState, collected is already true, so in the popup the repeat
        // sound plays; the first-award sound needs the coroutine started on an uncollected popup
        // icon.
        bool playEpicAward = (displayContext == DisplayContext.RegretPopup) && (!collected);
        if (playEpicAward || displayContext == DisplayContext.MainMenu) {
            if (displayContext == DisplayContext.RegretPopup) {
                RuntimeManager.PlayOneShot(awardEpicEvent);
            } else {
                RuntimeManager.PlayOneShot(awardEpicOnMainMenuEvent);
            }
        } else {
            RuntimeManager.PlayOneShot(awardEpicRepeatEvent);
        }

        SetCollected();

        ShowGlow();


        if (displayContext == DisplayContext.RegretPopup) {
            particlesRoot.SetActive(true); // play at default settings
        }


        yield return null; // attempt to stop new glow doing lateupdate
        yield return null; // did the trick ?!? :)

        animatingLock = false;
    }

    public void ShowGlow() {
        glowRoot.SetActive(true);
        Transform glowT = glowRoot.transform;
        // The glow is set to the curve's first value, so it does not show at its old scale.
        float scale = scaleAnim.Evaluate(0);
        Vector3 newScale = new Vector3(scale, scale, 1f);
        glowT.localScale = newScale;
        LeanTween.cancel(glowRoot);
        // Cancels an earlier glow tween; the new one maps time 0..1 through the curve over
        // scaleAnimTime and keeps z at 1.
        LeanTween.value(glowRoot, 0f, 1f, scaleAnimTime).setEase(LeanTweenType.linear)
            .setIgnoreTimeScale(true)
            .setOnUpdate( (v) => {
                scale = scaleAnim.Evaluate(v);
                newScale.x = newScale.y = scale;
                glowT.localScale = newScale;
            });
    }
}
