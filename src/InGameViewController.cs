/*
 * Runs the in-game UI view: it sends the player's drawing input to the GameManager as world
 * positions, toggles the pause menu with its sounds and audio snapshot, and plays two one-off
 * sequences. These are a first-time story tutorial and a zen-mode prompt shown once. BirdInput
 * calls RegisterBirdInput on each press change, and Update then resends the position every frame
 * while the press lasts. Both sequences turn off bird input and the buttons while they run and
 * turn them back on at their end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CUL.UI;
using EZ_Pooling;
using FMODUnity;

public class InGameViewController : UIViewController
{
    private GameManager gameManager;

    /// <summary>
    /// True from press to release; while true, Update resends the pointer position each frame, so
    /// the stroke follows the pointer even when no pointer event fires.
    /// </summary>
    private bool birdInputActive = false;
    public GameObject birdInput;
    public GameObject buttons;

    public GameObject PauseMenu;
	public GameObject ZenPrompt;
	private bool isPaused = false;

    [Header("Sounds")]
    [EventRef] public string pauseEvent;
    [EventRef] public string unpauseEvent;

    [Header("pause Snapshots")]
    public FMODUnity.StudioEventEmitter pauseEmitter;

    /// <summary>
    /// Set true at the start of each ZenModePromptFlow and cleared only by DismissZenModePopup,
    /// which lets the flow go on.
    /// </summary>
    private bool zenModePromptLock = true;

    [Header("Tutorial stuff")]
    //tutorial1
    public SpriteRenderer backgroundSprite; private Color backgroundSpriteCol; const string tint = "_TintColor";
    public CanvasGroup tutorialPage1;
    /// <summary>
    /// The bar's authored full width is stored here; the progress bar is this width times a 0 to 1
    /// value.
    /// </summary>
    public RectTransform tutorial1Progress; private float tutorial1ProgressWidth;
    public TrailRenderer drawTutorialTrail;
    //tutorial2
    public CanvasGroup tutorialPage2;
    //tutorial3
    public CanvasGroup tutorialPage3;
    LetterboxController letterboxController;

    private void Awake()
    {
        gameManager = Singleton<GameManager>.Instance;

        // Awake runs before the first OnEnable, so the full width is read before ResetTutorial
        // sets it to zero.
        tutorial1ProgressWidth = tutorial1Progress.sizeDelta.x;
        backgroundSpriteCol = backgroundSprite.color;

        GameManager.GameStarted_Story += OnStoryStarted;
        GameManager.GameStarted_Zen += OnZenModeStarted;
    }

    private void OnEnable()
    {
        // Calling SetPaused(false) on both enable and disable hides the pause menu, stops the
        // snapshot, unpauses the game and turns bird input back on, so no pause carries over.
        SetPaused(false);

		ResetTutorial();
    }

    private void OnDisable()
    {
        SetPaused(false);
    }

    void OnStoryStarted()
    {
        // The tutorial plays only when no story round is completed and skipTutorial is off.
        if (Singleton<GameInfo>.Instance.storyRoundsCompleted == 0 && !Singleton<GameManager>.Instance.skipTutorial)
            StartCoroutine(TutorialFlow());
    }

    void OnZenModeStarted()
    {
        if (!Singleton<GameInfo>.Instance.zenPromptShown)
            StartCoroutine(ZenModePromptFlow());
    }

    IEnumerator ZenModePromptFlow()
    {
        zenModePromptLock = true;

        SetBirdInput(false);
        SetButtons(false);

        //wait for fade in
        while (!IsActive)
            yield return null;
        
        // The game is paused only after the view is active, and the prompt stays up until the lock
        // is released.
        Singleton<GameManager>.Instance.SetGamePaused(true);
        ZenPrompt.SetActive(true);

        while (zenModePromptLock)
            yield return null;

        // Unscaled time, so this half second passes whatever the time scale is.
        yield return new WaitForSecondsRealtime(0.5f);

        ZenPrompt.SetActive(false);
        Singleton<GameManager>.Instance.SetGamePaused(false);
        SetBirdInput(true);
        SetButtons(true);

        // The flag is stored only at the end, so a flow cut short by disabling the view shows the
        // prompt again next time.
        Singleton<GameInfo>.Instance.SetZenPromptShown(true);
    }

    private void Update()
    {
        if (!IsActive) return;

        if (birdInputActive)
            SendBirdInput();
    }

    public void SetBirdInput(bool active)
    {
        birdInput.SetActive(active);
    }

    public void RegisterBirdInput(bool pressed)
    {
        if (!IsActive) return;
        // Stores the state and sends right away: after a release, Update stops sending, so the
        // ENDED phase goes out only from this call.
        birdInputActive = pressed;

        SendBirdInput();
    }

    private void SendBirdInput()
    {
        GameManager.InputPhase phase = (!birdInputActive) ? GameManager.InputPhase.ENDED : GameManager.InputPhase.ACTIVE;

        // The mouse position becomes a world point through the GameManager's camera; the
        // conversion to Vector2 drops the z value.
        Vector2 inputPos = gameManager.cam.ScreenToWorldPoint(Input.mousePosition);

        GameManager.BirdInputInfo bi = new GameManager.BirdInputInfo(phase, inputPos);
        gameManager.RegisterBirdInput(bi);
    }

    public void SetButtons(bool active)
    {
        buttons.SetActive(active);
    }

    public void PauseGame()
    {
        if (!IsActive) return;

        // Toggles the pause state first, so the one-shot chosen below matches the new state: pause
        // sound when now paused, unpause sound otherwise.
        SetPaused(!isPaused);

        if (isPaused)
        {
            RuntimeManager.PlayOneShot(pauseEvent);
        }
        else
        {
            RuntimeManager.PlayOneShot(unpauseEvent);
        }

    }

    public void QuitGame()
    {
        if (!IsActive) return;

        gameManager.RequestReturnToMenu();
    }

    private void SetPaused(bool paused)
    {
        isPaused = paused;

        // The bird input object is off for as long as the game is paused.
        SetBirdInput(!paused);

        PauseMenu.SetActive(isPaused);

        SetPausedSnapshot(isPaused);

        Singleton<GameManager>.Instance.SetGamePaused(isPaused);
    }

    private void SetPausedSnapshot(bool paused)
    {
        if (paused)
        {
            pauseEmitter.Play();
        }
        else
        {
            pauseEmitter.Stop();
        }
    }

    #region Tutorial Popups

    /// <summary>
    /// Hides every tutorial page, sets the background to its stored colour with alpha 0 and sets
    /// the progress bar to zero width; the flow fades these in from there.
    /// </summary>
    private void ResetTutorial()
    {
        backgroundSprite.gameObject.SetActive(false);
        backgroundSprite.color = backgroundSpriteCol.OverrideAlpha(0f);
        tutorialPage1.gameObject.SetActive(false);
        tutorial1Progress.sizeDelta = new Vector2(0f, tutorial1Progress.sizeDelta.y);
        tutorialPage2.gameObject.SetActive(false);
        tutorialPage3.gameObject.SetActive(false);

    }

    /// <summary>
    /// Plays the tutorial as a timed sequence. WaitForSeconds follows the time scale and
    /// WaitForSecondsRealtime does not, so the realtime waits keep real length while the time scale
    /// is lowered to 0.1.
    /// </summary>
    IEnumerator TutorialFlow()
    {
        SetBirdInput(false);
        SetButtons(false);

        yield return new WaitForSeconds(0.5f);
        ShowLetterbox(true);

        yield return null; //wait a frame

        //start
        yield return new WaitForSeconds(3f);
        backgroundSprite.gameObject.SetActive(true);
        // The background fades from the alpha 0 set by ResetTutorial to its stored colour, on
        // unscaled time.
        LeanTween.color(backgroundSprite.gameObject, backgroundSpriteCol, 1.2f).setIgnoreTimeScale(true);
        ShowLetterbox(false);

        yield return new WaitForSecondsRealtime(0.5f);
        // Eases the time scale from its current value to 0.1 over one real second, so the game
        // runs in slow motion while page 1 is taught.
        LeanTween.value(Time.timeScale, 0.1f, 1f).setIgnoreTimeScale(true).setOnUpdate((float v) =>
        {
            Time.timeScale = v;
        });

        yield return new WaitForSecondsRealtime(0.5f);

        //DO THE FIRST TUTORIAL!
        yield return StartCoroutine(FadeCanvasGroup(tutorialPage1, true, 1.2f));


        // Drawing is turned on only once page 1 is fully visible.
        SetBirdInput(true);

        yield return StartCoroutine(WaitForEnoughWaypoints());


        // Brings the time scale back to 1 over one real second once the drawing step is done.
        LeanTween.value(Time.timeScale, 1f, 1f).setIgnoreTimeScale(true).setOnUpdate((float v) =>
        {
            Time.timeScale = v;
        });

        //fade to nothing
        LeanTween.color(backgroundSprite.gameObject, backgroundSpriteCol.OverrideAlpha(0f), 2f).setIgnoreTimeScale(true).setOnComplete(() => backgroundSprite.gameObject.SetActive(false));

        // Reading the material gives this renderer's own instance; its tint alpha fades to 0, and
        // the colour is put back once page 1 has faded so the trail shows again later.
        Material mat = drawTutorialTrail.material;
        Color matCol = mat.GetColor(tint);

        LeanTween.color(drawTutorialTrail.gameObject, matCol.OverrideAlpha(0f), 2f).setIgnoreTimeScale(true).setOnUpdate((Color c) =>
        {
            mat.SetColor(tint, c);
        });

        //Give the player some time to play.

        yield return new WaitForSecondsRealtime(3f);

        yield return StartCoroutine(FadeCanvasGroup(tutorialPage1, false, 2f));

        mat.SetColor(tint, matCol);



        // The bird count is taken here, and the last page waits until the count rises above it.
        int birdCount = Singleton<GameManager>.Instance.birds.Count;

        //WAIT A BIT..
        yield return new WaitForSeconds(2f);

        //do second tutorial
        yield return StartCoroutine(FadeCanvasGroup(tutorialPage3, true, 1.2f));

        yield return new WaitForSeconds(5f);

        yield return StartCoroutine(FadeCanvasGroup(tutorialPage3, false, 2f));

        yield return new WaitForSeconds(13f);

        //do third tutorial
        yield return StartCoroutine(FadeCanvasGroup(tutorialPage2, true, 1.2f));

        yield return StartCoroutine(WaitForEnoughBirdCountToRise(birdCount));

        yield return StartCoroutine(FadeCanvasGroup(tutorialPage2, false, 2f));

        yield return new WaitForSeconds(2f);

        //release buttons
        SetButtons(true);
    }

    /// <summary>
    /// Each frame counts the waypoints of the newest chain, but only while it is being drawn, so
    /// letting go drops the count to 0. The shown value moves 20% of the way to count/16 each
    /// frame: for a count of 8 it goes 0.1, 0.18, 0.244 and so on toward 0.5. At 16 the bar's
    /// finish runs as its own coroutine and TutorialFlow goes on at once.
    /// </summary>
    IEnumerator WaitForEnoughWaypoints()
    {
        yield return new WaitForSecondsRealtime(1f);

        int count = 0;
        int target = 16;
        float norm = 0f;
        float normLerp = 0f;

        while (count < target)
        {
            count = 0;
            if (Singleton<GameManager>.Instance.waypointChains.Count > 0)
            {
                WaypointChain wc = Singleton<GameManager>.Instance.waypointChains[Singleton<GameManager>.Instance.waypointChains.Count - 1];
                if (wc.GetBeingDrawn())
                    count = wc.waypoints.Count;
            }

            norm = (float)count / target;
            normLerp = Mathf.Lerp(normLerp, norm, 0.2f);

            SetTutorialProgressBar(normLerp);

            yield return null;
        }

        StartCoroutine(FinishAnimatingProgressBar(normLerp));
    }

    /// <summary>
    /// Closes 20% of the gap to 1 each frame, then snaps to exactly 1: from 0.5 the gap shrinks by
    /// a factor of 0.8 each frame and drops below 0.01 after 18 frames.
    /// </summary>
    IEnumerator FinishAnimatingProgressBar(float lerp)
    {
        while (lerp < 0.99f)
        {
            lerp = Mathf.Lerp(lerp, 1f, 0.2f);
            SetTutorialProgressBar(lerp);
            yield return null;
        }

        SetTutorialProgressBar(1f);
    }

    void SetTutorialProgressBar(float v)
    {
        Vector2 sd = tutorial1Progress.sizeDelta;
        tutorial1Progress.sizeDelta = new Vector2(tutorial1ProgressWidth * v, sd.y);
    }

    /// <summary>
    /// Gives the player at least 5 scaled seconds, then waits until the bird count is strictly
    /// greater than the count passed in.
    /// </summary>
    IEnumerator WaitForEnoughBirdCountToRise(int currentCount)
    {
        yield return new WaitForSeconds(5f);

        //at least 5 seconds to test it out

        while (Singleton<GameManager>.Instance.birds.Count <= currentCount)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Creates the persistent "Letterbox" view when no reference is held. Hiding drops the
    /// reference because the letterbox removes its own view after hiding, so the next show creates
    /// a fresh one.
    /// </summary>
    private void ShowLetterbox(bool show)
    {
        //create controller
        if (letterboxController == null)
        {
            CUL.UI.UIView view = UINavigationController.Instance.AddPersistent("Letterbox", true);
            letterboxController = view.GetComponent<LetterboxController>();
        }

        if (show)
        {
            letterboxController.Show();
        }
        else
        {
            letterboxController.Hide();
            letterboxController = null;
        }
    }

    /// <summary>
    /// Fading in turns the object on and sets its alpha to 0 before the tween starts; fading out
    /// turns it off only after the tween ends. The tween is eased, runs on unscaled time and is
    /// waited on through its id.
    /// </summary>
    IEnumerator FadeCanvasGroup(CanvasGroup cg, bool toVisible, float time)
    {
        if (toVisible)
        {
            cg.gameObject.SetActive(true);
            cg.alpha = 0f;
        }

        float from = (!toVisible) ? 1f : 0f;
        float to = (!toVisible) ? 0f : 1f;

        int id = LeanTween.value(from, to, time).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true).setOnUpdate((float v) =>
        {
            cg.alpha = v;
        }).id;
        yield return StartCoroutine(id.WaitForLeanTween());

        if (!toVisible)
            cg.gameObject.SetActive(false);
    }
    #endregion

	/// <summary>
	/// Releases the lock that ZenModePromptFlow waits on.
	/// </summary>
	public void DismissZenModePopup()
	{
		zenModePromptLock = false;
	}
}
