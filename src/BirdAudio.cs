/*
 * Turns one bird's state changes into FMOD one-shot sounds and, once the bird turns epic, runs a
 * looping event whose parameters follow the bird. Update compares the bird's state with the one
 * stored last frame, so each sound fires on a transition, not for as long as a state lasts. The
 * on-screen sound is shared by the teleport handler and the return-to-screen transition and is
 * throttled per bird. The loop instance lives in epicLoop from StartEpicLoop until StopEpicLoop
 * releases it on despawn.
 */
using UnityEngine;
using FMOD;
using FMODUnity;
using FMOD.Studio;

public class BirdAudio : MonoBehaviour
{
    public Bird bird;

    [EventRef]
    public string onScreenEvent;
    /// <summary>
    /// Earliest Time.time at which the on-screen sound may play again; it starts at 0, so the first
    /// request plays.
    /// </summary>
    private float onScreenMinTime;

    [Tooltip("Delay during which additional calls from THIS BIRD to play onScreen will be supressed")]
    public float onScreenReplayDelay = 2f;

    [EventRef]
    public string onToWaypointEvent;

    [Header("Epic loop")]
    [EventRef]
    public string epicLoopEvent;
    private EventInstance epicLoop;

    [Header("Param Names")]
    [Tooltip("from 0 to 1: 0 is the left of the screen, 1 is right")]
    public string xPosParam = "xPos";
    [Tooltip("from 0 to 1: 0 is the bottom of the screen, 1 is top")]
    public string yPosParam = "yPos";
    [Tooltip("from 0 to 3: 3 is moving really fast")]
    public string velocityParam = "Velocity";
    [Tooltip("from -180 to 180: 0 is to the right, 90 is up")]
    public string directionParam = "Direction";



    private Rigidbody2D rbody;
    private bool isEpic = false;
    private Bird.State lastState;
    private Vector2 pos = Vector2.zero;

    public void Awake() {
        bird.Teleported += OnTeleported;
        rbody = GetComponent<Rigidbody2D>();
    }

    private void OnSpawned() {
        isEpic = false;
    }

    private void OnDespawned() {
        StopEpicLoop();
    }

    public void OnTeleported() {
        if (bird.mode == GameManager.GameMode.Story) {
            TryPlayOnScreen();
        }
    }

    public void Update() {
        // lastState is overwritten only after both checks, so leaving ReturnToScreen or entering
        // MoveToWaypoint is seen once.
        if (lastState == Bird.State.ReturnToScreen && bird.state != Bird.State.ReturnToScreen) {
            TryPlayOnScreen();

        } else if (lastState != Bird.State.MoveToWaypoint && bird.state == Bird.State.MoveToWaypoint) {
            Play(onToWaypointEvent);
        }
        lastState = bird.state;

        // isEpic latches, so the loop instance is created once and not on every frame the bird is
        // epic.
        if (!isEpic && bird.isEpic) {
            StartEpicLoop();
            isEpic = true;
        }
        if (isEpic) {
            UpdateEpicLoop();
        }
    }

    private void TryPlayOnScreen() {
        // Example: with the default 2 s delay, a play at 5.0 s blocks further requests until after
        // 7.0 s.
        if (Time.time > onScreenMinTime) {
            Play(onScreenEvent);
            onScreenMinTime = Time.time + onScreenReplayDelay;
        }
    }

    private void Play(string s) {
        if (s == string.Empty) {
            return;
        }

        RuntimeManager.PlayOneShot(s, transform.position);
    }

    private void StartEpicLoop() {
        epicLoop = RuntimeManager.CreateInstance(epicLoopEvent);
        RuntimeManager.AttachInstanceToGameObject(epicLoop, transform, GetComponent<Rigidbody2D>());
        epicLoop.start();
    }

    private void UpdateEpicLoop() {
        pos = Singleton<GameManager>.Instance.cam.WorldToViewportPoint(transform.position);
        epicLoop.setParameterValue(xPosParam, Mathf.Clamp01(pos.x));
        epicLoop.setParameterValue(yPosParam, Mathf.Clamp01(pos.y));

        // Shifts the rotation by 90 and wraps it into -180..180: a rotation of 0 gives 90, and 120
        // gives 210 and then -150.
        float dir = bird.GetRotation();
        dir += 90f;
        dir %= 360f;
        if (dir > 180f) dir -= 360f;
        epicLoop.setParameterValue(directionParam, dir);

        epicLoop.setParameterValue(velocityParam, rbody.velocity.magnitude);
    }

    private void StopEpicLoop() {
        epicLoop.stop(STOP_MODE.ALLOWFADEOUT);
        epicLoop.release();
        epicLoop.clearHandle();
    }

}
