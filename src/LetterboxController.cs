/*
 * Animates two letterbox bars between zero and full height by scaling them on unscaled time. Hide
 * also removes the bars' own persistent view once the transition ends, and Show cancels that
 * pending removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CUL.UI;

public class LetterboxController : UIViewController
{
    public RectTransform top;
    public RectTransform bottom;

    /// <summary>
    /// A y scale of 0 flattens the bars; OnEnable applies it so a new view starts hidden.
    /// </summary>
    Vector3 flatScale = new Vector3(1f, 0f, 1f);
    public float transitionTime = 1f;

    private void OnEnable()
    {
        top.transform.localScale = flatScale;
        bottom.transform.localScale = flatScale;
    }

    public void Show()
    {
        // A Show after a Hide keeps the view: the pending removal is stopped.
        StopAllCoroutines();
        // Cancelling the running tweens first keeps a show and a hide from driving the same bar at
        // once.
        LeanTween.cancel(top.gameObject);
        LeanTween.cancel(bottom.gameObject);

        LeanTween.scale(top, Vector3.one, transitionTime).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true);
        LeanTween.scale(bottom, Vector3.one, transitionTime).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true);
    }

    public void Hide()
    {
        LeanTween.cancel(top.gameObject);
        LeanTween.cancel(bottom.gameObject);

        LeanTween.scale(top, flatScale, transitionTime).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true);
        LeanTween.scale(bottom, flatScale, transitionTime).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(true);

        //also remove self
        StartCoroutine(RemoveSelf());
    }


    IEnumerator RemoveSelf()
    {
        // The wait equals the tween length, so the view is removed only once the bars are flat.
        yield return new WaitForSecondsRealtime(transitionTime);

        //remove self
        CUL.UI.UINavigationController.Instance.RemovePersistent(View.ViewName);
    }
}
