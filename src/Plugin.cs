using System;
using System.IO;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnfairFlipsAccess
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.example.unfairflipsaccess";
        public const string Name = "Unfair Flips Access";
        public const string Version = "0.3.0";

        private void Awake()
        {
            string dir;
            // Location can fail under some loaders; the working directory is used instead.
            try { dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
            catch { dir = "."; }
            // The log starts first so every later step, including speech setup, can record its
            // failure.
            ModLog.Init(dir);
            ModLog.Info(Name + " v" + Version + " starting. plugin dir: " + dir);
            ModLog.Info("Unity " + Application.unityVersion + ", platform " + Application.platform);

            // Speech is set up before the behaviour attaches so the first frame's keys can already
            // speak.
            Speech.Init();

            // The keyboard driver lives on the plugin's own GameObject.
            gameObject.AddComponent<AccessBehaviour>();

            // The wipe and the ending happen inside game code with nothing the
            // screen reader could hear. Hook the two methods underneath so the
            // player is told what was lost and why. The hook only announces.
            EndingWatcher.Install();

            // Cached game objects belong to a scene; drop them when a new one
            // loads.
            SceneManager.sceneLoaded += OnSceneLoaded;

            Speech.Say("Unfair Flips access " + Version + " loaded. Space flips the coin. " +
                       "The arrow keys read the game. Press H for the key list.",
                       interrupt: true);

            ModLog.Info(Name + " ready.");
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            try
            {
                ModLog.Info("scene loaded: " + scene.name + " -- invalidating cached roots");
                // Roots are dropped first so the resets that follow cannot read objects from the
                // old scene.
                GameBinding.Invalidate();
                Windowless.CoinSim.Reset();
                MessageWatcher.Reset();
                EndingWatcher.Reset();
                AccessBehaviour.OnSceneChanged();
            }
            catch (Exception e) { ModLog.Error("OnSceneLoaded", e); }
        }

        private void OnDestroy()
        {
            try
            {
                SceneManager.sceneLoaded -= OnSceneLoaded;
                EndingWatcher.Uninstall();
                Speech.Shutdown();
            }
            catch { }
        }
    }
}
