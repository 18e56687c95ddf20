// Stand-in for the Unity engine (not the engine): Time, Debug and Application.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Time
    {
        // Kept in double so long runs do not drift; the engine loop (Engine.Step) advances them.
        internal static double time_, deltaTime_, unscaledTime_, unscaledDeltaTime_, fixedTime_, realtime_, levelLoadTime_;
        internal static float timeScale_ = 1f;
        public static float time => (float)(Engine.inFixedStep ? fixedTime_ : time_);
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : (float)deltaTime_;
        public static float unscaledTime => (float)unscaledTime_;
        public static float unscaledDeltaTime => (float)unscaledDeltaTime_;
        public static float fixedTime => (float)fixedTime_;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale
        {
            get => timeScale_;
            set { if (value < 0f) throw new ArgumentException("Time.timeScale can't be negative"); timeScale_ = value; }
        }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)realtime_;
        public static double realtimeSinceStartupAsDouble => realtime_;
        public static float timeSinceLevelLoad => (float)(time_ - levelLoadTime_);
        public static bool inFixedTimeStep => Engine.inFixedStep;

        internal static void Reset()
        {
            time_ = deltaTime_ = unscaledTime_ = unscaledDeltaTime_ = fixedTime_ = realtime_ = levelLoadTime_ = 0;
            timeScale_ = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; frameCount = 0;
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
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception)
        {
            lock (Logged) Logged.Add("Exception: " + exception.GetType().Name + ": " + exception.Message);
            if (Echo) Console.WriteLine("Exception: " + exception);
        }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, OSXPlayer = 1 }

    public static partial class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static void Quit() { }
        public static void Quit(int exitCode) { }
    }
}
