/*
 * Steps the particle system by unscaled time so it runs at any time scale, stopping non-looping
 * systems once finished and empty.
 */
using UnityEngine;

public class PFXIgnoreTimeScale : MonoBehaviour
{
    public ParticleSystem ps;

    private void Update() {
        ps.Simulate(Time.unscaledDeltaTime,true,false,false);
        if (!ps.main.loop) {
            if (ps.time >= ps.main.duration && ps.particleCount == 0) {
                ps.Stop();
            }
        }
    }
}
