// Stand-in for Unity's Time: advances by a fixed step each frame so that runs repeat.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Each clock advances by this fixed step per frame instead of by measured real time as in
        /// Unity, and neither maximumDeltaTime nor captureFramerate affects the step.
        /// </summary>
        public const float Step = 1f / 30f;
        static float sceneStart;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get { return Step; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = Step;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - sceneStart; } }
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance()
        {
            frameCount++;
            deltaTime = Step * timeScale;
            time += deltaTime;
            unscaledTime += Step;
            realtimeSinceStartup += Step;
        }

        internal static void OnSceneLoaded() { sceneStart = time; }
    }
}
