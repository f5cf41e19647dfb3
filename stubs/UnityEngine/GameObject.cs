// Stand-in for the engine's GameObject: a Transform and components found by type, base type or interface; activation
// that drives the components' life cycle; SendMessage/BroadcastMessage reaching private methods by name. A stand-in.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        // Every GameObject not yet compacted away after its destruction, in creation order.
        internal static readonly List<GameObject> live = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        Transform tf;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform))
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform))
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, Type transformType)
        {
            this.name = name;
            sceneData = SceneManager.TargetScene;
            tf = (Transform)Activator.CreateInstance(transformType, true);
            tf.go = this;
            components.Add(tf);
            Component.Register(tf);
            live.Add(this);
        }

        public Transform transform => tf;

        public GameObject gameObject => this;

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = tf; t != null; t = t.parentTf)
                {
                    if (!t.go.activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Any string is accepted here and CompareTag is a plain comparison, whereas Unity throws
        /// when an undefined tag is assigned and logs an error when CompareTag is given one.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag) => this.tag == tag;

        public Scene scene => new Scene(SceneOf());

        internal SceneData SceneOf() => tf.Root.go.sceneData;

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            activeSelf = value;
            SyncTree();
        }

        // Brings every component of this object and its children in line with whether it is active: Awake, OnEnable,
        // OnDisable; a deactivated object's coroutines stop.
        internal void SyncTree()
        {
            if (destroyed || Lifecycle.Suspended(this))
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                Lifecycle.Sync(c);
            }
            if (!activeInHierarchy)
            {
                CoroutineRunner.StopAll(this);
            }
            foreach (Transform child in tf.children.ToArray())
            {
                child.go.SyncTree();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentRaw(componentType);
            if (!Lifecycle.Suspended(this))
            {
                Lifecycle.Sync(c);
            }
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(tf is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return tf;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Component.Register(c);
            return c;
        }

        // A RectTransform takes the Transform's place, values, parent and children.
        void ReplaceTransform(Transform rt)
        {
            Transform old = tf;
            rt.go = this;
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.parentTf = old.parentTf;
            if (old.parentTf != null)
            {
                List<Transform> siblings = old.parentTf.children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (Transform child in old.children)
            {
                child.parentTf = rt;
                rt.children.Add(child);
            }
            old.children.Clear();
            old.destroyed = true;
            components[0] = rt;
            Component.Register(rt);
            tf = rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            Collect(found, false, true);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, true, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            T[] found = GetComponentsInParent<T>();
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>
        /// Every object up to the root is searched whether or not it is active, so components on
        /// inactive parents are returned. Unity's parameterless GetComponentsInParent and
        /// GetComponentInParent skip objects that are inactive in the hierarchy.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform t = tf; t != null; t = t.parentTf)
            {
                t.go.Collect(found, false, true);
            }
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    found.Add(t);
                }
            }
            if (children)
            {
                foreach (Transform child in tf.children)
                {
                    child.go.Collect(found, true, includeInactive);
                }
            }
        }

        public void SendMessage(string methodName, object value = null,
                                SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Require(Send(methodName, value), methodName, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        // Reaches this object and its active children.
        public void BroadcastMessage(string methodName, object parameter = null,
                                     SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Require(Broadcast(methodName, parameter), methodName, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) =>
            BroadcastMessage(methodName, null, options);

        bool Broadcast(string methodName, object value)
        {
            bool received = Send(methodName, value);
            foreach (Transform child in tf.children.ToArray())
            {
                if (child.go.activeSelf)
                {
                    received |= child.go.Broadcast(methodName, value);
                }
            }
            return received;
        }

        bool Send(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    Message m = Messages.Find(c.GetType(), methodName);
                    if (m != null)
                    {
                        received = true;
                        m.Call(c, value);
                    }
                }
            }
            return received;
        }

        static void Require(bool received, string methodName, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}
