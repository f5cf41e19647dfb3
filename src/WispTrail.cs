/*
 * Fades a pooled trail renderer and despawns it after a random lifetime. Spawning clears the trail
 * and starts a coroutine that waits, scales the gradient's alpha keys down to zero over
 * fadeOutTime, then returns the object to the pool. Despawning restores the original gradient so
 * the next spawn starts fully visible.
 */
using EZ_Pooling;
using System.Collections;
using UnityEngine;

public class WispTrail : MonoBehaviour
{
    public float lifeMin = 2f;
    public float lifeMax = 4f;
    public float fadeOutTime = 1f;

    float life;
    TrailRenderer tr;
    Gradient gradient;
    GradientColorKey[] colKeys;
    GradientAlphaKey[] alphaKeys;
    GradientAlphaKey[] alphaKeysClone;

    void Awake()
    {
        tr = GetComponent<TrailRenderer>();

        gradient = new Gradient();
        colKeys = tr.colorGradient.colorKeys;
        // The trail's starting alpha keys, kept unchanged so despawn and each fade frame can start
        // from them.
        alphaKeys = (GradientAlphaKey[])tr.colorGradient.alphaKeys.Clone();
        // Working buffer rewritten every fade frame and applied to the gradient.
        alphaKeysClone = (GradientAlphaKey[])alphaKeys.Clone();
    }

    void OnSpawned()
    {
        tr.Clear();
        // Random.Range with floats gives a life between lifeMin and lifeMax, 2 to 4 seconds by
        // default.
        life = Random.Range(lifeMin, lifeMax);
        StartCoroutine(Logic());
    }

    void OnDespawned()
    {
        LeanTween.cancel(gameObject);

        // Puts back the unfaded alpha keys before the pooled object is reused.
        gradient.SetKeys(colKeys, alphaKeys);
        tr.colorGradient = gradient;
        tr.Clear();
    }

    IEnumerator Logic()
    {
        yield return new WaitForSeconds(life);

        for (int i = 0; i < alphaKeys.Length; i++)
        {
            alphaKeysClone[i] = alphaKeys[i];
        }

        float time = 0f;
        while (time < fadeOutTime)
        {
            time += Time.deltaTime;
            // For example, with fadeOutTime 1 and 0.25 seconds elapsed, the multiplier is 0.75.
            float multiplier = 1f - (time / fadeOutTime);

            for (int i = 0; i < alphaKeysClone.Length; i++)
            {
                // Scales the original alpha, so the fade is linear over fadeOutTime.
                alphaKeysClone[i].alpha = alphaKeys[i].alpha * multiplier;
            }

            gradient.SetKeys(colKeys, alphaKeysClone);
            tr.colorGradient = gradient;

            yield return null;
        }

        // Despawning triggers OnDespawned, which restores the gradient.
        EZ_PoolManager.Despawn(transform);
    }
}
