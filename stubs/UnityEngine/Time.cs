// Stand-in for the engine's Time: a frame is 1/60 s of unscaled time, deltaTime is that times timeScale, FixedUpdate
// runs in fixed 0.02 s steps of scaled time and sees the fixed step as deltaTime. A stand-in.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameStep = 1.0 / 60.0;
        const double FixedStep = 0.02;

        internal static double timeD;
        internal static double unscaledD;
        internal static double fixedD;
        internal static bool inFixedStep;
        static float scale = 1f;
        static float frameDelta;

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime => (float)FixedStep;

        public static float time => (float)(inFixedStep ? fixedD : timeD);

        public static float unscaledTime => (float)unscaledD;

        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = (float)FrameStep;
            frameDelta = (float)(FrameStep * scale);
            unscaledD += FrameStep;
            timeD += FrameStep * scale;
        }

        // Moves the fixed clock one step if scaled time has reached it.
        internal static bool NextFixedStep()
        {
            if (fixedD + FixedStep > timeD + 1e-9)
            {
                return false;
            }
            fixedD += FixedStep;
            return true;
        }

        internal static void Reset()
        {
            timeD = unscaledD = fixedD = 0;
            inFixedStep = false;
            scale = 1f;
            frameDelta = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }
}
