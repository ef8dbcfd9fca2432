/*
 * Implements the same commander operations over a line-based text protocol on the bluetooth link.
 * Edit and download sessions start and end through PlatformPluginsManager requests. Pose, offset
 * and torque calls each send one text command, such as go, Get, OSet, OGet, on or off, and parse
 * the reply through ReadReturePose into an id-indexed array. Results are copied out per requested
 * id, so ids must fit that array, and callers' output arrays must hold at least ids.Length values.
 * prevOffset remembers the last offset sent per id, so unchanged offsets are not resent.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MotionStringCommander : MotionCommanderBase
{
    /// <summary>
    /// Scene-wide instance, found lazily by Instance.
    /// </summary>
    private static MotionStringCommander _instance = null;

    /// <summary>
    /// Searches the scene on each access while none is found, logging an error and returning null
    /// if absent.
    /// </summary>
    public static MotionStringCommander Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(MotionStringCommander)) as MotionStringCommander;
                if (_instance == null)
                {
                    Debug.LogError("Problem during the creation of " + typeof(MotionStringCommander).ToString());
                }
            }
            return _instance;
        }
    }

    public bool debugNow;

    /// <summary>
    /// Last encoded offset sent per id, used by SetOffset to skip ids whose value has not changed;
    /// it starts from MotionCompiler.InvalidPose.
    /// </summary>
    private int[] prevOffset = MotionCompiler.InvalidPose;

    /// <summary>
    /// On success, takes the controller name and version from the first two ControllerInfo entries
    /// and builds Joints from JointsInfo; on failure, both names are blanked.
    /// </summary>
    protected override IEnumerator OnStartEditing()
    {
        yield return StartCoroutine(PlatformPluginsManager.Instance.RequestStartStringEdit());
        if (PlatformPluginsManager.Instance.IsSucceedStartStringEdit)
        {
            MotionCommanderBase.ControllerName = PlatformPluginsManager.Instance.ControllerInfo[0];
            VersionName = PlatformPluginsManager.Instance.ControllerInfo[1];

            _Checkjoint(PlatformPluginsManager.Instance.JointsInfo);
            _enteringEditModeInSucceed = true;
        }
        else
        {
            MotionCommanderBase.ControllerName = string.Empty;
            VersionName = string.Empty;

            _enteringEditModeInSucceed = false;
        }
    }

    protected override IEnumerator OnExitEditing()
    {
        yield return StartCoroutine(PlatformPluginsManager.Instance.RequestExitStringEdit());
    }

    /// <summary>
    /// Download entry and exit simply relay the platform layer's string download requests and keep
    /// their success flags for the base class.
    /// </summary>
    protected override IEnumerator OnStartDownloading()
    {
        yield return StartCoroutine(PlatformPluginsManager.Instance.RequestStartStringDownload());
        _enteringBootloaderIsSucceed = PlatformPluginsManager.Instance.IsSucceedStartStringDownload;
    }

    protected override IEnumerator OnExitDownloading()
    {
        yield return StartCoroutine(PlatformPluginsManager.Instance.RequestExitStringDownload());
        _enteringBootloaderIsSucceed = PlatformPluginsManager.Instance.IsSucceedExitStringDownload;
    }

    /// <summary>
    /// Downloads the motion with no page delay; only if that succeeded does it send "play 2" and
    /// fire onRPlay.
    /// </summary>
    protected override IEnumerator OnRPlay(MemoryStream stream, int pageCount)
    {
        yield return StartCoroutine(OnDownload(stream, 2, pageCount, 0.0f));

        IsBusy = true;
        if (_pageDownloadIsSucceed)
        {
            if (PlatformPluginsManager.bluetooth.WriteLineSafe("play 2"))
            {
                if (onRPlay != null) onRPlay();
            }
            else
            {
                OnError(COMM_RESULT.TX_FAIL);
            }
        }
        IsBusy = false;
    }

    /// <summary>
    /// Stop is a single byte 27 written without waiting for a reply.
    /// </summary>
    protected override IEnumerator OnRStop()
    {
        IsBusy = true;
        if (PlatformPluginsManager.bluetooth.WriteSafe(new byte[] { 27 }, 1, PlatformPluginsManager.Instance.debugNow))
        {
            if (onRStop != null) onRStop();
        }
        else
        {
            OnError(COMM_RESULT.TX_FAIL);
        }
        IsBusy = false;
        yield break;
    }

    /// <summary>
    /// Exit is an empty line; success only means the write went out.
    /// </summary>
    protected override IEnumerator OnRExit()
    {
        IsBusy = true;
        if (PlatformPluginsManager.bluetooth.WriteLineSafe(string.Empty))
        {
            if (onRExit != null) onRExit();
        }
        else
        {
            OnError(COMM_RESULT.TX_FAIL);
        }
        IsBusy = false;
        yield break;
    }

    /// <summary>
    /// Builds a go command with 26 fields, one per id slot. A slot below zero is sent as "----",
    /// others as decimal numbers; for ids {2} and pose {512}, the third field is 512. The reply is
    /// parsed by slot and copied back per requested id.
    /// </summary>
    public override IEnumerator SetPose(int[] ids, int[] pose, CoroutineIntArray returnPose)
    {
        int[] sendPose = MotionCompiler.InvalidPose;
        CoroutineIntArray received = new CoroutineIntArray(MotionCompiler.InvalidPose);
        for (int i = 0; i < ids.Length; ++i)
        {
            sendPose[ids[i]] = pose[i];
        }
        StringBuilder command = new StringBuilder("go");
        for (int i = 0; i < 26; ++i)
        {
            if (sendPose[i] < 0)
            {
                command.Append(" ----");
            }
            else
            {
                command.Append(" " + sendPose[i]);
            }
        }
        PlatformPluginsManager.bluetooth.SetReadTimeout(1500);
        PlatformPluginsManager.bluetooth.DiscardInBuffer(debug: false);
        if (!PlatformPluginsManager.bluetooth.WriteLineSafe(command.ToString(), debugNow))
        {
            OnError(COMM_RESULT.TX_FAIL);
        }
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadReturePose(received));
        for (int i = 0; i < ids.Length; ++i)
        {
            returnPose.data[i] = received.data[ids[i]];
        }
    }

    /// <summary>
    /// Sends "Get" and copies the reply's slot for each requested id into returnPose in call order.
    /// </summary>
    public override IEnumerator GetPose(int[] ids, CoroutineIntArray returnPose)
    {
        CoroutineIntArray received = new CoroutineIntArray(MotionCompiler.InvalidPose);
        PlatformPluginsManager.bluetooth.SetReadTimeout(1500);
        PlatformPluginsManager.bluetooth.DiscardInBuffer(debug: false);
        if (!PlatformPluginsManager.bluetooth.WriteLineSafe("Get", debugNow))
        {
            OnError(COMM_RESULT.TX_FAIL);
        }
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadReturePose(received));
        for (int i = 0; i < ids.Length; ++i)
        {
            returnPose.data[i] = received.data[ids[i]];
        }
    }

    /// <summary>
    /// Sends one OSet line per id whose encoded offset differs from the last one sent. For id 3 and
    /// offset -5 the line is "OSet 3 1029", since negatives are stored as 1024 minus the value. The
    /// reply is read into a single-slot buffer before the next id is sent.
    /// </summary>
    public override IEnumerator SetOffset(int[] ids, int[] offsetPose)
    {
        CoroutineIntArray received = new CoroutineIntArray(1);
        PlatformPluginsManager.bluetooth.SetReadTimeout(1500);
        PlatformPluginsManager.bluetooth.DiscardInBuffer(debug: false);
        for (int i = 0; i < ids.Length; ++i)
        {
            received.data[0] = 0;
            int id = ids[i];
            int binary = ((offsetPose[i] < 0) ? (1024 - offsetPose[i]) : offsetPose[i]);
            if (prevOffset[id] != binary)
            {
                if (!PlatformPluginsManager.bluetooth.WriteLineSafe($"{"OSet"} {id:d} {binary:d}"))
                {
                    OnError(COMM_RESULT.TX_FAIL);
                }
                yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadReturePose(received));
                prevOffset[id] = binary;
            }
        }
    }

    /// <summary>
    /// Sends "OGet" and copies the slots of the requested ids into pose; the reply buffer starts
    /// from MotionCompiler.ZeroPose.
    /// </summary>
    public override IEnumerator GetOffset(int[] ids, CoroutineIntArray pose)
    {
        CoroutineIntArray received = new CoroutineIntArray(MotionCompiler.ZeroPose);
        PlatformPluginsManager.bluetooth.SetReadTimeout(1500);
        PlatformPluginsManager.bluetooth.DiscardInBuffer(debug: false);
        if (!PlatformPluginsManager.bluetooth.WriteLineSafe("OGet", debugNow))
        {
            OnError(COMM_RESULT.TX_FAIL);
        }
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadReturePose(received));
        for (int i = 0; i < ids.Length; ++i)
        {
            pose.data[i] = received.data[ids[i]];
        }
    }

    /// <summary>
    /// Sends "on" or "off" followed by the ids, for example "off 1 4", and parses the reply
    /// straight into retVal.
    /// </summary>
    public override IEnumerator TorqueOnOff(int[] ids, bool onOff, CoroutineIntArray retVal)
    {
        StringBuilder command = new StringBuilder((!onOff) ? "off" : "on");
        for (int i = 0; i < ids.Length; ++i)
        {
            command.Append(" " + ids[i]);
        }
        PlatformPluginsManager.bluetooth.SetReadTimeout(1500);
        PlatformPluginsManager.bluetooth.DiscardInBuffer(debug: false);
        if (!PlatformPluginsManager.bluetooth.WriteLineSafe(command.ToString(), debugNow))
        {
            OnError(COMM_RESULT.TX_FAIL);
        }
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadReturePose(retVal));
    }

    /// <summary>
    /// Rebuilds Joints from the edit-start reply. Each entry is split with Tool.SplitColon; the
    /// first part must parse as an id, and the second is cut to three characters, so "310B" becomes
    /// 310. Only ids below 26 whose model has a name are added.
    /// </summary>
    private void _Checkjoint(string[] responseCommand)
    {
        Joints.Clear();

        foreach (string s in responseCommand)
        {
            string[] tmp = Tool.SplitColon(s);

            int id = -1;
            if (Int32.TryParse(tmp[0], out id))
            {
                if (tmp[1].Length != 3) // "310B" 처럼 읽어오기 때문에 길이를 검사하여 유효하지 않으면 3자리 값으로 변환함
                {
                    tmp[1] = tmp[1].Remove(3);
                }

                int modelCode = Int32.Parse(tmp[1]);

                // On a controller named "CM-200", every joint takes the name for model -1,
                // whatever its code.
                string partName = MotionCommanderBase.ControllerName == "CM-200" ? MotionCompiler.GetModelName(-1) : MotionCompiler.GetModelName(modelCode);
                if (!string.IsNullOrEmpty(partName) && id < 26)
                {
                    Joints.Add(new Motion2.Joint(id, partName));
                }
            }
        }

        Debug.Log(MotionCommanderBase.ControllerName + " - Find Joint Count : " + Joints.Count);
    }
}
