/*
 * Moves a playhead through a gradient on unscaled time, wrapping it within 0..1, and writes the
 * sampled colour to one target chosen by applyTo: an Image, a SpriteRenderer, or every colour key
 * of a TrailRenderer gradient. Awake fetches only the component for the chosen target. Reset
 * restarts the playhead at offset, on Awake and, if resetOnEnable is set, on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColourCycler : MonoBehaviour
{
    // inspector stuff
    public enum ApplyTo { 
        Image, Sprite, TrailRendererGradient
    }
    public ApplyTo applyTo;
    public Gradient grad;
    public bool resetOnEnable;

    [Range(0f, 1f)]
    public float offset = 0f;

    // component refs
    private Image image;
    private SpriteRenderer sprite;
    private TrailRenderer trail;
    private Gradient trailGrad;
    private GradientColorKey[] trailColKeys;
    private GradientAlphaKey[] trailAlphaKeys;

    // privates
    private float playhead;

    // animation ready
    [Header("Animation driven...")]
    public float playbackSpeed = 1f;


    private void Awake() {
        switch (applyTo) {
            case ApplyTo.Image:
                image = GetComponent<Image>();
                break;
            case ApplyTo.Sprite:
                sprite = GetComponent<SpriteRenderer>();
                break;
            case ApplyTo.TrailRendererGradient:
                trail = GetComponent<TrailRenderer>();
                trailGrad = new Gradient();
                // The key arrays are read once; their count and times stay fixed, and only their
                // colours are replaced.
                trailColKeys = trail.colorGradient.colorKeys;
                trailAlphaKeys = trail.colorGradient.alphaKeys;
                break;
        }
        Reset();
    }

    private void OnEnable() {
        if (resetOnEnable) {
            Reset();
        }
    }

    public void Reset() {
        playhead = offset;
        UpdateColor();
    }

    private void Update() {
        playhead += Time.unscaledDeltaTime * playbackSpeed;

        // Example: 0.98 plus 0.05 gives 1.03, which wraps to 0.03; a negative playbackSpeed that
        // takes it to -0.02 wraps it to 0.98.
        if (playhead < 0) {
            playhead++;
        }
        if (playhead > 1f) {
            playhead -= 1f;
        }

        UpdateColor();
    }

    private void UpdateColor() {
        Color c = grad.Evaluate(playhead);

        switch (applyTo) {
            case ApplyTo.Image:
                image.color = c;
                break;
            case ApplyTo.Sprite:
                sprite.color = c;
                break;
            case ApplyTo.TrailRendererGradient:
                // Every colour key gets the same colour, so the trail shows one flat colour while
                // keeping its original alpha keys.
                for (int i = 0; i < trailColKeys.Length; i++) {
                    trailColKeys[i].color = c;
                }
                trailGrad.SetKeys(trailColKeys, trailAlphaKeys);
                trail.colorGradient = trailGrad;
                break;
        }

    }
}
