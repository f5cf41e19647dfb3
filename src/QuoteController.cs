/*
 * Shows a quote as floating text with a matching FMOD sound, then despawns itself. Init selects a
 * flow. In story mode the quote waits until the object scrolls below 85% of the viewport height,
 * fades in, waits until below 35%, then fades out. Zen mode uses fixed timings instead. FadeIn and
 * FadeOut each tween three things together: text colour, text position between startPos and
 * floatPos, and the sound's fade parameter. Remove stops the sound and returns the object to the
 * pool.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using FMODUnity;

public class QuoteController : MonoBehaviour
{

  [Header("sound", order = 0)]
  [EventRef]
  public string quoteAudioEvent;
  private FMOD.Studio.EventInstance quoteAudio;
  public string quoteAudioParam = "Fade";

  [Header("story mode times", order = 1)]
  public float fadeInTime = 8f;
  public float fadeOutTime = 14f;

  [Header("zen times", order = 2)]
  public float fadeInTimeZen = 4f;
  public float quoteDisplayTimeZen = 5f;
  public float fadeOutTimeZen = 4f;

  public enum Context
  {
    ZenMode,
    StoryMode
  }

  [Header("misc")]
  public float textFloatOffset = 0.5f;
  [Header("text")]
  public TextMeshPro text;
  public Color textFadeColZen;
  public Color textFadeColStory;
  /// <summary>
  /// Colour the text fades from and back to. Chosen per mode from textFadeColZen or
  /// textFadeColStory.
  /// </summary>
  private Color textFadeCol;
  private Color textCol;
  /// <summary>
  /// Long filler text shown for one frame by PrecacheText before any real quote.
  /// </summary>
  private const string precacheText = "Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum Lorem Ipsum";
  /// <summary>
  /// {0} is replaced with the quote text and {1} with its author, by plain string replacement in
  /// Populate.
  /// </summary>
  public string quoteTemplate = "\"{0}\"\n<align=right><margin=3em>-{1}";
  private Vector2 startPos;
  private Vector2 floatPos;
  private Context context;

  void Awake()
  {
    textCol = text.color;
  }

  void OnSpawned()
  {
    var rect = text.GetComponent<RectTransform>();
    startPos = rect.localPosition;
    // The text floats up by textFloatOffset while fading in and back down to startPos while fading
    // out.
    floatPos = rect.localPosition + new Vector3(0, textFloatOffset, 0);

    GameManager.GameEnded += OnGameEnded;
  }

  void OnDespawned()
  {
    LeanTween.cancel(text.gameObject);
    if(context == Context.ZenMode)
      GameManager.GameEnded -= OnZenEnded;
    GameManager.GameEnded -= OnGameEnded;
  }

  void OnGameEnded()
  { 
    StopSound();
  }

  public void Init(Context currentContext)
  {
    context = currentContext;

    switch(context)
    {
      case Context.ZenMode:
        StartCoroutine(ZenModeLogic());
        break;
      case Context.StoryMode:
        // The first two story rounds show no quote; the object despawns at once.
        if(GameInfo.Instance.storyRoundsCompleted >= 2)
          StartCoroutine(StoryModeLogic());
        else
          Remove();
        break;
    }
  }

  void OnZenEnded()
  {
    Remove();
  }

  void Populate()
  {
    var quote = Oracle.Instance.GetQuote();
    var displayText = quoteTemplate.Replace("{0}", quote.text);
    displayText = displayText.Replace("{1}", quote.author);
    // Turns the two characters backslash-n in quote data into real line breaks.
    displayText = displayText.Replace("\\n", System.Environment.NewLine);

    SetText(displayText);
  }

  IEnumerator StoryModeLogic()
  {
    yield return StartCoroutine(PrecacheText());

    textFadeCol = textFadeColStory;
    text.color = textFadeCol;
    StartSound();

    var cam = GameManager.Instance.cam;

    // Keep Checking if in position yet
    text.gameObject.SetActive(false);
    // Polls only on every 15th frame. The loop exits once the object's viewport height (0 bottom,
    // 1 top) is 0.85 or less.
    while(Time.frameCount % 15 != 0 || cam.WorldToViewportPoint(transform.position).y > 0.85f)
      yield return null;

    text.gameObject.SetActive(true);

    Populate();
    yield return StartCoroutine(FadeIn(fadeInTime));

    while(Time.frameCount % 15 != 0 || cam.WorldToViewportPoint(transform.position).y > 0.35f)
      yield return null;

    yield return StartCoroutine(FadeOut(fadeOutTime));

    Remove();
  }

  IEnumerator ZenModeLogic()
  {
    GameManager.GameEnded += OnZenEnded;

    textFadeCol = textFadeColZen;
    text.color = textFadeCol;

    Populate();
    StartSound();

    text.gameObject.SetActive(false);
    yield return new WaitForSeconds(1f);
    text.gameObject.SetActive(true);
    
    yield return StartCoroutine(FadeIn(fadeInTimeZen));
    yield return new WaitForSeconds(quoteDisplayTimeZen);

    yield return StartCoroutine(FadeOut(fadeOutTimeZen));

    Remove();
  }

  IEnumerator FadeIn(float time)
  {
    // text tween
    LeanTween.value(0, 1, time).setEase(LeanTweenType.easeOutSine)
    .setOnUpdate(
      (float v) => 
      {
        UpdateQuoteAudioParam(v);
      } 
    );
    LeanTween.move(text.rectTransform, floatPos, time)
    .setEase(LeanTweenType.easeOutSine);

    // tween text col
    yield return StartCoroutine( TweenTextCol(text, textCol, time) );
  }

  IEnumerator FadeOut(float time)
  {
    // text tween
    LeanTween.value(1, 0, time).setEase(LeanTweenType.easeInSine)
    .setOnUpdate(
      (float v) => 
      {
        UpdateQuoteAudioParam(v);
      } 
    );
    LeanTween.move(text.rectTransform, startPos, time)
    .setEase(LeanTweenType.easeInSine);

    // tween text col
    yield return StartCoroutine( TweenTextCol(text, textFadeCol, time) );
  }

  IEnumerator TweenTextCol(TextMeshPro text, Color to, float time)
  {
    var col = text.color;

    // The start colour is captured before tweening, and on completion the exact target colour is
    // set.
    var id = LeanTween.value(0, 1, time).setEase(LeanTweenType.linear)
    .setOnUpdate(
      (float v) =>
      {
        text.color = Color.Lerp(col, to, v);
      } 
    ).setOnComplete(
      () =>
      {
        text.color = to;
      }
    ).id;

    yield return StartCoroutine( id.WaitForLeanTween() );
  }

  void StartSound()
  {
    quoteAudio = RuntimeManager.CreateInstance(quoteAudioEvent);
    quoteAudio.set3DAttributes(transform.To3DAttributes());
    // The sound also receives the current zen counter from GameManager.
    quoteAudio.setParameterValue(GameManager.Instance.zenCounterParam, GameManager.Instance.GetZenCounter());
    UpdateQuoteAudioParam(0);
    quoteAudio.start();
  }

  void UpdateQuoteAudioParam(float v)
  {
    quoteAudio.setParameterValue(quoteAudioParam, v);
  }

  void StopSound()
  { 
    quoteAudio.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    quoteAudio.release();
    quoteAudio.clearHandle();
  }

  public void PrecacheTextAndDespawn()
  {
    StartCoroutine(PrecacheTextAndDespawnCo());
  }

  IEnumerator PrecacheTextAndDespawnCo()
  {
    yield return StartCoroutine(PrecacheText());
    Remove();
  }

  IEnumerator PrecacheText()
  { 
    SetText(precacheText);
    var col = text.color;
    // The text is drawn for one frame at 5% white alpha, then its colour is restored.
    text.color = Color.white.OverrideAlpha(0.05f);
    yield return null;
    text.color = col;
  }

  void SetText(string str)
  {
    text.text = str;
  }

  void Remove()
  {
    // The sound is stopped and released before despawning; OnGameEnded does the same.
    StopSound();
    EZ_Pooling.EZ_PoolManager.Despawn(transform);
  }
}
