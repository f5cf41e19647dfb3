/*
 * Drives a pressable UI epic icon: each press plays a one-shot FMOD event, a curve-driven scale
 * pulse and a particle burst. Once all epics are collected, a press also sets this toy's fade to
 * 1, and if no toy in allToys was still fading, every listed toy starts its looping special event
 * together. Update then lowers the fade and feeds fade, position and a sine pulse to that event
 * until the fade reaches 0.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System.Collections.Generic;

public class EpicIconToyInteraction : MonoBehaviour {
    /// <summary>
    /// OnPress ignores presses unless both are true; OnDisable clears both, so other code must set
    /// them again after the toy is re-enabled.
    /// </summary>
    public bool enable, fadedIn;
    [Header("Sound events")]
    [EventRef]
    public string epicToyInteractionEvent;
    [EventRef][Tooltip("To play as well when all epics have been collected")]
    public string epicToySpecialInteractionEvent;
    EventInstance epicToySpecialInteraction;
    // use with special event: fades from 1 to 0 after interaction
    [Tooltip("the fade over time after interaction: 1 -> 0")]
    public string epicToyFadeParam = "Fade";
    [Tooltip("Fade to subtract per second")]
    public float epicToyFadeSpeed = 0.5f;
    /// <summary>
    /// Set to 1 by a press and lowered by epicToyFadeSpeed per second, so with 0.5 it reaches 0 two
    /// seconds later.
    /// </summary>
    float epicToyFade;
    [Tooltip("1-5")]
    public string epicToyInteractionParam = "EpicNum";
    // use with special event: a value from -1 to 1 representing in/out motion of the epics over time
    [Tooltip("represents the in/out motion of the epics: -1 -> 1")]
    public string epicToyPulseParam = "Pulse";
    public float epicSineSpeed = 1f;

    [Header("Scale anim")]
    public AnimationCurve scaleAnim;
    public float scaleAnimTime = 1f;

    [Header("particles")]
    public ParticleSystem ps;
    [Header("particles")]
    public List<EpicIconToyInteraction> allToys;
    public bool allEpicsCollected;

    // Self ref
    RectTransform rect;
    Vector2 origScale;

    [HideInInspector]
    public EpicIcon epicIcon;

    int index; // the index starting from 1

#region sound
    void Awake()
    {
        rect = GetComponent<RectTransform>();
        origScale = rect.localScale;
        GameManager.StartingNewGame += StopSpecialSound;
    }

    void OnDestroy()
    {
        GameManager.StartingNewGame -= StopSpecialSound;
    }

    public void OnPress()
    {
        if(enable && fadedIn && epicIcon && !epicIcon.animatingLock)
        {
            PlaySound();
            Animate();
            ps.Play();
            if(allEpicsCollected)
            {
                // The scan runs before this toy's own fade is set to 1, so a toy that is itself in
                // allToys does not block the synchronised start.
                bool allFadedOut = true;
                foreach(EpicIconToyInteraction item in allToys)
                {
                    if(item.GetSpecialFade() > 0)
                    {
                        allFadedOut = false;
                        break;
                    }
                }
                epicToyFade = 1f;
                if(allFadedOut) foreach(EpicIconToyInteraction item in allToys) item.PlaySpecialSynchronised();
            }
        }
    }

    void Update()
    {
        // Once the fade is clamped to 0 the special event gets no further updates and keeps the
        // values it was last given.
        if(epicToyFade > 0)
        {
            epicToyFade -= Time.deltaTime * epicToyFadeSpeed;
            if(epicToyFade < 0) epicToyFade = 0;
            else UpdateSpecialSound();
        }
    }
    void OnDisable()
    {
        enable = false;
        fadedIn = false; // assumes the parent has faded out by then... or it won't fade back in until re-enabling
        StopSpecialSound();
    }
    void PlaySound()
    {
        EventInstance i = RuntimeManager.CreateInstance(epicToyInteractionEvent);
        i.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
        i.setParameterValue(epicToyInteractionParam, index);
        i.start();
        // Releasing right after start lets FMOD free the instance once it finishes, so overlapping
        // presses each get their own one-shot.
        i.release();
        i.clearHandle();
    }
    void PlaySpecialSound()
    {
        if(allEpicsCollected)
        {
            PLAYBACK_STATE playbackState;
            epicToySpecialInteraction.getPlaybackState(out playbackState);
            // A new instance is created only after the previous one has stopped; while it still
            // plays, a press just refreshes its parameters instead of restarting it.
            if(playbackState == PLAYBACK_STATE.STOPPED)
            {
                epicToySpecialInteraction.release();
                epicToySpecialInteraction = RuntimeManager.CreateInstance(epicToySpecialInteractionEvent);
                epicToySpecialInteraction.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
                epicToySpecialInteraction.setParameterValue(epicToyInteractionParam, index);
                epicToySpecialInteraction.start();
            }
            epicToySpecialInteraction.setParameterValue(epicToyFadeParam, epicToyFade);
            // With epicSineSpeed 1 the pulse takes about 6.28 seconds per cycle, and all toys read
            // the same Time.time, so their pulses stay in step.
            epicToySpecialInteraction.setParameterValue(epicToyPulseParam, Mathf.Sin(Time.time * epicSineSpeed));
        }
    }
    void UpdateSpecialSound()
    {
        if(allEpicsCollected)
        {
            epicToySpecialInteraction.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
            epicToySpecialInteraction.setParameterValue(epicToyFadeParam, epicToyFade);
            epicToySpecialInteraction.setParameterValue(epicToyPulseParam, Mathf.Sin(Time.time * epicSineSpeed));
        }
    }
    void StopSpecialSound()
    {
        if(allEpicsCollected)
        {
            // The event fades out, its handle is released and cleared, and the fade is zeroed so
            // Update stops touching it.
            epicToySpecialInteraction.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            epicToySpecialInteraction.release();
            epicToySpecialInteraction.clearHandle();
            epicToyFade = 0;
        }
    }
    public float GetSpecialFade()
    {
        return epicToyFade;
    }
    public void PlaySpecialSynchronised()
    {
        PlaySpecialSound();
    }
#endregion
#region scale anim
    void Animate()
    {
        // Scale jumps to the curve's value at 0 at once, then follows the curve over
        // scaleAnimTime, with x and y equal to origScale times the curve and z held at 1.
        float curveVal = scaleAnim.Evaluate(0f);
        Vector2 varScale = origScale * curveVal;
        Vector3 newScale = new Vector3(varScale.x, varScale.y, 1);
        rect.localScale = newScale;

        // Cancelling first makes a press during a running pulse restart it from the curve's start
        // rather than run two tweens on the same scale.
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, 0, 1, scaleAnimTime).setEase(LeanTweenType.linear)
        .setOnUpdate( (v) => {
                curveVal = scaleAnim.Evaluate(v);
                varScale = origScale * curveVal;
                newScale.x = varScale.x;
                newScale.y = varScale.y;
                rect.localScale = newScale;
        });
    }
#endregion
    public void SetIndex(int i)
    {
        // Stored one-based, so SetIndex(0) gives 1 and SetIndex(4) gives 5, matching the 1-5 range
        // of the EpicNum parameter.
        index = i + 1;
    }
}
