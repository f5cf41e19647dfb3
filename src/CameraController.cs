/*
 * Scrolls the camera upward by pushing a Rigidbody2D target with a force whose size, speed, is
 * eased by LeanTween, while LateUpdate copies the target's position onto the camera at its
 * original depth. In story mode it waits for the level builder and collects every Person that
 * holds the camera. Update then stops scrolling when one of them drops below a viewport height and
 * resumes once that person lets go. It also enlarges the orthographic view on narrow screens and
 * fades a full-screen canvas group.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : Singleton<CameraController>
{
    public Camera cam;
    public Rigidbody2D cameraTarget;

    private float speed;

    public float defaultTransitionTime; // s

    private Vector3 camPosOrig;
    private Vector3 camDepthOffsetOrig;

    
    [Header("Colours")]
    public Color zenClearColor;
    public Color storyClearColor;

    [Header("Screen Fading")]
    public CanvasGroup faderCG;
    private GameObject fader;
    private bool suppressScreenFades = false;

    [Header("Aspect ratio scaling")]
    public float idealAspect = 0.5625f; // 9:16
    private float defaultHeight = 10f;
    private float scaleFactor = 1f;

    [Header("Movement")]
    public float camSpeed = 3f;

    [Header("Stopping for people")]
    public float stopScreenThreshold = 0.7f;
    private List<Person> peopleToStopFor = new List<Person>();
    private Person currentlyStoppedFor;

    #region Setup

    private void Awake()
    {
        // Read before HandleAspect rewrites orthographicSize, so it holds the height set in the
        // scene.
        defaultHeight = cam.orthographicSize;

        camPosOrig = cameraTarget.transform.position;
        // Only the depth is kept; x and y come from the target on each LateUpdate.
        camDepthOffsetOrig = new Vector3(0, 0, cam.transform.position.z);

        GameManager.GameStarted_Story += OnStoryStarted;
        GameManager.GameStarted_Zen += OnZenStarted;

        fader = faderCG.gameObject;
    }

    private void Start()
    {
        fader.SetActive(true);
        HandleAspect();
    }

    private void HandleAspect()
    {
        float currentAspect = (float)Screen.width / Screen.height;
        // Example: a 1080x2400 screen gives 0.45, so scaleFactor is 0.5625/0.45 = 1.25 and a
        // height of 10 becomes 12.5; wider screens keep the default height and a scaleFactor of 1.
        if (currentAspect < idealAspect) {
            scaleFactor = idealAspect / currentAspect;
            cam.orthographicSize = defaultHeight * scaleFactor;
        } else {
            cam.orthographicSize = defaultHeight;
        }
    }

    public float GetScaleFactor() {
        return scaleFactor;
    }

    private void OnStoryStarted() {
        cam.backgroundColor = storyClearColor;
        StartCoroutine(WaitForLevelToLoad());
    }

    private IEnumerator WaitForLevelToLoad() {
        LevelBuilder lb = Singleton<GameManager>.Instance.levelBuilder;
        // Polls once per frame; people are collected only after the level reports it is built.
        while (!lb.GetLevelBuilt()) {
            yield return null;
        }
        FindPeopleToStopFor();
    }

    private void FindPeopleToStopFor() {
        peopleToStopFor.Clear();
        Person[] allPeople = FindObjectsOfType<Person>();
        foreach (Person p in allPeople) {
            if (p.GetHoldCamera()) {
                peopleToStopFor.Add(p);
            }
        }
    }

    private void OnZenStarted() {
        cam.backgroundColor = zenClearColor;
    }

    #endregion

    #region Movement control

    public void BeginMoving() {
        BeginMoving(defaultTransitionTime);
    }
    public void BeginMoving(float transitionTime) {
        TransitionToSpeed(camSpeed, transitionTime);
    }
    public void StopMoving() {
        StopMoving(defaultTransitionTime);
    }
    public void StopMoving(float transitionTime) {
        TransitionToSpeed(0, transitionTime);
    }

    public void PanTo(Vector2 pos) {
        PanTo(pos, defaultTransitionTime);
    }
    public void PanTo(Vector2 pos, float time) {
        // Zero speed stops FixedUpdate adding force while the target is being tweened; a running
        // speed transition is cancelled so it cannot raise it again.
        LeanTween.cancel(gameObject);
        speed = 0f;
        // Stops an earlier pan so it cannot pull the target back toward its old goal.
        LeanTween.cancel(cameraTarget.gameObject);
        LeanTween.move(cameraTarget.gameObject, pos, time).setEase(LeanTweenType.easeInOutQuart);
    }
    private void TransitionToSpeed(float newSpeed, float time) {
        // Cancels any speed tween on this object so two tweens never write speed at once.
        LeanTween.cancel(gameObject);
        // A zero time sets the speed at once, which Reset relies on.
        if (time == 0) {
            speed = newSpeed;
        } else {
            // Eases from the current speed, so a transition interrupted halfway continues from
            // where it stood.
            LeanTween.value(gameObject, speed, newSpeed, time)
                .setEase(LeanTweenType.easeInOutSine)
                .setOnUpdate((v) => {
                    speed = v;
                });
        }
    }

    private void Update() {

        // stopping for people
        if (peopleToStopFor.Count > 0 && currentlyStoppedFor == null) {
            foreach (Person p in peopleToStopFor) {
                float sp = cam.WorldToViewportPoint(p.transform.position).y;
                if (sp < stopScreenThreshold) {
                    StopFor(p);
                }
            }
        }
        // Unity's object test also treats a destroyed person as absent.
        if (currentlyStoppedFor && !currentlyStoppedFor.GetHoldCamera()) {
            CancelStop();
        }
    }

    private void StopFor(Person p) {
        StopMoving();
        currentlyStoppedFor = p;
    }

    private void CancelStop() {
        BeginMoving();
        // Once removed, this person cannot stop the camera again until the list is rebuilt.
        peopleToStopFor.Remove(currentlyStoppedFor);
        currentlyStoppedFor = null;
    }

    private void FixedUpdate() {
        // With speed at zero no force is added, and the target keeps whatever velocity it already
        // has.
        if (speed > 0) {
            ApplyPhysics();
        }
    }

    private void ApplyPhysics() {
        cameraTarget.AddForce(Vector2.up * speed, ForceMode2D.Force);
    }

    private void LateUpdate() {
        MatchTargetPosition();
    }

    public void Reset() {
        StopMoving(0f);
        cameraTarget.transform.position = camPosOrig;
        // Zeroing velocity keeps leftover momentum from moving the restored target.
        cameraTarget.velocity = Vector2.zero;
        // Snaps the camera now rather than waiting for LateUpdate.
        MatchTargetPosition();
        peopleToStopFor.Clear();
    }

    private void MatchTargetPosition() {
        cam.transform.position = cameraTarget.transform.position + camDepthOffsetOrig;
    }

    public Vector2 GetCameraStartPos() {
        return camPosOrig;
    }

    public void SetSuppressScreenFades(bool suppress) {
        suppressScreenFades = suppress;
    }

    #endregion


    #region Public Methods

    /// <summary>
    /// Fades the screen either in or out using LeanTween. You can wait for it to complete using StartCoroutine(FadeScreen(bool,float));
    /// </summary>
    /// <param name="fadeIn">When true the fader becomes transparent and the screen is revealed, otherwise the fader becomes opaque</param>
    /// <param name="time">Fade time in seconds</param>
    public IEnumerator FadeScreen(bool fadeIn, float time)
    {
        // A suppressed fade ends at once, so callers waiting on the coroutine continue with no
        // delay.
        if (suppressScreenFades) yield break;

        fader.SetActive(true);
        LeanTween.cancel(fader);

        // The fade always starts from fully opaque or fully clear, not from the current alpha, and
        // ignores time scale so it still runs when Time.timeScale is 0.
        int fadeId = LeanTween.value(fader, 
            fadeIn ? 1 : 0, fadeIn ? 0 : 1, 
            time)
            .setEase(LeanTweenType.linear)
            .setIgnoreTimeScale(true)
            .setOnUpdate((v) => {
                faderCG.alpha = v;
            })
            .id;
        yield return StartCoroutine(fadeId.WaitForLeanTween());

        // After a fade-in the fader is deactivated; after a fade-out it stays active and opaque.
        if (fadeIn)
            fader.SetActive(false);
    }

    #endregion
}
