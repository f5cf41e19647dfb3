using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // One run of the player in this process, on its own temporary PlayerPrefs file (kept if given).
    public sealed class Session : IDisposable
    {
        public readonly string Prefs;
        readonly bool ownPrefs;
        readonly Player.Game game;

        public Session(string savedData = null, string prefs = null)
        {
            ownPrefs = prefs == null;
            Prefs = prefs ?? TempFile(".prefs.json");
            if (savedData != null)
            {
                File.WriteAllText(Prefs, new JsonObject { ["PlayerData"] = savedData }.ToJsonString());
            }
            ClearStaticEvents();
            game = Player.Game.Start(Prefs);
            UnityEngine.Random.InitState(1); // before the first frame, so every run plays out the same
        }

        public static string TempFile(string suffix) => Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N") + suffix);

        // The scripts' static events outlive a scene: each run starts with no-op handlers only.
        static void ClearStaticEvents()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (Type type in typeof(GameManager).Assembly.GetTypes())
            {
                foreach (EventInfo e in type.GetEvents(statics))
                {
                    FieldInfo field = type.GetField(e.Name, statics);
                    ParameterExpression[] args = field.FieldType.GetMethod("Invoke").GetParameters()
                        .Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                    field.SetValue(null, Expression.Lambda(field.FieldType, Expression.Empty(), args).Compile());
                }
            }
        }

        // Saved data as GameInfo writes it, for a run to start from.
        public static string Data(int birds = 0, int epics = 0, int rounds = 0, bool help = false, int seed = 7) =>
            new JsonObject
            {
                ["story"] = new JsonObject { ["birds"] = birds, ["epics"] = epics, ["rounds"] = rounds, ["helpButton"] = help },
                ["oracle"] = new JsonObject { ["seed"] = seed, ["regrets"] = 0, ["epics"] = 0, ["quotes"] = 0 },
            }.ToJsonString();

        // Runs the command lines; returns all they printed, the game's own console output included.
        public string Run(params string[] lines)
        {
            var sb = new StringBuilder();
            TextWriter old = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                foreach (string line in lines)
                {
                    sb.AppendLine(game.Execute(line));
                }
            }
            finally
            {
                Console.SetOut(old);
            }
            return captured + sb.ToString();
        }

        public string Show() => Run("show");

        // Waits in steps of a tenth of a second until the condition holds or the time is up.
        public bool WaitFor(Func<bool> condition, float seconds = 30f)
        {
            for (float t = 0f; t < seconds && !condition(); t += 0.1f)
            {
                Run("wait 0.1");
            }
            return condition();
        }

        public bool WaitForShown(string text, float seconds = 30f) => WaitFor(() => Show().Contains(text), seconds);

        // Strokes back and forth across the target where it is on screen now, as a user aims at it,
        // until the condition holds or the target has left the screen.
        public void Scribble(Transform target, Func<bool> done, float seconds = 20f)
        {
            float end = Time.time + seconds;
            Vector3 v;
            while (!done() && Time.time < end && (v = Camera.main.WorldToViewportPoint(target.position)).y > 0f)
            {
                Run("down " + At(v.x - 0.15f, v.y - 0.15f), "drag " + At(v.x + 0.15f, v.y + 0.15f) + " 0.5",
                    "drag " + At(v.x - 0.15f, v.y - 0.15f) + " 0.5", "up");
            }
        }

        static string At(float x, float y) => string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###}", x, y);

        // The game's saved data: the PlayerPrefs file's one key, itself JSON.
        public JsonNode Saved() => JsonNode.Parse((string)JsonNode.Parse(File.ReadAllText(Prefs))["PlayerData"]);

        public void Dispose()
        {
            game.Stop();
            if (ownPrefs)
            {
                File.Delete(Prefs);
            }
        }
    }
}
