// CUL.UI UINavigationController: replacement (real view navigation). Shows one view at a time by name and adds persistent views from prefabs.
using System.Collections.Generic;
using UnityEngine;

namespace CUL.UI
{
    public class UINavigationController : MonoBehaviour
    {
        public List<UIView> views = new List<UIView>();
        public List<UIView> persistentViewPrefabs = new List<UIView>();

        private static UINavigationController instance;
        private UIView current;
        private readonly List<UIView> persistent = new List<UIView>();

        public static UINavigationController Instance
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<UINavigationController>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
            foreach (UIView view in views)
            {
                if (view != current)
                    view.gameObject.SetActive(false);
            }
        }

        public void ShowView(string viewName)
        {
            UIView next = views.Find(v => v.ViewName == viewName);
            if (next == current)
                return;
            if (current != null)
                current.Hide();
            current = next;
            next.Show(true);
        }

        // The view is placed last under this controller, so it draws over the others.
        public UIView AddPersistent(string viewName, bool animate)
        {
            UIView prefab = persistentViewPrefabs.Find(v => v.ViewName == viewName);
            UIView view = Instantiate(prefab, transform);
            persistent.Add(view);
            view.Show(animate);
            return view;
        }

        // Removes the oldest persistent view of that name.
        public void RemovePersistent(string viewName)
        {
            UIView view = persistent.Find(v => v != null && v.ViewName == viewName);
            if (view == null)
                return;
            persistent.Remove(view);
            Destroy(view.gameObject);
        }
    }
}
