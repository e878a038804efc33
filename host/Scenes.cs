using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        public static void RegisterAll()
        {
            SceneManager.Register("Splash", BuildSplash);
            SceneManager.Register("GameFlow", BuildGameFlow);
        }

        static void BuildSplash()
        {
            new GameObject("Splash").AddComponent<Splash>();
        }

        static void BuildGameFlow()
        {
        }
    }
}
