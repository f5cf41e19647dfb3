/*
 * Runs one session of the game from typed text. Start resets Host, gives it the PlayerPrefs file
 * and a fixed 1080 by 1920 screen, registers the layouts and builds the main scene, and it must
 * run before any Execute. Execute splits a line into words, passes the lowercased first word to
 * Run, and turns parse and argument errors into readable replies. The pointer commands share the
 * pointer and pressed fields, so drag works only between down and up. Positions stay in viewport
 * fractions from 0 to 1 and are scaled to pixels only when handed to Host. Once Quit is set, by
 * the quit command or by a quit request that Host reports, every further command is refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FMODUnity;
using SRDebugger.Internal;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    // One run of the game: builds the main scene for a PlayerPrefs file and turns typed command
    // lines into frames and input. Execute returns what it prints.
    public class Game
    {
        public const int ScreenWidth = 1080;
        public const int ScreenHeight = 1920;
        /// <summary>
        /// One frame at 60 frames a second, about 0.0167 s; Drag divides its duration by this to
        /// get a frame count.
        /// </summary>
        const float FrameTime = 1f / 60f;

        public bool Quit { get; private set; }

        /// <summary>
        /// Last pointer position in viewport fractions, starting at the screen centre; down sets
        /// it, drag moves it and up reports it.
        /// </summary>
        Vector2 pointer = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Set by down and cleared by up; Drag refuses to move while it is false.
        /// </summary>
        bool pressed;

        public static Game Start(string prefsFile)
        {
            // Host is reset and configured, and the layouts are registered, before the scene is
            // built; the Game that is returned holds only the pointer and quit state.
            Host.Reset();
            Host.SetPlayerPrefsFile(prefsFile);
            Host.SetScreenSize(ScreenWidth, ScreenHeight);
            Layouts.Register();
            MainScene.Build();
            return new Game();
        }

        public string Execute(string line)
        {
            // Null separators split on any whitespace and empty entries are dropped, so "  drag
            // 0.5   0.2 1 " gives drag, 0.5, 0.2 and 1.
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # give an empty reply, even after the game has
            // ended.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return "";
            }
            if (Quit)
            {
                return "the game has ended";
            }
            string result;
            try
            {
                // Only the command word is lowercased; arguments such as control names keep their
                // case because Click compares names exactly.
                result = Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
            }
            catch (FormatException)
            {
                // Raised by float, int or bool parsing for text such as "1,5" or "abc".
                result = "bad number in: " + line.Trim();
            }
            catch (IndexOutOfRangeException)
            {
                // A command with too few words, for example "down 0.5", reads past the end of args
                // and lands here.
                result = "missing argument in: " + line.Trim();
            }
            catch (Exception e)
            {
                // Option calls SROptions members through reflection, which wraps their exceptions
                // in TargetInvocationException, so the inner exception is shown to name the real
                // error.
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                result = "error: " + inner;
            }
            // If Host reports a quit request after the command ran, the run is stopped here, and
            // the notice goes on its own line after any reply.
            if (Host.QuitRequested && !Quit)
            {
                Stop();
                result += (result.Length > 0 ? "\n" : "") + "the application quit";
            }
            return result;
        }

        // Ends the run as the engine does on quitting: PlayerPrefs are written out.
        public void Stop()
        {
            // The guard means PlayerPrefs are saved once, whether Stop is reached through the quit
            // command, a quit request or a direct call.
            if (!Quit)
            {
                Quit = true;
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Sends one lowercased command word to its handler, and each handler returns the reply.
        /// Too few arguments raise IndexOutOfRangeException and bad numbers raise FormatException;
        /// Execute catches both.
        /// </summary>
        string Run(string command, string[] args)
        {
            switch (command)
            {
                case "click":
                    // Names may contain spaces, so all the remaining words are joined back into
                    // one name.
                    return Click(string.Join(" ", args));
                case "down":
                    // Both coordinates are viewport fractions; on a 1080 by 1920 screen, "down 0.5
                    // 0.25" presses at pixel (540, 480).
                    pointer = new Vector2(Number(args[0]), Number(args[1]));
                    pressed = true;
                    Host.PointerDown(ToScreen(pointer));
                    // One frame is run so the game sees the press before the reply is built.
                    Host.Frame();
                    return "pointer down at " + Viewport(pointer);
                case "drag":
                    return Drag(new Vector2(Number(args[0]), Number(args[1])), Number(args[2]));
                case "up":
                    pressed = false;
                    Host.PointerUp();
                    Host.Frame();
                    return "pointer up at " + Viewport(pointer);
                case "wait":
                    float seconds = Number(args[0]);
                    Host.RunFor(seconds, true);
                    // The reply shows the requested seconds next to Time.time, with at most two
                    // decimals each.
                    return string.Format(CultureInfo.InvariantCulture, "waited {0:0.##} s (game time {1:0.##} s)", seconds, Time.time);
                case "show":
                    return Show();
                case "option":
                    // A second word, if there is one, is the value to set; without it a property
                    // is read or a method is run.
                    return Option(args[0], args.Length > 1 ? args[1] : null);
                case "bugreport":
                    return BugReport(string.Join(" ", args));
                case "quit":
                    // After this, Execute answers every command with "the game has ended".
                    Stop();
                    return "bye";
                default:
                    return "unknown command: " + command
                        + " (click NAME, down X Y, drag X Y SECONDS, up, wait SECONDS, show, option NAME [VALUE], bugreport FILE, quit)";
            }
        }

        static float Number(string s)
        {
            // The invariant culture always makes a dot the decimal separator; NumberStyles.Float
            // also accepts signs and exponents such as 1e-2, but not thousands separators.
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static Vector2 ToScreen(Vector2 viewport)
        {
            // Scales a fraction to pixels; (0.5, 0.5) becomes (540, 960) when Screen is 1080 by
            // 1920.
            return new Vector2(viewport.x * Screen.width, viewport.y * Screen.height);
        }

        static string Viewport(Vector2 v)
        {
            // Prints up to three decimals with a dot, for example (0.5, 0.125).
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", v.x, v.y);
        }

        /// <summary>
        /// Presses a button or flips a toggle by its GameObject name, but only when it is active,
        /// interactable and reachable by raycasts.
        /// </summary>
        string Click(string name)
        {
            // FindObjectsOfType returns only active objects, so an inactive control is not found
            // here. When names clash, the first match wins and a button is preferred over a
            // toggle.
            Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.gameObject.name == name);
            Toggle toggle = UnityEngine.Object.FindObjectsOfType<Toggle>().FirstOrDefault(b => b.gameObject.name == name);
            Selectable target = (Selectable)button ?? toggle;
            if (target == null)
            {
                // Searching Host.AllObjects for the name lets the reply tell a control that is
                // only inactive from a name that does not exist.
                bool exists = Host.AllObjects.Any(go => go != null && go.name == name);
                return exists ? name + " is not active" : "no button or toggle named " + name;
            }
            if (!target.IsInteractable())
            {
                return name + " is not interactable";
            }
            if (!TakesRaycasts(target))
            {
                return name + " takes no clicks now";
            }
            string result;
            if (button != null)
            {
                // The listeners are called directly, and no pointer event is sent.
                button.onClick.Invoke();
                result = "clicked " + name;
            }
            else
            {
                // Setting isOn to its opposite changes the value, so Unity's Toggle raises
                // onValueChanged.
                toggle.isOn = !toggle.isOn;
                result = name + " is now " + (toggle.isOn ? "on" : "off");
            }
            // One frame runs after the click so its effects are processed before the reply.
            Host.Frame();
            return result;
        }

        // Its graphic is a raycast target and no CanvasGroup above it stops raycasts.
        static bool TakesRaycasts(Selectable target)
        {
            // A Selectable with no target graphic passes this check.
            if (target.targetGraphic != null && !target.targetGraphic.raycastTarget)
            {
                return false;
            }
            // GetComponentsInParent includes the target's own object. Only enabled groups count,
            // and ignoreParentGroups is not consulted, so any blocking group anywhere up the chain
            // rejects the click.
            foreach (CanvasGroup group in target.GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.blocksRaycasts)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the held pointer in a straight line to the target, sending one move and one frame
        /// per step; the pointer stays down afterwards.
        /// </summary>
        string Drag(Vector2 to, float seconds)
        {
            if (!pressed)
            {
                return "the pointer is not down (use down X Y first)";
            }
            Vector2 from = pointer;
            // Seconds become frames at 60 a second, rounded, with a minimum of one. For example,
            // 0.5 s gives 30 frames, while 0 s or a negative time gives one jump straight to the
            // target.
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 1; i <= frames; i++)
            {
                // The loop starts at i = 1, so the first step already leaves the start and the
                // last lands exactly on the target; with 30 frames, each step covers 1/30 of the
                // way.
                pointer = Vector2.Lerp(from, to, i / (float)frames);
                Host.PointerMove(ToScreen(pointer));
                Host.Frame();
            }
            return "dragged from " + Viewport(from) + " to " + Viewport(to) + " in " + frames + " frames";
        }

        /// <summary>
        /// Builds a text snapshot with four parts: a clock and camera line, active object names
        /// with counts, visible texts, and playing sounds.
        /// </summary>
        string Show()
        {
            var sb = new StringBuilder();
            Camera cam = Camera.main;
            // Without a main camera, the position prints as (0, 0).
            Vector3 camPos = cam != null ? cam.transform.position : Vector3.zero;
            sb.AppendFormat(CultureInfo.InvariantCulture, "time {0:0.##} s, frame {1}, time scale {2:0.##}, camera at ({3:0.##}, {4:0.##})\n",
                Time.time, Time.frameCount, Time.timeScale, camPos.x, camPos.y);

            // counts holds how many active objects share each name, and order keeps names in
            // first-seen order, so the list follows Host.AllObjects rather than the alphabet.
            var counts = new Dictionary<string, int>();
            var order = new List<string>();
            foreach (GameObject go in Host.AllObjects)
            {
                if (go == null || !go.activeInHierarchy)
                {
                    continue;
                }
                if (!counts.ContainsKey(go.name))
                {
                    counts[go.name] = 0;
                    order.Add(go.name);
                }
                counts[go.name]++;
            }
            sb.Append("objects:");
            // Width starts at 8, the length of "objects:". An item that would pass 110 characters
            // starts a new line, which begins with one space, hence width 1.
            int width = 8;
            foreach (string name in order)
            {
                string item = " " + name + (counts[name] > 1 ? " x" + counts[name] : "") + ",";
                if (width + item.Length > 110)
                {
                    sb.Append("\n ");
                    width = 1;
                }
                sb.Append(item);
                width += item.Length;
            }
            if (order.Count > 0)
            {
                // Drops the comma after the last item; when nothing is active, "objects:" stands
                // alone.
                sb.Length--;
            }
            sb.Append('\n');

            sb.Append("texts:\n");
            // Texts on inactive objects, disabled components and empty strings are left out; line
            // breaks print as " / " so each text stays on one line.
            foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                if (!text.enabled || string.IsNullOrEmpty(text.text))
                {
                    continue;
                }
                float alpha = Alpha(text);
                sb.Append("  ").Append(text.gameObject.name).Append(": ").Append(text.text.Replace("\n", " / "));
                // Alpha prints only below 0.99; a text at alpha 1 under a group at 0.5 prints
                // "(alpha 0.5)".
                if (alpha < 0.99f)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, " (alpha {0:0.##})", alpha);
                }
                sb.Append('\n');
            }

            List<string> sounds = RuntimeManager.PlayingEvents.ToList();
            // An empty list prints "none".
            sb.Append("sounds: ").Append(sounds.Count == 0 ? "none" : string.Join(", ", sounds));
            return sb.ToString();
        }

        // The text's own alpha times every CanvasGroup above it.
        static float Alpha(TMP_Text text)
        {
            // For example, colour alpha 0.8 under two enabled groups at 0.5 gives 0.8 × 0.5 × 0.5
            // = 0.2; disabled groups are skipped and ignoreParentGroups is not considered.
            float alpha = text.color.a;
            foreach (CanvasGroup group in text.GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled)
                {
                    alpha *= group.alpha;
                }
            }
            return alpha;
        }

        /// <summary>
        /// Reads, sets or runs a public SROptions member by name through reflection. The debug
        /// panel is opened before the call and hidden after it, and then one frame runs unless a
        /// quit has been requested.
        /// </summary>
        static string Option(string name, string value)
        {
            SRDebug.Instance.ShowDebugPanel();
            Type type = typeof(SROptions);
            string result;
            // Only a public instance method with no parameters qualifies; reflection matches names
            // by case, so options must be typed as declared.
            MethodInfo method = type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            // A method wins over a property of the same name, and giving it a value is refused
            // rather than ignored.
            if (method != null && value != null)
            {
                result = "option " + name + " takes no value";
            }
            else if (method != null)
            {
                method.Invoke(SROptions.Current, null);
                result = "option " + name + " done";
            }
            else if (property != null)
            {
                if (value != null)
                {
                    // Parse runs before the setter, so bad text raises FormatException directly; a
                    // throwing setter arrives wrapped in TargetInvocationException.
                    property.SetValue(SROptions.Current, Parse(value, property.PropertyType));
                }
                // The value is read back after any set, so the reply shows what the property now
                // returns, formatted in the invariant culture.
                result = "option " + name + " = " + Convert.ToString(property.GetValue(SROptions.Current), CultureInfo.InvariantCulture);
            }
            else
            {
                result = "no option " + name + " (options: " + string.Join(", ", Options()) + ")";
            }
            if (SRDebug.Instance.IsDebugPanelVisible)
            {
                SRDebug.Instance.HideDebugPanel();
            }
            // No frame is run once a quit is requested, because Execute stops the game right
            // after.
            if (!Host.QuitRequested)
            {
                Host.Frame();
            }
            return result;
        }

        /// <summary>
        /// Lists the names offered when an option is unknown: all public instance properties, then
        /// parameterless public methods declared on SROptions itself. IsSpecialName drops property
        /// accessors, and DeclaredOnly keeps inherited methods such as ToString off the list.
        /// </summary>
        static IEnumerable<string> Options()
        {
            Type type = typeof(SROptions);
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => p.Name)
                .Concat(type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(m => !m.IsSpecialName && m.GetParameters().Length == 0).Select(m => m.Name));
        }

        static object Parse(string value, Type type)
        {
            // bool.Parse accepts True or False in any case. int and float use the invariant
            // culture, and any other type goes through Convert.ChangeType.
            if (type == typeof(bool))
            {
                return bool.Parse(value);
            }
            if (type == typeof(int))
            {
                return int.Parse(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(float))
            {
                return Number(value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Saves a PNG of the current screen to a path. It starts the capture coroutine on
        /// GameManager and steps frames until ScreenshotData is filled.
        /// </summary>
        static string BugReport(string file)
        {
            if (file.Length == 0)
            {
                return "bugreport needs a file name";
            }
            // Cleared first so an image left over from an earlier capture is not taken for this
            // one.
            BugReportScreenshotUtil.ScreenshotData = null;
            GameManager.Instance.StartCoroutine(BugReportScreenshotUtil.ScreenshotCaptureCo());
            // At most five frames run; if no data has appeared by then, nothing is written.
            for (int i = 0; i < 5 && BugReportScreenshotUtil.ScreenshotData == null; i++)
            {
                Host.Frame();
            }
            byte[] png = BugReportScreenshotUtil.ScreenshotData;
            // Cleared again so the shared static field holds no image after this call.
            BugReportScreenshotUtil.ScreenshotData = null;
            if (png == null)
            {
                return "no screenshot was captured";
            }
            // A relative path is resolved against the working directory, and an existing file is
            // overwritten.
            File.WriteAllBytes(file, png);
            // The size printed comes from Screen, not from the PNG bytes.
            return string.Format("wrote {0} ({1} bytes, {2}x{3} PNG)", file, png.Length, Screen.width, Screen.height);
        }
    }
}
