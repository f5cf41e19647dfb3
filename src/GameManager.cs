/*
 * Drives the game from the front end through a round and back. A round change fades the screen
 * out, clears and rebuilds the playfield, switches UI views by name and fades back in, raising
 * static events at each stage. During play it turns pointer input into waypoint chains and keeps
 * the flock on screen every frame; in Zen it also spawns pickups one at a time. When the end
 * sequence is triggered, it walks the flock through the regret presentation, then releases every
 * bird and restarts the menu flow. Birds, chains and pickups all come from EZ_PoolManager pools.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EZ_Pooling;
using FMODUnity;
using CUL.UI;

/// <summary>
/// Runs the game's flows: the front end, starting a Story or Zen round, turning input into
/// waypoint chains, keeping the flock on screen, Zen pickups, the end sequence and returning to
/// the menu.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    public enum GameMode { NONE, Story, Zen }

    public enum InputPhase { ACTIVE, ENDED }

    public struct BirdInputInfo
    {
        public InputPhase phase;
        public Vector2 pos;

        public BirdInputInfo(InputPhase phase, Vector2 pos)
        {
            this.phase = phase;
            this.pos = pos;
        }
    }

    #region events
    /// <summary>
    /// Each event starts with an empty delegate, so raising it needs no null check even with no
    /// subscribers.
    /// </summary>
    public static event Action StartingNewGame = delegate { };
    public static event Action GameStarted_Story = delegate { };
    public static event Action GameStarted_Zen = delegate { };
    public static event Action GameFinished_Story = delegate { };
    public static event Action GameEnded = delegate { };
    public static event Action PlayerQuit = delegate { };
    public static event Action PlayerPaused = delegate { };
    public static event Action PlayerUnpaused = delegate { };
    public static event Action EpicBirdCollected = delegate { };
    public static event Action<int> BirdsCollected = delegate { };
    public static event Action<bool> PlayAudioChanged = delegate { };
    public static event Action<int> ZenCounterChanged = delegate { };
    #endregion

    [Header("Refs")]
    public Camera cam;
    public LevelBuilder levelBuilder;
    public MenuController menuController;
    public EndSequenceManager endSequenceManager;
    public TouchFX touchFX;

    [Header("Pooled prefabs")]
    public Transform birdRef;
    public Transform waypointRef;
    public Transform waypointChainRef;
    public Transform zenPickupRef;

    [Header("Views")]
    public string menuViewName = "Menu";
    public string inGameViewName = "InGame";

    [Header("Options")]
    public bool skipTutorial;
    public bool skipLogos;
    public bool unlockZenMode;
    public int zenUnlockThreshold = 50;

    [Header("Flock")]
    public int frontEndFlockSize = 10;
    public int zenFlockSize = 10;
    public int debugExtraBirds = 5;
    [Tooltip("Viewport distance below the screen past which a Story bird is teleported back.")]
    public float teleportBelowDistance = 0.5f;

    [Header("Zen")]
    public string zenCounterParam = "ZenCounter";
    [Tooltip("Every this many pickups, one brings a quote.")]
    public int zenQuoteEvery = 5;
    public float zenPickupDelay = 1f;

    [Header("Timing")]
    public float screenFadeTime = 0.5f;
    public float spotlightPanTime = 1f;

    [NonSerialized]
    public List<Bird> birds = new List<Bird>();
    [NonSerialized]
    public List<WaypointChain> waypointChains = new List<WaypointChain>();

    private GameMode currentMode = GameMode.NONE;
    /// <summary>
    /// Numbers every chain in spawn order and is never reset in this class.
    /// </summary>
    private int chainCounter;
    /// <summary>
    /// The chain and the last waypoint of the stroke in progress; both are null between strokes.
    /// </summary>
    private WaypointChain drawingChain;
    private Waypoint lastWaypoint;
    /// <summary>
    /// Chains made by BuildWaypointChainFromList. ClearPlayfield leaves them alone, and
    /// WaypointChainRemoved drops them.
    /// </summary>
    private List<WaypointChain> builtChains = new List<WaypointChain>();
    private bool endTriggerOnScreen;
    private int zenCounter;
    private Coroutine zenPickupFlow;
    private ZenPickup currentPickup;

    #region Front end

    private void Start()
    {
        ShowFrontEnd();
    }

    /// <summary>
    /// Runs at Start and at the end of ReturnToMenu, which first sets currentMode to NONE, so
    /// front-end birds are initialised with NONE.
    /// </summary>
    private void ShowFrontEnd()
    {
        endSequenceManager.SetUpForFrontEnd();

        Vector2 bl = endSequenceManager.birdSpawnRegionBL.position;
        Vector2 tr = endSequenceManager.birdSpawnRegionTR.position;
        for (int i = 0; i < frontEndFlockSize; i++)
        {
            // Each bird lands at a uniform random point in the rectangle spanned by the two
            // spawn-region corners.
            SpawnBird(new Vector2(UnityEngine.Random.Range(bl.x, tr.x), UnityEngine.Random.Range(bl.y, tr.y)));
        }

        UINavigationController.Instance.ShowView(menuViewName);
        menuController.BeginMenuFlow();
    }

    #endregion

    #region Rounds

    public void RequestStartGameMode(GameMode mode)
    {
        StartCoroutine(StartGameMode(mode));
    }

    /// <summary>
    /// The order matters. The screen is fully faded out before the old playfield is cleared, and
    /// currentMode is set before any bird spawns so Bird.Init sees the new mode. The view switches
    /// only after the level reports it is built.
    /// </summary>
    private IEnumerator StartGameMode(GameMode mode)
    {
        StartingNewGame();
        CameraController camController = Singleton<CameraController>.Instance;
        yield return StartCoroutine(camController.FadeScreen(false, screenFadeTime));

        ClearPlayfield();
        camController.Reset();
        currentMode = mode;
        endTriggerOnScreen = false;
        zenCounter = 0;

        levelBuilder.Build(mode);
        // Polls once per frame; if the builder never reports done, the view never switches and the
        // fade-in never comes.
        while (!levelBuilder.GetLevelBuilt())
        {
            yield return null;
        }

        UINavigationController.Instance.ShowView(inGameViewName);

        if (mode == GameMode.Zen)
        {
            for (int i = 0; i < zenFlockSize; i++)
            {
                // Zen birds start at random points in the 0.2 to 0.8 middle of the viewport.
                SpawnBird(cam.ViewportToWorldPoint(RandomViewportPoint()));
            }
            zenPickupFlow = StartCoroutine(ZenPickupFlow());
            GameStarted_Zen();
        }
        else
        {
            GameStarted_Story();
        }

        yield return StartCoroutine(camController.FadeScreen(true, screenFadeTime));

        // Only Story starts the camera moving, and only after the fade-in has finished.
        if (mode == GameMode.Story)
        {
            camController.BeginMoving();
        }
    }

    public void RequestReturnToMenu()
    {
        StartCoroutine(ReturnToMenu());
    }

    private IEnumerator ReturnToMenu()
    {
        // PlayerQuit and GameEnded are raised before the fade-out. The playfield, level, camera
        // and mode are then reset while the screen is black, and the front end is rebuilt before
        // the fade-in.
        PlayerQuit();
        GameEnded();
        CameraController camController = Singleton<CameraController>.Instance;
        yield return StartCoroutine(camController.FadeScreen(false, screenFadeTime));

        ClearPlayfield();
        levelBuilder.DeSpawnAll();
        camController.Reset();
        currentMode = GameMode.NONE;

        ShowFrontEnd();
        yield return StartCoroutine(camController.FadeScreen(true, screenFadeTime));
    }

    /// <summary>
    /// Sends the flock, the drawn chains and any Zen pickup back to their pools; the chains built
    /// from lists stay.
    /// </summary>
    private void ClearPlayfield()
    {
        // Stopping the coroutine first keeps ZenPickupFlow from spawning a new pickup after this
        // clear.
        if (zenPickupFlow != null)
        {
            StopCoroutine(zenPickupFlow);
            zenPickupFlow = null;
        }
        // The pickup is despawned only while it is still active.
        if (currentPickup != null && currentPickup.gameObject.activeSelf)
        {
            EZ_PoolManager.Despawn(currentPickup.transform);
        }
        currentPickup = null;

        // Iterates over copies, so the loops hold even if destroying a bird or chain leads to
        // BirdRemoved or WaypointChainRemoved changing these lists.
        foreach (Bird bird in birds.ToArray())
        {
            bird.Destroy();
        }
        foreach (WaypointChain chain in waypointChains.ToArray())
        {
            if (!builtChains.Contains(chain))
            {
                chain.Destroy();
            }
        }
    }

    public void SetGamePaused(bool paused)
    {
        // A time scale of 0 also makes Update skip the flock check and stalls the WaitForSeconds
        // in ZenPickupFlow, which runs on scaled time.
        Time.timeScale = paused ? 0f : 1f;
        if (paused)
        {
            PlayerPaused();
        }
        else
        {
            PlayerUnpaused();
        }
    }

    public void SetPlayAudio(bool playAudio)
    {
        PlayAudioChanged(playAudio);
    }

    #endregion

    #region Input and waypoints

    public void RegisterBirdInput(BirdInputInfo info)
    {
        // An ENDED with no stroke open does nothing, so touchFX hears InputStarted and
        // InputStopped once per stroke.
        if (info.phase == InputPhase.ENDED)
        {
            if (drawingChain != null)
            {
                WaypointChain chain = drawingChain;
                drawingChain = null;
                lastWaypoint = null;
                chain.SetDrawing(false);
                touchFX.InputStopped();
            }
            return;
        }

        if (drawingChain == null)
        {
            drawingChain = SpawnChain();
            drawingChain.SetDrawing(true);
            lastWaypoint = null;
            touchFX.InputStarted(info.pos);
        }

        // The first waypoint of a stroke, or the first one after the last waypoint was removed,
        // goes exactly at the pointer.
        if (lastWaypoint == null)
        {
            lastWaypoint = AddWaypoint(drawingChain, info.pos);
        }
        else
        {
            // Waypoints are laid one spacing apart along the way to the pointer.
            Vector2 from = lastWaypoint.cachedPos;
            Vector2 dir = (info.pos - from).normalized;
            float spacing = drawingChain.waypointSpacing;
            // Only whole spacings are placed, and the remainder carries over. With spacing 0.5,
            // the last waypoint at (0,0) and the pointer at (1.2,0), steps is 2: waypoints go to
            // (0.5,0) and (1,0), and the next call measures from (1,0).
            int steps = Mathf.FloorToInt(Vector2.Distance(from, info.pos) / spacing);
            for (int i = 1; i <= steps; i++)
            {
                lastWaypoint = AddWaypoint(drawingChain, from + dir * spacing * i);
            }
        }

        touchFX.InputUpdatePos(info.pos);
    }

    private Waypoint AddWaypoint(WaypointChain chain, Vector2 pos)
    {
        Waypoint waypoint = EZ_PoolManager.Spawn(waypointRef, pos, Quaternion.identity).GetComponent<Waypoint>();
        chain.AddWaypoint(waypoint);
        return waypoint;
    }

    private WaypointChain SpawnChain()
    {
        WaypointChain chain = EZ_PoolManager.Spawn(waypointChainRef, Vector3.zero, Quaternion.identity).GetComponent<WaypointChain>();
        // The chain gets the counter's value before it is incremented, so the first chain gets 0.
        chain.SetChainCount(chainCounter++);
        waypointChains.Add(chain);
        return chain;
    }

    /// <summary>
    /// Waypoints go exactly at the given transforms, with no spacing applied. render sets the
    /// chain's flag, and age is set on each waypoint.
    /// </summary>
    public void BuildWaypointChainFromList(List<Transform> waypointTransforms, bool render, bool age)
    {
        WaypointChain chain = SpawnChain();
        chain.render = render;
        foreach (Transform t in waypointTransforms)
        {
            Waypoint waypoint = AddWaypoint(chain, t.position);
            waypoint.age = age;
        }
        builtChains.Add(chain);
    }

    /// <summary>
    /// Clearing lastWaypoint makes the next ACTIVE input start a fresh waypoint at the pointer in
    /// the same chain, instead of measuring from the removed one.
    /// </summary>
    public void WaypointRemoved(Waypoint waypoint)
    {
        if (lastWaypoint == waypoint)
        {
            lastWaypoint = null;
        }
    }

    public void WaypointChainRemoved(WaypointChain chain)
    {
        waypointChains.Remove(chain);
        builtChains.Remove(chain);
        // If the chain being drawn goes away, the next ACTIVE input opens a new chain; touchFX
        // gets no InputStopped from this path.
        if (drawingChain == chain)
        {
            drawingChain = null;
            lastWaypoint = null;
        }
    }

    #endregion

    #region Birds

    public Bird SpawnBird(Vector2 pos)
    {
        Bird bird = EZ_PoolManager.Spawn(birdRef, pos, Quaternion.identity).GetComponent<Bird>();
        bird.Init(currentMode);
        birds.Add(bird);
        return bird;
    }

    public void BirdRemoved(Bird bird)
    {
        birds.Remove(bird);
    }

    public void SetEndTriggerOnScreen(bool onScreen)
    {
        endTriggerOnScreen = onScreen;
    }

    /// <summary>
    /// On every unpaused frame, each bird that is not flying up and lies outside the viewport,
    /// edges included, is sent back towards a random point in the middle of the screen.
    /// </summary>
    private void Update()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }

        foreach (Bird bird in birds)
        {
            if (bird.state == Bird.State.FlyUp)
            {
                continue;
            }

            Vector2 vp = cam.WorldToViewportPoint(bird.cachedPos);
            if (vp.x > 0f && vp.x < 1f && vp.y > 0f && vp.y < 1f)
            {
                continue;
            }
            // While the end trigger is on screen, birds at or above the top edge are left where
            // they are.
            if (endTriggerOnScreen && vp.y >= 1f)
            {
                continue;
            }

            // Story birds too far below are first moved just under the bottom edge. With
            // teleportBelowDistance 0.5, a bird at viewport (1.3, -0.7) goes to (0.9, -0.05),
            // which is still off screen, so it is then told to return.
            if (currentMode == GameMode.Story && vp.y < -teleportBelowDistance)
            {
                bird.TeleportTo(cam.ViewportToWorldPoint(new Vector2(Mathf.Clamp(vp.x, 0.1f, 0.9f), -0.05f)));
            }
            // Birds that are already returning keep their target instead of getting a new one
            // every frame.
            if (bird.state != Bird.State.ReturnToScreen)
            {
                bird.ReturnToScreen(RandomViewportPoint());
            }
        }
    }

    private static Vector2 RandomViewportPoint()
    {
        return new Vector2(UnityEngine.Random.Range(0.2f, 0.8f), UnityEngine.Random.Range(0.2f, 0.8f));
    }

    public void DEBUG_SpawnExtraBirds()
    {
        Vector2 centre = cam.ViewportToWorldPoint(new Vector2(0.5f, 0.5f));
        for (int i = 0; i < debugExtraBirds; i++)
        {
            SpawnBird(centre);
        }
    }

    public void DEBUG_MakeABirdEpic()
    {
        foreach (Bird bird in birds)
        {
            if (!bird.isEpic)
            {
                bird.SetEpic();
                return;
            }
        }
    }

    #endregion

    #region Zen

    /// <summary>
    /// One pickup at a time at a random marker; every zenQuoteEvery-th one brings a quote, and the
    /// next pickup waits until that quote is gone.
    /// </summary>
    private IEnumerator ZenPickupFlow()
    {
        // Markers are gathered once. With none, the loop never runs and no pickup appears;
        // otherwise it runs until ClearPlayfield stops it.
        ZenMarker[] markers = FindObjectsOfType<ZenMarker>();
        int spawned = 0;
        while (markers.Length > 0)
        {
            Vector3 pos = markers[UnityEngine.Random.Range(0, markers.Length)].transform.position;
            currentPickup = EZ_PoolManager.Spawn(zenPickupRef, pos, Quaternion.identity).GetComponent<ZenPickup>();
            spawned++;
            // With zenQuoteEvery at 5, the 5th, 10th, 15th and later multiples carry a quote.
            bool withQuote = spawned % zenQuoteEvery == 0;
            currentPickup.SetSpawnQuote(withQuote);

            while (currentPickup.IsAlive())
            {
                yield return null;
            }
            // The quote is read once the pickup is no longer alive, and the next pickup waits
            // until that quote is inactive.
            Transform quote = currentPickup.GetSpawnedQuote();
            while (withQuote && quote != null && quote.gameObject.activeSelf)
            {
                yield return null;
            }
            yield return new WaitForSeconds(zenPickupDelay);
        }
    }

    public void ZenCounterIncrement()
    {
        zenCounter++;
        ZenCounterChanged(zenCounter);
    }

    public int GetZenCounter()
    {
        return zenCounter;
    }

    #endregion

    #region End sequence

    public void EndSequenceTriggered()
    {
        StartCoroutine(EndSequence());
    }

    private IEnumerator EndSequence()
    {
        Singleton<CameraController>.Instance.StopMoving();
        RuntimeManager.PlayOneShot(endSequenceManager.endSequenceStartEvent);
        GameManagerAudio audio = Singleton<GameManagerAudio>.Instance;
        audio.PlayEndSequenceMusic();

        endSequenceManager.SetUpForEndSequence(cam.transform.position);
        endSequenceManager.SetUpEndWaypoints();
        UINavigationController.Instance.ShowView(menuViewName);
        endSequenceManager.FadeInOverlay();
        menuController.FadeInDisclaimer();

        int freed = 0;
        // A person counts as freed when its state comes after PreRelease in the enum order.
        foreach (Person person in FindObjectsOfType<Person>())
        {
            if (person.GetState() > Person.State.PreRelease)
            {
                freed++;
            }
        }

        List<Bird> flock = new List<Bird>(birds);
        // false sorts before true, so ordinary birds come first and epic birds last.
        flock.Sort((a, b) => a.isEpic.CompareTo(b.isEpic));
        int shown = 0;
        // There is one regret per freed person, each paired with the i-th bird if that bird is
        // ordinary. With 3 freed and a flock of two ordinary birds and one epic, the third regret
        // meets flock[2], which is epic, so it is shown with no bird and no spotlight.
        for (int i = 0; i < freed; i++)
        {
            Bird bird = i < flock.Count && !flock[i].isEpic ? flock[i] : null;
            yield return StartCoroutine(ShowRegretAt(bird, Singleton<Oracle>.Instance.GetRegret(), ++shown));
        }

        bool epicShown = false;
        // Every epic bird then gets an epic regret, raises EpicBirdCollected, and is numbered
        // after the ordinary regrets.
        foreach (Bird bird in flock)
        {
            if (bird.isEpic)
            {
                yield return StartCoroutine(ShowRegretAt(bird, Singleton<Oracle>.Instance.GetEpicRegret(), ++shown));
                EpicBirdCollected();
                epicShown = true;
            }
        }

        if (shown > 0)
        {
            endSequenceManager.FadeOutSpotlight();
        }
        menuController.FadeOutDisclaimer(epicShown);
        endSequenceManager.FadeOutOverlay();
        audio.FinishEndSequenceMusic();

        // The reported count is the whole flock, including birds that already flew up.
        BirdsCollected(birds.Count);
        GameFinished_Story();
        GameEnded();

        // Birds not yet flying up leave with a random argument between 0 and 1; spotlit birds
        // already left with 0 in ShowRegretAt.
        foreach (Bird bird in birds)
        {
            if (bird.state != Bird.State.FlyUp)
            {
                bird.SetFlyUp(UnityEngine.Random.Range(0f, 1f));
            }
        }

        levelBuilder.DeSpawnAll();
        endSequenceManager.ShowSkyVisuals();
        menuController.BeginMenuFlow();
    }

    /// <summary>
    /// The spotlight pans to the bird and fades in only when count is 1; a null bird gets neither.
    /// The bird flies up once the menu has finished showing its regret.
    /// </summary>
    private IEnumerator ShowRegretAt(Bird bird, Oracle.Regret regret, int count)
    {
        if (bird != null)
        {
            endSequenceManager.PanSpotlightTo(bird.gameObject, spotlightPanTime);
            if (count == 1)
            {
                endSequenceManager.FadeInSpotlight();
            }
        }
        yield return StartCoroutine(menuController.ShowRegretAndWait(regret, count));
        if (bird != null)
        {
            bird.SetFlyUp(0f);
        }
    }

    #endregion
}
