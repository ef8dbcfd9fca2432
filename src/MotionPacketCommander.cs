/*
 * Drives a robot controller over the bluetooth link with binary packet commands. Entering edit
 * mode pings the controller and then broadcasts a ping to collect the attached devices; after
 * that, pose, speed, torque and offset values are written with sync writes and read back with sync
 * reads, and play, stop and exit are single word writes to id 200. The ids found at edit start
 * fill Joints and the static idMask. Every parameter builder and _GetValues filters requested ids
 * against that mask, so OnStartEditing must have run first. A static 26-slot presentPosition
 * cache, indexed by joint id, holds the last pose read or sent and seeds the speed calculation in
 * SetPose.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MotionPacketCommander : MotionCommanderBase
{
    public enum DownloadType { BootLoader, WriteStream };

    /// <summary>
    /// Byte offsets in a protocol 2.0 packet: FF FF FD 00, id, length, instruction, then in a
    /// status the error byte at 8 and the parameters from 9 (a ping reply's model and version).
    /// </summary>
    public static class PacketIndex
    {
        public const int ID = 4, LENGTH_L = 5, LENGTH_H = 6, INSTRUCTION = 7;
        public const int P_ID = 4, P_MODEL_NUMBER_L = 9, P_MODEL_NUMBER_H = 10, P_VERSION = 11;
    }

    /// <summary>
    /// Scene-wide instance behind Instance; it is found lazily rather than assigned.
    /// </summary>
    private static MotionPacketCommander _instance = null;

    /// <summary>
    /// Searches the scene with FindObjectOfType on every access while no instance is found, logging
    /// an error and returning null if none exists.
    /// </summary>
    public static MotionPacketCommander Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(MotionPacketCommander)) as MotionPacketCommander;
                if (_instance == null)
                {
                    Debug.LogError("Problem during the creation of " + typeof(MotionPacketCommander).ToString());
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Model number of every device that answered the broadcast ping, in reply order, including id
    /// 200; cleared and refilled at each edit start.
    /// </summary>
    public List<int> motorList = new List<int>();

    /// <summary>
    /// Maps each replying id to its model number so SetPose can pick out model 350 joints; a
    /// duplicate id keeps the last reply's model.
    /// </summary>
    private Dictionary<int, int> modelById = new Dictionary<int, int>();

    public bool debugNow;

    /// <summary>
    /// Last known pose per joint id, shared by all instances; ids passed to SetPose and GetPose
    /// must be below 26 or indexing throws.
    /// </summary>
    private static int[] presentPosition = new int[26];

    /// <summary>
    /// Wakes the link with an empty line, then discards stale input with short waits between steps.
    /// It reuses a cached controller ping when one with a valid id exists, otherwise pings afresh.
    /// Only after a successful controller ping does it broadcast a ping, which rebuilds motorList,
    /// modelById, Joints and idMask.
    /// </summary>
    protected override IEnumerator OnStartEditing()
    {
        if (!PlatformPluginsManager.bluetooth.WriteLineSafe(string.Empty)) OnError(COMM_RESULT.TX_FAIL);
        yield return new WaitForSeconds(0.25f);

        PlatformPluginsManager.bluetooth.DiscardInBuffer();
        yield return new WaitForSeconds(0.25f);

        CoroutineCommResult commResult = new CoroutineCommResult();

        // A cached ping with id -1 counts as no controller, so it is pinged again.
        if (MotionCommanderBase.controllerPing == null || MotionCommanderBase.controllerPing.id == -1)
        {
            yield return StartCoroutine(PlatformPluginsManager.bluetooth.PingController(commResult));

            if(commResult.data == COMM_RESULT.RX_SUCCESS)
            {
                MotionCommanderBase.ControllerName = MotionCompiler.GetModelName(MotionCommanderBase.controllerPing.modelNumber);
                VersionName = MotionCommanderBase.controllerPing.firmwareVersion.ToString();
            }
        }
        else
        {
            MotionCommanderBase.ControllerName = MotionCompiler.GetModelName(MotionCommanderBase.controllerPing.modelNumber);
            VersionName = MotionCommanderBase.controllerPing.firmwareVersion.ToString();

            // Marks the cached ping as a success so the device search below still runs.
            commResult.data = COMM_RESULT.RX_SUCCESS;
        }

        Debug.Log("1/2.SearchController : " + commResult);
        if (commResult.data == COMM_RESULT.RX_SUCCESS)
        {
            yield return new WaitForSeconds(0.5f);

            CoroutinePingList infoList = new CoroutinePingList();
            yield return StartCoroutine(PlatformPluginsManager.bluetooth.BroadcastPing(commResult, infoList));

            Debug.Log("Searched Device Count : " + infoList.data.Count);
            if (commResult.data == COMM_RESULT.RX_SUCCESS)
            {
                motorList.Clear();
                modelById.Clear();

                // Id 200 is recorded in motorList and modelById but never becomes a joint; other
                // devices become joints only when their model has a name and their id is below 26,
                // which keeps them inside presentPosition.
                foreach (PingInfo p in infoList.data)
                {
                    motorList.Add(p.modelNumber);
                    modelById[p.id] = p.modelNumber;
                    if (p.id == 200) continue;

                    string partName = MotionCompiler.GetModelName(p.modelNumber);
                    if(!string.IsNullOrEmpty(partName) && p.id < 26)
                    {
                        Joints.Add(new Motion2.Joint(p.id, partName));
                    }

                    Debug.LogWarning("partName : " + partName);
                }
                // Sorting by id makes idMask, built next, list joint ids in ascending order.
                Joints.Sort((Motion2.Joint joint1, Motion2.Joint joint2) => { return joint1.id.CompareTo(joint2.id); });

                idMask = new int[Joints.Count];
                for (int i = 0; i < Joints.Count; i++)
                {
                    // Ids are cast through byte, so the mask holds the same values the parameter
                    // builders later send as one-byte ids.
                    idMask[i] = (byte)Joints[i].id;
                }
            }

            Debug.Log("2/2.SearchDevice : " + commResult);
            // This result is the broadcast ping's, so edit mode succeeds only when device
            // discovery did.
            if (commResult.data == COMM_RESULT.RX_SUCCESS)
            {
                _enteringEditModeInSucceed = true;
                yield return null;
            }
            else
            {
                _enteringEditModeInSucceed = false;
                yield return null;
            }
        }
        else
        {
            if (PlatformPluginsManager.IsMobile) Debug.Log("컨트롤러 못찾음 : " + commResult);
        }
    }

    protected override IEnumerator OnExitEditing()
    {
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.ChangeControllerMode(ControllerMode.Manager));
    }

    /// <summary>
    /// Switches the controller to bootloader mode after clearing input, then asks the platform
    /// layer to start the packet download and keeps its success flag for the base class.
    /// </summary>
    protected override IEnumerator OnStartDownloading()
    {
        yield return new WaitForSeconds(0.2f);

        PlatformPluginsManager.bluetooth.DiscardInBuffer();
        Debug.Log("@@ DiscardBuffer");
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.ChangeControllerMode(ControllerMode.Bootloader));

        yield return StartCoroutine(PlatformPluginsManager.Instance.RequestStartPacketDownload());
        _enteringBootloaderIsSucceed = PlatformPluginsManager.Instance.IsSucceedStartPacketDownload;
    }

    /// <summary>
    /// Ends the packet download and stores its result in the same flag used on entry, then pauses
    /// briefly.
    /// </summary>
    protected override IEnumerator OnExitDownloading()
    {
        yield return StartCoroutine(PlatformPluginsManager.Instance.RequestExitPacketDownload());
        _enteringBootloaderIsSucceed = PlatformPluginsManager.Instance.IsSucceedExitPacketDownload;

        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Downloads the motion first with a 0.05 s page delay. Only if that succeeded does it write
    /// word 2 to id 200 at address 66 and wait up to 4000 ms for text ending in "MTN".
    /// </summary>
    protected override IEnumerator OnRPlay(MemoryStream stream, int pageCount)
    {
        yield return StartCoroutine(OnDownload(stream, 2, pageCount, 0.05f));

        IsBusy = true;
        if (_pageDownloadIsSucceed)
        {
            CoroutineCommResult commResult = new CoroutineCommResult();
            CoroutineString rxString = new CoroutineString();

            Debug.LogWarning("RPLAY PACKET !!");
            yield return StartCoroutine(PlatformPluginsManager.bluetooth.WriteWordDxlAsync(commResult, 200, 66, 2));
            Debug.LogWarning("  - Sended!!");

            if (commResult.data == COMM_RESULT.TX_FAIL)
            {
                OnError(COMM_RESULT.TX_FAIL);
            }
            else
            {
                PlatformPluginsManager.bluetooth.SetReadTimeout(4000);
                yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadToAsync(rxString, null, "MTN"));
                Debug.LogWarning("rxString.data : " + rxString.data);

                // Play counts as started if the write reported RX_SUCCESS or any text arrived
                // before the timeout; on success the input buffer is emptied and the error count
                // reset.
                if (commResult.data == COMM_RESULT.RX_SUCCESS || !string.IsNullOrEmpty(rxString.data))
                {
                    ReadErrorCount = 0;
                    PlatformPluginsManager.bluetooth.DiscardInBuffer();

                    if (onRPlay != null) onRPlay();
                }
                else
                {
                    OnError(COMM_RESULT.TX_FAIL);
                }
            }
        }
        IsBusy = false;
    }

    /// <summary>
    /// Same word write as play, but with value -1; success requires RX_SUCCESS from the write.
    /// </summary>
    protected override IEnumerator OnRStop()
    {
        Debug.Log("OnRStop");
        IsBusy = true;

        CoroutineCommResult commResult = new CoroutineCommResult();
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.WriteWordDxlAsync(commResult, 200, 66, -1));

        if (commResult.data == COMM_RESULT.RX_SUCCESS)
        {
            ReadErrorCount = 0;
            PlatformPluginsManager.bluetooth.DiscardInBuffer();

            if (onRStop != null) onRStop();
        }
        else
        {
            OnError(commResult.data);
        }
        IsBusy = false;
    }

    /// <summary>
    /// Same word write with value 0; on success, read errors are reset and onRExit fires.
    /// </summary>
    protected override IEnumerator OnRExit()
    {
        IsBusy = true;

        CoroutineCommResult commResult = new CoroutineCommResult();
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.WriteWordDxlAsync(commResult, 200, 66, 0));

        if (commResult.data == COMM_RESULT.RX_SUCCESS)
        {
            ReadErrorCount = 0;
            PlatformPluginsManager.bluetooth.DiscardInBuffer();

            if (onRExit != null) onRExit();
        }
        else
        {
            OnError(commResult.data);
        }
        IsBusy = false;
    }
    
    /// <summary>
    /// Writes torque enable 1 or 0 for every id, then reads the pose back into retVal. When torque
    /// is turned off, every returned slot is replaced by MotorTorqueOff, so callers see that marker
    /// instead of angles.
    /// </summary>
    public override IEnumerator TorqueOnOff(int[] ids, bool onOff, CoroutineIntArray retVal)
    {
        CoroutineCommResult commResult = new CoroutineCommResult();
        int[] torqueEnables = new int[ids.Length];
        for (int i = 0; i < ids.Length; ++i) torqueEnables[i] = onOff ? 1 : 0;
        
        yield return StartCoroutine(_SetTorque(ids, torqueEnables, commResult));
        // Only TX_SUCCESS from the sync write leads to the read-back; any other result is reported
        // as TX_FAIL.
        if (commResult.data == COMM_RESULT.TX_SUCCESS)
        {
            yield return StartCoroutine(GetPose(ids, retVal));
            for (int i = 0; i < ids.Length; ++i)
                if (!onOff)
                    retVal.data[i] = MotionCompiler.MotorTorqueOff;
        }
        else
        {
            OnError(COMM_RESULT.TX_FAIL);
            yield break;
        }
    }

    /// <summary>
    /// Starts from the cached presentPosition values as the current pose and derives a per-joint
    /// speed from how far each joint must move. It writes all speeds and then all goal positions,
    /// and finally stores the result in returnPose and back into the cache.
    /// </summary>
    public override IEnumerator SetPose(int[] ids, int[] pose, CoroutineIntArray returnPose)
    {
        CoroutineCommResult commResult = new CoroutineCommResult();

        int valueLength = -1;
        int[] speed = new int[ids.Length];

        List<int> presentPos = new List<int>();
        for (int i = 0; i < ids.Length; ++i)
        {
            presentPos.Add(presentPosition[ids[i]]);
        }
        returnPose.data = presentPos.ToArray();
        GUIMain.Main.ProcessOffset(ids, returnPose.data, false);

        for (int i = 0; i < ids.Length; ++i)
        {
            // Speed is a quarter of the distance, at least 32, scaled by 1024 / resolution. For
            // example, moving from 512 to 812 gives 300 >> 2 = 75; with a resolution of 512 that
            // becomes 75 * 2 = 150.
            int distance = Mathf.Abs(returnPose.data[i] - pose[i]);
            distance >>= 2;
            if (distance < 32) distance = 32;

            int idx = GUIMain.Main.modelController.MainModel.GetJointIndex(ids[i]);
            int resolution = GUIMain.Main.modelController.MainModel.Resolutions[idx];
            int divideReverse = 1024 / resolution;

            distance *= divideReverse;
            speed[i] = distance;

            // Model 350 always gets 1023. The model is looked up by joint id.
            int model;
            if(modelById.TryGetValue(ids[i], out model) && model == 350)
            {
                speed[i] = 1023;
            }

            // The value width is taken per joint, but only the last id's width is kept, and both
            // sync writes use it for all ids.
            valueLength = GUIMain.Main.modelController.MainModel.ResolutionLengthes[idx];
        }

        // Positions are written only after the speed write reports TX_SUCCESS, so joints never get
        // a new goal without their new speed.
        yield return StartCoroutine(_SetSpeed(ids, valueLength, speed, commResult));
        if (commResult.data == COMM_RESULT.TX_SUCCESS)
        {
            yield return StartCoroutine(_SetPose(ids, valueLength, pose, commResult));
            if (commResult.data == COMM_RESULT.TX_SUCCESS)
            {
                // 유효하지 않은 각도(NoData)를 읽은 경우, 읽기 실패를 하더라도 보낸 값으로 갱신해준다.
                for (int i = 0; i < returnPose.data.Length; ++i)
                    if (returnPose.data[i] == MotionCompiler.MotorInvalidState)
                        pose[i] = MotionCompiler.MotorInvalidState;
                // returnPose ends up as the same array the caller passed as pose, after _SetPose
                // has passed it through ProcessOffset with true and this line with false.
                returnPose.data = pose;
                GUIMain.Main.ProcessOffset(ids, returnPose.data, false);
            }
            else
            {
                OnError(commResult.data);
            }
        }
        else
        {
            OnError(commResult.data);
        }

        // The cache is updated even when a write failed, using whatever returnPose holds at that
        // point.
        for (int i = 0; i < ids.Length; ++i)
        {
            presentPosition[ids[i]] = returnPose.data[i];
        }

        yield break;
    }

    /// <summary>
    /// Passes the pose through ProcessOffset with true before it goes to the goal position address
    /// of the first control table.
    /// </summary>
    protected IEnumerator _SetPose(int[] ids, int valueLength, int[] pose, CoroutineCommResult commResult)
    {
        if (debugNow) Debug.Log("WRITE - Pose");
        GUIMain.Main.ProcessOffset(ids, pose, true);
        yield return StartCoroutine(SetValues(ids, valueLength, GUIMain.Main.modelController.MainModel.ControlTables[0].GoalPositionAddress, pose, commResult));
    }

    protected IEnumerator _SetSpeed(int[] ids, int valueLength, int[] speed, CoroutineCommResult commResult)
    {
        if (debugNow) Debug.Log("WRITE - Velocity");
        yield return StartCoroutine(SetValues(ids, valueLength, GUIMain.Main.modelController.MainModel.ControlTables[0].GoalVelocityAddress, speed, commResult));
    }

    protected IEnumerator _SetTorque(int[] ids, int[] torque, CoroutineCommResult commResult)
    {
        if (debugNow) Debug.Log("WRITE - Torque");
        // Torque enable is always written as one byte per id, whatever the model's value width.
        yield return StartCoroutine(SetValues(ids, 1, GUIMain.Main.modelController.MainModel.ControlTables[0].TorqueEnableAddress, torque, commResult));
    }

    /// <summary>
    /// Reads two bytes per id from the goal position address, not a present position address,
    /// converts them with ProcessOffset(false) and caches them per id.
    /// </summary>
    public override IEnumerator GetPose(int[] ids, CoroutineIntArray returnPose)
    {
        if (debugNow) Debug.Log("READ - Pose");
        yield return StartCoroutine(_GetValues(ids, 2, GUIMain.Main.modelController.MainModel.ControlTables[0].GoalPositionAddress, returnPose));
        GUIMain.Main.ProcessOffset(ids, returnPose.data, false);

        for (int i = 0; i < ids.Length; ++i)
        {
            presentPosition[ids[i]] = returnPose.data[i];
        }

        yield break;
    }

    /// <summary>
    /// Picks the parameter builder by value width, so only widths 1, 2 and 4 produce parameters;
    /// any other width passes null to SyncWriteAsync.
    /// </summary>
    public IEnumerator SetValues(int[] ids, int byteLength, int address, int[] data, CoroutineCommResult commResult)
    {
        byte[] parameters;
        if (byteLength == 1) parameters = MakeByteParameters(ids, data);
        else if (byteLength == 2) parameters = MakeWordParameters(ids, data);
        else if (byteLength == 4) parameters = MakeDWordParameters(ids, data);
        else parameters = null;

        yield return StartCoroutine(PlatformPluginsManager.bluetooth.SyncWriteAsync(commResult, address, byteLength, parameters));
    }

    /// <summary>
    /// Reads one value per usable id, retrying up to three times, then returns results aligned with
    /// the caller's ids. Unread or filtered-out ids come back as MotorInvalidState.
    /// </summary>
    protected IEnumerator _GetValues(int[] ids, int byteLength, int address, CoroutineIntArray retValue)
    {
        int[] ids2 = _GetUsableIDs(ids);
        int tryCount = 0;
        CoroutineCommResult commResult = new CoroutineCommResult();
        CoroutineIntArray rxData = new CoroutineIntArray(ids2.Length);
        for (int i = 0; i < rxData.data.Length; ++i) rxData.data[i] = MotionCompiler.MotorInvalidState;

        int frame = Time.frameCount;
        // A retry waits 0.25 s first; every attempt counts toward syncReadTry, and every attempt
        // after the first also counts toward syncReadError.
        while (commResult.data != COMM_RESULT.RX_SUCCESS && tryCount < 3)
        {
            if (tryCount > 0) yield return new WaitForSeconds(0.25f);
            yield return StartCoroutine(PlatformPluginsManager.bluetooth.SyncReadAsync(commResult, address, byteLength, ids2, rxData));
            tryCount++;

            PlatformPluginsManager.Instance.syncReadTry++;
            if (tryCount > 1)
            {
                PlatformPluginsManager.Instance.syncReadError++;
                UnityEngine.Debug.Log(PlatformPluginsManager.Instance.syncReadError);
            }
        }

        Debug.LogWarning("##" + tryCount + " : " + (Time.frameCount - frame) + ":" + commResult.data);

        // On failure, only the first id still holding MotorInvalidState is logged as timed out.
        if (commResult.data != COMM_RESULT.RX_SUCCESS)
        {
            Debug.LogWarning(commResult.data + ":" + address + ":" + PlatformPluginsManager.bluetooth.GetWriteTimeout());

            for (int i = 0; i < ids2.Length; ++i)
            {
                if (rxData.data[i] == MotionCompiler.MotorInvalidState)
                {
                    GUIMainBase.Log(GUIMainBase.LogType.Error, string.Format("ID : {0} Time out!", ids2[i]));
                    break;
                }
            }
        }

        // Remaps values to the caller's order. For ids {1, 5, 9} with mask {1, 9}, ids2 is {1, 9},
        // and reads {a, b} become {a, MotorInvalidState, b}.
        if (ids.Length != ids2.Length)
        {
            CoroutineIntArray rxData2 = new CoroutineIntArray(ids.Length);
            for (int i = 0; i < rxData2.data.Length; ++i) rxData2.data[i] = MotionCompiler.MotorInvalidState;

            for (int i = 0; i < ids2.Length; ++i)
            {
                int idx = Array.IndexOf(ids, ids2[i]);
                if (idx >= 0) rxData2.data[idx] = rxData.data[i];
            }

            retValue.data = rxData2.data;

        }
        else
        {
            retValue.data = rxData.data;
        }

        // The partial results are already stored before OnError runs, and ReadErrorCount is reset
        // only on success.
        if (commResult.data != COMM_RESULT.RX_SUCCESS)
        {
            OnError(commResult.data);
            yield break;
        }

        ReadErrorCount = 0;
    }

    /// <summary>
    /// Packs all offsets into a 52-byte block with two bytes per id at position id * 2 and writes
    /// it in one call to id 200 at address 100. Slots of ids not passed stay zero, so they are
    /// overwritten too.
    /// </summary>
    public override IEnumerator SetOffset(int[] ids, int[] offsetPose)
    {
        if (debugNow)
        {
            BluetoothBase.PrintData("Write - Offset", offsetPose);
        }

        int[] offsetPose2 = new int[offsetPose.Length];

        byte[] txData = new byte[26 * 2];
        for (int i = 0; i < ids.Length; ++i)
        {
            // Negative offsets are stored as 1024 minus the value, so -5 is sent as 1029;
            // GetOffset reverses this.
            offsetPose2[i] = offsetPose[i] < 0 ? 1024 - offsetPose[i] : offsetPose[i];
            txData[ids[i] * 2] = (byte)Dynamixel.getLowByte(offsetPose2[i]);
            txData[ids[i] * 2 + 1] = (byte)Dynamixel.getHighByte(offsetPose2[i]);
        }

        CoroutineCommResult commResult = new CoroutineCommResult();
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.WriteDxlAsnyc(commResult, 200, 100, txData.Length, txData));
        if (commResult.data == COMM_RESULT.TX_FAIL) OnError(COMM_RESULT.TX_FAIL);
    }

    /// <summary>
    /// Reads the 52-byte offset block from id 200 at address 100, with up to three attempts 0.25 s
    /// apart. It then decodes 26 little-endian words and returns the entries of the requested ids
    /// in order.
    /// </summary>
    public override IEnumerator GetOffset(int[] ids, CoroutineIntArray retVal)
    {
        // 현재 각도를 읽어올 수 없는 관절이 있더라도 오류를 발생시키지는 않기 때문에, 읽고자 하는 ID들을 읽어오면 된다.
        int maxJointCount = 26;
        int[] receivedOffset = MotionCompiler.ZeroPose;

        int tryCount = 0;
        CoroutineCommResult commResult = new CoroutineCommResult();
        CoroutineByteArray rxData = new CoroutineByteArray(maxJointCount * 2);

        PlatformPluginsManager.bluetooth.DiscardInBuffer();
        while (commResult.data != COMM_RESULT.RX_SUCCESS && tryCount < 3)
        {
            if (tryCount > 0) yield return new WaitForSeconds(0.25f);
            yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadDxlAsync(commResult, 200, 100, maxJointCount * 2, rxData));
            tryCount++;
        }

        // Decoding runs even when every attempt failed, using whatever the byte buffer holds.
        for (int i = 0; i < maxJointCount; ++i)
        {
            receivedOffset[i] = (rxData.data[i * 2] & 0xff) | ((rxData.data[i * 2 + 1] & 0xff) << 8);
        }

        if (commResult.data != COMM_RESULT.RX_SUCCESS)
        {
            Debug.Log(commResult.data);
            BluetoothBase.PrintData(receivedOffset);
        }
        BluetoothBase.PrintData(receivedOffset);

        // Values above 1024 turn back into negatives: 1029 becomes 1024 - 1029 = -5. retVal.data
        // must already have at least ids.Length slots.
        for (int j = 0; j < ids.Length; ++j)
        {
            // 서버모터의 특이점에 대해 계산
            if (receivedOffset[ids[j]] > 1024)
                receivedOffset[ids[j]] = 1024 - receivedOffset[ids[j]];

            retVal.data[j] = receivedOffset[ids[j]];
        }

        if (debugNow)
        {
            Debug.Log("READ - Offset");
            BluetoothBase.PrintData(retVal.data);
        }

        yield return null;
    }

    /// <summary>
    /// Keeps the requested ids that appear in idMask, in their original order, dropping ids not
    /// found at the last edit start.
    /// </summary>
    private int[] _GetUsableIDs(int[] ids)
    {
        List<int> ids2 = new List<int>();

        for (int i = 0; i < ids.Length; ++i)
        {
            if (Array.IndexOf(idMask, ids[i]) < 0)
                continue;

            ids2.Add(ids[i]);
        }
        return ids2.ToArray();
    }

    /// <summary>
    /// Joint ids found at the last edit start; null until OnStartEditing has built it, and
    /// Array.IndexOf throws on a null array.
    /// </summary>
    private static int[] idMask;
    /// <summary>
    /// Builds sync write parameters of id followed by the low byte of the value, skipping ids not
    /// in idMask; data[i] must match ids[i].
    /// </summary>
    public byte[] MakeByteParameters(int[] ids, int[] data)
    {
        List<byte> parameters = new List<byte>();

        for (int i = 0; i < ids.Length; ++i)
        {
            if (Array.IndexOf(idMask, ids[i]) < 0)
                continue;
            parameters.Add((byte)ids[i]);
            parameters.Add((byte)(data[i] & 0xFF));
        }
        return parameters.ToArray();
    }

    /// <summary>
    /// Same layout with two little-endian bytes per value; for id 3 and value 564 (0x234) the bytes
    /// are 3, 0x34, 0x02.
    /// </summary>
    public byte[] MakeWordParameters(int[] ids, int[] data)
    {
        List<byte> parameters = new List<byte>();

        for (int i = 0; i < ids.Length; ++i)
        {
            if (Array.IndexOf(idMask, ids[i]) < 0)
                continue;
            parameters.Add((byte)ids[i]);
            parameters.Add((byte)(data[i] & 0xFF));
            parameters.Add((byte)((data[i] & 0xFF00) >> 8));
        }
        return parameters.ToArray();
    }

    /// <summary>
    /// Same layout with four little-endian bytes per value, lowest byte first.
    /// </summary>
    public byte[] MakeDWordParameters(int[] ids, int[] data)
    {
        List<byte> parameters = new List<byte>();

        for (int i = 0; i < ids.Length; ++i)
        {
            if (Array.IndexOf(idMask, ids[i]) < 0)
                continue;
            parameters.Add((byte)ids[i]);
            parameters.Add((byte)(data[i] & 0x000000FF));
            parameters.Add((byte)((data[i] & 0x0000FF00) >> 8));
            parameters.Add((byte)((data[i] & 0x00FF0000) >> 16));
            parameters.Add((byte)((data[i] & 0xFF000000) >> 24));
        }
        return parameters.ToArray();
    }
}
