// Stands in for the Unity engine's player loop, input, clock and application. The frames are run
// by the stand-in-only Engine.RunFrame, and advance a simulated clock, 60 a second, so a run
// never sleeps and repeats exactly.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Stand-in only: what the host and the tests call to drive the engine.
    public static class Engine
    {
        public const int FramesPerSecond = 60;

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static int Frames;

        // Set by Application.Quit; the host then ends.
        public static bool QuitRequested { get; internal set; }

        // Runs one frame with these keys pressed on it: Update on each live behaviour, in the
        // order they were added.
        public static void RunFrame(params KeyCode[] keys)
        {
            Frames++;
            Down.UnionWith(keys);
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b != null) b.Send("Update");
            }
            Down.Clear();
        }

        internal static IEnumerable<Component> LiveComponents()
        {
            foreach (GameObject go in GameObjects)
            {
                foreach (Component c in go.Components) yield return c;
            }
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Engine.Down.Contains(key); }
    }

    // The keys that the mod and the game read. The digit rows are each contiguous.
    public enum KeyCode
    {
        Space, Return, KeypadEnter, Backspace,
        UpArrow, DownArrow, LeftArrow, RightArrow, Home, End,
        A, H, I, R, S, LeftBracket, RightBracket,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
    }

    public static class Time
    {
        public static float realtimeSinceStartup { get { return (float)Engine.Frames / Engine.FramesPerSecond; } }
        public static float time { get { return realtimeSinceStartup; } }
    }

    public enum RuntimePlatform { WindowsPlayer, LinuxPlayer }

    public static class Application
    {
        public static string unityVersion { get { return "stand-in"; } }

        public static RuntimePlatform platform
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
        }

        // The program's own folder.
        public static string persistentDataPath { get { return AppContext.BaseDirectory; } }

        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    }

    public static class Random
    {
        // A fixed seed, so that runs repeat.
        private static readonly System.Random _rng = new System.Random(20261213);

        public static float value { get { return (float)_rng.NextDouble(); } }
    }
}
