// CUL.UI UIViewController: replacement (real view navigation). Base of the scripts that drive a view on the same GameObject.
using UnityEngine;

namespace CUL.UI
{
    public class UIViewController : MonoBehaviour
    {
        public UIView View { get { return GetComponent<UIView>(); } }

        // True while the view is the shown one and its fade-in is done.
        public bool IsActive
        {
            get
            {
                UIView view = View;
                return view != null && view.IsShown && view.FadeInDone;
            }
        }
    }
}
