using UnityEngine;
using Utilities;

namespace Player
{
    // The layout scenes LevelBuilder loads additively: two story layouts (the first round's and one
    // more) and the Zen layout. The camera starts at (0, 0) and shows about 5.6 x 10 units. As on a
    // scene load, the objects wake once the build is over.
    public static class Layouts
    {
        public static readonly SceneField Story1 = new SceneField("StoryLayout1", "Assets/Scenes/Layouts/StoryLayout1.unity");
        public static readonly SceneField Story2 = new SceneField("StoryLayout2", "Assets/Scenes/Layouts/StoryLayout2.unity");
        public static readonly SceneField Zen = new SceneField("ZenLayout", "Assets/Scenes/Layouts/ZenLayout.unity");

        public static void Register()
        {
            Host.RegisterScene(Story1.SceneName, Story1.PathName, () => Story(Story1.SceneName, 0f, 32f));
            Host.RegisterScene(Story2.SceneName, Story2.PathName, () => Story(Story2.SceneName, 1f, 38f));
            Host.RegisterScene(Zen.SceneName, Zen.PathName, BuildZen);
        }

        // One autoRelease person near the bottom gives the first birds, one higher up holds the camera,
        // one Large can bring an epic bird; then a quote and the finish line.
        static void Story(string name, float shift, float finishY)
        {
            GameObject root = Kit.Go(name, null);
            Transform t = root.transform;
            Person(t, LevelBuilder.PersonType.Small, 0f, -3f, autoRelease: true);
            Person(t, LevelBuilder.PersonType.Medium, -1.2f + shift, 4f);
            Person(t, LevelBuilder.PersonType.Medium, 1.2f - shift, 9f, holdCamera: true);
            Person(t, LevelBuilder.PersonType.Small, -1.5f + shift, 14f);
            Person(t, LevelBuilder.PersonType.Large, 0.8f - shift, 19f);
            Person(t, LevelBuilder.PersonType.Small, 1.5f - shift, 25f);
            Kit.Go("QuoteMarker", t, 0f, 12f + shift * 4f).AddComponent<QuoteMarker>();

            GameObject finish = Kit.Go("FinishLine", t, 0f, finishY);
            var trigger = finish.AddComponent<EndSequenceTrigger>();
            GameObject visual = Kit.Go("FinishLineVisual", finish.transform);
            visual.transform.localScale = new Vector3(12f, 0.3f, 1f);
            trigger.meshVisual = visual.AddComponent<MeshRenderer>();
            trigger.meshVisual.sharedMaterial = Kit.Mat("FinishLine", Kit.Rgb(1f, 1f, 1f, 0.3f));
            trigger.particles = Kit.Particles("FinishParticles", finish.transform, false, 2f);
            trigger.triggerEvent = "event:/EndSequence/Trigger";
        }

        static void Person(Transform parent, LevelBuilder.PersonType type, float x, float y,
            bool autoRelease = false, bool holdCamera = false)
        {
            var marker = Kit.Go("PersonMarker" + type, parent, x, y).AddComponent<PersonMarker>();
            marker.personType = type;
            marker.autoRelease = autoRelease;
            marker.holdCamera = holdCamera;
        }

        static void BuildZen()
        {
            GameObject root = Kit.Go(Zen.SceneName, null);
            float[] x = { -1.6f, 1.5f, 0f, -1.4f, 1.6f };
            float[] y = { 2.5f, 3f, -0.5f, -3f, -2.5f };
            for (int i = 0; i < x.Length; i++)
            {
                Kit.Go("ZenMarker", root.transform, x[i], y[i]).AddComponent<ZenMarker>();
            }
        }
    }
}
