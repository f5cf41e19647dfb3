/*
 * Builds a level by additively loading a layout scene, chosen from the game mode and story
 * progress, then filling it from pooled prefabs. In story mode it spawns one person per
 * PersonMarker and one quote per QuoteMarker; otherwise it spawns two quotes that precache text
 * and despawn themselves. Each object that stays spawned is recorded, so DeSpawnAll can return it
 * to the pool, restore the scene active at first build, and unload the layout. Build runs as a
 * coroutine, and levelBuilt and LevelBuilt signal completion a frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EZ_Pooling;
using Utilities;

public class LevelBuilder : MonoBehaviour
{
    public enum PersonType {Small, Medium, Large};
    public static event System.Action LevelBuilt = delegate {};

    /// <summary>
    /// Init runs lazily on the first build, so defaultScene holds the scene that was active before
    /// any layout was made active.
    /// </summary>
    private bool hasInit = false;
    private Scene defaultScene;
    public SceneField zenLayout;


    [Header("Level Layouts")]
    public List<SceneField> storyLayouts = new List<SceneField>();

    private Scene loadedScene;

    [Header("Refs")]
    public GameObject personSmallRef;
    public GameObject personMediumRef;
    public GameObject personLargeRef;
    public GameObject quoteRef;

    bool levelBuilt = false;

    List<GameObject> stuffToDespawn = new List<GameObject>();

    public bool GetLevelBuilt() {
        return levelBuilt;
    }

    private void Init() {
        hasInit = true;
        defaultScene = SceneManager.GetActiveScene();
    }

    public void Build(GameManager.GameMode mode) {
        StartCoroutine(BuildCo(mode));
    }

    private IEnumerator BuildCo(GameManager.GameMode mode) {

        if (!hasInit) {
            Init();
        }

        levelBuilt = false;

        // Load the level layout based on the current GameInfo and Player Mode

        SceneField sceneToLoad;

        if (mode == GameManager.GameMode.Story) {
            if (GameInfo.Instance.storyRoundsCompleted == 0) {
                sceneToLoad = storyLayouts[0];
            } else {
                // Layout 0 is used only before any round is completed; later rounds cycle through
                // the rest. With 4 layouts, rounds 1, 2, 3, 4 give (r-1)%3+1 = 1, 2, 3, 1. At
                // least two layouts are required, since one would make the modulo divide by zero.
                int storyLevelIndex = (GameInfo.Instance.storyRoundsCompleted - 1) % (storyLayouts.Count - 1);
                sceneToLoad = storyLayouts[storyLevelIndex + 1];
            }
        } else {
            sceneToLoad = zenLayout;
        }

        SceneManager.LoadScene(sceneToLoad.SceneName, LoadSceneMode.Additive);

        // The scene handle is looked up by path at once. The markers are only searched after the
        // frame yield below, once the additive load has taken effect.
        loadedScene = SceneManager.GetSceneByPath(sceneToLoad.PathName);



        yield return null;

        // Spawn the passengers based on what's in the level layout

        if (mode == GameManager.GameMode.Story) {
            // Find all of the person markers and spawn in the appropriate person
            PersonMarker[] personMarkers = FindObjectsOfType<PersonMarker>();
            foreach (var person in personMarkers) {
                // Each person is placed at its marker's position with identity rotation.
                Person personInstance = SpawnPerson(person.personType,person.transform.position);

                if (person.autoRelease) {
                    personInstance.AutoRelease();
                }

                if (person.holdCamera) {
                    personInstance.SetHoldCamera(true);
                }
            }

            QuoteMarker[] quoteMarkers = FindObjectsOfType<QuoteMarker>();
            foreach (var quoteMarker in quoteMarkers) {
                var quoteInstance = SpawnQuote(quoteMarker.transform.position);
                quoteInstance.Init(QuoteController.Context.StoryMode);
            }

        } else {
            for (int i = 0; i < 2; i++) {
                var quoteInstance = SpawnQuote(Vector2.zero);
                quoteInstance.PrecacheTextAndDespawn();
                // It despawns itself, so DeSpawnAll must not despawn it again.
                stuffToDespawn.Remove(quoteInstance.gameObject);
            }
        }

        // Done, set the layout scene as the active scene.
        SceneManager.SetActiveScene(loadedScene);

        // The flag is set before the event fires, so handlers calling GetLevelBuilt see true.
        levelBuilt = true;
        LevelBuilt();
    }

    private Person SpawnPerson(PersonType type, Vector2 pos, Quaternion rot) {
        Person person = null;
        GameObject personPrefab;

        switch (type) {
            // The default label falls through to Small, so any unlisted type spawns a small
            // person.
            default:
            case PersonType.Small:
                personPrefab = personSmallRef;
                break;  
            case PersonType.Medium:
                personPrefab = personMediumRef; 
                break;  
            case PersonType.Large:
                personPrefab = personLargeRef; 
                break; 
        }


        // Spawn a person at the position
        Transform personSpawned = EZ_PoolManager.Spawn(personPrefab.transform,pos,rot);
        // If the pool returns nothing, null is returned and nothing is recorded for despawn.
        if (personSpawned) {
            person = personSpawned.GetComponent<Person>();
            stuffToDespawn.Add(person.gameObject);
        }

        return person;
    }

    private Person SpawnPerson(PersonType type, Vector2 pos) {
        return SpawnPerson(type,pos,Quaternion.identity);
    }

    private QuoteController SpawnQuote(Vector2 pos) {
        QuoteController quote = null;

        // Spawn a quote at the position
        Transform quoteSpawned = EZ_PoolManager.Spawn(quoteRef.transform,pos,Quaternion.identity);
        if (quoteSpawned) {
            quote = quoteSpawned.GetComponent<QuoteController>();
            stuffToDespawn.Add(quote.gameObject);
        }

        return quote;
    }

    public void DeSpawnAll() {

        // Pooled objects go back first, then the default scene is made active again, so the layout
        // is no longer the active scene when it unloads.
        foreach (var stuff in stuffToDespawn) {
            EZ_PoolManager.Despawn(stuff.transform);
        }
        stuffToDespawn.Clear();

        if (defaultScene.path != null) {
            SceneManager.SetActiveScene(defaultScene);
        }

        if (loadedScene.path != null) {
            SceneManager.UnloadSceneAsync(loadedScene);
            // The empty Scene replaces the handle, so it no longer refers to the unloading layout.
            loadedScene = new Scene();
        }
    }
}
