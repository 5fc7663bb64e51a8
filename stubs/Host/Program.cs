// Stands in for the game's process, doing the host's part: BepInEx's chainloader adds the plugin
// to a GameObject kept across scenes, and Unity runs the frames. It starts on an empty title
// scene. Each line of standard input holds one or more KeyCode names, each pressed on a frame of
// its own; "play" loads the game's scene; "wait N" runs N more seconds. After each line it runs
// one second of frames. Every line the mod speaks (logged as "[speak-no-tolk] text") is printed as
// it appears. It ends at the end of input, or when the game quits.
using System;
using System.IO;
using System.Text;
using UnfairFlipsAccess;
using UnityEngine;
using UnityEngine.SceneManagement;

internal static class Program
{
    private const string SpeakMark = "[speak-no-tolk] ";

    private static StreamReader _log;

    private static void Main()
    {
        SceneManager.LoadScene("Title", null);
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
        string path = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "UnfairFlipsAccess.log");
        _log = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
        PrintSpoken();

        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "play") SceneManager.LoadScene(GameScene.Name, GameScene.Build);
            else if (words[0] == "wait" && words.Length == 2) RunSeconds(int.Parse(words[1]));
            else
            {
                foreach (string w in words)
                {
                    if (Array.IndexOf(Enum.GetNames(typeof(KeyCode)), w) >= 0) Frame((KeyCode)Enum.Parse(typeof(KeyCode), w));
                    else Console.Error.WriteLine("unknown key: " + w);
                }
            }
            RunSeconds(1);
        }
        UnityEngine.Object.Destroy(manager);
    }

    private static void RunSeconds(int seconds)
    {
        for (int i = 0; i < seconds * Engine.FramesPerSecond; i++) Frame();
    }

    private static void Frame(params KeyCode[] keys)
    {
        if (Engine.QuitRequested) return;
        Engine.RunFrame(keys);
        PrintSpoken();
    }

    // Prints the text of each speech line added to the mod's log since the last call. The mod
    // writes whole lines between frames, so the reader never stops inside one.
    private static void PrintSpoken()
    {
        string l;
        while ((l = _log.ReadLine()) != null)
        {
            int at = l.IndexOf(SpeakMark, StringComparison.Ordinal);
            if (at >= 0) Console.WriteLine(l.Substring(at + SpeakMark.Length));
        }
    }
}
