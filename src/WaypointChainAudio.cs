/*
 * Drives two FMOD event instances from the state of a WaypointChain. While the chain is being
 * drawn, a drawing sound follows the draw position, mouse viewport position, velocity and
 * direction. The first time drawing starts, a chain sound also starts; it keeps getting the last
 * sampled values and a fade that chases the chain's life. Both sounds take the game's zen counter
 * through an event subscription made on spawn and removed on despawn.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class WaypointChainAudio : MonoBehaviour
{
    public WaypointChain chain;

    [Header("Audio Events")]
    [EventRef]
    public string drawingAudioEvent;
    /// <summary>
    /// Only valid between StartDrawingAudio and StopDrawingAudio, which track chain.GetBeingDrawn()
    /// each frame.
    /// </summary>
    EventInstance drawingAudio;
    [EventRef]
    public string chainAudioEvent;
    /// <summary>
    /// Created once, when drawing first begins; it is only stopped by StopSounds on despawn.
    /// </summary>
    EventInstance chainAudio;

    [Header("Param Names")]
    [Tooltip("from 0 to 1: 0 is the left of the screen, 1 is right")]
    public string xPosParam = "xPos";
    [Tooltip("from 0 to 1: 0 is the bottom of the screen, 1 is top")]
    public string yPosParam = "yPos";
    [Tooltip("from 0 to 3: 3 is moving really fast")]
    public string velocityParam = "Velocity";
    [Tooltip("from -180 to 180: 0 is to the right, 90 is up")]
    public string directionParam = "Direction";
    [Tooltip("from 1 to 0: 0 completely faded out.")]
    public string fadeParam = "Fade";
    public string birdCountParam = "BirdCount";

    [Header("Misc")]
    [Tooltip("from 0 to 1: how quickly the fade value chases the chains visual value. 1 is instantaneous")]
    public float fadeLerp = 0.3f;
    [Tooltip("if velocity on input drops below this, the direction value becomes useless garbage")]
    public float minVelocityThreshold = 0.075f;

    /// <summary>
    /// Mouse position in viewport space, from 0 to 1 on each axis; it is only sampled while
    /// drawing, so the chain sound keeps the last value afterwards.
    /// </summary>
    Vector2 pos = Vector2.zero;
    float velocity;
    /// <summary>
    /// Keeps the last direction measured above minVelocityThreshold instead of following noisy slow
    /// input.
    /// </summary>
    float direction;
    float fade = 1.0f;

    /// <summary>
    /// Set once the chain has been checked for rendering; a chain that does not render disables
    /// this component on its first Update.
    /// </summary>
    bool playAudioChecked = false;
    bool drawing = false;
    bool alive = false;

    /// <summary>
    /// Resets every field so a reused instance starts fresh, and re-enables the component in case
    /// Update turned it off earlier.
    /// </summary>
    void OnSpawned()
    {
        enabled = true;

        playAudioChecked = false;
        drawing = false;
        alive = false;

        pos = Vector2.zero;
        velocity = 0f;
        direction = 0f;
        fade = 0f;

        GameManager.ZenCounterChanged += OnZenCounterChanged;
    }

    void OnDespawned()
    {
        StopSounds();
        GameManager.ZenCounterChanged -= OnZenCounterChanged;
    }

    /// <summary>
    /// Forwards the new counter only to the instances that are currently running.
    /// </summary>
    void OnZenCounterChanged(int counter)
    {
        if (drawing)
        {
            drawingAudio.setParameterValue(Singleton<GameManager>.Instance.zenCounterParam, counter);
        }
        if (alive)
        {
            chainAudio.setParameterValue(Singleton<GameManager>.Instance.zenCounterParam, counter);
        }
    }

    void Update()
    {
        if (!playAudioChecked)
        {
            if (!chain.render)
            {
                enabled = false;
                return;
            }
            else
            {
                playAudioChecked = true;
            }
        }

        // Starts the drawing sound when the chain begins being drawn and stops it when drawing
        // ends, so there is at most one drawing instance at a time.
        if (!drawing)
        {
            if (chain.GetBeingDrawn())
            {
                drawing = true;
                StartDrawingAudio();
                UpdateDrawingAudio();
            }
        }
        else
        {
            if (!chain.GetBeingDrawn())
            {
                drawing = false;
                StopDrawingAudio();
            }
            else
            {
                UpdateDrawingAudio();
            }
        }

        // alive never goes back to false here, so once drawing has happened the chain sound is
        // updated every frame until OnSpawned resets it.
        if (!alive)
        {
            if (drawing)
            {
                alive = true;
                StartChainAudio();
                UpdateChainAudio();
            }
        }
        else
        {
            UpdateChainAudio();
        }
    }

    void StartDrawingAudio()
    {
        drawingAudio = RuntimeManager.CreateInstance(drawingAudioEvent);
        drawingAudio.set3DAttributes(RuntimeUtils.To3DAttributes(chain.GetDrawingPos()));
        drawingAudio.setParameterValue(Singleton<GameManager>.Instance.zenCounterParam, Singleton<GameManager>.Instance.GetZenCounter());
        drawingAudio.start();
    }

    void UpdateDrawingAudio()
    {
        pos = Singleton<GameManager>.Instance.cam.ScreenToViewportPoint(Input.mousePosition);
        velocity = chain.GetDrawingVelocity();
        // For example, with the default threshold of 0.075, a velocity of 0.05 leaves direction at
        // its previous value.
        if (velocity > minVelocityThreshold)
        {
            direction = chain.GetDrawingDirection();
        }

        drawingAudio.set3DAttributes(RuntimeUtils.To3DAttributes(chain.GetDrawingPos()));
        drawingAudio.setParameterValue(xPosParam, pos.x);
        drawingAudio.setParameterValue(yPosParam, pos.y);
        drawingAudio.setParameterValue(velocityParam, velocity);
        drawingAudio.setParameterValue(directionParam, direction);
        drawingAudio.setParameterValue(birdCountParam, Singleton<GameManagerAudio>.Instance.GetActiveBirdCount());
    }

    void StopDrawingAudio()
    {
        // Velocity is zeroed because the chain sound keeps reading this field after drawing ends,
        // and it should report no motion.
        velocity = 0f;
        // The instance fades out, is released so FMOD frees it once it stops, and the handle is
        // cleared.
        drawingAudio.stop(STOP_MODE.ALLOWFADEOUT);
        drawingAudio.release();
        drawingAudio.clearHandle();
    }

    void StartChainAudio()
    {
        chainAudio = RuntimeManager.CreateInstance(chainAudioEvent);
        chainAudio.set3DAttributes(RuntimeUtils.To3DAttributes(chain.GetDrawingPos()));
        chainAudio.setParameterValue(Singleton<GameManager>.Instance.zenCounterParam, Singleton<GameManager>.Instance.GetZenCounter());
        chainAudio.start();
    }

    void UpdateChainAudio()
    {
        // Once drawing stops, the chain sound stays at the last draw position.
        if (drawing)
        {
            chainAudio.set3DAttributes(RuntimeUtils.To3DAttributes(chain.GetDrawingPos()));
        }

        chainAudio.setParameterValue(xPosParam, pos.x);
        chainAudio.setParameterValue(yPosParam, pos.y);
        chainAudio.setParameterValue(velocityParam, velocity);
        chainAudio.setParameterValue(directionParam, direction);
        chainAudio.setParameterValue(birdCountParam, Singleton<GameManagerAudio>.Instance.GetActiveBirdCount());

        // The fade target is 1 while drawing, otherwise the lifeNormalised of the newest waypoint,
        // and 0 when the chain has two or fewer waypoints.
        float desired = 0f;
        int count = chain.waypoints.Count;
        if (count > 2)
        {
            if (drawing)
            {
                desired = 1f;
            }
            else
            {
                desired = chain.waypoints[count - 1].lifeNormalised;
            }
        }

        // Exponential chase: with fade 0, a target of 1 and fadeLerp 0.3, fade becomes 0.3 and
        // then 0.51 on successive frames.
        fade = Mathf.Lerp(fade, desired, fadeLerp);
        chainAudio.setParameterValue(fadeParam, fade);
    }

    void StopChainAudio()
    {
        chainAudio.stop(STOP_MODE.ALLOWFADEOUT);
        chainAudio.release();
        chainAudio.clearHandle();
    }

    void StopSounds()
    {
        StopDrawingAudio();
        StopChainAudio();
    }
}
