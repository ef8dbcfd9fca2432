// The start: builds the motion editor's scene (or the scene SCENE names, e.g. GUIExample) the way
// loading it in Unity would, then runs its frames in real time until the program quits. A file
// argument is read by GUIMainBase itself.
using System;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        Scenes.Register();
        EngineHost.LoadLevel(Environment.GetEnvironmentVariable("SCENE") ?? "MotionEditor");
        EngineHost.Run(true);
    }
}
