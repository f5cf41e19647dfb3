// CUL.UI UIView: replacement (real view navigation). A screen the UINavigationController shows and hides.
using UnityEngine;

namespace CUL.UI
{
    public class UIView : MonoBehaviour
    {
        public string viewName;

        public string ViewName { get { return viewName; } }

        // True from Show until Hide; FadeInDone once the view is fully shown.
        public bool IsShown { get; protected set; }
        public bool FadeInDone { get; protected set; }

        public virtual void Show(bool animate)
        {
            IsShown = true;
            FadeInDone = true;
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            IsShown = false;
            FadeInDone = false;
            gameObject.SetActive(false);
        }
    }
}
