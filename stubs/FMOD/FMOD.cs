// Stand-in for the audio engine's core and studio API (namespaces FMOD and FMOD.Studio): a stand-in.
// No sound is made. An EventInstance is a handle to a stand-in event that plays until stopped,
// keeps its parameter values and, while playing, reports timeline beats at a fixed 120 bpm in 4/4.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace FMOD
{
    /// <summary>
    /// Only OK exists, so calls on a stale or released handle still succeed, where FMOD returns
    /// ERR_INVALID_HANDLE.
    /// </summary>
    public enum RESULT
    {
        OK
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
    }
}

namespace FMOD.Studio
{
    /// <summary>
    /// FMOD also has STARTING, STOPPING and SUSTAINING, but this stub reports only these two.
    /// </summary>
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        STOPPED = 0x20,
        TIMELINE_BEAT = 0x2000
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, EventInstance instance, IntPtr parameters);

    [StructLayout(LayoutKind.Sequential)]
    public struct TIMELINE_BEAT_PROPERTIES
    {
        public int bar;
        public int beat;
        public int position;
        public float tempo;
        public int timesignatureupper;
        public int timesignaturelower;
    }

    public struct EventInstance
    {
        internal int handle;

        public RESULT start()
        {
            Events.Get(handle)?.Start();
            return RESULT.OK;
        }

        /// <summary>
        /// The mode is ignored and the event stops at once, without the fade-out that FMOD's
        /// ALLOWFADEOUT allows.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            Events.Get(handle)?.Stop();
            return RESULT.OK;
        }

        // A released event that is still playing plays out (Events.PlayOutTime), then goes.
        public RESULT release()
        {
            // FMOD lets a released instance play until it stops by itself, but here it is cut off
            // after PlayOutTime at most.
            Events.Release(handle);
            return RESULT.OK;
        }

        public RESULT clearHandle()
        {
            handle = 0;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            // A released event counts as gone, so it reports STOPPED while it plays out, whereas
            // FMOD keeps the handle valid until the instance is destroyed.
            Events.Event e = Events.Get(handle);
            state = e != null && e.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT setParameterValue(string name, float value)
        {
            Events.Event e = Events.Get(handle);
            if (e != null)
            {
                e.parameters[name] = value;
            }
            return RESULT.OK;
        }

        public RESULT getParameterValue(string name, out float value)
        {
            value = 0f;
            Events.Get(handle)?.parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask)
        {
            Events.Event e = Events.Get(handle);
            if (e != null)
            {
                e.callback = callback;
                e.callbackMask = callbackmask;
            }
            return RESULT.OK;
        }

        /// <summary>
        /// The position is ignored here, while FMOD uses it to place the event in 3D.
        /// </summary>
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            return RESULT.OK;
        }
    }

    // The stand-in's event system: every live event by handle, advanced once a frame in unscaled time.
    internal static class Events
    {
        public const float Tempo = 120f;
        public const float BeatLength = 60f / Tempo;
        public const float PlayOutTime = 1f;

        public class Event
        {
            public int id;
            public string path;
            public bool playing;
            public bool released;
            public float length = float.PositiveInfinity;
            public float remaining;
            public float clock;
            public int beats;
            public Dictionary<string, float> parameters = new Dictionary<string, float>();
            public EVENT_CALLBACK callback;
            public EVENT_CALLBACK_TYPE callbackMask;

            public void Start()
            {
                playing = true;
                remaining = length;
                clock = 0f;
                beats = 0;
            }

            public void Stop()
            {
                if (!playing)
                {
                    return;
                }
                playing = false;
                if (callback != null && (callbackMask & EVENT_CALLBACK_TYPE.STOPPED) != 0)
                {
                    callback(EVENT_CALLBACK_TYPE.STOPPED, new EventInstance { handle = id }, IntPtr.Zero);
                }
                if (released)
                {
                    live.Remove(id);
                }
            }

            public void Beat()
            {
                var props = new TIMELINE_BEAT_PROPERTIES
                {
                    bar = beats / 4 + 1,
                    beat = beats % 4 + 1,
                    position = (int)(beats * BeatLength * 1000f),
                    tempo = Tempo,
                    timesignatureupper = 4,
                    timesignaturelower = 4
                };
                beats++;
                IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf<TIMELINE_BEAT_PROPERTIES>());
                try
                {
                    Marshal.StructureToPtr(props, p, false);
                    callback(EVENT_CALLBACK_TYPE.TIMELINE_BEAT, new EventInstance { handle = id }, p);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        static readonly Dictionary<int, Event> live = new Dictionary<int, Event>();
        static int lastId;
        static bool hooked;

        public static IEnumerable<string> Playing => live.Values.Where(e => e.playing).OrderBy(e => e.id).Select(e => e.path).ToList();

        public static EventInstance Create(string path, float length)
        {
            if (!hooked)
            {
                hooked = true;
                Host.FrameStarted += Tick;
                Host.Resetting += Reset;
            }
            var e = new Event { id = ++lastId, path = path ?? "", length = length };
            live[e.id] = e;
            return new EventInstance { handle = e.id };
        }

        public static Event Get(int handle)
        {
            return live.TryGetValue(handle, out Event e) && !e.released ? e : null;
        }

        public static void Release(int handle)
        {
            Event e = Get(handle);
            if (e == null)
            {
                return;
            }
            e.released = true;
            if (e.playing)
            {
                e.remaining = Math.Min(e.remaining, PlayOutTime);
            }
            else
            {
                live.Remove(handle);
            }
        }

        static void Tick()
        {
            float dt = Time.unscaledDeltaTime;
            foreach (Event e in live.Values.ToList())
            {
                if (!e.playing)
                {
                    continue;
                }
                if (e.callback != null && (e.callbackMask & EVENT_CALLBACK_TYPE.TIMELINE_BEAT) != 0)
                {
                    while (e.playing && e.clock + 1e-4f >= e.beats * BeatLength)
                    {
                        e.Beat();
                    }
                }
                e.clock += dt;
                e.remaining -= dt;
                if (e.remaining <= 0f)
                {
                    e.Stop();
                }
            }
        }

        static void Reset()
        {
            Host.FrameStarted -= Tick;
            Host.Resetting -= Reset;
            hooked = false;
            live.Clear();
        }
    }
}
