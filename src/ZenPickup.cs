/*
 * Implements a pooled zen pickup that a bird can collect once. When an interactive Bird enters its
 * trigger, the pickup increments the zen counter and disables its collider. It swaps the appear
 * sound for a disappear sound, may spawn a quote, and starts two coroutines. One releases birds
 * and raises BirdsCollected; the other plays the disappear animation and despawns once the
 * particles stop. The pickup also despawns when the game ends.
 */
using EZ_Pooling;
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections;
using UnityEngine;

public class ZenPickup : MonoBehaviour
{
    /// <summary>
    /// The empty default delegate lets the event be raised with no subscribers.
    /// </summary>
    public static event Action<int> BirdsCollected = delegate { };

    [Header("Sounds")]
    [EventRef]
    public string appearEvent;
    EventInstance appearInstance;
    [EventRef]
    public string disappearEvent;
    EventInstance disappearInstance;

    public GameObject quoteRef;
    /// <summary>
    /// Set from outside through SetSpawnQuote and reset to false on each spawn.
    /// </summary>
    bool spawnQuote = false;
    Transform spawnedQuote;
    public ParticleSystem disappearParticles;
    public float preBirdSpawnDelay = 0.6f;
    public int birdsToSpawn = 4;
    /// <summary>
    /// Guards collection, so only the first qualifying hit is counted.
    /// </summary>
    bool alive = true;

    /// <summary>
    /// Restores the collider and state that OnDefeated changed, since the instance is reused from
    /// the pool.
    /// </summary>
    void OnSpawned()
    {
        spawnQuote = false;
        alive = true;
        GetComponent<CircleCollider2D>().enabled = true;
        spawnedQuote = null;
        StartAppearSound();
        GameManager.GameEnded += OnGameEnded;
    }

    void OnDespawned()
    {
        StopAppearSound();
        StopDisappearSound();
        GameManager.GameEnded -= OnGameEnded;
    }

    void OnGameEnded()
    {
        Remove();
    }
	
    public void SetSpawnQuote(bool spawn)
    {
        spawnQuote = spawn;
    }

    public bool IsAlive()
    {
        return alive;
    }

    public Transform GetSpawnedQuote()
    {
        return spawnedQuote;
    }

    /// <summary>
    /// Collection happens only while alive, so further triggers do nothing.
    /// </summary>
    void Hit()
    {
        if (alive)
        {
            OnDefeated();
        }
    }

    void OnDefeated()
    {
        // The counter is incremented before StartDisappearSound reads GetZenCounter for its
        // parameter.
        Singleton<GameManager>.Instance.ZenCounterIncrement();

        alive = false;
        // Disabling the collider stops further trigger events from this pickup.
        GetComponent<CircleCollider2D>().enabled = false;
        StopAppearSound();
        StartDisappearSound();
        StartCoroutine(SpawnBirds());
        StartCoroutine(PlayDisappearAnim());

        if (spawnQuote)
        {
            SpawnQuote();
        }
    }

    void SpawnQuote()
    {
        spawnedQuote = EZ_PoolManager.Spawn(quoteRef.transform, transform.position, Quaternion.identity);
        spawnedQuote.GetComponent<QuoteController>().Init(QuoteController.Context.ZenMode);
    }

    IEnumerator PlayDisappearAnim()
    {
        Animator anim = GetComponent<Animator>();
        anim.Play("Disappear");
        // Waits one frame before polling the particles; the pickup despawns as soon as isPlaying
        // reports false.
        yield return null;

        while (disappearParticles.isPlaying)
        {
            yield return null;
        }

        Remove();
    }

    IEnumerator SpawnBirds()
    {
        int count = 0;
        float delay = 0.1f;
        float randomAngle = 15f;

        // With the defaults (0.6 second wait, 4 birds, 0.1 second spacing), birds appear at 0.6,
        // 0.7, 0.8 and 0.9 seconds, and the event fires at 1.0 second.
        yield return new WaitForSeconds(preBirdSpawnDelay);

        while (count < birdsToSpawn)
        {
            // Each bird gets a random rotation between -15 and 15.
            float random = UnityEngine.Random.Range(-randomAngle, randomAngle);
            Bird bird = Singleton<GameManager>.Instance.SpawnBird(transform.position);
            bird.SetRotation(random);
            bird.SetUnleashed();
            count++;
            yield return new WaitForSeconds(delay);
        }

        // Raised with the configured count once the loop has finished.
        BirdsCollected(birdsToSpawn);
    }

    void Remove()
    {
        EZ_PoolManager.Despawn(transform);
    }

    void StartAppearSound()
    {
        appearInstance = RuntimeManager.CreateInstance(appearEvent);
        appearInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
        appearInstance.setParameterValue(Singleton<GameManager>.Instance.zenCounterParam, Singleton<GameManager>.Instance.GetZenCounter());
        appearInstance.start();
    }

    void StopAppearSound()
    {
        // Fades the sound out, releases it and clears the handle.
        appearInstance.stop(STOP_MODE.ALLOWFADEOUT);
        appearInstance.release();
        appearInstance.clearHandle();
    }

    void StartDisappearSound()
    {
        disappearInstance = RuntimeManager.CreateInstance(disappearEvent);
        disappearInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
        disappearInstance.setParameterValue(Singleton<GameManager>.Instance.zenCounterParam, Singleton<GameManager>.Instance.GetZenCounter());
        disappearInstance.start();
    }

    void StopDisappearSound()
    {
        disappearInstance.stop(STOP_MODE.ALLOWFADEOUT);
        disappearInstance.release();
        disappearInstance.clearHandle();
    }

    /// <summary>
    /// Only Bird objects that report IsInteractive collect the pickup.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        Bird bird = collision.GetComponent<Bird>();
        if (bird != null)
        {
            if (bird.IsInteractive())
            {
                Hit();
            }
        }
    }
}
