/*
 * Keeps the player's persistent progress, audio setting and oracle counters in one singleton,
 * stored as a single JSON string in PlayerPrefs. Awake subscribes to game and pickup events whose
 * handlers update fields and mark them dirty; Start loads the save, then announces that data is
 * ready and broadcasts the audio setting. AttemptSave writes only when dirty: it runs on GameEnded
 * and immediately when the audio, zen prompt or help button flag changes.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameInfo : Singleton<GameInfo>
{
    #region events
    public static event Action GameInfoLoaded = delegate { };
    public static event Action<bool> PlayAudioChanged = delegate { };
    #endregion

    #region serialized data

    private const string playerPrefsKey = "PlayerData";

    private string savedAppVersion;

    [NonSerialized, Header("Player info")]
    public int birdsReleased;
    [NonSerialized]
    public bool[] epicsReleased = new bool[5];
    [NonSerialized]
    public int storyRoundsCompleted;
    [NonSerialized]
    public bool zenPromptShown;
    [NonSerialized]
    public bool helpButtonShown;

    [NonSerialized, Header("Game context")]
    public GameManager.GameMode lastRoundMode;
    [NonSerialized]
    public bool playerQuitLastRound;

    [NonSerialized, Header("settings")]
    public bool playAudio = true;

    [NonSerialized, Header("Oracle managed quotes etc")]
    public int oracleSeed = -1;
    [NonSerialized]
    public int oracleRegretsShown;
    [NonSerialized]
    public int oracleEpicRegretsShown;
    [NonSerialized]
    public int oracleQuotesShown;

    #endregion

    // Keeps track of whether the game state has changed since last time we saved data.
    private bool dirty;

    private void Awake()
    {
        // Subscribe to events.
        GameManager.StartingNewGame += OnStartingNewGame;
        GameManager.GameStarted_Story += OnStoryStarted;
        GameManager.GameStarted_Zen += OnZenStarted;
        GameManager.BirdsCollected += OnBirdsCollected;
        GameManager.EpicBirdCollected += OnEpicBirdCollected;
        GameManager.GameFinished_Story += OnStoryFinished;
        GameManager.PlayerQuit += OnPlayerQuit;
        // Bird, epic and story-round handlers only mark dirty, so their changes reach storage at
        // the end of a game through this subscription.
        GameManager.GameEnded += AttemptSave;
        // Zen pickups feed the same handler, so birdsReleased counts birds from both modes.
        ZenPickup.BirdsCollected += OnBirdsCollected;
        GameManager.PlayAudioChanged += OnPlayAudioChanged;
    }

    /// <summary>
    /// Load runs before the events, so subscribers see the stored values; the audio setting is
    /// broadcast even when unchanged so listeners match the saved state.
    /// </summary>
    private void Start()
    {
        // Load saved game data.
        Load();

        // Let subscribers know game info has been loaded.
        GameInfoLoaded();

        // Inform subscribers of current play audio setting.
        PlayAudioChanged(playAudio);
    }

    // --------  Event handlers  --------

    #region event handlers

    private void OnStartingNewGame()
    {
        // No mode until we start a new round.
        lastRoundMode = GameManager.GameMode.NONE;
        // These round fields never set dirty and Save does not write them, so they last only for
        // the current session.
        playerQuitLastRound = false;
    }

    private void OnStoryStarted()
    {
        lastRoundMode = GameManager.GameMode.Story;
        playerQuitLastRound = false;
    }

    private void OnZenStarted()
    {
        lastRoundMode = GameManager.GameMode.Zen;
        playerQuitLastRound = false;
    }

    private void OnBirdsCollected(int count)
    {
        // Counts accumulate across rounds: collecting 3 and then 2 leaves 5 more than before.
        birdsReleased += count;
        dirty = true;
    }

    private void OnEpicBirdCollected()
    {
        // Marks the first unset slot; once all five are set, further calls change nothing and
        // leave dirty untouched.
        for (int i = 0; i < epicsReleased.Length; i++)
        {
            if (!epicsReleased[i])
            {
                epicsReleased[i] = true;
                dirty = true;
                break;
            }
        }
    }

    private void OnStoryFinished()
    {
        storyRoundsCompleted++;
        dirty = true;
    }

    private void OnPlayerQuit()
    {
        playerQuitLastRound = true;
    }

    #endregion

    // --------  Methods  --------

    private void OnPlayAudioChanged(bool newPlayAudio)
    {
        // Do nothing if the setting isn't actually being changed.
        if (playAudio == newPlayAudio) return;

        // Saving straight away means the setting survives even if no game end follows.
        playAudio = newPlayAudio;
        dirty = true;

        // Save data
        AttemptSave();

        // Inform other scripts that the setting has been changed (so they can update accordingly).
        PlayAudioChanged(playAudio);
    }

    public void SetZenPromptShown(bool zenPromptNew)
    {
        // The comparison skips a save when the flag already holds the requested value.
        if (zenPromptShown != zenPromptNew)
        {
            zenPromptShown = zenPromptNew;
            dirty = true;

            // Save data
            AttemptSave();
        }
    }

    public void SetHelpButtonShown(bool helpButtonNew)
    {
        if (helpButtonShown != helpButtonNew)
        {
            helpButtonShown = helpButtonNew;
            dirty = true;

            // Save data
            AttemptSave();
        }
    }

    /// <summary>
    /// Saves data to player prefs if anything has changed since last time save data was written.
    /// </summary>
    private void AttemptSave()
    {
        if (dirty)
        {
            Save();
            dirty = false;
        }
    }

    private void Load()
    {
        // With no key or an empty string, all fields keep their defaults.
        if (!PlayerPrefs.HasKey(playerPrefsKey)) return;

        string data = PlayerPrefs.GetString(playerPrefsKey);
        if (data == string.Empty) return;

        JSONObject obj = new JSONObject(data);

        // Version info.
        if (obj.HasField("version"))
        {
            savedAppVersion = obj.GetField("version").str;
        }

        // Settings

        if (obj.HasField("audio"))
        {
            playAudio = obj.GetField("audio").b;
        }

        // Player info

        if (obj.HasField("story"))
        {
            // Inside "story", birds, epics and rounds are read without presence checks, while
            // zenPrompt and helpButton are optional.
            JSONObject storyInfo = obj["story"];
            birdsReleased = (int)storyInfo["birds"].i;
            // The stored int becomes 32 bits, of which only the first five are read: 5 (binary
            // 101) sets epics 0 and 2.
            var epics = new BitArray(new[] { (int)storyInfo["epics"].i });
            for (int i = 0; i < epicsReleased.Length; i++)
            {
                epicsReleased[i] = epics[i];
            }
            storyRoundsCompleted = (int)storyInfo["rounds"].i;
            if (storyInfo.HasField("zenPrompt"))
            {
                zenPromptShown = storyInfo.GetField("zenPrompt").b;
            }
            if (storyInfo.HasField("helpButton"))
            {
                helpButtonShown = storyInfo.GetField("helpButton").b;
            }
        }

        if (obj.HasField("oracle"))
        {
            JSONObject oracleInfo = obj["oracle"];
            // All four oracle values are read without presence checks once the section exists.
            oracleSeed = (int)oracleInfo["seed"].i;
            oracleRegretsShown = (int)oracleInfo["regrets"].i;
            oracleEpicRegretsShown = (int)oracleInfo["epics"].i;
            oracleQuotesShown = (int)oracleInfo["quotes"].i;
        }
    }

    private void Save()
    {
        // The whole state is rebuilt and written each time, and PlayerPrefs.Save flushes it to
        // storage.
        JSONObject obj = new JSONObject();

        // Version info.
        obj.AddField("version", Application.version);

        // Settings
        obj.AddField("audio", playAudio);

        // Player info
        JSONObject storyInfo = new JSONObject();
        storyInfo.AddField("birds", birdsReleased);
        // Packs the flags with element 0 as the lowest bit, so [true, false, true, false, false]
        // is stored as 5, which Load unpacks the same way.
        var bits = new BitArray(epicsReleased);
        var ints = new int[1];
        bits.CopyTo(ints, 0);
        storyInfo.AddField("epics", ints[0]);
        storyInfo.AddField("rounds", storyRoundsCompleted);
        storyInfo.AddField("zenPrompt", zenPromptShown);
        storyInfo.AddField("helpButton", helpButtonShown);
        obj.AddField("story", storyInfo);

        JSONObject oracleInfo = new JSONObject();
        oracleInfo.AddField("seed", oracleSeed);
        oracleInfo.AddField("regrets", oracleRegretsShown);
        oracleInfo.AddField("epics", oracleEpicRegretsShown);
        oracleInfo.AddField("quotes", oracleQuotesShown);
        obj.AddField("oracle", oracleInfo);

        string data = obj.ToString();
        PlayerPrefs.SetString(playerPrefsKey, data);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns true if the player has just completed a Story mode round (not ended early).
    /// Return value is only valid AFTER a Story round has been completed and BEFORE a new game is started.
    /// </summary>
    /// <returns>True if player just completed a Story round.</returns>
    public bool PlayerJustCompletedAStoryRound()
    {
        return lastRoundMode == GameManager.GameMode.Story && !playerQuitLastRound;
    }

    public bool AnyEpicsCollected()
    {
        // Any single set flag is enough; AllEpicsCollected below needs all five.
        for (int i = 0; i < epicsReleased.Length; i++)
        {
            if (epicsReleased[i]) return true;
        }
        return false;
    }

    public bool AllEpicsCollected()
    {
        for (int i = 0; i < epicsReleased.Length; i++)
        {
            if (!epicsReleased[i]) return false;
        }
        return true;
    }

    /// <summary>
    /// The oracle setters only mark dirty, so their values are written at the next AttemptSave,
    /// such as on GameEnded.
    /// </summary>
    public void SetOracleSeed(int seed)
    {
        oracleSeed = seed;
        dirty = true;
    }
    public void SetRegretsShown(int regrets)
    {
        oracleRegretsShown = regrets;
        dirty = true;
    }

    public void SetEpicRegretsShown(int epics)
    {
        oracleEpicRegretsShown = epics;
        dirty = true;
    }

    public void SetQuotesShown(int quotes)
    {
        oracleQuotesShown = quotes;
        dirty = true;
    }

    #region debug methods

    public void DEBUG_DeleteSavedData()
    {
        // Only the stored key is removed, so the next launch starts from defaults.
        PlayerPrefs.DeleteKey(playerPrefsKey);
        DEBUG_Quit();
    }

    private void DEBUG_Quit()
    {
        Application.Quit();
    }

    #endregion
}
