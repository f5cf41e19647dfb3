/*
 * Runs a captive character that birds free by hitting it. Birds entering its trigger call Hit,
 * which counts hits and moves a state machine: Captive → Hit → back to Captive, or on to
 * PreRelease once hits reach hitPoints → Released → Ticklish ⇄ Giggle. Each state change starts a
 * timed coroutine that calls SetState again, so the states advance themselves after delays.
 * Entering a state also drives the animator, FMOD sounds, a fill gauge and a sprite colour tween.
 * RefreshCollision keeps the trigger collider on only while the person can be hit and is on
 * screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

[SelectionBase]
public class Person : MonoBehaviour
{
  [Header("Refs...")]
  public Animator animator;
  public SpriteRenderer sprite;
  public Transform gaugeRoot;
  public Image gaugeFill;
  public Image gaugeOutline;
  public CircleCollider2D collider;
  public ParticleSystem particles;

  [Header("Gameplay...")]
  public bool showGauge = true;
  public int hitPoints = 5;
  public float repeatHitDelay = 0.2f;
  public int birdsToSpawn = 5;
  public float autoReleaseDelay = 1f;
  /// <summary>
  /// Hits taken in this life. Reset by OnSpawned and compared against hitPoints to decide release.
  /// </summary>
  private int hits;
  public bool canSpawnEpic;
  public bool holdCamera;
  /// <summary>
  /// Working copy of holdCamera. Copied on spawn, cleared on release, and overridable through
  /// SetHoldCamera.
  /// </summary>
  private bool holdCameraSetting;

  [Header("Anim timings...")]
  public float prereleaseDelay = 0.5f;
  public float prereleaseDelayRand = 0.2f;
  public float giggleDelay = 3f;
  public float giggleDelayRand = 1f;
  public float hitFeedbackDuration = 1f;
  public string hitParam = "HitCount";

  [Header("Visuals...")]
  public Color gaugeCol;
  public Color gaugeColFlash;
  public AnimationCurve hitFeedbackCurve;
  public Color sadCol;
  public Color hitCol;
  /// <summary>
  /// Runs from 1 down to 0 after each hit and blends the sprite from hitCol back to sadCol.
  /// </summary>
  private float hitLerp;
  public Color releasedCol;
  private float releasedLerp;
  public Color happyCol;
  
  [Header("Sounds")]
  [EventRef]
  public string hitEvent;
  private FMOD.Studio.EventInstance hitInstance;
  [EventRef]
  public string releaseEvent;
  [EventRef]
  public string giggleEvent;

  Coroutine gaugeHitFeedback;

  private const string idleSad = "IdleSad";
  private const string hit = "Hit";
  private const string preRelease = "PreRelease";
  private const string release = "Release";
  private const string idleHappy = "IdleHappy";
  private const string giggle = "Giggle";

  public enum State
  {
    NONE,
    Captive,
    Hit,
    PreRelease,
    Released,
    Ticklish,
    Giggle,
  }

  private State state;

  private enum OnScreenState
  { 
    OffScreen,
    PartiallyOnScreen,
    OnScreen,
  }

  /// <summary>
  /// Last on-screen result, used to decide the collider when only part of the person is visible.
  /// </summary>
  OnScreenState lastOnScreenState;

  // OBJECT POOLING
  void Awake()
  {
    // Runs the same reset as OnSpawned, so a new instance starts in the same state as a reused
    // one.
    OnSpawned();
  }

  void OnSpawned()
  {
    // Cancels pending delays such as AutoReleaseCo or OnHit left over from a previous life.
    StopAllCoroutines();
    hits = 0;
    gaugeHitFeedback = null;
    lastOnScreenState = OnScreenState.OffScreen;
    gaugeRoot.gameObject.SetActive(false);
    gaugeFill.color = gaugeCol;
    gaugeOutline.color = gaugeCol;
    holdCameraSetting = holdCamera;

    // A reused person may still be mirrored from its last life.
    transform.localScale = Vector3.one;
    gaugeFill.transform.localScale = Vector3.one;
    // A 50% chance to mirror the person, applied only when a sprite is set; the gauge fill gets
    // the same (-1, 1) scale.
    if (sprite != null && Random.value < 0.5f)
    {
      transform.localScale = new Vector2(-1, 1);
      gaugeFill.transform.localScale = transform.localScale;
    }

    SetState(State.Captive);
    // Starts the idle at a random point in the clip so people spawned together don't animate in
    // step.
    PlayAnim(idleSad, Random.value);
  }

  void OnDespawned()
  {
    StopAndReleaseHitSound();
  }

  private void SetState(State newState)
  {
    // Each case runs its entry actions while `state` still holds the old value; the assignment
    // below comes after them.
    switch(newState)
    {
      case State.Captive:
        break;

      case State.Hit:
        HitFeedback();
        PlayAnim(hit);
        UpdateGauge();
        GaugeHitFeedback();
        PlayHitSound();
        StartCoroutine(OnHit());
        break;

      case State.PreRelease:
        PlayAnim(preRelease);
        StartCoroutine(OnPreRelease());
        if (showGauge)
          StartCoroutine(FadeOutGauge());
        break;

      case State.Released:
        PlayAnim(release);
        ReleasedFeedback();
        RuntimeManager.PlayOneShot(releaseEvent, transform.position);
        StartCoroutine(SpawnBirds());
        // A released person stops asking the camera to hold.
        holdCameraSetting = false;
        break;

      case State.Ticklish:
        break;

      case State.Giggle:
        PlayAnim(giggle);
        // The giggle sound is skipped when no event is set; the particles are optional.
        if (giggleEvent != string.Empty)
          RuntimeManager.PlayOneShot(giggleEvent, transform.position);
        if(particles != null)
          particles.Play();
        StartCoroutine(OnGiggle());
        break;
    }

    // UpdateGauge and RefreshCollision read the new state, e.g. the collider is forced on for Hit
    // and off for PreRelease.
    state = newState;
    UpdateGauge();
    RefreshCollision();
  }

  public void AutoRelease()
  {
    // Only a person that hasn't been hit yet auto-releases. This jumps straight to Released and
    // skips Hit and PreRelease.
    if(state == State.Captive)
      StartCoroutine( AutoReleaseCo() );
  }

  IEnumerator AutoReleaseCo()
  {
    yield return new WaitForSeconds(autoReleaseDelay);
    SetState(State.Released);
  }

  public void SetHoldCamera(bool v)
  {
    holdCameraSetting = v;
  }

  public bool GetHoldCamera()
  { 
    return holdCameraSetting;
  }

  void Update()
  {
    switch(state)
    {
      case State.Captive:
      case State.Ticklish:
        // Rechecks visibility every 10th frame (frames 10, 20, 30…) rather than every frame.
        if(Time.frameCount % 10 == 0)
          RefreshCollision();
        break;

      case State.Released:
        break;
    }
    
    UpdateColor();
  }

  void UpdateColor()
  {
    if (sprite == null)
      return;

    // Ticklish and Giggle have no case, so the sprite keeps the colour it had when the Released
    // tween ended.
    switch(state)
    {
      case State.Captive:
      case State.Hit:
      case State.PreRelease:
        sprite.color = Color.Lerp(sadCol, hitCol, hitLerp);
        break;

      case State.Released:
        sprite.color = Color.Lerp(happyCol, releasedCol, releasedLerp);
        break;
    }
  }

  void Hit()
  {
    if(state == State.Captive)
    {
      // Fades the gauge in only on the first hit, while it is still inactive.
      if(showGauge && !gaugeRoot.gameObject.activeSelf)
        StartCoroutine( FadeInGauge() );

      // Counted before SetState so the gauge, the sound parameter and OnHit all see the new total.
      hits++;
      SetState(State.Hit);
    }
    else if(state == State.Ticklish)
    {
      SetState(State.Giggle);
    }
  }

  IEnumerator OnHit()
  {
    // With hitPoints 5, the fifth hit waits repeatHitDelay (0.2s) and then goes to PreRelease;
    // earlier hits return to Captive.
    if(hits >= hitPoints)
    {
      yield return new WaitForSeconds(repeatHitDelay);
      SetState(State.PreRelease);
    }
    else
    {
      yield return new WaitForSeconds(repeatHitDelay);
      SetState(State.Captive);
    }
  }

  void HitFeedback()
  {
    // reset lerp
    hitLerp = 1;
    // Brings hitLerp down to 0 over 0.5s, so the sprite flashes hitCol and settles back to sadCol.
    LeanTween.value(1, 0, 0.5f)
      .setOnUpdate(
      (float v) => 
      {
        hitLerp = v;
      } 
    );
    // then tween to 0

  }

  void PlayHitSound()
  {
    // Stops any earlier hit sound so only one instance is tracked.
    StopAndReleaseHitSound();
    hitInstance = RuntimeManager.CreateInstance(hitEvent);
    hitInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
    // The sound receives the running hit count, e.g. 3 on the third hit.
    hitInstance.setParameterValue(hitParam, hits); 
    hitInstance.start();
    // On the final hit the handle is released and cleared at once, so the sound plays out, and
    // later StopAndReleaseHitSound calls no longer reach it.
    if(hits >= hitPoints)
      ReleaseHitSound();
  }

  void StopAndReleaseHitSound()
  {
    hitInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    ReleaseHitSound();
  }

  void ReleaseHitSound()
  {
    hitInstance.release();
    hitInstance.clearHandle();
  }

  void ReleasedFeedback()
  {
    // reset lerp
    releasedLerp = 1;
    // Fades releasedCol into happyCol over 2s.
    LeanTween.value(1, 0, 2f)
      .setOnUpdate(
      (float v) => 
      {
        releasedLerp = v;
      } 
    );
    // then tween to 0
  }

  IEnumerator OnPreRelease()
  {
    // Waits between prereleaseDelay and prereleaseDelay + prereleaseDelayRand seconds, e.g.
    // 0.5–0.7s.
    yield return new WaitForSeconds(prereleaseDelay + prereleaseDelayRand * Random.value);
    SetState(State.Released);
  }

  IEnumerator SpawnBirds()
  {
    int count = 0;
    float delay = 0.1f;

    float randomAngle = 15f;

    // With birdsToSpawn 5, birds appear 0.1s apart, each turned by up to ±15°. Only the fifth bird
    // (count 4) can be made epic.
    while(count < birdsToSpawn)
    {
      float random = Random.Range(-randomAngle,randomAngle);

      Bird bird = GameManager.Instance.SpawnBird(transform.position);
      bird.SetRotation(random);
      bird.SetUnleashed();

      if(canSpawnEpic && count == birdsToSpawn-1)
        bird.SetEpic();

      count++;

      // Each bird pulses the gauge. Since hits ≥ hitPoints here, each pulse also flashes it.
      GaugeHitFeedback();

      yield return new WaitForSeconds(delay);
    }

    // After the last bird, waits giggleDelay plus up to giggleDelayRand (e.g. 3 + 1 × 0.4 = 3.4s)
    // before becoming ticklish.
    yield return new WaitForSeconds(giggleDelay + giggleDelayRand * Random.value);
    SetState(State.Ticklish);
  }

  IEnumerator OnGiggle()
  {
    yield return new WaitForSeconds(giggleDelay + giggleDelayRand * Random.value);
    SetState(State.Ticklish);
  }

  IEnumerator FadeInGauge()
  {
    gaugeRoot.gameObject.SetActive(true);
    float fadeTime = 0.2f;

    // Reads the outline's current colour as the target, then starts both images fully transparent.
    var col = gaugeOutline.color;
    gaugeOutline.color = col.OverrideAlpha(0f);
    gaugeFill.color = col.OverrideAlpha(0f);

    var id = LeanTween.color(gaugeOutline.rectTransform, col, fadeTime).id;
    LeanTween.color(gaugeFill.rectTransform, col, fadeTime);

    // Only the outline tween is awaited. The fill tween has the same length.
    yield return StartCoroutine(id.WaitForLeanTween());
  }

  IEnumerator FadeOutGauge()
  {
    float fadeTime = 0.5f;
    LeanTween.color(gaugeOutline.rectTransform, gaugeCol.OverrideAlpha(0f), fadeTime);
    LeanTween.color(gaugeFill.rectTransform, gaugeCol.OverrideAlpha(0f), fadeTime);

    yield return new WaitForSeconds(fadeTime);
    // Deactivates the gauge once the fade time has passed, so the next first hit fades it in
    // again.
    gaugeRoot.gameObject.SetActive(false);
  }

  void UpdateGauge()
  { 
    // Fraction of hits taken, e.g. 3 of 5 gives 0.6.
    gaugeFill.fillAmount = (float)hits/hitPoints;
  }

  void GaugeHitFeedback()
  {
    // The previous pulse is handed to SafeStopCoroutine before a new one starts, so pulses don't
    // stack on gaugeRoot's scale.
    this.SafeStopCoroutine(gaugeHitFeedback);
    gaugeHitFeedback = StartCoroutine( GaugeHitFeedbackCo() );
  }

  IEnumerator GaugeHitFeedbackCo()
  {
    // At full gauge it flashes gaugeColFlash and tweens back to gaugeCol over half the pulse.
    if(hits >= hitPoints)
    {
      gaugeOutline.color = gaugeColFlash;
      gaugeFill.color = gaugeColFlash;

      LeanTween.color(gaugeOutline.rectTransform, gaugeCol, hitFeedbackDuration/2f);
      LeanTween.color(gaugeFill.rectTransform, gaugeCol, hitFeedbackDuration/2f);
    }

    float start = Time.time;
    while(Time.time < start + hitFeedbackDuration)
    {
      // Scale follows the curve over normalised time, e.g. 0.25s into a 1s pulse evaluates it at
      // 0.25.
      gaugeRoot.transform.localScale = Vector3.one * hitFeedbackCurve.Evaluate((Time.time-start)/hitFeedbackDuration);
      yield return null;
    }
    // Forces the scale back to 1 in case the last frame fell short of the curve's end.
    gaugeRoot.transform.localScale = Vector3.one;
  }

  void Remove()
  {
    EZ_Pooling.EZ_PoolManager.Despawn(transform);
  }

  void RefreshCollision()
  {
    switch(state)
    {
      case State.Captive:
      case State.Ticklish:
        var result = IsOnScreen();
        // Fully off switches the collider off and fully on switches it on. A partial view keeps
        // the last full decision: it turns the collider off when last fully off and on when last
        // fully on, and leaves it unchanged after a previous partial result.
        if(result == OnScreenState.OffScreen)
          collider.enabled = false;
        else if(result == OnScreenState.OnScreen)
          collider.enabled = true;
        else if(lastOnScreenState == OnScreenState.OffScreen)
          collider.enabled = false;
        else if(lastOnScreenState == OnScreenState.OnScreen)
          collider.enabled = true;
        lastOnScreenState = result;
        break;

      case State.Hit:
        collider.enabled = true;
        break;

      default:
        collider.enabled = false;
        break;
    }
  }

  OnScreenState IsOnScreen()
  {
    // Takes the corners of the square around the collider circle, (centre ± radius), and tests
    // each against the open viewport range 0..1.
    Vector2 pos = (Vector2)transform.position + collider.offset;
    Vector2 offset = new Vector2(collider.radius, collider.radius);

    var cam = GameManager.Instance.cam;

    // Determine if topRight or bottomLeft is on-screen
    var onScreenTopRight = false;
    var onScreenBottomLeft = false;
    
    Vector2 viewportPos = cam.WorldToViewportPoint(pos + offset);
    if(viewportPos.x > 0 && viewportPos.x < 1 && viewportPos.y > 0 && viewportPos.y < 1)
      onScreenTopRight = true;

    viewportPos = cam.WorldToViewportPoint(pos - offset);
    if(viewportPos.x > 0 && viewportPos.x < 1 && viewportPos.y > 0 && viewportPos.y < 1)
      onScreenBottomLeft = true;

    // Both corners inside gives OnScreen, exactly one gives PartiallyOnScreen, and neither gives
    // OffScreen.
    if(onScreenTopRight && onScreenBottomLeft)
      return OnScreenState.OnScreen;
    else if(onScreenTopRight != onScreenBottomLeft)
      return OnScreenState.PartiallyOnScreen;
    else
      return OnScreenState.OffScreen;
  }

  void OnTriggerEnter2D(Collider2D collision)
  {
    // Only Captive and Ticklish people react, and only to birds that report IsInteractive.
    if(state == State.Captive || state == State.Ticklish)
    { 
      var bird = collision.GetComponent<Bird>();
      if(bird != null && bird.IsInteractive())
      {
        Hit();
      }
    }
  }

  public State GetState()
  {
    return state;
  }

  void PlayAnim(string name, float normalizedTime = 0)
  {
    // Layer -1 plays the state on the first layer that has it. Nothing plays when no animator is
    // assigned.
    if(animator)
      animator.Play( name, -1, normalizedTime);
  }

}
