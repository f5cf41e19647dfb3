/*
 * Plays the end-sequence music through FMOD and turns its timeline beats into a C# event. That
 * event drives an on-screen metronome bar, an optional tick sound, and a short-lived beatReceived
 * flag that coroutines such as WaitForABeat poll. FMOD's callback is static, so it forwards beat
 * and stopped notifications through static events that Awake subscribes the singleton to, and the
 * instance is released on stop. It also toggles a mute snapshot emitter when GameInfo's play-audio
 * setting changes, and recounts birds moving to waypoints each frame. PlayEndSequenceMusic must
 * run before FinishEndSequenceMusic or WaitForABeat use the instance.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

// Controls audio and manages audio events

public class GameManagerAudio : Singleton<GameManagerAudio>
{
    public bool enableMetronome = false;    // will play a tick sound in time to the music
    public bool showMetronome = false;
    public RectTransform metronome;  

    [EventRef]
    public string metronomeEvent;

    [Header("End sequence audio")]
    
    [EventRef]
    public string endSequenceMusicEvent;
    /// <summary>
    /// Starting each static event with an empty delegate lets the static callback and the instance
    /// methods invoke them without a null check.
    /// </summary>
    public static event Action EndSequenceMusicStarted = delegate{};
    public static event Action<TIMELINE_BEAT_PROPERTIES> EndSequenceMusicBeatEvent = delegate {};
    public static event Action EndSequenceMusicStopped = delegate{};
    private EventInstance endSequenceMusic;
    [Tooltip("0 at the beginning, set to 1 when the regret popups finish")]
    public string endSequenceStateParam = "State";

    [Header("Mute Snapshot")]
    public StudioEventEmitter disableAudioEmitter = default;
    private bool disableAudioEmitterActive = false;

    private int activeBirds = 0;

    private bool beatReceived = false;
    private TIMELINE_BEAT_PROPERTIES beatInfo;

    private void Awake() {

        GameInfo.PlayAudioChanged += OnPlayAudioChanged;

        EndSequenceMusicBeatEvent += EndSequenceBeatHandler;
        EndSequenceMusicStopped += OnEndSequenceMusicStopped;
    }

    private void OnPlayAudioChanged(bool newPlayAudio) {
        
        // Equal values mean the snapshot is out of step with the setting. Audio on while the
        // snapshot plays stops it, and audio off while it is idle starts it; otherwise nothing
        // changes.
        if (newPlayAudio == disableAudioEmitterActive) {
            if (newPlayAudio) {
                disableAudioEmitter.Stop();
                disableAudioEmitterActive = false;
            } else {
                disableAudioEmitter.Play();
                disableAudioEmitterActive = true;
            }
        }
    }

    void Update() {
        // Recounted from zero every frame, so GetActiveBirdCount reports the count from the last
        // Update.
        activeBirds = 0;
        for (int i = 0; i < GameManager.Instance.birds.Count; i++) {
            if (GameManager.Instance.birds[i].state == Bird.State.MoveToWaypoint) {
                activeBirds++;
            }
        }
    }

    public int GetActiveBirdCount() {
        return activeBirds;
    }

    public void PlayEndSequenceMusic() {
        endSequenceMusic = RuntimeManager.CreateInstance(endSequenceMusicEvent);
        endSequenceMusic.setParameterValue(endSequenceStateParam,0f);
        // Only beat and stopped callbacks are requested, matching the two branches of
        // EndSequenceMusicCallback.
        endSequenceMusic.setCallback(EndSequenceMusicCallback, FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_BEAT | FMOD.Studio.EVENT_CALLBACK_TYPE.STOPPED);
        endSequenceMusic.start();

        EndSequenceMusicStarted();
    }

    public void FinishEndSequenceMusic() {
        endSequenceMusic.setParameterValue(endSequenceStateParam, 1f);
    }

    private void OnEndSequenceMusicStopped() {
        // Frees the instance once FMOD reports it stopped; the next PlayEndSequenceMusic creates a
        // fresh one.
        endSequenceMusic.release();
        endSequenceMusic.clearHandle();
    }

    /// <summary>
    /// The callback is static and marked for AOT so FMOD can call it from native code. It only
    /// forwards events while the singleton exists and reports OK in every case.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
    static public FMOD.RESULT EndSequenceMusicCallback(FMOD.Studio.EVENT_CALLBACK_TYPE type, FMOD.Studio.EventInstance eventInstance, IntPtr parameters) {

        if (Instance) {
            if (type == FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_BEAT) {

                // The parameters pointer is read as beat properties only in this branch, where the
                // callback type says that is what it holds.
                var beat = ((FMOD.Studio.TIMELINE_BEAT_PROPERTIES)Marshal.PtrToStructure(parameters, typeof(FMOD.Studio.TIMELINE_BEAT_PROPERTIES)));

                EndSequenceMusicBeatEvent(beat);

            } else if (type == FMOD.Studio.EVENT_CALLBACK_TYPE.STOPPED) {

                EndSequenceMusicStopped();
            }
        }
        return FMOD.RESULT.OK;
    }

    private void EndSequenceBeatHandler(TIMELINE_BEAT_PROPERTIES beat) {
        // The flag and the beat copy are set before anything else, so polling code sees both in
        // the same frame.
        beatReceived = true;
        beatInfo = beat;

        StartCoroutine(DelayClearBeatReceived());

        if (showMetronome) {

            // hard-coded 4/4 time sig atm, but no real reason to think it can't function in odd time signatures
            bool downbeat = beatInfo.beat == 1 || beatInfo.beat == 4;

            metronome.gameObject.SetActive(true);
            Vector2 metroSize = metronome.sizeDelta;
            metroSize.y = downbeat ? 10f : 5f;
            metronome.sizeDelta = metroSize;
            metronome.GetComponent<Image>().color = downbeat ? Color.magenta : Color.magenta.OverrideAlpha(0.5f);
    
            if (beatInfo.beat == 1) {
                metronome.GetComponent<Image>().color =  Color.red;
            }
        }

        if (enableMetronome) {
            RuntimeManager.PlayOneShot(metronomeEvent,Vector3.zero);
        }
    }

    /// <summary>
    /// The flag drops after one frame, and the metronome bar hides three frames after that.
    /// </summary>
    private IEnumerator DelayClearBeatReceived() {
        // needs to be cleared eventually, but want to leave this state "up" until all beat-based Updates have had a chance to trigger
        yield return null;
        beatReceived = false;

        if (showMetronome) {
            yield return null;
            yield return null;
            yield return null;
            metronome.gameObject.SetActive(false);   
        }
    }

    public IEnumerator WaitForABeat(bool downBeat = false) {

        PLAYBACK_STATE ps;
        // The playback state is read again each frame, so the wait also ends when the music stops.
        endSequenceMusic.getPlaybackState(out ps);

        // The loop exits on the first frame that has a beat, or only a beat numbered 1 when
        // downBeat is set.
        while(ps != PLAYBACK_STATE.STOPPED) {

            if (!beatReceived) {
                yield return null;

            } else {

                if (!downBeat || beatInfo.beat == 1) {
                    yield break;
                }                
                yield return null;
            }
            endSequenceMusic.getPlaybackState(out ps);
        }
    }

    public TIMELINE_BEAT_PROPERTIES GetBeatInfo() {
        return beatInfo;
    }

    public float GetBeatTiming() {
        if (beatInfo.tempo == 0f) {
            return 0f;
        }

        // Half a beat in seconds, e.g. tempo 120 gives 60 / 120 / 2 = 0.25. The zero check avoids
        // dividing before any beat has arrived.
        return 60f / beatInfo.tempo / 2f;
    }
}
