/*
 * Drives the main menu as a set of coroutines that reveal its parts in a fixed sequence and play
 * FMOD cues along the way. BeginMenuFlow runs MenuFlow, which blocks touches with a catch-all
 * object and then shows the logos, bird counter, epic icons, sidebar and buttons. It also plays
 * one-off focus tutorials before it lets input through again. ShowRegretAndWait is a separate
 * public coroutine: it pops up one quote and holds until RegisterTouch clears its wait flag, which
 * RegisterTouch does only once the popup has finished appearing. Update keeps the epic icons
 * orbiting while their root is active, and OnEnable hides everything so each flow starts from zero
 * alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static Oracle;
using CUL.UI;
using System.Text;
using FMODUnity;
using UnityEngine.UI;

public class MenuController : UIViewController
{
    /// <summary>
    /// Display count of the current regret, sent to FMOD as the regretCountParam parameter on the
    /// show and dismiss sounds.
    /// </summary>
    private int regretCount = 0;
    [EventRef] public string logoAppearEvent;
    [EventRef] public string epicIconAppearEvent;
    [EventRef] public string epicIconAllCollectedEvent;
    [EventRef] public string birdHighlightEvent;
    [EventRef] public string showRegretEvent;
    [EventRef] public string dismissRegretEvent;
    [EventRef] public string birdCounterIncrementEvent;
    [EventRef] public string birdCounterIncrementLastEvent;
    [Header("Main Menu Stuff")]
    public GameObject mainMenuButtonsRoot;
    public CanvasGroup mainMenuButtonsCG;
    public ZenButton zenButton;
    public GameObject sideBarRoot;
    public CanvasGroup sideBarCG;
    public SideBarController sideBarController;
    [Header("Logo")]
    public GameObject logoRoot;
    public CanvasGroup logo;
    public CanvasGroup logoFMOD;
    public CanvasGroup logoSydaNex;
    /// <summary>
    /// Set after the first ShowLogos run, so later menu visits skip the two studio logos and go
    /// straight to the game logo.
    /// </summary>
    private bool fullLogosShown = false;
    [Header("Main Menu Epics")]
    public GameObject epicIconRef;
    public GameObject epicIconsRoot;
    public List<Transform> epicIconSpawnsPoints;
    /// <summary>
    /// Built in Start with one icon per spawn point in the same order, so index i here matches
    /// index i of epicIconSpawnsPoints.
    /// </summary>
    private List<EpicIcon> epicIcons;
    [Header("Bird Counter refs")]
    public GameObject birdCounterRoot;
    public TextMeshProUGUI birdCounter;
    public CanvasGroup birdCounterCG;
    /// <summary>
    /// Bird total last written to the counter; the animated count-up runs from this value to the
    /// current total.
    /// </summary>
    private int lastCounterVal = 0;
    [Header("Regret box Refs")]
    public GameObject regretPopupRoot;
    public CanvasGroup regretPopupCG;
    public TextMeshProUGUI regretText;
    public TextMeshProUGUI regretAuthor;
    public GameObject epicRoot;
    public Transform epicSpawnPoint;
    private EpicIcon regretBoxEpic;
    public GameObject readyIndicator;
    /// <summary>
    /// Both flags must be true for RegisterTouch to end the wait in ShowRegretAndWait; allowInput
    /// turns on only after the popup animation and a beat.
    /// </summary>
    private bool waitForInput = false;
    private bool allowInput = false;
    private Oracle.Regret currentRegret;
    [Header("Disclaimer")]
    public CanvasGroup disclaimerCG;

    [Header("Buttons")]
    public GameObject helpButton;
    public ParticleSystem helpButtonParticles;
    [EventRef] public string helpButtonAppear;

    [Header("guided focus events")]
    public GameObject inputCatchAll;
    public GameObject inputCatchBehind;
    public GameObject focusOverlayZenGO;
    public CanvasGroup focusOverlayZenCG;
    public GameObject focusOverlayHelpGO;
    public CanvasGroup focusOverlayHelpCG;

    public List<Button> buttonsToDisableHelp;

    [Header("Sounds")]
    public string regretCountParam = "RegretNum";

    //Timing
    public float logoFadeInTime = 2f;
    public float logoHoldTime = 2f;
    public float logoFadeOutTime = 2f;
    public float logoGameFadeInTime = 2f;

    public float epicOrbitRange = 50f;
    public float epicOrbitRangeSine = 15f;
    public float epicOrbitSpeed = 1f;
    public float epicSineSpeed = 1f;

    public float quoteScaleUp = 1.25f;
    public float quoteScaleDown = 0.75f;

    /// <summary>
    /// Filled with Replace rather than string.Format, so braces inside a quote's own text are left
    /// as they are.
    /// </summary>
    public string regretTextTemplate = "\"{0}\"";
    public string regretAuthorTemplate = "-{0}";

    public float focusTransInTime = 1f;
    public float focusTransOutTime = 0.6f;

    /// <summary>
    /// Shared by SetCounter, which clears it by setting Length to zero before each build.
    /// </summary>
    private StringBuilder sb = new StringBuilder(20);

    /// <summary>
    /// Each spawn point must carry an EpicIconToyInteraction; the toy and its icon are linked
    /// through the shared index i.
    /// </summary>
    private void Start()
    {
        // A separate icon for the regret popup; it is not part of epicIcons.
        regretBoxEpic = Instantiate(epicIconRef, epicSpawnPoint).GetComponent<EpicIcon>();

        epicIcons = new List<EpicIcon>();
        for(int i = 0; i < epicIconSpawnsPoints.Count; i++)
        {
            EpicIcon icon = Instantiate(epicIconRef, epicIconSpawnsPoints[i]).GetComponent<EpicIcon>();
            icon.SetIconIndex(i);
            epicIcons.Add(icon);

            EpicIconToyInteraction t = epicIconSpawnsPoints[i].GetComponent<EpicIconToyInteraction>();
            t.SetIndex(i);
            t.epicIcon = icon;
        }
    }

    private void OnEnable()
    {
        // Resets visibility and alpha so every flow fades in from nothing, even when a previous
        // visit left things shown.
        HideEverything();
    }

    private void HideEverything()
    {
        logoRoot.SetActive(false);
        logo.gameObject.SetActive(false);
        logoFMOD.gameObject.SetActive(false); logoFMOD.alpha = logoSydaNex.alpha = logo.alpha = 0f;
        logoSydaNex.gameObject.SetActive(false);

        mainMenuButtonsRoot.SetActive(false);
        mainMenuButtonsCG.alpha = 0;

        sideBarRoot.SetActive(false);
        sideBarCG.alpha = 0;

        birdCounterRoot.SetActive(false);

        epicIconsRoot.SetActive(false);
        foreach(Transform t in epicIconSpawnsPoints)
        {
            // The spawn point groups are faded back in one by one by ShowAndRefreshEpicIcons.
            t.GetComponent<CanvasGroup>().alpha = 0;
        }
        regretPopupRoot.SetActive(false);

        disclaimerCG.gameObject.SetActive(false);

        inputCatchAll.SetActive(false);
        inputCatchBehind.SetActive(false);

        focusOverlayZenGO.SetActive(false);
        focusOverlayHelpGO.SetActive(false);
    }

    private void Update()
    {
        UpdateEpicIconOrbit();
    }

    public void BeginMenuFlow()
    {
        StartCoroutine(MenuFlow());
    }

    private IEnumerator MenuFlow()
    {
        // Blocks all touches for the whole sequence; each step below is awaited in turn, so no
        // button can be pressed mid-animation.
        inputCatchAll.SetActive(true);

        yield return StartCoroutine(ShowLogos());

        yield return new WaitForSecondsRealtime(1f);

        // The count-up plays only after a Zen round that raised the total; for example,
        // lastCounterVal 40 and birdsReleased 45 count up five steps to 45.
        if(Singleton<GameInfo>.Instance.lastRoundMode == GameManager.GameMode.Zen && Singleton<GameInfo>.Instance.birdsReleased > lastCounterVal)
        {
            yield return StartCoroutine(ShowAndUpdateBirdCounter(Singleton<GameInfo>.Instance.birdsReleased - lastCounterVal));
        }

        // Writes the true total and stores it in lastCounterVal whether or not the count-up ran;
        // yielding the IEnumerator directly lets Unity run it as a nested coroutine.
        yield return RefreshBirdCounter();

        yield return StartCoroutine(ShowAndRefreshEpicIcons());

        yield return StartCoroutine(ShowSideBar());

        yield return StartCoroutine(ShowButtons());

        yield return StartCoroutine(RefreshButtons());

        yield return StartCoroutine(RefreshSideBar());

        inputCatchAll.SetActive(false);
    }

    #region Logo
    private IEnumerator ShowLogos() {
        logoRoot.SetActive(true);
        logo.alpha = logoSydaNex.alpha = logoFMOD.alpha = 0;

        if (!fullLogosShown && !Singleton<GameManager>.Instance.skipLogos) {
            yield return new WaitForSecondsRealtime(0.5f);
            // The next logo starts halfway through the previous one's fade out; with the defaults
            // that is 2 + 2 + 1 = 5 seconds.
            float wait = logoFadeInTime + logoHoldTime + (logoFadeOutTime * 0.5f);
            StartCoroutine(LogoFader(logoSydaNex, logoFadeInTime, logoHoldTime, logoFadeOutTime));
            yield return new WaitForSecondsRealtime(wait);
            // The faders are started without being awaited, and the fixed waits set the pacing
            // instead.
            StartCoroutine(LogoFader(logoFMOD, logoFadeInTime, logoHoldTime, logoFadeOutTime));
            yield return new WaitForSecondsRealtime(wait);
            yield return new WaitForSecondsRealtime(0.5f);
            
        }
        // Holds the game logo until the next music beat.
        yield return StartCoroutine(Singleton<GameManagerAudio>.Instance.WaitForABeat(true));

        if (!Singleton<GameInfo>.Instance.playerQuitLastRound) {
            RuntimeManager.PlayOneShot(logoAppearEvent);
        }
        // Zero hold and zero fade out leave the game logo visible.
        yield return StartCoroutine(LogoFader(logo, logoGameFadeInTime, 0f, 0f, true));

        fullLogosShown = true;
    }

    private IEnumerator LogoFader(CanvasGroup cg, float fadeIn, float wait, float fadeOut, bool gameLogo = false) {
        cg.gameObject.SetActive(true);
        // The tween is tied to the logo object, and its id is used below to wait for it to finish.
        LTDescr t = LeanTween.value(cg.gameObject, 0f, 1f, fadeIn).setOnUpdate((float v) => { cg.alpha = v; });
        if (gameLogo) {
            t.setEase(LeanTweenType.easeInCubic);
        }
        int id = t.id;
        yield return StartCoroutine(id.WaitForLeanTween());
        yield return new WaitForSecondsRealtime(wait);
        // When fadeOut is zero, the group is left active at full alpha.
        if(fadeOut > 0) {
            id = LeanTween.value(cg.gameObject, 1f, 0f, fadeOut).setOnUpdate((float v) => { cg.alpha = v; }).id;
            yield return StartCoroutine(id.WaitForLeanTween());
            cg.gameObject.SetActive(false);
        }
    }
    #endregion

    #region MainButtons

    private IEnumerator ShowButtons() {
        mainMenuButtonsRoot.SetActive(true);
        mainMenuButtonsCG.alpha = 0;
        float time = 0.5f;
        LeanTween.value(0f, 1f, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true).setOnUpdate((float v) => { mainMenuButtonsCG.alpha = v; });
        // Only a quarter of the fade is awaited, so the next step overlaps the rest of it.
        yield return new WaitForSecondsRealtime(time / 4f);
    }

    private IEnumerator RefreshButtons() {
        UnlockableButton unlockable = zenButton.GetComponent<UnlockableButton>();
        // The focus tutorial plays only while the Zen button is in its Unlocking state and the
        // released birds exceed the unlock threshold.
        bool focusTutorial = unlockable.state == UnlockableButton.State.Unlocking && Singleton<GameInfo>.Instance.birdsReleased > Singleton<GameManager>.Instance.zenUnlockThreshold;
        if(focusTutorial) {
            yield return new WaitForSecondsRealtime(1.4f);
            focusOverlayZenGO.SetActive(true);
            focusOverlayZenCG.alpha = 0;
            LeanTween.value(focusOverlayZenGO, 0f, 1f, focusTransInTime).setEase(LeanTweenType.easeOutQuint).setOnUpdate((float v) => { focusOverlayZenCG.alpha = v; });
            // The overlay starts at 16 times its size and shrinks to normal over focusTransInTime
            // while it fades in.
            focusOverlayZenGO.transform.localScale = Vector2.one * 16f;
            LeanTween.scale(focusOverlayZenGO, Vector2.one, focusTransInTime).setEase(LeanTweenType.easeOutCubic);
            yield return new WaitForSecondsRealtime(focusTransInTime + 0.5f);
        }

        // Refresh may start a lock animation; the loop below waits on animatingLock and adds 1.4 s
        // only if it had to wait.
        zenButton.Refresh();

        bool delayed = false;
        while (unlockable.animatingLock) {
            delayed = true;
            yield return null;
        }
        if (delayed) {
            yield return new WaitForSecondsRealtime(1.4f);
        }

        if(focusTutorial) {
            // The fade out grows the overlay to 8 times its size and deactivates it when the alpha
            // tween completes.
            LeanTween.value(focusOverlayZenGO, 1f, 0f, focusTransOutTime).setOnUpdate((float v) => { focusOverlayZenCG.alpha = v; }).setOnComplete(() => { focusOverlayZenGO.SetActive(false); });
            LeanTween.scale(focusOverlayZenGO, Vector2.one * 8f, focusTransOutTime).setEase(LeanTweenType.easeInQuad);
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    #endregion

    #region Sidebar

    private IEnumerator ShowSideBar() {
        sideBarRoot.SetActive(true);
        sideBarCG.alpha = 0;
        float time = 0.5f;
        LeanTween.value(0f, 1f, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true).setOnUpdate((float v) => { sideBarCG.alpha = v; });
        // Help button visibility follows the saved flag; RefreshSideBar may reveal the button
        // later.
        helpButton.SetActive(Singleton<GameInfo>.Instance.helpButtonShown);
        yield return new WaitForSeconds(time / 4);
    }

    private IEnumerator RefreshSideBar() {
        // Runs the help reveal only when it has not been shown yet and the player has just
        // completed a story round, with at least one story round completed.
        if(!Singleton<GameInfo>.Instance.helpButtonShown && Singleton<GameInfo>.Instance.PlayerJustCompletedAStoryRound() && Singleton<GameInfo>.Instance.storyRoundsCompleted > 0) {
            // Blocks touches behind the overlay and, below, turns off raycasts on the listed
            // buttons; both are restored after the reveal.
            inputCatchBehind.SetActive(true);

            foreach(Button b in buttonsToDisableHelp) {
                b.targetGraphic.raycastTarget = false;
            }

            focusOverlayHelpGO.SetActive(true);
            focusOverlayHelpCG.alpha = 0;
            LeanTween.value(focusOverlayHelpGO, 0f, 1f, focusTransInTime).setEase(LeanTweenType.easeOutQuint).setOnUpdate((float v) => { focusOverlayHelpCG.alpha = v; });
            focusOverlayHelpGO.transform.localScale = Vector2.one * 16f;
            LeanTween.scale(focusOverlayHelpGO, Vector2.one, focusTransInTime).setEase(LeanTweenType.easeOutQuint);
            yield return new WaitForSecondsRealtime(focusTransInTime + 0.5f);

            helpButton.SetActive(true);
            helpButtonParticles.Play();
            RuntimeManager.PlayOneShot(helpButtonAppear);

            yield return new WaitForSecondsRealtime(1f);

            inputCatchBehind.SetActive(false);
            LeanTween.value(focusOverlayHelpGO, 1f, 0f, focusTransOutTime).setOnUpdate((float v) => { focusOverlayHelpCG.alpha = v; }).setOnComplete(() => { focusOverlayHelpGO.SetActive(false); });
            LeanTween.scale(focusOverlayHelpGO, Vector2.one * 8f, focusTransOutTime).setEase(LeanTweenType.easeInQuad);
            yield return new WaitForSecondsRealtime(1f);

            foreach (Button b in buttonsToDisableHelp) {
                b.targetGraphic.raycastTarget = true;
            }

            // Records the reveal in GameInfo, whose helpButtonShown the first test of this method
            // reads.
            Singleton<GameInfo>.Instance.SetHelpButtonShown(true);
        }
    }
    #endregion
    #region Regret Popup
    private void PopulateQuote(Regret regret) {
        regretText.text = regretTextTemplate.Replace("{0}", regret.text);
        regretAuthor.text = regretAuthorTemplate.Replace("{0}", regret.author);

        epicRoot.SetActive(regret.isEpic);
        if (regret.isEpic) {
            // When the regret is epic, regret.id must be a valid index into epicsReleased.
            bool released = Singleton<GameInfo>.Instance.epicsReleased[regret.id];
            if (released) regretBoxEpic.SetCollected();
            else regretBoxEpic.SetUncollected();
        }

        readyIndicator.SetActive(false);

        // Rebuilds the layout now so the popup has its new text size before it fades in.
        LayoutRebuilder.ForceRebuildLayoutImmediate(regretPopupRoot.GetComponent<RectTransform>());
    }

    /// <summary>
    /// The display count feeds the sound parameter. The coroutine ends only after a qualifying
    /// touch and the hide animation, and then it clears currentRegret.
    /// </summary>
    public IEnumerator ShowRegretAndWait(Regret regret, int regretDisplayCount) {
        currentRegret = regret;
        allowInput = false;
        regretCount = regretDisplayCount;
        yield return StartCoroutine(ShowRegret());

        readyIndicator.SetActive(true);
        waitForInput = true;
        // Loops frame by frame until RegisterTouch clears waitForInput.
        while (waitForInput) {
            yield return null;
        }
        readyIndicator.SetActive(false);

        yield return StartCoroutine(HideRegret());
        currentRegret = null;
    }

    private IEnumerator ShowRegret() {
        // One-shot FMOD instance with a parameter: releasing it after start frees it once it
        // stops, and clearHandle drops the local handle.
        FMOD.Studio.EventInstance snd = RuntimeManager.CreateInstance(showRegretEvent);
        snd.setParameterValue(regretCountParam, regretCount);
        snd.start();
        snd.release();
        snd.clearHandle();

        float time = 0.3f;
        regretPopupRoot.SetActive(true);
        PopulateQuote(currentRegret);
        regretPopupCG.alpha = 0;
        // One frame passes at zero alpha before the tweens start.
        yield return null;
        int id = LeanTween.value(0f, 1f, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true).setOnUpdate((float v) => { regretPopupCG.alpha = v; }).id;
        // The popup starts at quoteScaleUp and shrinks to normal while it fades in.
        regretPopupRoot.transform.localScale = new Vector3(quoteScaleUp, quoteScaleUp, 1f);
        LeanTween.scale(regretPopupRoot, Vector3.one, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true);

        yield return StartCoroutine(id.WaitForLeanTween());

        if (currentRegret.isEpic) {
            yield return StartCoroutine(regretBoxEpic.AnimateCollected());
        }

        yield return StartCoroutine(Singleton<GameManagerAudio>.Instance.WaitForABeat(true));
        // Only from this point can RegisterTouch end the wait, so taps during the appear animation
        // are ignored.
        allowInput = true;
    }

    private IEnumerator HideRegret() {
        FMOD.Studio.EventInstance snd = RuntimeManager.CreateInstance(dismissRegretEvent);
        snd.setParameterValue(regretCountParam, regretCount);
        snd.start();
        snd.release();
        snd.clearHandle();

        float time = 0.3f;
        int id = LeanTween.value(1f, 0f, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true).setOnUpdate((float v) => { regretPopupCG.alpha = v; }).id;
        // The scale is reset to normal before it shrinks toward quoteScaleDown during the fade
        // out.
        regretPopupRoot.transform.localScale = Vector2.one;
        LeanTween.scale(regretPopupRoot, new Vector3(quoteScaleDown, quoteScaleDown, 1f), time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true);
        yield return StartCoroutine(id.WaitForLeanTween());
        regretPopupRoot.SetActive(false);
    }
    #endregion

    #region BirdCounter
    /// <summary>
    /// Public, and also run by MenuFlow with the number of birds added since lastCounterVal.
    /// </summary>
    public IEnumerator ShowAndUpdateBirdCounter(int appendAmount) {
        float beatTiming = Singleton<GameManagerAudio>.Instance.GetBeatTiming();
        float fadeTime = 1f;
        // The fade lasts six beats, or one second if no beat timing is reported.
        if (beatTiming > 0) {
            fadeTime = beatTiming * 6f;
        }
        yield return StartCoroutine(FadeInBirdCounter(fadeTime));

        yield return StartCoroutine(Singleton<GameManagerAudio>.Instance.WaitForABeat(true));

        float stepTime = 1f / 30f;
        // Picks a start delay so that the last step, stepping every stepTime, lands a multiple of
        // six beats after the beat. For example, beatTiming 0.5 and appendAmount 31 give 3 - (1.0
        // % 3) = 2 s, and 2 + 30/30 = 3 s. If beatTiming is zero, % by zero gives NaN and the wait
        // loop is skipped.
        float delay = beatTiming * 6 - (stepTime * (appendAmount - 1)) % (beatTiming * 6);
        float goTime = Time.time + delay;

        while (Time.time < goTime) {
            yield return null;
        }

        for (int i = 0; i < appendAmount; i++) {
            // Counts up from lastCounterVal, which is not changed here; RefreshBirdCounter stores
            // the new total afterwards.
            SetCounter(lastCounterVal + i + 1);
            if (i == appendAmount - 1) {
                RuntimeManager.PlayOneShot(birdCounterIncrementLastEvent);
            } else {
                RuntimeManager.PlayOneShot(birdCounterIncrementEvent);
                // Two frames pass between increments; the last step plays its own sound and does
                // not wait.
                yield return null;
                yield return null;
            }
        }
    }

    private IEnumerator FadeInBirdCounter(float time) {
        birdCounterRoot.SetActive(true);
        LayoutRebuilder.ForceRebuildLayoutImmediate(birdCounterRoot.GetComponent<RectTransform>());
        birdCounterCG.alpha = 0;
        int id = LeanTween.value(0f, 1f, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true).setOnUpdate((float v) => { birdCounterCG.alpha = v; }).id;
        yield return StartCoroutine(id.WaitForLeanTween());
    }

    private IEnumerator RefreshBirdCounter() {
        int val = Singleton<GameInfo>.Instance.birdsReleased;
        SetCounter(val);
        lastCounterVal = val;
        LayoutRebuilder.ForceRebuildLayoutImmediate(birdCounterRoot.GetComponent<RectTransform>());
        if(val > 0) {
            // Fades in only if the root is not already active, as it would be after a count-up; a
            // zero total leaves the counter hidden.
            if (!birdCounterRoot.activeSelf) {
                birdCounterRoot.SetActive(true);
                // The fade is not awaited; the fixed one-second wait matches its length.
                StartCoroutine(FadeInBirdCounter(1f));
                yield return new WaitForSecondsRealtime(1f);
            }
        }
    }

    /// <summary>
    /// Inserts a comma before each digit that starts a group of three counted from the right; for
    /// example, 1234567 gets commas at places 6 and 3, giving 1,234,567.
    /// </summary>
    private void SetCounter(int v) {
        sb.Length = 0;
        string s = v.ToString();
        for (int i = 0; i < s.Length; i++) {
            int place = s.Length - i;
            if (i > 0 && place % 3 == 0) {
                sb.Append(',');
            }
            sb.Append(s[i]);
        }

        birdCounter.text = sb.ToString();
    }
    #endregion

    #region Epic Icons
    private IEnumerator ShowAndRefreshEpicIcons()
    {
        // With no epics collected the root stays hidden, which also stops the orbit in Update.
        if (!Singleton<GameInfo>.Instance.AnyEpicsCollected()) {
            epicIconsRoot.SetActive(false);
            yield break;
        }

        epicIconsRoot.SetActive(true);

        // These loops use epicsReleased.Length to index epicIcons, so there must be at least that
        // many spawn points.
        for(int i = 0; i < Singleton<GameInfo>.Instance.epicsReleased.Length; i++)
        {
            epicIcons[i].RefreshState(false);
        }

        //collected/uncollected indicator part
        {
            for (int i = 0; i < epicIconSpawnsPoints.Count; i++) {
                CanvasGroup cg = epicIconSpawnsPoints[i].GetComponent<CanvasGroup>();
                EpicIconToyInteraction toy = epicIconSpawnsPoints[i].GetComponent<EpicIconToyInteraction>();
                // cg and toy are declared inside the loop, so each completion callback captures
                // its own spawn point's values.
                LeanTween.value(epicIconSpawnsPoints[i].gameObject, 0f, 1f, 0.2f).setIgnoreTimeScale(true).setOnUpdate((float v) => { cg.alpha = v; }).setOnComplete(() => {
                    toy.fadedIn = true;
                });
                // The appear sound plays only for collected icons, with a 0.1 s stagger between
                // icons.
                if(epicIcons[i].GetCollected())
                    RuntimeManager.PlayOneShot(epicIconAppearEvent);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        //animating locked part.
        for (int i = 0; i < Singleton<GameInfo>.Instance.epicsReleased.Length; i++) {
            // A second pass, one icon at a time, that waits on each icon's animatingLock and
            // pauses 2 s after any icon that animated.
            epicIcons[i].RefreshState(true);

            bool delayed = false;
            while (epicIcons[i].animatingLock) {
                delayed = true;
                yield return null;
            }
            if (delayed) {
                yield return new WaitForSecondsRealtime(2f);
            }
            if (epicIcons[i].GetCollected()) {
                // Toy interaction is turned on only for collected icons.
                epicIconSpawnsPoints[i].GetComponent<EpicIconToyInteraction>().enable = true;
            }
        }

        if (Singleton<GameInfo>.Instance.AllEpicsCollected())
        {
            yield return new WaitForSecondsRealtime(0.6f);
            RuntimeManager.PlayOneShot(epicIconAllCollectedEvent);

            // Glows and flags every icon, one per frame, once all epics are collected.
            for (int i = 0; i < epicIcons.Count; i++) {
                epicIcons[i].ShowGlow();
                epicIconSpawnsPoints[i].GetComponent<EpicIconToyInteraction>().allEpicsCollected = true;
                yield return null;
            }
        }
        yield return new WaitForSecondsRealtime(1.0f);
    }

    private void UpdateEpicIconOrbit()
    {
        if (!epicIconsRoot.activeSelf) return;

        // 360 / 5 is integer division and gives 72, so consecutive icons sit 72 apart in the
        // rotation angle.
        float angle = 360 / 5;

        for (int i = 0; i < epicIconSpawnsPoints.Count; i++)
        {
            // The orbit radius swings around epicOrbitRange by plus or minus epicOrbitRangeSine,
            // 35 to 65 with the defaults; every icon uses the same radius in a given frame.
            float range = epicOrbitRange + (Mathf.Sin(Time.time * epicSineSpeed) * epicOrbitRangeSine);
            epicIconSpawnsPoints[i].localPosition = (Vector2.up * range).Rotate(Time.time * epicOrbitSpeed + (i * -angle));
        }
    }
    #endregion
    #region Disclaimer
    public void FadeInDisclaimer() {
        // Fades in over 16 s; the fade out takes 6 s in the epic case and 3 s otherwise.
        StartCoroutine(FadeDisclaimer(true, 16f));
    }

    public void FadeOutDisclaimer(bool epic = false) {
        StartCoroutine(FadeDisclaimer(false, epic ? 6f : 3f));
    }

    private IEnumerator FadeDisclaimer(bool visible, float time) {
        disclaimerCG.gameObject.SetActive(true);
        // Cancels any running disclaimer tween and restarts from a fixed alpha, so reversing
        // mid-fade first jumps to 0 or 1.
        LeanTween.cancel(disclaimerCG.gameObject);
        disclaimerCG.alpha = visible ? 0f : 1f;
        int id = LeanTween.value(disclaimerCG.gameObject, disclaimerCG.alpha, visible ? 1f : 0f, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true).setOnUpdate((float v) => { disclaimerCG.alpha = v; }).id;
        yield return StartCoroutine(id.WaitForLeanTween());
        // Ends active after a fade in and inactive after a fade out.
        disclaimerCG.gameObject.SetActive(visible);
    }
    #endregion

    public void StartStoryMode() {
        // Presses are ignored unless the view is active; the catch-all then blocks further input
        // while the mode starts.
        if (IsActive) {
            inputCatchAll.SetActive(true);
            Singleton<GameManager>.Instance.RequestStartGameMode(GameManager.GameMode.Story);
        }
    }

    public void StartZenMode() {
        if (IsActive) {
            inputCatchAll.SetActive(true);
            Singleton<GameManager>.Instance.RequestStartGameMode(GameManager.GameMode.Zen);
        }
    }

    public void RegisterTouch()
    {
        if (allowInput && waitForInput)
        {
            waitForInput = false;
        }
    }
}
