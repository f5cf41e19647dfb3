/*
 * Slides a side panel between an expanded and a collapsed position and fades in one of three
 * content panels chosen by its buttons. Each button callback fades in its content, lights its
 * selected marker and then expands. Collapsing, by direct call or through
 * RegisterSideBarInputCatch, fades the content out and clears the markers. Position and backing
 * colour both come from one normalised offset, 0 for expanded and 1 for collapsed.
 * lastOffsetNormalised remembers that offset, so a reversal mid-slide carries on from where it
 * stopped. OnEnable snaps to collapsed and hard-resets the content, so each enable starts closed.
 */
using EZ_Pooling;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SideBarController : MonoBehaviour
{
	/// <summary>
	/// NONE is the default value of state. StartSideBarTransition's animated path ignores NONE, so
	/// the immediate collapse in OnEnable is what lets later animated expands run.
	/// </summary>
	public enum SideBarState { NONE, Collapsed, Expanding, Expanded, Collapsing }

	//only delegate out...
	private SideBarState state;
	public SideBarState GetState() { return state; }

	[Header("Sounds")]
	[EventRef]
	public string sideBarExpandEvent;
	[EventRef]
	public string sideBarCollapseEvent;

	[Header("Refs")]
	public RectTransform sideBarBacking;
	public RectTransform buttonColumn;
	/// <summary>
	/// Distance in anchored units from the expanded position (the original one) to the collapsed
	/// one, set in Awake.
	/// </summary>
	private float slideOffset;
	private Vector2 sideBarPosOrig;
	public GameObject sideBarInputCatch;
	private float lastOffsetNormalised;

	public Color backingCollapsedCol;
	public Color backingExpandedCol;
	public List<Image> applyBackingList;

	[Header("buttons selected feedback")]
	public GameObject buttonHelpSelected;
	public GameObject buttonCreditsSelected;
	public GameObject buttonSettingsSelected;

	[Header("content")]
	public CanvasGroup contentHelp;
	public CanvasGroup contentCredits;
	public CanvasGroup contentSettings;
	private CanvasGroup focus;

	[Header("Transition")]
	public float transitionTime = .5f;
	public float buffer = 8f;
	public float contentTransTime = .3f;

	private void Awake()
	{
		sideBarPosOrig = sideBarBacking.anchoredPosition;
		// For example, a 400 wide backing, an 80 wide column and the 8 buffer give a slide of 312
		// toward +x.
		slideOffset = sideBarBacking.sizeDelta.x - buttonColumn.sizeDelta.x - buffer;
	}

	private void OnEnable()
	{
		SideBarCollapse(true);
		ResetContents();
	}

	public void	SideBarExpand(bool immediate = false)
	{
		StartSideBarTransition(false, immediate);
	}

	public void SideBarCollapse(bool immediate = false)
	{
		StartSideBarTransition(true, immediate);
		SetContentFocus(null);
		SetSelected(null);
	}

	private void StartSideBarTransition(bool collapse, bool immediate = false)
	{
		if (gameObject.activeInHierarchy && !immediate) //if not active, we are no doubt passing in receive screen swipe + forcing it to, so don't animate
		{
			// An animated transition starts only when heading the other way from the current or
			// in-progress state. Asking to expand while already expanding or expanded leaves the
			// running tween alone.
			if ((!collapse && (state == SideBarState.Collapsed || state == SideBarState.Collapsing)) ||
				(collapse && (state == SideBarState.Expanded || state == SideBarState.Expanding)))
			{
				// Stops an earlier worker so it cannot snap to the opposite end after this one
				// starts.
				StopAllCoroutines();
				StartCoroutine(SideBarTransitionWorker(collapse));
			}
		}
		else
		{
			SetSideBarTransition(collapse);
		}

		// The catch object is switched on exactly for expand requests, even when no transition
		// started.
		SetActiveInputCatch(!collapse);
	}

	IEnumerator SideBarTransitionWorker(bool collapse)
	{
		state = collapse ? SideBarState.Collapsing : SideBarState.Expanding;

		RuntimeManager.PlayOneShot(collapse ? sideBarCollapseEvent : sideBarExpandEvent);

		// Cancels this object's running tween so two tweens never write the offset at once.
		LeanTween.cancel(gameObject);
		// Starting from lastOffsetNormalised means a collapse stopped at 0.4 and then reversed
		// tweens from 0.4 back to 0 rather than jumping.
		int LTID = LeanTween.value(gameObject, lastOffsetNormalised, collapse ? 1f : 0f, transitionTime).setEase(LeanTweenType.easeOutExpo)
																							.setOnUpdate
																							(
																								(v) =>
																								{
																									SetSideBarTransition(v);
																								}
																							).id;
		yield return StartCoroutine(LTID.WaitForLeanTween());

		// Once the tween is done, snaps to exactly 0 or 1 and records the settled Collapsed or
		// Expanded state.
		SetSideBarTransition(collapse);
	}

	private void SetSideBarTransition(bool collapse)
	{
		SetSideBarTransition(collapse ? 1f : 0f);

		state = collapse ? SideBarState.Collapsed : SideBarState.Expanded;
	}

	private void SetSideBarTransition(float v)
	{
		Vector2 newPos = sideBarPosOrig;
		newPos.x += slideOffset * v;
		sideBarBacking.anchoredPosition = newPos;

		lastOffsetNormalised = v;

		// v 0 gives backingExpandedCol and v 1 gives backingCollapsedCol; v 0.5 gives the halfway
		// blend on every listed image.
		Color lerpedColor = Color.Lerp(backingExpandedCol, backingCollapsedCol, v);
		foreach (Image img in applyBackingList)
			img.color = lerpedColor;
	}

	private void SetActiveInputCatch(bool active)
	{
		sideBarInputCatch.SetActive(active);
	}

	public void RegisterSideBarInputCatch()
	{
		SideBarCollapse();
	}

	public void	SetContentFocus(CanvasGroup cg)
	{
		// Returns early on the current panel, so pressing the same button again does not restart
		// its fade.
		if (focus == cg) { return; }

		if (focus)
		{
			FadeOutContent(focus, contentTransTime);
		}

		if(cg != null)
		{
			FadeInContent(cg, contentTransTime);
		}

		focus = cg;
	}

	private void FadeInContent(CanvasGroup cg, float time)
	{
		// The panel is activated before the tween so the fade is visible, and it becomes
		// interactable only at alpha 1. Ignoring time scale lets the fade run while time is
		// frozen.
		cg.gameObject.SetActive(true);
		LeanTween.cancel(cg.gameObject);
		LeanTween.value(cg.gameObject, cg.alpha, 1f, time).setIgnoreTimeScale(true)
															.setOnUpdate((float v) => { cg.alpha = v; })
															.setOnComplete(() => { cg.interactable = true; });
	}

	private void FadeOutContent(CanvasGroup cg, float time)
	{
		// Input is cut as the fade out begins, and the object is deactivated only once alpha
		// reaches 0.
		cg.interactable = false;
		LeanTween.cancel(cg.gameObject);
		LeanTween.value(cg.gameObject, cg.alpha, 0f, time).setIgnoreTimeScale(true)
															.setOnUpdate((float v) => { cg.alpha = v; })
															.setOnComplete(() => { cg.gameObject.SetActive(false); });
	}

	private void ResetContents()
	{
		// Unlike SetContentFocus, the panels are set straight to hidden with no tween.
		ResetContentCG(contentCredits);
		ResetContentCG(contentHelp);
		ResetContentCG(contentSettings);
		SetContentFocus(null);
		SetSelected(null);
		focus = null;
	}

	private void ResetContentCG(CanvasGroup cg)
	{
		cg.alpha = 0f;
		cg.interactable = false;
		cg.gameObject.SetActive(false);
	}

	private void SetSelected(GameObject go)
	{
		// Clearing all three markers first keeps at most one lit; null leaves none lit.
		buttonHelpSelected.SetActive(false);
		buttonCreditsSelected.SetActive(false);
		buttonSettingsSelected.SetActive(false);

		if (go != null)
		{
			go.SetActive(true);
		}
	}

	public void ButtonCallbackHelp()
	{
		SetContentFocus(contentHelp);
		SetSelected(buttonHelpSelected);

		// Expanding keeps the focus and selection just set, while collapsing clears them.
		SideBarExpand();
	}

	public void ButtonCallbackCredits()
	{
		SetContentFocus(contentCredits);
		SetSelected(buttonCreditsSelected);

		SideBarExpand();
	}

	public void ButtonCallbackSettings()
	{
		SetContentFocus(contentSettings);
		SetSelected(buttonSettingsSelected);

		SideBarExpand();
	}
}
