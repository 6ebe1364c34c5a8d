// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// Application, Time and Debug.
using System;

namespace UnityEngine
{
    public static class Application
    {
        // Set by the host: builds the scene of the given name (called inside BeginScene/EndScene).
        public static Action<string> sceneBuilder;

        public static bool quitRequested { get; private set; }
        public static string loadedLevelName { get; internal set; }

        public static bool isEditor
        {
            get { return false; }
        }

        // Takes effect at the end of the current Step, or at once outside Step.
        public static void LoadLevel(string name)
        {
            EngineLoop.RequestLoad(name);
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }

        internal static void Reset()
        {
            quitRequested = false;
            loadedLevelName = null;
        }
    }

    public static class Time
    {
        internal static double sTime;

        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }

        public static float time
        {
            get { return (float)sTime; }
        }

        internal static void Reset()
        {
            sTime = 0;
            deltaTime = 0;
            timeScale = 1f;
            realtimeSinceStartup = 0;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("Error: " + message);
        }
    }
}
