/*
 * Turns pointer presses over this UI area into press and release calls on the in-game controller,
 * one call per change of state. Input counts only after the controller's screen fade-in finishes
 * and stops counting when the game ends. While a stroke is held, the on-screen buttons can be made
 * to ignore raycasts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BirdInput : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
{
    public InGameViewController controller;

    /// <summary>
    /// Starts false, is set true only by the fade-in event and false again at game end; OnClick and
    /// the press and release handlers return early while it is false.
    /// </summary>
    private bool interactable = false;
    /// <summary>
    /// Holds the last state sent, so exit and enter send only a real change: exit only releases a
    /// held stroke, and enter only starts one when none is held.
    /// </summary>
    private bool isPressed = false;

    [Header("Supress Buttons")]
    public bool supressOnscreenButtons = true;
    public CanvasGroup onscreenButtonsCG;

    private void Awake()
    {
        GameManager.GameEnded += OnGameEnded;

        controller.GetComponent<CUL.UI.ScreenFadeUIView>().FadeInFinished += OnFadeInFinished;
    }

    private void OnDestroy()
    {
        GameManager.GameEnded -= OnGameEnded;
    }

    private void OnGameEnded()
    {
        interactable = false;
    }


    private void OnFadeInFinished()
    {
        interactable = true;
    }

    public void OnClick(bool pressed)
    {
        if (!interactable) return;

        controller.RegisterBirdInput(pressed);

        if (supressOnscreenButtons)
        {
            // With blocksRaycasts off during a press, a stroke dragged across the on-screen
            // buttons is not taken by them; release turns it back on.
            SupressPauseButton(pressed);
        }

        isPressed = pressed;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!interactable) return;

        OnClick(true);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!interactable) return;

        OnClick(false);
    }

    /// <summary>
    /// Leaving the area releases the stroke, and entering again with the pointer held starts a new one.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (isPressed)
            OnClick(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The event system keeps eligibleForClick set while the press that began it is still down,
        // so a pointer that only hovers in without a held button starts nothing.
        if (!isPressed && eventData.eligibleForClick)
            OnClick(true);
    }

    private void SupressPauseButton(bool pressed)
    {
        //turn off button raycast when pressed
        if (onscreenButtonsCG)
        {
            onscreenButtonsCG.blocksRaycasts = !pressed;
        }
    }
}
