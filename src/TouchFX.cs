/*
 * Drives the effects that follow a touch. InputStarted snaps them to the touch, fades the glow in
 * and starts all particle systems. InputUpdatePos sets the target and Update eases toward it.
 * InputStopped fades the glow and stops sparks and wind, then starts a countdown. When the
 * countdown ends, the effects stop following and all particles stop.
 */
using UnityEngine;

public class TouchFX : MonoBehaviour
{
    public ParticleSystem wind;
    public ParticleSystem glint;
    public ParticleSystem glintTouch;
    public ParticleSystem sparks;
    public Transform trailParticles;

    public SpriteRenderer glowBigSprite;
    public ColourCycler glowBigCycler;
    public Transform glowBigT;
    public SpriteRenderer glowSprite;
    public ColourCycler glowCycler;
    public Transform glowT;

    [Header("lerps")]
    public float trailParticlesLerp;
    public float glowBigLerp;
    public float glowLerp;

    [Header("fades")]
    public float fadeIn = 0.3f;
    public float fadeOut = 1f;

    public float setInactiveDelay = 1f;

    /// <summary>
    /// Stays true after input stops and until the countdown ends, so the trail particles keep
    /// drifting to the final position.
    /// </summary>
    private bool active = false;
    private bool isDrawing = false;
    /// <summary>
    /// Counts down only while above 0; any InputUpdatePos call zeroes it, which cancels a pending
    /// shutdown.
    /// </summary>
    private float setInactiveTimer = 0f;
    private Vector3 targetPos;


    private void Start()
    {
        Reset();
    }

    public void InputStarted(Vector3 inputPos)
    {
        active = true;
        isDrawing = true;

        // Starting with an immediate move keeps the effects from gliding over from where the last
        // stroke ended.
        InputUpdatePos(inputPos, true);

        ShowGlow();

        StartParticles();
    }

    public void InputUpdatePos(Vector3 inputPos, bool immediate = false)
    {
        setInactiveTimer = 0f;
        targetPos = inputPos;

        if (immediate)
        {
            MoveToTargetPos(immediate);
        }
    }

    public void InputStopped(Vector3 finalPos)
    {
        isDrawing = false;

        HideGlow();

        sparks.Stop();
        wind.Stop();

        targetPos = finalPos;
        // glint and glintTouch keep playing until the countdown in Update runs out.
        setInactiveTimer = setInactiveDelay;
    }

    public void InputStopped()
    {
        // Reuses the last target as the final position.
        InputStopped(targetPos);
    }

    private void Update()
    {
        //check setInactive timer
        if (setInactiveTimer > 0f)
        {
            setInactiveTimer -= Time.deltaTime;

            if (setInactiveTimer <= 0f)
            {
                active = false; //lerp turns off
                StopParticles();
            }
        }

        //move to target
        if (active)
        {
            MoveToTargetPos(false);
        }
    }

    private void MoveToTargetPos(bool immediate = false)
    {
        if (immediate)
        {
            trailParticles.position = targetPos;
            glowBigT.position = targetPos;
            glowT.position = targetPos;
        }
        else
        {
            // Once drawing stops, the trail particles move at a third of their rate (0.3 becomes
            // 0.1), while the glow stays put as it fades.
            trailParticles.position = Vector3.Lerp(trailParticles.position, targetPos, (!isDrawing ? trailParticlesLerp / 3f : trailParticlesLerp));

            if (isDrawing)
            {
                glowBigT.position = Vector3.Lerp(glowBigT.position, targetPos, glowBigLerp);
                glowT.position = Vector3.Lerp(glowT.position, targetPos, glowLerp);
            }
        }
    }

    private void Reset()
    {
        StopParticles();
        HideGlow(true);
    }

    private void HideGlow(bool immediate = false)
    {
        // The cyclers go off at once; ShowGlow turns them on only after its fade-in completes.
        glowBigCycler.enabled = false;
        glowCycler.enabled = false;

        if (immediate)
        {
            glowBigSprite.enabled = false;
            glowBigSprite.color = glowBigSprite.color.OverrideAlpha(0f);

            glowSprite.enabled = false;
            glowSprite.color = glowSprite.color.OverrideAlpha(0f);
        }
        else
        {
            LeanTween.cancel(glowBigSprite.gameObject);
            // The sprite's running tween is cancelled first so a fade-in and a fade-out never
            // overlap; the sprite is turned off when the fade ends. These fades follow the time
            // scale.
            LeanTween.color(glowBigSprite.gameObject, glowBigSprite.color.OverrideAlpha(0f), fadeOut).setOnComplete(() => glowBigSprite.enabled = false);

            LeanTween.cancel(glowSprite.gameObject);
            LeanTween.color(glowSprite.gameObject, glowSprite.color.OverrideAlpha(0f), fadeOut).setOnComplete(() => glowSprite.enabled = false);
        }
    }

    private void ShowGlow(bool immediate = false)
    {
        glowBigSprite.enabled = true;
        glowSprite.enabled = true;


        if (immediate)
        {
            glowBigCycler.enabled = true;
            glowCycler.enabled = true;
        }
        else
        {
            LeanTween.cancel(glowBigSprite.gameObject);
            // The glow fades to the colour at the start of the cycler's gradient before the cycler
            // is turned on.
            LeanTween.color(glowBigSprite.gameObject, glowBigCycler.grad.Evaluate(0f), fadeIn).setOnComplete(() => glowBigCycler.enabled = true);

            LeanTween.cancel(glowSprite.gameObject);
            LeanTween.color(glowSprite.gameObject, glowCycler.grad.Evaluate(0f), fadeIn).setOnComplete(() => glowCycler.enabled = true);
        }
    }

    private void StopParticles()
    {
        wind.Stop();
        glint.Stop();
        glintTouch.Stop();
        sparks.Stop();
    }

    private void StartParticles()
    {
        wind.Play();
        glint.Play();
        glintTouch.Play();
        sparks.Play();
    }
}
