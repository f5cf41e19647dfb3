/*
 * Enable waits as long as the trail's time, then returns this object to the EZ_Pooling pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EZ_Pooling;

public class TrailDespawner : MonoBehaviour
{
    public void Enable()
    {
        TrailRenderer trail = GetComponent<TrailRenderer>();
        StartCoroutine(DespawnAfter(trail.time));
    }

    IEnumerator DespawnAfter(float time)
    {
        // Scaled time, so the wait follows the game's time scale.
        yield return new WaitForSeconds(time);
        EZ_PoolManager.Despawn(transform);
    }
}
