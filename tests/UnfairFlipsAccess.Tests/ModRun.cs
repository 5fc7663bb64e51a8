using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnfairFlipsAccess.Tests
{
    // The mod as the host joins it: the title scene, the plugin on a kept GameObject, frames with
    // keys. Each test gets its own plugin, log and save.
    public abstract class ModRun : IDisposable
    {
        protected readonly GameObject Manager;
        private int _heard;

        protected ModRun()
        {
            File.Delete(MetaManager.SavePath);
            SceneManager.LoadScene("Title", null);
            Manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(Manager);
            Manager.AddComponent<Plugin>();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Manager);
            File.Delete(MetaManager.SavePath);
        }

        protected static string LogPath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "UnfairFlipsAccess.log"); }
        }

        protected static CoinFlip Coin { get { return UnityEngine.Object.FindObjectOfType<CoinFlip>(); } }

        // Loads the game's scene, from a save when one is given, and lets the mod bind to it.
        protected void Play(string save = null)
        {
            if (save != null) File.WriteAllText(MetaManager.SavePath, save);
            SceneManager.LoadScene(GameScene.Name, GameScene.Build);
            Wait(1);
        }

        // Each key on a frame of its own, then a second of frames; returns what was spoken.
        protected string[] Press(params KeyCode[] keys)
        {
            foreach (KeyCode k in keys) Engine.RunFrame(k);
            Wait(1);
            return Heard();
        }

        protected void Wait(float seconds)
        {
            for (int i = 0; i < seconds * Engine.FramesPerSecond; i++) Engine.RunFrame();
        }

        // Every line the mod has spoken since this plugin loaded.
        protected static List<string> Spoken()
        {
            const string mark = "[speak-no-tolk] ";
            return File.ReadAllLines(LogPath).Where(l => l.Contains(mark))
                .Select(l => l.Substring(l.IndexOf(mark, StringComparison.Ordinal) + mark.Length)).ToList();
        }

        // The lines spoken since the last call.
        protected string[] Heard()
        {
            List<string> all = Spoken();
            string[] news = all.Skip(_heard).ToArray();
            _heard = all.Count;
            return news;
        }
    }
}
