// Stands in for the Unity engine's scene loading. Scenes are built by code handed to the
// stand-in-only LoadScene(name, build); no scene file exists.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; private set; }

        internal Scene(string name) : this() { this.name = name; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Stand-in only: destroys every object not kept with DontDestroyOnLoad, builds the new
        // scene's objects, then raises sceneLoaded.
        public static void LoadScene(string name, Action build)
        {
            foreach (GameObject go in Engine.GameObjects.ToArray())
            {
                if (!go.Kept) Object.Destroy(go);
            }
            if (build != null) build();
            if (sceneLoaded != null) sceneLoaded(new Scene(name), LoadSceneMode.Single);
        }
    }
}
