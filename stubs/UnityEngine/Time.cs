// Stand-in for the Unity engine's Time (UnityEngine): the frame clock. The frame loop
// (EngineHost, stand-in) moves it with Advance once per frame; realtimeSinceStartup is the real
// clock since the program started.
using System.Diagnostics;

namespace UnityEngine
{
    public sealed class Time
    {
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        static float _time;
        static float _deltaTime;
        static float _fixedDeltaTime = 0.02f;
        static float _timeSinceLevelLoad;
        static int _frameCount;

        public static float time { get { return _time; } }
        public static float deltaTime { get { return _deltaTime; } }
        public static float fixedDeltaTime { get { return _fixedDeltaTime; } }
        public static float timeSinceLevelLoad { get { return _timeSinceLevelLoad; } }
        public static int frameCount { get { return _frameCount; } }
        public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }

        // Stand-in API (contract with EngineHost): one frame of dt seconds has passed.
        public static void Advance(float dt)
        {
            _deltaTime = dt;
            _time += dt;
            _timeSinceLevelLoad += dt;
            _frameCount++;
        }

        // Stand-in API (contract with EngineHost): a level was loaded.
        public static void ResetLevelTime()
        {
            _timeSinceLevelLoad = 0f;
        }
    }
}
