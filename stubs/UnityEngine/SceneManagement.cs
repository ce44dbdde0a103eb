// Stand-in for Unity's SceneManager: LoadScene ends the frame, destroys what is not
// DontDestroyOnLoad and calls the scene builder that the host registered (Engine.RegisterScene).
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get { return name != null; } }

        public bool IsValid() { return name != null; }

        public GameObject[] GetRootGameObjects()
        {
            return Engine.allGameObjects.Where(g => !g.destroyed && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        public static int sceneCount { get { return 1; } }

        public static Scene GetSceneAt(int index) { return new Scene { name = Engine.activeScene }; }

        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
    }
}
