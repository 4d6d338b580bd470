// Stand-in for the Unity engine (UnityEngine.dll): scene management. Scenes are not part of the project, so
// loading one only records it as the active scene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string active = string.Empty;

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        public static void LoadScene(string sceneName)
        {
            active = sceneName;
            Debug.Log("LoadScene " + sceneName);
        }
    }
}
