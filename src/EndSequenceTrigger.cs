/*
 * Watches a horizontal finish line at this object's height. Every 30 frames it checks whether the
 * line has entered the view and tells the GameManager once it has. From then on, every 4 frames,
 * it counts birds above the line. Trigger fires when the share of birds above passes
 * finishThreshold or when the line sinks low on screen, then fades and stretches the mesh and
 * plays particles and a sound.
 */
using UnityEngine;
using FMODUnity;

public class EndSequenceTrigger : MonoBehaviour
{
    private Transform camTrans;
    private Material mat;

    private bool triggered = false;
    private bool testBirds = false;

    public MeshRenderer meshVisual;
    private Transform meshT;
    private Vector3 origScale;
    private const string tint = "_TintColor";

    public ParticleSystem particles;

    public float finishThreshold = .95f;

    [EventRef]
    public string triggerEvent;

    private void Start() {
        camTrans = Singleton<GameManager>.Instance.cam.transform;

        // Reading material gives this renderer its own instance, so tint changes here do not
        // affect other renderers.
        mat = meshVisual.material;

        meshT = meshVisual.transform;
        origScale = meshT.localScale;
    }

    private void Update() {
        if (!triggered) {

            if (!testBirds) {
                if (Time.frameCount % 30 == 0) {
                    Vector3 camPoint = Camera.main.WorldToViewportPoint(transform.position);
                    // A viewport y below 0.99 means the line is inside the top of the view.
                    if (camPoint.y < 0.99f) {
                        testBirds = true;
                        Singleton<GameManager>.Instance.SetEndTriggerOnScreen(true);
                    }
                }
            }


            if (testBirds && Time.frameCount % 4 == 0) {
                int numBirdsOver = 0;

                foreach (Bird bird in Singleton<GameManager>.Instance.birds) {

                    // A bird counts when its cached y plus GetHeight is past the line; the flag
                    // lets a pulse fire only when a bird newly crosses, and it clears when the
                    // bird drops back.
                    if (bird.cachedPos.y + bird.GetHeight() > transform.position.y) {
                        if (!bird.aboveTheFinishLine) {
                            bird.aboveTheFinishLine = true;

                            PulseVisual();
                        }
                        numBirdsOver++;
                    
                    } else {
                        bird.aboveTheFinishLine = false;
                    }
                }

                // The test is strict: with 20 birds and 0.95, 19 over gives exactly 0.95 and does
                // not trigger, while 20 does. With no birds, 0/0f is NaN, the test is false, and
                // only the screen check can trigger.
                if (numBirdsOver / (float)Singleton<GameManager>.Instance.birds.Count > finishThreshold) {
                    Trigger();

                } else if (Camera.main.WorldToViewportPoint(transform.position).y < 0.1f) {
                    // Fallback: once the line is in the bottom tenth of the view, the end starts
                    // regardless of the birds.
                    Trigger();
                    
                }
            }

        }
    }

    public void Trigger() {
        // Set first so Update stops testing from the next frame on.
        triggered = true;
        Singleton<GameManager>.Instance.EndSequenceTriggered();
        FadeVisual();

        particles.Play();
        RuntimeManager.PlayOneShot(triggerEvent, Vector3.zero);
    }

    private void FadeVisual() {
        Color col = mat.GetColor(tint);

        // Cancels a running pulse so it cannot overwrite the fade.
        LeanTween.cancel(meshVisual.gameObject);
        LeanTween.value(meshVisual.gameObject, col.OverrideAlpha(1f), col.OverrideAlpha(0), 0.5f).setEase(LeanTweenType.easeInCubic)
            .setOnUpdate((Color c) => mat.SetColor(tint, c));

        Vector3 kick = origScale;
        // Example: an original y scale of 2 jumps to 2.5 and eases back over 1 s.
        kick.y *= 1.25f;
        meshT.localScale = kick;
        LeanTween.scale(meshT.gameObject, origScale, 1f).setEase(LeanTweenType.easeInOutQuint);
    }

    private void PulseVisual() {
        Color col = mat.GetColor(tint);

        // A new pulse restarts from 0.5 alpha and cuts an earlier one short.
        LeanTween.cancel(meshVisual.gameObject);
        LeanTween.value(meshVisual.gameObject, col.OverrideAlpha(0.5f), col.OverrideAlpha(0.3f), 0.3f)
            .setOnUpdate((Color c) => mat.SetColor(tint, c));
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.yellow;
        Vector3 halfDist = new Vector3(15f, 0, 0);
        Gizmos.DrawLine(transform.position - halfDist, transform.position + halfDist);
    }
}
