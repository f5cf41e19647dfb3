// The engine's own part of the stand-in, called only by the player and the tests: runs frames, sets the screen,
// presses and moves the pointer, registers scenes, chooses the PlayerPrefs file and resets everything. A stand-in.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<GameObject> pressed = new List<GameObject>();

        public static event Action Resetting;

        // Raised at the start of each frame, once time has moved on.
        public static event Action FrameStarted;

        public static bool QuitRequested { get; internal set; }

        // Hidden ones (HideFlags.HideInHierarchy) left out.
        public static IEnumerable<GameObject> AllObjects
        {
            get
            {
                var list = new List<GameObject>();
                foreach (GameObject go in GameObject.live)
                {
                    if (!go.destroyed && (go.hideFlags & HideFlags.HideInHierarchy) == 0)
                    {
                        list.Add(go);
                    }
                }
                return list;
            }
        }

        // Destroys every object (their OnDisable/OnDestroy run) and clears the engine's state, then raises Resetting.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.live.ToArray())
            {
                if (!go.destroyed && go.transform.parentTf == null)
                {
                    Lifecycle.DestroyGameObject(go);
                }
            }
            GameObject.live.Clear();
            Component.all.Clear();
            Component.scripted.Clear();
            pendingDestroy.Clear();
            pressed.Clear();
            CoroutineRunner.Reset();
            Physics2DWorld.Reset();
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.UseFile(null);
            Screen.width = Screen.DefaultWidth;
            Screen.height = Screen.DefaultHeight;
            Input.mousePosition = Vector3.zero;
            QuitRequested = false;
            Resetting?.Invoke();
        }

        public static void Frame()
        {
            Time.BeginFrame();
            Guard(FrameStarted);
            SceneManager.LoadPending();
            Lifecycle.StartPass();
            while (Time.NextFixedStep())
            {
                Time.inFixedStep = true;
                Lifecycle.Pass(m => m.fixedUpdate);
                Physics2DWorld.Step(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            Lifecycle.StartPass();
            Lifecycle.Pass(m => m.update);
            CoroutineRunner.Run(false);
            Lifecycle.Pass(m => m.lateUpdate);
            CoroutineRunner.Run(true);
            ProcessDestroys();
            SceneManager.FinishUnloads();
            GameObject.live.RemoveAll(go => go.destroyed);
            Component.all.RemoveAll(c => c.destroyed);
            Component.scripted.RemoveAll(c => c.destroyed);
        }

        // Frames until that much scaled (or unscaled) time has passed; frames while timeScale is 0 count 1/60 s each.
        public static void RunFor(float seconds, bool unscaled = false)
        {
            double left = seconds;
            while (left > 1e-6)
            {
                float scale = Time.timeScale;
                Frame();
                left -= unscaled || scale == 0f ? Time.FrameStep : Time.FrameStep * scale;
            }
        }

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        // The pointer is over every handler: OnPointerDown goes to the active, enabled IPointerDownHandlers not under
        // a CanvasGroup that blocks raycasts; OnPointerUp later to the IPointerUpHandlers on the objects pressed.
        public static void PointerDown(Vector2 screenPos)
        {
            Input.mousePosition = screenPos;
            pressed.Clear();
            var data = new PointerEventData { position = screenPos };
            // Every reachable handler in Component.all gets the press, in creation order and
            // wherever it lies on screen. Unity's EventSystem instead raycasts and sends
            // OnPointerDown only to the handler found from the topmost hit object.
            foreach (Component c in Component.all.ToArray())
            {
                if (c is IPointerDownHandler handler && Reachable(c))
                {
                    pressed.Add(c.go);
                    Guard(() => handler.OnPointerDown(data));
                }
            }
        }

        public static void PointerMove(Vector2 screenPos)
        {
            Input.mousePosition = screenPos;
        }

        public static void PointerUp()
        {
            var data = new PointerEventData { position = Input.mousePosition };
            foreach (GameObject go in pressed.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is IPointerUpHandler handler && Reachable(c))
                    {
                        Guard(() => handler.OnPointerUp(data));
                    }
                }
            }
            pressed.Clear();
        }

        static bool Reachable(Component c)
        {
            if (c.destroyed || !c.go.activeInHierarchy || (c is Behaviour b && !b.enabledSelf))
            {
                return false;
            }
            foreach (CanvasGroup group in c.GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabledSelf && !group.blocksRaycasts)
                {
                    return false;
                }
            }
            return true;
        }

        public static void RegisterScene(string name, string path, Action build)
        {
            SceneManager.registered[name] = (path, build);
        }

        public static void SetPlayerPrefsFile(string path) => PlayerPrefs.UseFile(path);

        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    switch (obj)
                    {
                        case GameObject go:
                            Lifecycle.DestroyGameObject(go);
                            break;
                        case Transform _:
                            Debug.LogError("Destroying the transform component is not permitted.");
                            break;
                        case Component c:
                            Lifecycle.DestroyComponent(c);
                            c.go.components.Remove(c);
                            break;
                        default:
                            obj.destroyed = true;
                            break;
                    }
                }
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
