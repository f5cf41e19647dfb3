/*
 * Drives the end-sequence scene object. It switches between a front-end setup and an end setup at
 * a given position, fades a coloured overlay, and moves a spotlight sprite. The spotlight is
 * tweened toward a target that may be moving, scale-nudged by a curve, and then locked to that
 * target in Update. Every tween here ignores time scale. Colours captured in Start serve as the
 * fade-in goal and the fade-out start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class EndSequenceManager : MonoBehaviour
{

    [Header("sound events")]
    [EventRef]
    public string endSequenceStartEvent;


    [Header("refs")]
    public Transform focalPoint;
    public Transform birdSpawnRegionTR;
    public Transform birdSpawnRegionBL;
    public WaypointRebuilder waypointRebuilder;

    public GameObject skyRoot;


    public GameObject overlay;
    private Color overlayCol;
    private SpriteRenderer overlayRend;


    [Header("spotlight stuff")]
    public GameObject spotlight;
    public AnimationCurve nudgeCurve;
    public float nudgeDelay;

    private Color spotlightCol;
    private SpriteRenderer spotlightRend;
    private Transform spotlightFollow;
    private Vector3 origScale;

    public float spotlightFollowLerp = 0.3f;

    private void Awake() {
        // The object hides itself at load, so Start runs only when a SetUp method first activates
        // it.
        gameObject.SetActive(false);
        overlay.SetActive(false);
        spotlight.SetActive(false);
        // Captured before any nudge, so the curve always scales from the authored size.
        origScale = spotlight.transform.localScale;
    }

    private void Start() {
        overlayRend = overlay.GetComponent<SpriteRenderer>();
        overlayCol = overlayRend.color;
        overlay.SetActive(false);

        spotlightRend = spotlight.GetComponent<SpriteRenderer>();
        spotlightCol = spotlightRend.color;
        spotlight.SetActive(false);
    }

    private void Update() {
        // Places the spotlight at the followed object's x and y with z set to 0.
        if (spotlightFollow) {
            spotlight.transform.position = spotlightFollow.position.OverrideZ(0);
        }
    }

    public Vector3 GetFocalPoint() {
        return focalPoint.position;
    }

    public void SetUpForFrontEnd() {
        gameObject.SetActive(true);
        skyRoot.SetActive(true);
    }

    public void SetUpForEndSequence(Vector3 pos) {
        transform.position = pos.OverrideZ(0);
        gameObject.SetActive(true);
        // The sky stays hidden here until ShowSkyVisuals turns it on.
        skyRoot.SetActive(false);
    }

    public void SetUpEndWaypoints() {
        waypointRebuilder.enabled = true;
    }

    public void ShowSkyVisuals() {
        skyRoot.SetActive(true);
    }

    public void FadeInOverlay() {
        LeanTween.cancel(overlay);
        overlay.SetActive(true);
        // Starting from clear makes each fade-in run the full 2 s, wherever a previous fade
        // stopped.
        overlayRend.color = Color.clear;
        LeanTween.color(overlay, overlayCol, 2f)
            .setEase(LeanTweenType.easeInOutCubic)
            .setIgnoreTimeScale(true);
    }

    public void FadeOutOverlay() {
        overlayRend.color = overlayCol;
        LeanTween.color(overlay, Color.clear, 1f)
            .setEase(LeanTweenType.easeInOutCubic)
            .setIgnoreTimeScale(true)
            .setOnComplete( () => overlay.SetActive(false));
    }



    public void PanSpotlightTo(GameObject go, float time) {
        StartCoroutine( LerpToMovingObject(go, time) );
    }

    private IEnumerator LerpToMovingObject(GameObject go, float time) {
        // Cleared first so Update does not pin the spotlight while it travels.
        spotlightFollow = null;

        Vector2 start = spotlight.transform.position;

        int lerpID = LeanTween.value(0, 1, time)
            .setEase(LeanTweenType.easeInOutSine)
            .setIgnoreTimeScale(true)
            .setOnUpdate( (v) => {
                // The target's position is read on every update, so the spotlight ends exactly on
                // it even if it moves during the tween.
                spotlight.transform.position = Vector2.Lerp(start, go.transform.position, v); 
            })
            .id;
        yield return StartCoroutine(lerpID.WaitForLeanTween());

        SpotlightNudge();
        spotlightFollow = go.transform;
    }

    private void SpotlightNudge() {
        LeanTween.value(spotlight, 0f, 1f, nudgeDelay).setIgnoreTimeScale(true).setEase(LeanTweenType.linear)
            .setOnUpdate( (v) => {
                // Example: if the curve reaches 1.2 midway, the spotlight is 20% larger at that
                // moment, and a curve ending at 1 returns it to its original size.
                spotlight.transform.localScale = origScale * nudgeCurve.Evaluate(v);
            });
    }

    public void FadeInSpotlight() {
        LeanTween.cancel(spotlight);
        spotlight.SetActive(true);
        spotlightRend.color = Color.clear;
        // The colour fade takes half the nudge time and runs alongside the nudge.
        LeanTween.color(spotlight, spotlightCol, nudgeDelay / 2f)
            .setEase(LeanTweenType.easeInOutCubic)
            .setIgnoreTimeScale(true);
        SpotlightNudge();
    }

    public void FadeOutSpotlight() {
        // Following stops first so the spotlight fades where it is; the colour is reset so the
        // fade always starts from full.
        spotlightFollow = null;
        spotlightRend.color = spotlightCol;
        LeanTween.color(spotlight, Color.clear, 1f)
            .setEase(LeanTweenType.easeInOutCubic)
            .setIgnoreTimeScale(true)
            .setOnComplete( () => spotlight.SetActive(false));
    }
}
