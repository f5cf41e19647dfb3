// CUL.UI ScreenFadeUIView: replacement (real view navigation). A view that fades its CanvasGroup in and out in unscaled time.
using System;
using System.Collections;
using UnityEngine;

namespace CUL.UI
{
    public class ScreenFadeUIView : UIView
    {
        public float fadeTime = 0.3f;

        public event Action FadeInFinished;

        private CanvasGroup Group
        {
            get
            {
                CanvasGroup cg = GetComponent<CanvasGroup>();
                return cg != null ? cg : gameObject.AddComponent<CanvasGroup>();
            }
        }

        public override void Show(bool animate)
        {
            IsShown = true;
            FadeInDone = false;
            gameObject.SetActive(true);
            StopAllCoroutines();
            if (animate)
            {
                StartCoroutine(Fade(0f, 1f, true));
            }
            else
            {
                Group.alpha = 1f;
                FinishFadeIn();
            }
        }

        public override void Hide()
        {
            IsShown = false;
            FadeInDone = false;
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
                return;
            }
            StopAllCoroutines();
            StartCoroutine(Fade(Group.alpha, 0f, false));
        }

        private IEnumerator Fade(float from, float to, bool showing)
        {
            CanvasGroup cg = Group;
            cg.alpha = from;
            for (float t = 0f; t < fadeTime; t += Time.unscaledDeltaTime)
            {
                cg.alpha = Mathf.Lerp(from, to, t / fadeTime);
                yield return null;
            }
            cg.alpha = to;
            if (showing)
                FinishFadeIn();
            else
                gameObject.SetActive(false);
        }

        private void FinishFadeIn()
        {
            FadeInDone = true;
            if (FadeInFinished != null)
                FadeInFinished();
        }
    }
}
