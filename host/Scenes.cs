// The start (host): the program's two scenes, built as SceneBuilder describes, with the values only
// the scenes held (the design database, the list item prefabs) set here in their plainest form.
using System;
using UnityEngine;

public static class Scenes
{
    /// <summary>Registers the motion editor (level 0) and the skeleton editor with the engine.</summary>
    public static void Register()
    {
        EngineHost.RegisterLevel(0, "MotionEditor", () => BuildMotionEditor());
        EngineHost.RegisterLevel((int)Scene.SkeletonEditor, "SkeletonEditor", () => BuildSkeletonEditor());
    }

    static readonly Type[] _sceneTypes = {
        typeof(MotionModelController), typeof(MotionPlayer), typeof(MotionPacketCommander), typeof(MotionStringCommander),
    };

    public static GUIMain BuildMotionEditor()
    {
        SceneBuilder scene = new SceneBuilder("MotionEditor", _sceneTypes);
        GUIMain main = scene.Add<GUIMain>();
        scene.Activate();
        return main;
    }

    public static SkeletonEditorGUI BuildSkeletonEditor()
    {
        SceneBuilder scene = new SceneBuilder("SkeletonEditor", _sceneTypes);
        SkeletonEditorGUI main = scene.Add<SkeletonEditorGUI>();
        scene.Activate();
        return main;
    }
}
