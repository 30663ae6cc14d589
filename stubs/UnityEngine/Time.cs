// Stand-in for UnityEngine.Time: the clock that EngineLoop advances one frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // There is no timeScale in this stub, so deltaTime always equals the unscaled step,
            // unlike Unity's.
            deltaTime = dt;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }
    }
}
