// Stand-in for the audio engine's engine integration (namespace FMODUnity): a stand-in.
// Creates and plays the stand-in events of FMOD.cs and lists what is playing for the player's `show`.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        // Paths of the events playing now: started instances, and one-shots for a second of unscaled time.
        public static IEnumerable<string> PlayingEvents => Events.Playing;

        public static EventInstance CreateInstance(string path)
        {
            return Events.Create(path, float.PositiveInfinity);
        }

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            EventInstance instance = Events.Create(path, Events.PlayOutTime);
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody2D rigidBody2D)
        {
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(this Vector3 position)
        {
            return new ATTRIBUTES_3D { position = new VECTOR { x = position.x, y = position.y, z = position.z } };
        }

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            return To3DAttributes(transform.position);
        }
    }

    // A snapshot ("snapshot:/...") plays until stopped; any other event plays once, like PlayOneShot.
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef]
        public string Event = "";

        private EventInstance instance;

        public void Play()
        {
            Stop();
            bool snapshot = Event != null && Event.StartsWith("snapshot:", StringComparison.Ordinal);
            instance = Events.Create(Event, snapshot ? float.PositiveInfinity : Events.PlayOutTime);
            instance.start();
        }

        public void Stop()
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance.clearHandle();
        }

        private void OnDestroy()
        {
            Stop();
        }
    }
}
