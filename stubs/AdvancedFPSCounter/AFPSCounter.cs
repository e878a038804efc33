// Stand-in for Advanced FPS Counter: a component in the scene that counts nothing on screen.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    public class AFPSCounter : MonoBehaviour
    {
        public static AFPSCounter Instance { get; private set; }

        public static AFPSCounter AddToScene()
        {
            if (Instance == null) Instance = new GameObject("Advanced FPS Counter").AddComponent<AFPSCounter>();
            return Instance;
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
