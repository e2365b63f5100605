// Stand-in for Unity's scene manager: LoadScene takes effect at the end of the frame (EngineHost),
// destroying every root not kept by DontDestroyOnLoad, then raises sceneLoaded, in whose handler
// the host builds the new scene's root objects (scene files are not written).
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() { return EngineHost.Roots().Where(r => !r.keepOnLoad).ToArray(); }
    }

    public static class SceneManager
    {
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() { return new Scene { name = EngineHost.sceneName }; }
        public static void LoadScene(string sceneName) { EngineHost.LoadScene(sceneName); }
    }
}
