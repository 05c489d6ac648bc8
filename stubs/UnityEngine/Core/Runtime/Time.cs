// Stand-in for the Unity engine (UnityEngine.Time): not Unity's code. Frame time is simulated: each
// frame of UnityEngine.StandIn.Engine advances it by a fixed step (Engine.FrameDeltaTime) times
// timeScale. realtimeSinceStartup advances by that step each frame too, plus the wall-clock time
// spent inside the frame, so that it never stands still.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;
        private static readonly Stopwatch s_FrameClock = new Stopwatch();

        internal static double s_Time;
        internal static float s_DeltaTime;
        internal static double s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static double s_FixedTime;
        internal static double s_FixedUnscaledTime;
        internal static double s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        internal static double s_RealtimeBase;
        internal static float s_SmoothDeltaTime;

        public static float time
        {
            get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
        }

        public static float deltaTime
        {
            get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledTime
        {
            // Inside FixedUpdate this stub still gives the frame's unscaled time, unlike Unity,
            // which gives fixedUnscaledTime there.
            get { return (float)s_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            // This also stays the frame's value inside FixedUpdate, unlike Unity, which gives
            // fixedUnscaledDeltaTime there.
            get { return s_UnscaledDeltaTime; }
        }

        public static float smoothDeltaTime
        {
            get { return s_SmoothDeltaTime; }
        }

        internal static double TimeDouble
        {
            get { return s_InFixedStep ? s_FixedTime : s_Time; }
        }

        public static float fixedTime
        {
            get { return (float)s_FixedTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(s_Time - s_LevelLoadTime); }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)(s_RealtimeBase + s_FrameClock.Elapsed.TotalSeconds); }
        }

        /// <summary>Starts a frame: simulated time moves by the step; real time by at least the step.</summary>
        internal static void BeginFrame(float step)
        {
            double realNow = s_RealtimeBase + s_FrameClock.Elapsed.TotalSeconds;
            s_RealtimeBase = System.Math.Max(s_RealtimeBase + step, realNow);
            s_FrameClock.Restart();
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_UnscaledTime += step;
            float scaled = System.Math.Min(step, maximumDeltaTime) * s_TimeScale;
            s_DeltaTime = scaled;
            s_Time += scaled;
            s_SmoothDeltaTime = s_SmoothDeltaTime == 0f ? scaled : s_SmoothDeltaTime + (scaled - s_SmoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_UnscaledTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_FixedTime = 0f;
            s_FixedUnscaledTime = 0f;
            s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_RealtimeBase = 0;
            s_SmoothDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
            s_FrameClock.Restart();
        }

        static Time()
        {
            s_FrameClock.Start();
        }
    }
}
