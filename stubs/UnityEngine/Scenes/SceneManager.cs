// Stand-in for the Unity engine: SceneManager with the one scene. LoadScene destroys everything
// not kept by DontDestroyOnLoad at the end of the frame and builds the scene again.
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex => 0;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();

        public static void LoadScene(int sceneBuildIndex) => Engine.RequestSceneLoad();
    }
}
