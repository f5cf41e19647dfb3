// Stand-in for the engine's Component, Behaviour, MonoBehaviour, Transform and RectTransform, and the life cycle that
// calls the scripts' message methods (Awake, OnEnable, Start, Update..., found by reflection, private ones too).
// A stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        // Every component not yet compacted away after its destruction, in creation order; `scripted` holds those
        // with life-cycle methods.
        internal static readonly List<Component> all = new List<Component>();
        internal static readonly List<Component> scripted = new List<Component>();

        internal GameObject go;
        internal MessageSet messages;
        internal bool awoken;
        internal bool started;
        internal bool enabledState;
        internal bool dying;

        internal static void Register(Component c)
        {
            c.messages = Messages.For(c.GetType());
            all.Add(c);
            if (c.messages.any)
            {
                scripted.Add(c);
            }
        }

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name
        {
            get => go != null ? go.name : base.name;
            set => go.name = value;
        }

        public string tag
        {
            get => go.tag;
            set => go.tag = value;
        }

        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();

        public Component GetComponent(Type type) => go.GetComponent(type);

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();

        public void SendMessage(string methodName, object value = null,
                                SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            go.SendMessage(methodName, value, options);

        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);

        public void BroadcastMessage(string methodName, object parameter = null,
                                     SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            go.BroadcastMessage(methodName, parameter, options);

        public void BroadcastMessage(string methodName, SendMessageOptions options) =>
            go.BroadcastMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;

        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf != value)
                {
                    enabledSelf = value;
                    Lifecycle.Sync(this);
                }
            }
        }

        public bool isActiveAndEnabled => enabledSelf && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.finished = true;
            }
        }

        public void StopAllCoroutines() => CoroutineRunner.StopAll(this);
    }

    public class Transform : Component
    {
        [SerializeField] Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        internal Transform parentTf;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 position
        {
            get => parentTf == null ? m_LocalPosition : parentTf.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentTf == null ? value : parentTf.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTf == null ? m_LocalRotation : parentTf.rotation * m_LocalRotation;
            set => m_LocalRotation = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value;
        }

        internal Vector3 LossyScale => parentTf == null ? m_LocalScale : Vector3.Scale(parentTf.LossyScale, m_LocalScale);

        public Transform parent
        {
            get => parentTf;
            set => SetParent(value);
        }

        internal Transform Root
        {
            get
            {
                Transform t = this;
                while (t.parentTf != null)
                {
                    t = t.parentTf;
                }
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = LossyScale;
            var scene = go.SceneOf();
            SetParentRaw(parent);
            if (parent == null)
            {
                go.sceneData = scene;
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 p = parent != null ? parent.LossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, p.x), Div(scale.y, p.y), Div(scale.z, p.z));
            }
            go.SyncTree();
        }

        internal void SetParentRaw(Transform parent)
        {
            parentTf?.children.Remove(this);
            parentTf = parent;
            parent?.children.Add(this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(LossyScale, p);

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = LossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }

    // No layout pass: the anchored position is the local position, the other values are kept.
    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector3 anchoredPosition3D
        {
            get => localPosition;
            set => localPosition = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }
    }

    // A message method found by name: no parameter, or one that receives the value sent.
    internal sealed class Message
    {
        readonly MethodInfo method;
        readonly bool takesArgument;

        internal Message(MethodInfo method)
        {
            this.method = method;
            takesArgument = method.GetParameters().Length == 1;
        }

        internal void Call(object target, object argument = null)
        {
            try
            {
                // The method's return value is dropped, so a Start declared to return IEnumerator
                // never runs its body here; Unity runs such a Start as a coroutine.
                method.Invoke(target, takesArgument ? new[] { argument } : null);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }
    }

    internal sealed class MessageSet
    {
        internal Message awake, onEnable, start, fixedUpdate, update, lateUpdate, onDisable, onDestroy, onTriggerEnter2D;
        internal bool any;
    }

    internal static class Messages
    {
        static readonly Dictionary<Type, MessageSet> sets = new Dictionary<Type, MessageSet>();
        static readonly Dictionary<(Type, string), Message> named = new Dictionary<(Type, string), Message>();

        internal static MessageSet For(Type type)
        {
            if (!sets.TryGetValue(type, out MessageSet set))
            {
                set = new MessageSet
                {
                    awake = Find(type, "Awake"),
                    onEnable = Find(type, "OnEnable"),
                    start = Find(type, "Start"),
                    fixedUpdate = Find(type, "FixedUpdate"),
                    update = Find(type, "Update"),
                    lateUpdate = Find(type, "LateUpdate"),
                    onDisable = Find(type, "OnDisable"),
                    onDestroy = Find(type, "OnDestroy"),
                    onTriggerEnter2D = Find(type, "OnTriggerEnter2D")
                };
                set.any = set.awake != null || set.onEnable != null || set.start != null || set.fixedUpdate != null
                          || set.update != null || set.lateUpdate != null || set.onDisable != null
                          || set.onDestroy != null || set.onTriggerEnter2D != null;
                sets[type] = set;
            }
            return set;
        }

        // An instance method of that name with at most one parameter, declared in the type or a base, private too.
        internal static Message Find(Type type, string name)
        {
            if (named.TryGetValue((type, name), out Message found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                                      | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                    {
                        found = new Message(m);
                        break;
                    }
                }
            }
            named[(type, name)] = found;
            return found;
        }
    }

    internal static class Lifecycle
    {
        // While a registered scene is being built, its objects wake only once the build is over.
        internal static bool Suspended(GameObject go) =>
            SceneManagement.SceneManager.building != null && go.SceneOf() == SceneManagement.SceneManager.building;

        // Awake once the object is first active in the hierarchy; OnEnable/OnDisable as active-and-enabled changes.
        internal static void Sync(Component c)
        {
            MessageSet m = c.messages;
            if (!m.any || c.dying || c.destroyed || Suspended(c.go))
            {
                return;
            }
            if (!c.awoken && c.go.activeInHierarchy)
            {
                c.awoken = true;
                m.awake?.Call(c);
            }
            bool want = c.awoken && !c.destroyed && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabledSelf);
            if (want != c.enabledState)
            {
                c.enabledState = want;
                (want ? m.onEnable : m.onDisable)?.Call(c);
            }
        }

        internal static void StartPass()
        {
            foreach (Component c in Component.scripted.ToArray())
            {
                if (!c.started && c.enabledState && !c.destroyed)
                {
                    c.started = true;
                    c.messages.start?.Call(c);
                }
            }
        }

        internal static void Pass(Func<MessageSet, Message> which)
        {
            foreach (Component c in Component.scripted.ToArray())
            {
                Message m = which(c.messages);
                if (m != null && c.started && c.enabledState && !c.destroyed)
                {
                    m.Call(c);
                }
            }
        }

        // OnDisable if enabled, coroutines stopped, OnDestroy if it ever woke; then it counts as destroyed.
        internal static void DestroyComponent(Component c)
        {
            Disable(c);
            Finish(c);
        }

        static void Disable(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            c.dying = true;
            if (c.enabledState)
            {
                c.enabledState = false;
                c.messages.onDisable?.Call(c);
            }
            if (c is MonoBehaviour mb)
            {
                CoroutineRunner.StopAll(mb);
            }
        }

        static void Finish(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c.awoken)
            {
                c.messages.onDestroy?.Call(c);
            }
            c.destroyed = true;
        }

        // The whole hierarchy is disabled first, then destroyed, then taken from its parent.
        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            var tree = new List<GameObject>();
            Gather(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    Disable(c);
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    Finish(c);
                }
                g.destroyed = true;
            }
            go.transform.SetParentRaw(null);
        }

        static void Gather(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Gather(child.go, tree);
            }
        }
    }
}
