/*
 * Places up to three Motion3DModel instances in the scene and switches between them. The main
 * model is built on every platform. The initial and offset models share one pair of offset roots,
 * get their own materials, and are built only on computers. InitializeAsync is the setup
 * coroutine; the switch, emulator and rotation calls check that the models exist and do nothing
 * beforehand. Each model object is reparented under a root, given the root's layer and reset to
 * identity before its model is constructed, because the model reads layers while building its
 * joints.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class MotionModelController : MonoBehaviour
{
    public Root3D root3D;
    public Transform respawn;

    #region serializevars

    [SerializeField] private GameObject _floorObject;
    [SerializeField] private GameObject _mainBaseRoot;
    [SerializeField] private GameObject _offsetBaseRoot;
    [SerializeField] private GameObject _mainExtensionRoot;
    [SerializeField] private GameObject _offsetExtensionRoot;
    [SerializeField] private Material   _materialOffset1;
    [SerializeField] private Material   _materialOffset2;
    [SerializeField] private Material   _materialOffset2_1;
    [SerializeField] private Material   _indicatorMaterial;
    [SerializeField] private Material   _indicatorMaterial2;
    [SerializeField] private Transform  _showPoint;
    [SerializeField] private Transform  _hidePoint;

    #endregion

    public Motion3DModel    MainModel       { get; private set; }
    /// <summary>
    /// InitialModel trades places with MainModel at the show and hide points; the switch methods
    /// never move OffsetModel.
    /// </summary>
    public Motion3DModel    InitialModel    { get; private set; }
    public Motion3DModel    OffsetModel     { get; private set; }
    public Action           onLoad3DModel;

    /// <summary>
    /// Mobile needs only MainModel. Elsewhere all three must exist, so a computer load still in
    /// progress reads false.
    /// </summary>
    public bool             IsReady
    {
        get
        {
            if (PlatformPluginsManager.IsMobile)
            {
                return MainModel == null
                    ? false
                    : true
                    ;
            }

            return MainModel == null
                || InitialModel == null
                || OffsetModel == null
                ? false
                : true
                ;
        }
    }

    /// <summary>
    /// Set by InitializeAsync; decides whether the shown model is left to physics or kept
    /// kinematic.
    /// </summary>
    private bool    _isGravity;
    /// <summary>
    /// Slider positions in 0..1 are kept so each rotate call can rebuild the whole rotation from
    /// both axes.
    /// </summary>
    private float   _rollSliderValue;
    private float   _pitchSliderValue;

    /// <summary>
    /// Freezes both base roots before destroying the models. MainModel must be set, while the
    /// others may be null. The objects linger until the end of the frame because Destroy is
    /// deferred.
    /// </summary>
    public void Clear()
    {
        _mainBaseRoot.rigidbody.isKinematic = true;
        _offsetBaseRoot.rigidbody.isKinematic = true;

        MainModel.Destroy();
        if (InitialModel != null) InitialModel.Destroy();
        if (OffsetModel  != null) OffsetModel.Destroy();

        MainModel    = null;
        InitialModel = null;
        OffsetModel  = null;
    }
    
    public IEnumerator InitializeAsync(MotionObjectGroup motionObjects, Motion2 data,  bool gravity)
    {
        var enables     = data.Enables;
        var IDs         = data.ID1s;
        var changedIDs  = data.ID2s;
        var mirrorIDs   = data.MirrorIDs;

        // The floor is shown only when the main model has a base object.
        _floorObject.SetActive(motionObjects.main.Base != null);

        _isGravity = gravity;

        yield return StartCoroutine(_SetModelObjectAsync(motionObjects.main.Base,      _mainBaseRoot,      true));
        yield return StartCoroutine(_SetModelObjectAsync(motionObjects.main.Extension, _mainExtensionRoot, true));
        // Objects are placed before each model is built, and SetEnables then overrides the model's
        // all-enabled default.
        MainModel   = new Motion3DModel(data.version, motionObjects.main,      IDs, changedIDs, mirrorIDs);
        MainModel.SetEnables(enables);
        yield return null;

        if (PlatformPluginsManager.IsComputer)
        {
            yield return StartCoroutine(_SetModelObjectAsync(motionObjects.initial.Base,      _offsetBaseRoot,      true));
            yield return StartCoroutine(_SetModelObjectAsync(motionObjects.initial.Extension, _offsetExtensionRoot, true));
            InitialModel = new Motion3DModel(data.version, motionObjects.initial, IDs, changedIDs, mirrorIDs);
            InitialModel.SetEnables(enables);
            yield return null;
            // clearChilds is false because the offset objects share the offset roots with the
            // initial ones just placed, and clearing would destroy those.
            yield return StartCoroutine(_SetModelObjectAsync(motionObjects.offset.Base,      _offsetBaseRoot,      false));
            yield return StartCoroutine(_SetModelObjectAsync(motionObjects.offset.Extension, _offsetExtensionRoot, false));
            OffsetModel  = new Motion3DModel(data.version, motionObjects.offset,  IDs, changedIDs, mirrorIDs);
            OffsetModel.SetEnables(enables);
            yield return null;

            if (motionObjects.initial.Base != null)
            {
                // The base recolor is started without waiting and runs alongside the steps that
                // follow.
                _StartSetChildMaterialsRecursively(motionObjects.initial.Base.transform, _materialOffset1);
            }

            if (motionObjects.initial.Extension != null)
            {
                // Awaited so the indicator materials set next are not overwritten by the recursive
                // pass, which replaces every descendant renderer's materials.
                yield return _StartSetChildMaterialsRecursively(motionObjects.initial.Extension.transform, _materialOffset1);
                foreach (var tag in motionObjects.initial.Extension.GetComponentsInChildren<IndicatorTag>()) tag.renderer.material = _indicatorMaterial;
            }
            yield return null;

            if (motionObjects.offset.Base != null)
            {
                _StartSetChildMaterialsRecursively(motionObjects.offset.Base.transform, _materialOffset2);
            }

            if (motionObjects.offset.Extension != null)
            {
                yield return _StartSetChildMaterialsRecursively(motionObjects.offset.Extension.transform, _materialOffset2_1);
                foreach (var tag in motionObjects.offset.Extension.GetComponentsInChildren<IndicatorTag>()) tag.renderer.material = _indicatorMaterial2;
            }
            yield return null;
        }

        // Shows the main model and parks the initial one before listeners hear that loading
        // finished.
        SwitchMainModel();
        yield return null;

        if (onLoad3DModel != null) onLoad3DModel();
        yield return null;

        root3D.Refresh();
        yield return null;
    }

    #region private methods

    private Coroutine _StartSetChildMaterialsRecursively(Transform target, Material material)
    {
        return StartCoroutine(_AsyncSetChildMaterialsRecursively(target, material));
    }

    /// <summary>
    /// Walks depth first over the descendants of target, not target itself. It fills every material
    /// slot of each renderer with the one material and keeps the slot count.
    /// </summary>
    private IEnumerator _AsyncSetChildMaterialsRecursively(Transform target, Material material)
    {
        for (int i = 0, max = target.childCount; i < max; i++)
        {
            var right   = target.GetChild(i);
            var renderer = right.renderer;
            if (renderer != null)
            {
                var materials = new Material[renderer.sharedMaterials.Length];
                for (var j = 0; j < materials.Length; j++) materials[j] = material;
                renderer.sharedMaterials = materials;
            }

            yield return StartCoroutine(_AsyncSetChildMaterialsRecursively(right, material));
        }
    }

    #endregion

    public void SwitchMainModel()
    {
        if (MainModel           == null)    {   Debug.LogWarning("MainPoseModel is null");   return; }

        // RigidbodyActive sets isKinematic, so with gravity on, the shown model becomes
        // non-kinematic and moves under physics; without gravity it stays fixed.
        MainModel.RigidbodyActive    = !_isGravity;
        MainModel   .SetPosition(_showPoint.localPosition);

        if (InitialModel != null)
        {
            // The parked model is always kinematic so it does not move while hidden.
            InitialModel.RigidbodyActive     = true;
            InitialModel.SetPosition(_hidePoint.localPosition);
        }
    }

    public void SwitchOffsetModel()
    {
        if (MainModel       == null)    {   Debug.LogWarning("MainPoseModel is null");   return; }

        MainModel   .RigidbodyActive    = true;
        MainModel   .SetPosition(_hidePoint.localPosition);

        if (InitialModel!= null)
        {
            InitialModel.RigidbodyActive = !_isGravity;
            InitialModel.SetPosition(_showPoint.localPosition);
        }
    }

    /// <summary>
    /// Only the main model ever runs its emulator, and the others are forced off; nothing happens
    /// until IsReady.
    /// </summary>
    public void SetActiveEmulator(bool active)
    {
        if (IsReady)
        {
            MainModel   .EmulatorActive = active;
            if (InitialModel    != null) InitialModel.EmulatorActive    = false;
            if (OffsetModel     != null) OffsetModel .EmulatorActive    = false;
        }
    }

    /// <summary>
    /// Finishes in its first step; the coroutine form only lets InitializeAsync yield on it.
    /// </summary>
    private static IEnumerator _SetModelObjectAsync(GameObject modelObject, GameObject modelRoot, bool clearChilds)
    {
        if (clearChilds)
        {
            _ClearChilds(modelRoot.transform);
        }

        if (modelObject != null)
        {
            if (modelObject.transform.parent != modelRoot.transform)
            {
                modelObject.transform.parent = modelRoot.transform;
            }

            _SetLayer(modelObject, modelRoot.layer);
            _ResetTransform(modelObject.transform);
        }
        yield break;
    }

    private static void _SetLayer(GameObject go, int  layer)
    {
        if (go.layer != layer)
        {
            go.layer = layer;
        }

        // GetComponentsInChildren includes go itself but skips inactive children by default, so
        // inactive objects keep their old layer.
        var ts = go.GetComponentsInChildren<Transform>();
        foreach (var t in ts)
        {
            if (t.gameObject.layer != layer) t.gameObject.layer = layer;
        }
    }

    private static void _ClearChilds(Transform t)
    {
        // Children are collected before any is destroyed; Destroy is deferred, so they stay in the
        // hierarchy until the end of the frame.
        var gos = new List<GameObject>();
        for (var i = 0; i < t.childCount; i ++) gos.Add(t.GetChild(i).gameObject);
        foreach (var go in gos) GameObject.Destroy(go);
    }

    private static void _ResetTransform(Transform t)
    {
        if (t.localPosition != Vector3.zero)    t.localPosition = Vector3.zero;
        if (t.localRotation != Quaternion.identity) t.localRotation = Quaternion.identity;
        if (t.localScale    != Vector3.one)     t.localScale    = Vector3.one;
    }

    public void RotateRoll(float sliderValue)
    {
        _rollSliderValue = sliderValue;

        if (IsReady)
        {
            // A slider at 0.5 is level, and 0 and 1 give -180 and 180 degrees, so 0.75 gives 90.
            // Roll turns about x and pitch about z.
            MainModel.SetRotation(Quaternion.Euler(360f * (_rollSliderValue - 0.5f), 0 , 360f * (_pitchSliderValue - 0.5f)));
        }
    }

    public void RotatePitch(float sliderValue)
    {
        // Stored even when not ready, so it takes effect with the next rotate call after loading.
        _pitchSliderValue = sliderValue;

        if (IsReady)
        {
            MainModel.SetRotation(Quaternion.Euler(360f * (_rollSliderValue - 0.5f), 0, 360f * (_pitchSliderValue - 0.5f)));
        }
    }
}
