// Stand-in for the engine's player loop and scene loading. Stand-in API, not part of the engine:
// the host and the tests drive the program through it (RunFrame / Run, RegisterLevel, LoadLevel,
// CreatePrefab, Reset). Each frame: Time advances by 1/targetFrameRate, then Start for scripts not
// started yet, Update, coroutines (null = next frame, WaitForSeconds by Time.time, a nested routine
// or Coroutine ends first), LateUpdate, OnGUI once for each key pressed or released, WaitForEndOfFrame
// coroutines, pending Destroys, a pending level load, Input.EndFrame; then the quit request is handled.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Every live GameObject (scene objects and prefab assets) and script, in creation order.
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static bool s_InFrame;

        class Level
        {
            public string name;
            public Action build;
        }

        static readonly Dictionary<int, Level> s_Levels = new Dictionary<int, Level>();
        static int s_PendingLevel = -1;

        public static bool HasQuit { get; private set; }

        internal static void QueueDestroy(Object obj)
        {
            s_PendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            // Destroying may queue more (OnDestroy destroying other objects).
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in batch)
                    Object.DestroyNow(obj);
            }
        }

        public static void RunFrame()
        {
            ProcessDestroys();
            s_InFrame = true;
            try
            {
                Time.Advance(1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60));

                MonoBehaviour[] scripts = s_Behaviours.ToArray();
                foreach (MonoBehaviour mb in scripts)
                {
                    if (!mb.m_Destroyed && mb.m_EnabledNotified && !mb.m_Started)
                    {
                        mb.m_Started = true;
                        Messages.Call(mb, "Start");
                    }
                }

                CallStarted(s_Behaviours.ToArray(), "Update");

                foreach (Coroutine c in s_Coroutines.ToArray())
                {
                    if (c.ReadyAfterUpdate())
                        c.Step();
                }

                CallStarted(s_Behaviours.ToArray(), "LateUpdate");

                // OnGUI gets one event for each key pressed or released this frame.
                foreach (Event e in Input.KeyEvents())
                {
                    Event.current = e;
                    CallStarted(s_Behaviours.ToArray(), "OnGUI");
                }
                Event.current = null;

                foreach (Coroutine c in s_Coroutines.ToArray())
                {
                    if (c.WaitsForEndOfFrame)
                        c.Step();
                }

                ProcessDestroys();
                if (s_PendingLevel >= 0)
                {
                    int level = s_PendingLevel;
                    s_PendingLevel = -1;
                    DoLoadLevel(level);
                }
            }
            finally
            {
                s_InFrame = false;
            }
            Input.EndFrame();
            Compact();

            if (Application.quitRequested && !HasQuit)
            {
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (!mb.m_Destroyed && !mb.m_GameObject.m_IsAsset)
                        Messages.Call(mb, "OnApplicationQuit");
                }
                if (Application.quitRequested)
                    HasQuit = true;
            }
        }

        static void CallStarted(MonoBehaviour[] scripts, string message)
        {
            foreach (MonoBehaviour mb in scripts)
            {
                if (!mb.m_Destroyed && mb.m_EnabledNotified && mb.m_Started)
                    Messages.Call(mb, message);
            }
        }

        static void Compact()
        {
            s_GameObjects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // Runs frames until the program quits (or maxSeconds pass); in real time each frame takes
        // 1/targetFrameRate seconds of the clock.
        public static void Run(bool realTime, float maxSeconds = float.PositiveInfinity)
        {
            Stopwatch clock = Stopwatch.StartNew();
            float startTime = Time.time;
            double next = 0;
            while (!HasQuit)
            {
                RunFrame();
                if (!realTime)
                {
                    if (Time.time - startTime >= maxSeconds)
                        break;
                    continue;
                }
                double now = clock.Elapsed.TotalSeconds;
                if (now >= maxSeconds)
                    break;
                next += 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                if (next < now)
                    next = now;
                else
                    Thread.Sleep(TimeSpan.FromSeconds(next - now));
            }
        }

        public static void RegisterLevel(int index, string name, Action build)
        {
            Level level = new Level();
            level.name = name;
            level.build = build;
            s_Levels[index] = level;
        }

        // Loading waits for the end of the frame when asked during one.
        public static void LoadLevel(int index)
        {
            if (s_InFrame)
                s_PendingLevel = index;
            else
                DoLoadLevel(index);
        }

        public static void LoadLevel(string name)
        {
            foreach (KeyValuePair<int, Level> pair in s_Levels)
            {
                if (pair.Value.name == name)
                {
                    LoadLevel(pair.Key);
                    return;
                }
            }
            Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
        }

        static void DoLoadLevel(int index)
        {
            Level level;
            if (!s_Levels.TryGetValue(index, out level))
            {
                Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            ProcessDestroys();
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_IsAsset && !go.m_DontDestroyOnLoad)
                    Object.DestroyNow(go);
            }
            Compact();
            Time.ResetLevelTime();
            level.build();
        }

        // A prefab asset: an object outside the scene that Instantiate copies into it. It and its
        // children are never active in hierarchy, so their scripts get no messages.
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_IsAsset = true;
            return go;
        }

        // Destroys every object and clears the loop's state (levels, quit, resources loaded), for
        // tests.
        public static void Reset()
        {
            s_PendingDestroy.Clear();
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                    Object.DestroyNow(go);
            }
            foreach (Coroutine c in s_Coroutines)
                c.m_Done = true;
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Levels.Clear();
            s_PendingLevel = -1;
            s_InFrame = false;
            HasQuit = false;
            Application.quitRequested = false;
            Resources.ClearCache();
        }
    }
}
