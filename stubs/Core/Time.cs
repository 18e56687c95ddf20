// Stand-in for the Unity engine (not the engine): Time, Debug and Application.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Time
    {
        // Kept in double so long runs do not drift; the engine loop (Engine.Step) advances them.
        internal static double time_, deltaTime_, unscaledTime_, unscaledDeltaTime_, fixedTime_, realtime_;
        internal static float timeScale_ = 1f;
        public static float time => (float)(Engine.inFixedStep ? fixedTime_ : time_);
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : (float)deltaTime_;
        public static float unscaledTime => (float)unscaledTime_;
        public static float unscaledDeltaTime => (float)unscaledDeltaTime_;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal const float maximumDeltaTime = 1f / 3f;
        public static float timeScale
        {
            get => timeScale_;
            set { if (value < 0f || value > 100f) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); else timeScale_ = value; }
        }
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time_ = deltaTime_ = unscaledTime_ = unscaledDeltaTime_ = fixedTime_ = realtime_ = 0;
            timeScale_ = 1f; fixedDeltaTime = 0.02f; frameCount = 0;
        }
    }

    public static partial class Debug
    {
        // Host part: every logged line (warnings prefixed "Warning: ", errors "Error: ", exceptions
        // "Exception: "), for the host to print and clear, and whether lines also go to the console.
        public static readonly List<string> Logged = new List<string>();
        public static bool Echo = true;

        static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            lock (Logged) Logged.Add(line);
            if (Echo) Console.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception)
        {
            lock (Logged) Logged.Add("Exception: " + exception.GetType().Name + ": " + exception.Message);
            if (Echo) Console.WriteLine("Exception: " + exception);
        }
    }

    public static partial class Application
    {
        public static bool isPlaying => true;
    }
}
