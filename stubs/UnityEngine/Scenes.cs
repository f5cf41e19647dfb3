// Stand-in for the engine's scene management: scenes registered by the host with a name, a path and a build action;
// LoadScene adds one that is built at the start of the next frame, UnloadSceneAsync destroys its objects at the end of
// the frame; new objects go into the active scene. A stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        internal string name;
        internal string path;
        internal Action build;
        internal bool loaded;
        internal bool unloaded;
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;

        public string path => data?.path;

        public bool isLoaded => data != null && data.loaded && !data.unloaded;

        public bool IsValid() => data != null && !data.unloaded;

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;

        public static bool operator !=(Scene a, Scene b) => a.data != b.data;

        public override bool Equals(object other) => other is Scene s && s.data == data;

        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, (string path, Action build)> registered =
            new Dictionary<string, (string path, Action build)>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<SceneData> pending = new List<SceneData>();
        static readonly List<AsyncOperation> unloading = new List<AsyncOperation>();
        internal static SceneData main;
        internal static SceneData active;
        internal static SceneData building;
        internal static SceneData DontDestroyScene;

        static SceneManager()
        {
            Reset();
        }

        // Where a new object goes: the scene being built, else the active one.
        internal static SceneData TargetScene => building ?? active;

        // Every scene loads additively.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // mode is never read in this stub, so Single does not unload the scenes already open,
            // as it would in the engine.
            if (!registered.TryGetValue(sceneName, out var entry))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return;
            }
            var scene = new SceneData { name = sceneName, path = entry.path, build = entry.build };
            scenes.Add(scene);
            pending.Add(scene);
        }

        public static Scene GetSceneByPath(string scenePath) => new Scene(scenes.Find(s => s.path == scenePath));

        public static Scene GetActiveScene() => new Scene(active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("SceneManager.SetActiveScene failed; the scene is not loaded.");
                return false;
            }
            active = scene.data;
            return true;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid())
            {
                return null;
            }
            SceneData data = scene.data;
            data.unloaded = true;
            scenes.Remove(data);
            // Removing the scene from pending means an unload in the same frame as its load builds
            // nothing.
            pending.Remove(data);
            if (active == data)
            {
                active = main;
            }
            foreach (GameObject go in GameObject.live.ToArray())
            {
                if (!go.destroyed && go.transform.parentTf == null && go.sceneData == data)
                {
                    Object.Destroy(go);
                }
            }
            var op = new AsyncOperation();
            unloading.Add(op);
            return op;
        }

        // Builds the scenes loaded since; their objects wake once the build is over, as on a scene load.
        internal static void LoadPending()
        {
            foreach (SceneData scene in pending.ToArray())
            {
                pending.Remove(scene);
                building = scene;
                try
                {
                    scene.build?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                building = null;
                scene.loaded = true;
                foreach (GameObject go in GameObject.live.ToArray())
                {
                    if (!go.destroyed && go.transform.parentTf == null && go.sceneData == scene)
                    {
                        go.SyncTree();
                    }
                }
            }
        }

        // Called once the frame's destroys are done.
        internal static void FinishUnloads()
        {
            foreach (AsyncOperation op in unloading)
            {
                op.isDone = true;
            }
            unloading.Clear();
        }

        internal static void Reset()
        {
            registered.Clear();
            scenes.Clear();
            pending.Clear();
            unloading.Clear();
            main = new SceneData { name = "Main", path = "Assets/Scenes/Main.unity", loaded = true };
            active = main;
            building = null;
            DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };
            scenes.Add(main);
        }
    }
}
