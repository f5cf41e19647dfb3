// Stand-in for the engine's UnityEngine.Object: null semantics once destroyed, Instantiate (copies a whole hierarchy,
// pointing references inside it at the copies), Destroy at the end of the frame, FindObject(s)OfType over active
// objects. A stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int lastId;

        internal int id = ++lastId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null) || b.destroyed;
            }
            if (ReferenceEquals(b, null))
            {
                return a.destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // Destroying takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                Host.QueueDestroy(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A target that is not a root carries its whole root over without any message, whereas
            // Unity accepts only root objects, or components on them, and logs a warning
            // otherwise.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.Root.gameObject.sceneData = SceneManager.DontDestroyScene;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in FindActive(typeof(T)))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in FindActive(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static Object[] FindObjectsOfType(Type type) => new List<Object>(FindActive(type)).ToArray();

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in FindActive(type))
            {
                return o;
            }
            return null;
        }

        static IEnumerable<Object> FindActive(Type type)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in GameObject.live.ToArray())
                {
                    if (!go.destroyed && go.activeInHierarchy)
                    {
                        yield return go;
                    }
                }
                yield break;
            }
            foreach (Component c in Component.all.ToArray())
            {
                if (!c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy)
                {
                    yield return c;
                }
            }
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Clone(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Clone(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // For an asset, reference-type fields such as lists, arrays and nested objects stay
            // shared with the original. Unity copies an asset's serialized fields, so its clone
            // owns its own lists and nested serializable objects.
            if (source == null)
            {
                // An asset: a shallow copy.
                var asset = (Object)original.MemberwiseClone();
                asset.id = ++lastId;
                asset.name = original.name + "(Clone)";
                return asset;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyHierarchy(source, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, c.GetType(), map);
                }
            }

            Transform t = copy.transform, s = source.transform;
            copy.name = source.name + "(Clone)";
            if (parent != null && !worldStays)
            {
                t.SetParentRaw(parent);
            }
            else
            {
                t.localPosition = position ?? s.position;
                t.localRotation = rotation ?? s.rotation;
                if (parent != null)
                {
                    t.SetParentRaw(parent);
                    t.position = position ?? s.position;
                    t.rotation = rotation ?? s.rotation;
                }
            }
            copy.SyncTree();
            return map[original] as Object;
        }

        // Copies the objects and their components (blank), Transforms with their local values.
        static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType());
            go.activeSelf = source.activeSelf;
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            CopyFields(source.transform, go.transform, source.transform.GetType(), map);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component added = go.AddComponentRaw(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)added).enabledSelf = b.enabledSelf;
                }
                map[c] = added;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, List<FieldInfo>> serializedFields = new Dictionary<Type, List<FieldInfo>>();

        // The fields the engine would serialize: public ones and [SerializeField] ones, not static, not [NonSerialized],
        // declared in the type or its bases below the engine's core classes.
        static List<FieldInfo> SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out var list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                                    | BindingFlags.DeclaredOnly))
                {
                    bool marked = f.IsDefined(typeof(SerializeField), false);
                    if ((marked || (f.IsPublic && !f.IsInitOnly)) && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        list.Add(f);
                    }
                }
            }
            serializedFields[type] = list;
            return list;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A null string or a null [Serializable] object stays null in the copy, while
                // Unity's serializer gives an empty string and a new instance.
                case null:
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                // Unity does not serialize plain delegate fields, so its copy keeps whatever the
                // field initializer gave; here the delegate is carried over and rebound.
                case Delegate d:
                    return Rebind(d, map);
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType)
            {
                return value;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var listCopy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    listCopy.Add(CopyValue(item, map));
                }
                return listCopy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                  null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, type, map);
                return copy;
            }
            // Any other reference, such as a public Dictionary, is shared with the original here.
            // Unity does not serialize such types, so its copy keeps the value its own field
            // initializer set.
            return value;
        }

        // A delegate whose target is inside the copied hierarchy calls the copy instead.
        static Delegate Rebind(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate one = single;
                if (single.Target != null && map.TryGetValue(single.Target, out object target))
                {
                    one = Delegate.CreateDelegate(single.GetType(), target, single.Method);
                }
                result = Delegate.Combine(result, one);
            }
            return result;
        }
    }
}
