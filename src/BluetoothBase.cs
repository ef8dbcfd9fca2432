/*
 * Provides the transport-independent half of a serial link to a motion controller: subclasses
 * supply writing, timeouts and the byte count, while this class drains the protected readBuffer
 * one byte per ReadByte call. Every wait is a coroutine started on the mono host that polls
 * BufferCount once per frame and charges one estimated frame time against ReadTimeout. A text mode
 * sends commands such as v0, vE, Download, go or AT&GM and parses replies delimited by braces,
 * brackets and parentheses, mostly reporting the strings of true or false through callbacks. A
 * packet mode builds and parses Dynamixel-style packets with an FF FF FD header, byte stuffing and
 * a 16-bit CRC for ping, read, write, sync read and sync write. Results travel back through the
 * Coroutine* holder objects passed in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

public abstract class BluetoothBase
{
    public static class BleUUID
    {
        /// <summary>
        /// BLE service UUID and its two characteristic UUIDs; nothing in this class reads them.
        /// </summary>
        public const string service = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E";
        public const string txCharacteristic = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E";
        public const string rxCharacteristic = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E";
    }

    /// <summary>
    /// Host whose StartCoroutine runs every nested coroutine here, including all per-frame polling
    /// loops, so it must stay active for any operation to finish.
    /// </summary>
    protected MonoBehaviour mono;
    /// <summary>
    /// Set only by subclasses; when true, DoExitPacketDownload and entering bootloader mode in
    /// ChangeControllerMode go through _ReopenMagicString instead of exchanging text or packets.
    /// </summary>
    protected bool isMicroUSB;

    /// <summary>
    /// Raised at the start of the matching Do* coroutine and not lowered in this class;
    /// isDownloadingBigData is the exception, cleared after each _ReopenMagicString call.
    /// </summary>
    public bool isEnablingBluetooth;
    public bool isEnabledBluetooth;
    public bool isConnectingBluetooth;
    public bool isSearchingCommander;
    public bool isStartingStringEdit;
    public bool isExitingStringEdit;
    public bool isStartingPacketDownload;
    public bool isExitingPacketDownload;
    public bool isStartingStringDownload;
    public bool isExitingStringDownload;
    public bool isDownloadingBigData;
    public int currentProgress;

    public bool clickedDisconnect;

    public abstract int WriteTimeout
    {
        get;
        set;
    }
    /// <summary>
    /// Budget in milliseconds for the frame-polling reads; several operations overwrite it (3000,
    /// 2000, 1500, 1000 or the packet wait time) and leave the new value in place for later calls.
    /// </summary>
    public abstract int ReadTimeout
    {
        get;
        set;
    }
    /// <summary>
    /// Bytes that ReadByte can deliver right now; Read, ReadToAsync and the other loops call
    /// ReadByte at most this many times per pass, so it must never exceed what ReadByte can
    /// actually return.
    /// </summary>
    public abstract int BufferCount
    {
        get;
    }
    public abstract bool IsSupportedBLE
    {
        get;
    }
    public abstract bool IsSupportedClassic
    {
        get;
    }

    public abstract void SetBluetoothEnable(bool enable, Action<string> action);
    public abstract string[] DoSearchBluetooth(Action<string> action);
    public abstract IEnumerator DoConnect(string address, Action<string> action);
    public abstract IEnumerator WaitForInitialized();
    public abstract IEnumerator DoDisconnect();

    public abstract bool IsOpen();

    public abstract void Write(byte[] buffer, int count, bool debug = true);
    public abstract void Write(string data, bool debug = true);
    public abstract void WriteLine(string data, bool debug = true);
    /// <summary>
    /// Called with true when entering bootloader mode and with false when leaving packet download
    /// over micro USB; both callers hold isDownloadingBigData true for its duration.
    /// </summary>
    protected abstract IEnumerator _ReopenMagicString(bool magicString);

    /// <summary>
    /// Receive queue that the default ReadByte dequeues from and DiscardInBuffer clears; this class
    /// never enqueues into it.
    /// </summary>
    protected Queue<byte> readBuffer = new Queue<byte>();

    public BluetoothBase(MonoBehaviour mono)
    {
        this.mono = mono;
    }

    public BluetoothGeneration BluetoothType
    {
        get;
        set;
    }

    public bool IsConnected
    {
        get; set;
    }

    /// <summary>
    /// Colours each label green or red and writes fixed support text; a null label is skipped, but
    /// a non-null one must carry ColorController and UIChangableLocalize, whose GetComponent
    /// results are used unchecked.
    /// </summary>
    public void SupportInfo(UILabel bleLabel, UILabel classicLabel)
    {
        if (bleLabel != null)
        {
            bleLabel.GetComponent<ColorController>().SetColorKey(IsSupportedBLE ? "green" : "red");
            bleLabel.GetComponent<UIChangableLocalize>().ResetKey();
            bleLabel.text = IsSupportedBLE ? "Supported BT-410." : "Not Supported BT-410.";
        }
        if (classicLabel != null)
        {
            classicLabel.GetComponent<ColorController>().SetColorKey(IsSupportedClassic ? "green" : "red");
            classicLabel.GetComponent<UIChangableLocalize>().ResetKey();
            classicLabel.text = IsSupportedClassic ? "Supported BT-210 & BT-110." : "Not Supported BT-210 & BT-110.";
        }
    }

    /// <summary>
    /// Probes for a commander by sending v0 and parsing one braced reply under a 3 s read budget.
    /// The callback gets String when the parse produced at least one item and the first lacks
    /// ERROR, otherwise None. A failed send is reported through OnError but the read still runs.
    /// </summary>
    public virtual IEnumerator DoSearchCommander(Action<string> action)
    {
        isSearchingCommander = true;
        SetReadTimeout(3000);

        if (WriteSafe("v0", SingletonBase<PlatformPluginsManager>.Instance.debugNow) == false)
        {
            MotionCommanderBase.OnError(COMM_RESULT.TX_FAIL);
        }

        CoroutineStringArray rxString = new CoroutineStringArray();
        yield return mono.StartCoroutine(ParseReceivedData(rxString));
        action.Invoke((rxString.data != null) && (rxString.data.Length > 0) && !rxString.data[0].Contains("ERROR") ? "String" : "None");
    }

    /// <summary>
    /// Enters string-edit mode in two exchanges: the v0 reply's header between [ and ] must split
    /// into exactly two parts, then vE must answer with one framed header followed by four braced
    /// blocks holding controller and firmware, baud rates, the DXL list and the DXL count. Each
    /// ReadToAsync consumes up to its delimiter and leaves later bytes queued, which is why
    /// delimiters are awaited one at a time. The first three blocks go to their callbacks, null
    /// when a block timed out, and action reports True only if all three arrived; the count is only
    /// logged.
    /// </summary>
    public virtual IEnumerator DoStartStringEdit(Action<string> action, Action<string> controllerResult, Action<string> baudrateResult, Action<string> jointsResult)
    {
        isStartingStringEdit = true;

        #region 변수 초기화
        CoroutineString retVal = new CoroutineString();
        CoroutineString headerInfo = new CoroutineString();
        CoroutineString controllerInfo = new CoroutineString();
        CoroutineString baudrateInfo = new CoroutineString();
        CoroutineString dxlInfo = new CoroutineString();
        CoroutineString dxlCountInfo = new CoroutineString();
        #endregion

        // Waiting first lets bytes still arriving land in the queue before DiscardInBuffer empties
        // it.
        yield return new WaitForSeconds(1);

        #region 기존 커맨더 포맷 확인
        DiscardInBuffer(true);
        SetWriteTimeout(1000);
        SetReadTimeout(2000);

        if (WriteSafe("v0", SingletonBase<PlatformPluginsManager>.Instance.debugNow) == false)
        {
            MotionCommanderBase.OnError(COMM_RESULT.TX_FAIL);
        }

        // 시작 문자 확인
        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "{"));
        // retVal only marks that the delimiter arrived; its text, the bytes before the delimiter,
        // is thrown away.
        if (retVal.data == null) { action.Invoke(false.ToString()); yield break; }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "["));
        if (retVal.data == null) { action.Invoke(false.ToString()); yield break; }

        yield return mono.StartCoroutine(ReadToAsync(headerInfo, null, "]"));
        if (headerInfo.data == null) { action.Invoke(false.ToString()); yield break; }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "}"));
        if (retVal.data == null) { action.Invoke(false.ToString()); yield break; }
        #endregion

        #region 헤더 정보 파싱
        // A header that does not give exactly two parts ends the coroutine here without calling
        // action.
        string[] split = Tool.SplitColon(headerInfo.data);
        if (split.Length != 2)
        {
            yield break;
        }
        #endregion

        #region 초기화 정보 확인
        // Clears whatever followed the v0 reply so the vE answer is read from a fresh queue.
        DiscardInBuffer(true);

        if (WriteSafe("vE", SingletonBase<PlatformPluginsManager>.Instance.debugNow) == false)
        {
            MotionCommanderBase.OnError(COMM_RESULT.TX_FAIL);
        }

        // 시작 문자 확인
        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "{"));
        if (retVal.data == null) { action.Invoke(false.ToString()); yield break; }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "["));
        if (retVal.data == null) { action.Invoke(false.ToString()); yield break; }

        yield return mono.StartCoroutine(ReadToAsync(headerInfo, null, "]"));
        if (headerInfo.data == null) { action.Invoke(false.ToString()); yield break; }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "}"));
        if (retVal.data == null) { action.Invoke(false.ToString()); yield break; }
        #endregion

        #region 제어기 및 모터 정보 확인
        // The { reads are not checked; a block counts as missing only when its closing } read
        // times out, which leaves its holder null.
        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "{"));
        yield return mono.StartCoroutine(ReadToAsync(controllerInfo, null, "}"));
        if (controllerInfo.data != null) { BluetoothLEHardwareInterface.Log("1. Controller & Firmware version : " + controllerInfo); }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "{"));
        yield return mono.StartCoroutine(ReadToAsync(baudrateInfo, null, "}"));
        if (baudrateInfo.data != null) { BluetoothLEHardwareInterface.Log("2. Baudrate PC & DXL : " + baudrateInfo); }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "{"));
        yield return mono.StartCoroutine(ReadToAsync(dxlInfo, null, "}"));
        if (dxlInfo.data != null) { BluetoothLEHardwareInterface.Log("3. DXL List : " + dxlInfo); }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "{"));
        yield return mono.StartCoroutine(ReadToAsync(dxlCountInfo, null, "}"));
        if (dxlCountInfo.data != null) { BluetoothLEHardwareInterface.Log("4. DXL Count : " + dxlCountInfo); }

        controllerResult.Invoke(controllerInfo.data);
        baudrateResult.Invoke(baudrateInfo.data);
        jointsResult.Invoke(dxlInfo.data);

        action.Invoke((controllerInfo.data != null) && (baudrateInfo.data != null) && (dxlInfo.data != null) ? true.ToString() : false.ToString());
        #endregion
    }

    public virtual IEnumerator DoExitStringEdit(Action<string> action)
    {
        isExitingStringEdit = true;

        // 커맨더와 통신 문자열 변경
        if (WriteLineSafe("exit") == true)
        {
            // No reply is read; the result comes from the write alone and the coroutine finishes
            // in the same frame.
            action.Invoke(true.ToString());
        }
        else
        {
            action.Invoke(false.ToString());
            MotionCommanderBase.OnError(COMM_RESULT.TX_FAIL);
        }

        yield break;
    }

    /// <summary>
    /// Sends an empty line after a 0.2 s pause, gives the device 0.3 s, then waits up to 1.5 s for
    /// a - character; whatever follows it is discarded and action reports whether the - arrived. A
    /// failed send is only reported through OnError.
    /// </summary>
    public virtual IEnumerator DoStartPacketDownload(Action<string> action)
    {
        isStartingPacketDownload = true;

        CoroutineString retVal = new CoroutineString();

        SetReadTimeout(1500);
        yield return new WaitForSeconds(0.2f);

        if (WriteLineSafe(string.Empty) == false)
        {
            MotionCommanderBase.OnError(COMM_RESULT.TX_FAIL);
        }

        yield return new WaitForSeconds(0.3f);
        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "-"));

        DiscardInBuffer(true);
        action.Invoke(retVal.data != null ? true.ToString() : false.ToString());
    }

    /// <summary>
    /// Leaves packet download by sending an empty line, waiting 1 s and clearing input, then
    /// sending AT&amp;GM. Over micro USB the link goes through _ReopenMagicString(false) and
    /// success is reported unconditionally; otherwise it waits for [ and then ], and since both
    /// reads share retVal only the ] read decides the result.
    /// </summary>
    public virtual IEnumerator DoExitPacketDownload(Action<string> action)
    {
        isExitingPacketDownload = true;

        CoroutineString retVal = new CoroutineString();

        SetReadTimeout(1500);

        if (WriteLineSafe(string.Empty) == false)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        yield return new WaitForSeconds(1);
        DiscardInBuffer(true);

        if (WriteLineSafe("AT&GM") == false)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        if (isMicroUSB)
        {
            isDownloadingBigData = true;
            yield return null;
            yield return mono.StartCoroutine(_ReopenMagicString(false));
            isDownloadingBigData = false;

            action.Invoke(true.ToString());
        }
        else
        {
            yield return mono.StartCoroutine(ReadToAsync(retVal, null, "["));
            yield return mono.StartCoroutine(ReadToAsync(retVal, null, "]"));
            action.Invoke(retVal.data != null ? true.ToString() : false.ToString());
        }
    }

    /// <summary>
    /// Sends a Download line, then expects in order the text Download, the word SYSTEM and a -
    /// character, each within the 1.5 s budget; the first one missing ends with False. The buffer
    /// is cleared beforehand without logging its contents.
    /// </summary>
    public virtual IEnumerator DoStartStringDownload(Action<string> action)
    {
        isStartingStringDownload = true;

        CoroutineString retVal = new CoroutineString();

        yield return new WaitForSeconds(0.2f);

        SetReadTimeout(1500);

        DiscardInBuffer(false);

        if (WriteLineSafe("Download") == false)
        {
            MotionCommanderBase.OnError(COMM_RESULT.TX_FAIL);
        }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "Download"));
        if (retVal.data == null)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "SYSTEM"));
        if (retVal.data == null)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        yield return mono.StartCoroutine(ReadToAsync(retVal, null, "-"));
        if (retVal.data == null)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        action.Invoke(true.ToString());
    }

    public virtual IEnumerator DoExitStringDownload(Action<string> action)
    {
        isExitingStringDownload = true;

        CoroutineStringArray retVal = new CoroutineStringArray();

        SetReadTimeout(1500);

        if (WriteLineSafe(string.Empty) == false)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        yield return new WaitForSeconds(1);

        if (WriteLineSafe(string.Empty) == false)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        yield return null;

        DiscardInBuffer(true);

        if (WriteLineSafe("go") == false)
        {
            action.Invoke(false.ToString());
            yield break;
        }

        yield return mono.StartCoroutine(ParseReceivedData(retVal));
        action.Invoke(retVal.data != null ? true.ToString() : false.ToString());
    }

    /// <summary>
    /// Streams bigBuffer in 32-byte writes, one per frame, and treats any byte arriving from the
    /// device mid-stream as a stop: it reads what came in for up to 1 s, logs it and fails. The
    /// loop stops one unit early so the last piece, 1 to 32 bytes long, goes out as a single tail
    /// write. On failure it waits 4 s and clears whatever arrived before reporting False. A null
    /// buffer or one shorter than 32 bytes sends nothing and reports True.
    /// </summary>
    public virtual IEnumerator DoDownloadBigData(byte[] bigBuffer, Action<string> action, Action<string> progressResult)
    {
        isDownloadingBigData = true;
        COMM_RESULT retVal = COMM_RESULT.TX_SUCCESS;

        int unitSize = 32;

        GC.Collect();
        yield return new WaitForSeconds(0.2f);

        DiscardInBuffer(true);

        if (bigBuffer != null && bigBuffer.Length >= unitSize)
        {
            int ix = 0;
            int jx = 0;
            // Example: 100 bytes gives ixMax 68, so chunks go out at 0, 32 and 64, the loop exits
            // with ix 96, and a 4-byte tail follows; with 64 bytes only the chunk at 0 is sent in
            // the loop and the tail is the second 32 bytes.
            int ixMax = bigBuffer.Length - unitSize;

            byte[] unitBuffer = new byte[unitSize];
            for (ix = 0; ix < ixMax; ix += unitSize)
            {
                Array.Copy(bigBuffer, ix, unitBuffer, 0, unitSize);
                if (WriteSafe(unitBuffer, unitBuffer.Length, false) == false)
                {
                    retVal = COMM_RESULT.TX_FAIL;
                    break;
                }

                jx += unitSize;
                // jx counts bytes since the last report, so progress fires every fourth chunk
                // carrying that chunk's start offset, e.g. 96 after the chunks at 0, 32, 64 and 96
                // have gone out.
                if (jx >= 128) { progressResult.Invoke(ix.ToString()); jx = 0; }

                // ReadExistingStringAsync also resets ReadTimeout to 1000 ms as a side effect.
                if (BufferCount > 0)
                {
                    CoroutineString log = new CoroutineString();
                    yield return mono.StartCoroutine(ReadExistingStringAsync(log));
                    BluetoothLEHardwareInterface.Log("Stop Download : " + ix + ":" + log.data);
                    retVal = COMM_RESULT.TX_FAIL;
                    break;
                }

                // One chunk per frame keeps the main loop running while the transfer proceeds.
                yield return null;
            }

            if ((retVal == COMM_RESULT.TX_SUCCESS) && (bigBuffer.Length > ix))
            {
                byte[] remained = new byte[bigBuffer.Length - ix];
                Array.Copy(bigBuffer, ix, remained, 0, remained.Length);
                if (WriteSafe(remained, remained.Length) == false)
                {
                    retVal = COMM_RESULT.TX_FAIL;
                }
            }
        }

        if (retVal == COMM_RESULT.TX_SUCCESS)
        {
            action.Invoke(true.ToString());
        }
        else
        {
            yield return new WaitForSeconds(4);
            DiscardInBuffer(true);
            action.Invoke(false.ToString());
        }
    }

    /// <summary>
    /// Pings one id and, on a good reply for any id other than 254, fills ping with the id, model
    /// number and firmware byte from the 14-byte status packet. A reply whose parsed length is not
    /// 14 is set aside and further packets are read until a 14-byte one arrives or a read stops
    /// succeeding.
    /// </summary>
    public IEnumerator PingDxlAsync(CoroutineCommResult result, int id, PingInfo ping)
    {
        byte[] txpacket = new byte[10];
        CoroutineByteArray rxpacket = new CoroutineByteArray(14);

        txpacket[MotionPacketCommander.PacketIndex.ID] = (byte)id;
        // LENGTH 3 covers the instruction byte and two CRC bytes; the 10-byte array is the 7-byte
        // prefix plus those three, and _TxPacketAsync fills header and CRC.
        txpacket[MotionPacketCommander.PacketIndex.LENGTH_L] = 3;
        txpacket[MotionPacketCommander.PacketIndex.LENGTH_H] = 0;
        txpacket[MotionPacketCommander.PacketIndex.INSTRUCTION] = (byte)INSTRUCTION.PING;

        yield return mono.StartCoroutine(_TxRxPacketAsync(result, txpacket, rxpacket));
        while ((result.data == COMM_RESULT.RX_SUCCESS) && (rxpacket.data.Length != 14))
        {
            rxpacket = new CoroutineByteArray(14);
            yield return mono.StartCoroutine(_RxPacketAsync(result, rxpacket));
            Debug.LogWarning(result + ":" + rxpacket.data.Length);
            if (result.data != COMM_RESULT.RX_SUCCESS) { PrintData(rxpacket.data); }
        }
        if ((result.data == COMM_RESULT.RX_SUCCESS) && (id != 254))
        {
            PrintData(rxpacket.data);
            ping.id = rxpacket.data[MotionPacketCommander.PacketIndex.P_ID];
            ping.modelNumber = Dynamixel.makeWord(rxpacket.data[MotionPacketCommander.PacketIndex.P_MODEL_NUMBER_L], rxpacket.data[MotionPacketCommander.PacketIndex.P_MODEL_NUMBER_H]);
            ping.firmwareVersion = rxpacket.data[MotionPacketCommander.PacketIndex.P_VERSION];
        }
    }

    /// <summary>
    /// Clears input, creates the shared MotionCommanderBase.controllerPing on first use, and pings
    /// the controller id so the result lands in that shared object.
    /// </summary>
    public IEnumerator PingController(CoroutineCommResult result)
    {
        DiscardInBuffer();
        if (MotionCommanderBase.controllerPing == null) { MotionCommanderBase.controllerPing = new PingInfo(); }
        yield return mono.StartCoroutine(PingDxlAsync(result, Dynamixel.ID.CONTROLLER, MotionCommanderBase.controllerPing));
    }

    /// <summary>
    /// Sends one broadcast ping and collects every status reply. It waits until Dynamixel's packet
    /// timer expires or 378 bytes are queued, reads once, then splits the bytes into 14-byte
    /// replies, each CRC-checked and added to pingList. result ends as RX_TIMEOUT when nothing
    /// arrived, otherwise it reflects the last reply handled, or RX_CORRUPT when leftover bytes
    /// fall short of a reply after a resync.
    /// </summary>
    public IEnumerator BroadcastPing(CoroutineCommResult result, CoroutinePingList pingList)
    {
        int rxLength = 0;
        int waitLength = 0;

        byte[] txPacket = new byte[10];
        CoroutineByteArray rxpacket = new CoroutineByteArray(378);

        CoroutineInt rxValidLength = new CoroutineInt();

        txPacket[MotionPacketCommander.PacketIndex.ID] = (byte)Dynamixel.ID.BROADCAST;
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_L] = 3;
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_H] = 0;
        txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION] = (byte)INSTRUCTION.PING;

        DiscardInBuffer();
        yield return mono.StartCoroutine(_TxPacketAsync(result, txPacket));

        if (result.data != COMM_RESULT.TX_SUCCESS)
        {
            yield break;
        }

        waitLength = 18 * 21;

        Dynamixel.SetPacketTimeout(1000.0);
        while (true)
        {
            if (Dynamixel.IsPacketTimeout() || (BufferCount >= waitLength))
            {
                // ReadExistingAsync waits for all 378 bytes or its own ReadTimeout budget, so
                // fewer replies add that wait after the packet timer ends.
                yield return mono.StartCoroutine(ReadExistingAsync(rxpacket, rxValidLength));

                rxLength = rxValidLength.data;
                break;
            }
            yield return null;
        }

        if (rxLength == 0)
        {
            result.data = COMM_RESULT.RX_TIMEOUT;
            yield break;
        }

        while (true)
        {
            if (rxLength < 14)
            {
                Debug.Log("broad castPing : packet timeout " + rxLength + ":" + 14);
                result.data = COMM_RESULT.RX_CORRUPT;
                break;
            }

            int idx = 0;
            // Scan for FF FF FD; when none is found idx stops at rxLength - 2, so the shift below
            // keeps only the last two bytes.
            for (idx = 0; idx < rxLength - 2; idx++)
            {
                if ((rxpacket.data[idx] == 0xff) && (rxpacket.data[idx + 1] == 0xff) && (rxpacket.data[idx + 2] == 0xfd))
                {
                    break;
                }
            }

            // A header at offset 0 is one candidate reply: the CRC over its first 12 bytes must
            // equal bytes 12 and 13.
            if (idx == 0)
            {
                ushort crc = Dynamixel.makeWord(rxpacket.data[12], rxpacket.data[13]);
                if (Dynamixel.UpdateCRC(0, rxpacket.data, 12) == crc)
                {
                    result.data = COMM_RESULT.RX_SUCCESS;

                    pingList.data.Add(new PingInfo());
                    pingList.data[pingList.data.Count - 1].id = rxpacket.data[MotionPacketCommander.PacketIndex.P_ID];
                    pingList.data[pingList.data.Count - 1].modelNumber = Dynamixel.makeWord(rxpacket.data[MotionPacketCommander.PacketIndex.P_MODEL_NUMBER_L], rxpacket.data[MotionPacketCommander.PacketIndex.P_MODEL_NUMBER_H]);
                    pingList.data[pingList.data.Count - 1].firmwareVersion = rxpacket.data[MotionPacketCommander.PacketIndex.P_VERSION];


                    // Slide the remaining bytes over the consumed reply. Example: 30 bytes holding
                    // two good replies and two stray bytes go 30, 16, 2, and the loop ends with
                    // RX_SUCCESS because the check below breaks before the RX_CORRUPT test at the
                    // top.
                    Array.Copy(rxpacket.data, 14, rxpacket.data, 0, rxLength - 14);
                    rxLength -= 14;
                }
                else
                {
                    result.data = COMM_RESULT.RX_CORRUPT;
                    Debug.Log("broadcastPing : CRC corrupt");

                    // On a bad CRC only the three header bytes are dropped, so the scan
                    // resynchronises on the next FF FF FD even if it sits inside the damaged
                    // reply.
                    Array.Copy(rxpacket.data, 3, rxpacket.data, 0, rxLength - 3);
                    rxLength -= 3;
                }

                if (rxLength < 14)
                {
                    break;
                }
            }
            else
            {
                // Header found later: discard the junk before it and test again from the start.
                Array.Copy(rxpacket.data, idx, rxpacket.data, 0, rxLength - idx);
                rxLength -= idx;
            }
        }
    }

    /// <summary>
    /// Bootloader mode over micro USB is entered by reopening with the magic string; every other
    /// case writes the mode value to address 21 of the controller. Only a failed send is reported
    /// through OnError; a missing or corrupt reply is not acted on.
    /// </summary>
    public IEnumerator ChangeControllerMode(ControllerMode controllerMode)
    {
        if (isMicroUSB && (controllerMode == ControllerMode.Bootloader))
        {
            isDownloadingBigData = true;
            yield return mono.StartCoroutine(_ReopenMagicString(true));
            isDownloadingBigData = false;
        }
        else
        {
            CoroutineCommResult commResult = new CoroutineCommResult();
            yield return mono.StartCoroutine(WriteByteAsync(commResult, Dynamixel.ID.CONTROLLER, 21, (int)controllerMode));
            if (commResult.data == COMM_RESULT.TX_FAIL) { MotionCommanderBase.OnError(COMM_RESULT.TX_FAIL); }
        }
    }

    #region Abstract Member
    /// <summary>
    /// Turns any exception from Write into false so coroutines can branch on the outcome instead of
    /// unwinding; the three catch blocks behave identically.
    /// </summary>
    public bool WriteSafe(byte[] buffer, int count, bool debug = true)
    {
        try
        {
            Write(buffer, count, debug);
            return true;
        }
        catch (TimeoutException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }
    public bool WriteSafe(string data, bool debug = true)
    {
        try
        {
            Write(data, debug);
            return true;
        }
        catch (TimeoutException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same contract as WriteSafe, but each caught exception is also logged as a warning.
    /// </summary>
    public bool WriteLineSafe(string data, bool debug = true)
    {
        try
        {
            WriteLine(data, debug);
            return true;
        }
        catch (TimeoutException e)
        {
            Debug.LogWarning(e);
            return false;
        }
        catch (IOException e)
        {
            Debug.LogWarning(e);
            return false;
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
            return false;
        }
    }

    /// <summary>
    /// Synchronous copy of up to the array length, never more than BufferCount; slots beyond the
    /// bytes read keep their previous contents, so only the first rxValidLength bytes are fresh.
    /// </summary>
    public void Read(CoroutineByteArray rxBytes, CoroutineInt rxValidLength)
    {
        int count = Mathf.Min(rxBytes.data.Length, BufferCount);
        for (int ix = 0; ix < count; ++ix)
        {
            rxBytes.data[ix] = ReadByte();
        }

        if (rxValidLength != null)
        {
            rxValidLength.data = count;
        }
    }

    /// <summary>
    /// Queue.Dequeue throws InvalidOperationException on an empty queue, so every caller here first
    /// checks BufferCount.
    /// </summary>
    public virtual byte ReadByte()
    {
        return readBuffer.Dequeue();
    }

    /// <summary>
    /// Reads byte by byte, as ASCII, until the accumulated text contains any of targets, polling
    /// once per frame until ReadTimeout is used up. On a match rxString gets the text before the
    /// target, rxIndex gets the target's position in targets, and later bytes stay queued; e.g.
    /// incoming v1.0}[ with target } yields v1.0 and leaves [ queued. On timeout rxString is null
    /// and rxIndex -1, and everything read in the attempt is lost.
    /// </summary>
    public IEnumerator ReadToAsync(CoroutineString rxString, CoroutineInt rxIndex, params string[] targets)
    {
        int accumulatedTime = 0;
        // Frame time is estimated from Application.targetFrameRate, which must be positive: at 60
        // fps deltaTime is 17 ms and a 1500 ms budget allows 89 passes (0, 17, … 1496 ms),
        // whatever the real frame time.
        int deltaTime = Mathf.RoundToInt(1000f / Application.targetFrameRate);

        StringBuilder sb = new StringBuilder();
        while (ReadTimeout >= accumulatedTime)
        {
            int availableCount = BufferCount;

            int ix = 0;
            while (ix < availableCount)
            {
                string str = GetString(ReadByte());
                sb.Append(str);

                string strTotal = sb.ToString();

                int jx = 0;
                while (jx < targets.Length)
                {
                    // Targets are tried in list order, so when two match on the same byte the
                    // earlier one in targets wins.
                    int idx = strTotal.LastIndexOf(targets[jx]);
                    if (idx > -1)
                    {
                        BluetoothLEHardwareInterface.Log("ReadTo : " + targets[0] + " O " + deltaTime + "ms, " + accumulatedTime + "ms, " + sb.Length + ":" + sb.ToString());
                        if (rxString != null) { rxString.data = sb.Remove(idx, targets[jx].Length).ToString(); }
                        if (rxIndex != null) { rxIndex.data = jx; }
                        yield break;
                    }

                    ++jx;
                }

                ++ix;
            }

            accumulatedTime += deltaTime;
            yield return null;
        }

        if (rxString != null) { rxString.data = null; }
        if (rxIndex != null) { rxIndex.data = -1; }
        Debug.Log("ReadTo : " + targets[0] + " X " + deltaTime + "ms, " + accumulatedTime + "ms, " + sb.Length + ":" + sb.ToString());
    }

    /// <summary>
    /// Fills rxBytes.data from the start until it is full or ReadTimeout runs out, polling once per
    /// frame, and reports the count in rxValidLength. It returns the moment the array is full,
    /// leaving extra bytes queued: with a 14-byte array, 5 bytes in one frame and 20 in the next,
    /// it takes 5, then 9, and leaves 11.
    /// </summary>
    public IEnumerator ReadExistingAsync(CoroutineByteArray rxBytes, CoroutineInt rxValidLength)
    {
        int offset = 0;
        int remainCount = rxBytes.data.Length;

        int accumulatedTime = 0;
        int deltaTime = Mathf.RoundToInt(1000f / Application.targetFrameRate);

        while (ReadTimeout >= accumulatedTime)
        {
            int availableCount = BufferCount;
            if (availableCount <= 0)
            {
            }
            else
            {
                if (availableCount < remainCount)
                {
                    int ix = 0;
                    while (ix < availableCount)
                    {
                        rxBytes.data[offset + ix] = ReadByte();
                        ++ix;
                    }

                    remainCount -= availableCount;
                    offset += availableCount;
                }
                else
                {
                    int ix = 0;
                    while (ix < remainCount)
                    {
                        rxBytes.data[offset + ix] = ReadByte();
                        ++ix;
                    }

                    offset += remainCount;
                    if (rxValidLength != null) { rxValidLength.data = offset; }
                    yield break;
                }
            }

            accumulatedTime += deltaTime;
            yield return null;
        }

        // Timeout path: a partial fill is still reported as valid; only rxValidLength tells it
        // apart.
        if (rxValidLength != null) { rxValidLength.data = offset; }
        BluetoothLEHardwareInterface.Log("Rxbytes : " + COMM_RESULT.RX_TIMEOUT + ", " + accumulatedTime + "ms, #" + BufferCount + " : " + GetLogString(rxBytes.data));
    }

    /// <summary>
    /// Collects whatever arrives within 1 s, or until 4096 bytes, and decodes it as ASCII; because
    /// ReadExistingAsync only stops early on a full buffer, this normally waits the whole second.
    /// ReadTimeout stays at 1000 afterwards.
    /// </summary>
    public IEnumerator ReadExistingStringAsync(CoroutineString rxString)
    {
        CoroutineByteArray rxBytes = new CoroutineByteArray(4096);
        CoroutineInt rxValidCount = new CoroutineInt();

        SetReadTimeout(1000);

        yield return mono.StartCoroutine(ReadExistingAsync(rxBytes, rxValidCount));

        // Shrinks the array to the bytes actually read so the decoded string carries no trailing
        // zero characters.
        Array.Resize(ref rxBytes.data, rxValidCount.data);
        rxString.data = GetString(rxBytes.data);
    }

    /// <summary>
    /// Frame-free counterpart of _RxPacketAsync: reads up to packet.data.Length bytes and succeeds
    /// only if the packet timer has not expired, a header sits at offset 0, LENGTH plus 7 equals
    /// the array length exactly, and the CRC matches. Unlike the async path it does not remove byte
    /// stuffing.
    /// </summary>
    public void _RxPacket(CoroutineCommResult result, CoroutineByteArray packet)
    {
        Read(packet, null);
        if (Dynamixel.IsPacketTimeout() == false && Dynamixel.FindPacketHeader(packet.data, 0))
        {
            // Total size is the 7-byte prefix (header, reserved byte, id, two length bytes) plus
            // LENGTH, which counts instruction, parameters and CRC.
            int rxLength = Dynamixel.makeWord(packet.data[MotionPacketCommander.PacketIndex.LENGTH_L], packet.data[MotionPacketCommander.PacketIndex.LENGTH_H]) + 6 + 1;

            if (packet.data.Length == rxLength)
            {
                ushort rxCRC = Dynamixel.makeWord(packet.data[packet.data.Length - 2], packet.data[packet.data.Length - 1]);
                ushort crc = Dynamixel.UpdateCRC(0, packet.data, (ushort)(rxLength - 2));

                if (rxCRC == crc)
                {
                    result.data = COMM_RESULT.RX_SUCCESS;
                }
                else
                {
                    result.data = COMM_RESULT.RX_CORRUPT;
                }
            }
            else
            {
                result.data = COMM_RESULT.RX_TIMEOUT;
            }
        }
        else
        {
            result.data = COMM_RESULT.RX_TIMEOUT;
        }

        if (result.data != COMM_RESULT.RX_SUCCESS)
        {
            BluetoothLEHardwareInterface.Log("RxPacket : " + result.data + ", " + Dynamixel.GetPacketTime().ToString("0.00") + ", " + GetLogString(packet.data));
        }
    }

    /// <summary>
    /// Completes a caller-built packet: the caller fills ID, LENGTH, INSTRUCTION and parameters,
    /// and this adds byte stuffing, writes the FF FF FD header and byte 3 from the
    /// bluetoothIndicator setting, appends the CRC and sends. Input is cleared just before sending
    /// so stale bytes are not read as the reply. Everything runs within one frame.
    /// </summary>
    public IEnumerator _TxPacketAsync(CoroutineCommResult result, byte[] txPacket)
    {
        ushort crc = 0;
        Dynamixel.AddStuffing(ref txPacket);

        // Read after stuffing, which takes txPacket by ref and so may replace the array.
        int length = Dynamixel.makeWord(txPacket[MotionPacketCommander.PacketIndex.LENGTH_L], txPacket[MotionPacketCommander.PacketIndex.LENGTH_H]);

        if (length > UInt16.MaxValue)
        {
            result.data = COMM_RESULT.UNKNOWN;
            yield break;
        }

        if (MotionPacketCommander.Instance.debugNow) { Debug.LogWarning("INSTRUCTION : " + (INSTRUCTION)txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION]); }

        txPacket[0] = 0xFF;
        txPacket[1] = 0xFF;
        txPacket[2] = 0xFD;
        txPacket[3] = SingletonBase<PlatformPluginsManager>.Instance.bluetoothIndicator ? (byte)1 : (byte)0;

        // The CRC covers everything before the two CRC bytes, 7 + LENGTH - 2 bytes: for a ping
        // with LENGTH 3 that is 8 bytes, and the CRC lands at indices 8 and 9, low byte first.
        crc = Dynamixel.UpdateCRC(0, txPacket, (ushort)(6 + length + 1 - 2));

        txPacket[length + 6 - 1] = Dynamixel.getLowByte(crc);
        txPacket[length + 6] = Dynamixel.getHighByte(crc);

        DiscardInBuffer(true);

        if (WriteSafe(txPacket, txPacket.Length, SingletonBase<PlatformPluginsManager>.Instance.debugNow))
        {
            result.data = COMM_RESULT.TX_SUCCESS;
            yield break;
        }

        result.data = COMM_RESULT.TX_FAIL;
    }

    /// <summary>
    /// Assembles one status packet from the queue, starting from an 11-byte minimum. Each pass
    /// reads just the missing bytes, synchronously when enough are queued and otherwise through
    /// ReadExistingAsync, then looks for a header: junk before it is shifted out, and once the
    /// header is at 0 the LENGTH field sets the full size and reading continues until the CRC can
    /// be checked. It ends on a complete packet or when Dynamixel's packet timer expires, and
    /// removes stuffing only on success.
    /// </summary>
    public IEnumerator _RxPacketAsync(CoroutineCommResult result, CoroutineByteArray packet)
    {
        int ix = 0;

        int rxLength = 0;
        int waitLength = 11;
        ushort crc = 0;

        CoroutineInt rxValidLength = new CoroutineInt();

        // A caller-supplied array counts as already holding that many received bytes; only a null
        // array starts empty.
        if (packet.data == null)
        {
            packet.data = new byte[waitLength];
        }
        else
        {
            rxLength += packet.data.Length;
        }

        while (true)
        {
            if (waitLength > rxLength)
            {
                CoroutineByteArray temp = new CoroutineByteArray(waitLength - rxLength);

                if (temp.data.Length > BufferCount)
                {
                    yield return mono.StartCoroutine(ReadExistingAsync(temp, rxValidLength));
                }
                else
                {
                    Read(temp, rxValidLength);
                }

                Array.Copy(temp.data, 0, packet.data, rxLength, rxValidLength.data);
                rxLength += rxValidLength.data;
            }

            if (rxLength >= waitLength)
            {
                for (ix = 0; ix < rxLength - 2; ++ix)
                {
                    if (Dynamixel.FindPacketHeader(packet.data, ix) == true)
                    {
                        break;
                    }
                }

                if (ix == 0)
                {
                    // Example: LENGTH 7 gives 7 + 7 = 14 bytes, so after an 11-byte read the next
                    // pass requests 3 more.
                    waitLength = Dynamixel.makeWord(packet.data[MotionPacketCommander.PacketIndex.LENGTH_L], packet.data[MotionPacketCommander.PacketIndex.LENGTH_H]) + 6 + 1;
                    Array.Resize(ref packet.data, waitLength);


                    // Still short: keep looping unless the packet timer has expired, in which case
                    // a partial packet counts as corrupt.
                    if (rxLength < waitLength)
                    {
                        if (Dynamixel.IsPacketTimeout())
                        {
                            result.data = (rxLength == 0) ? COMM_RESULT.RX_TIMEOUT : COMM_RESULT.RX_CORRUPT;
                            break;
                        }
                    }
                    else
                    {
                        crc = Dynamixel.makeWord(packet.data[waitLength - 2], packet.data[waitLength - 1]);
                        if (Dynamixel.UpdateCRC(0, packet.data, (ushort)(waitLength - 2)) == crc)
                        {
                            result.data = COMM_RESULT.RX_SUCCESS;
                        }
                        else
                        {
                            Debug.LogWarning("CRC가 틀림");
                            result.data = COMM_RESULT.RX_CORRUPT;
                        }

                        break;
                    }
                }
                else
                {
                    // Header found at ix > 0: drop the bytes before it. With no header at all ix
                    // ends at rxLength - 2 and only the last two bytes survive.
                    Array.Copy(packet.data, ix, packet.data, 0, rxLength - ix);
                    rxLength -= ix;
                }
            }
            else if (Dynamixel.IsPacketTimeout())
            {
                result.data = (rxLength == 0) ? COMM_RESULT.RX_TIMEOUT : COMM_RESULT.RX_CORRUPT;
                break;
            }
        }

        if (result.data == COMM_RESULT.RX_SUCCESS)
        {
            Dynamixel.RemoveStuffing(ref packet.data);
        }
        else
        {
            BluetoothLEHardwareInterface.Log("RxPacket : " + result.data + ", " + Dynamixel.GetPacketTime().ToString("0.00") + ", " + GetLogString(packet.data));
        }
    }

    /// <summary>
    /// Sends txPacket, arms Dynamixel's packet timer by instruction and reads the status packet.
    /// Broadcast packets other than bulk read get no reply read and report RX_SUCCESS with a blank
    /// 11-byte rxPacket; a failed send also leaves a blank 11-byte rxPacket. If the reply comes
    /// from a different id, exactly one more packet is read and its result stands whatever its id.
    /// </summary>
    public IEnumerator _TxRxPacketAsync(CoroutineCommResult result, byte[] txPacket, CoroutineByteArray rxPacket)
    {
        yield return mono.StartCoroutine(_TxPacketAsync(result, txPacket));

        if (result.data != COMM_RESULT.TX_SUCCESS)
        {
            rxPacket.data = (byte[])Array.CreateInstance(typeof(byte), 11);
            yield break;
        }

        if (txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION] == (byte)INSTRUCTION.PING)
        {
            Dynamixel.SetPacketTimeout(61);
        }
        else if (txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION] == (byte)INSTRUCTION.READ)
        {
            // Bytes 10 and 11 of a READ hold the requested data length, so the timer grows with
            // the reply size: 4 bytes requested gives 15.
            Dynamixel.SetPacketTimeout((Dynamixel.makeWord(txPacket[10], txPacket[11]) + 11));
        }
        else
        {
            Dynamixel.SetPacketTimeout(11);
        }

        if ((txPacket[MotionPacketCommander.PacketIndex.ID] == Dynamixel.ID.BROADCAST) && (txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION] != (byte)INSTRUCTION.BULK_READ))
        {
            rxPacket.data = (byte[])Array.CreateInstance(typeof(byte), 11);
            result.data = COMM_RESULT.RX_SUCCESS;
            yield break;
        }

        yield return mono.StartCoroutine(_RxPacketAsync(result, rxPacket));
        if ((result.data == COMM_RESULT.RX_SUCCESS) && (txPacket[MotionPacketCommander.PacketIndex.ID] != Dynamixel.ID.BROADCAST) && (txPacket[MotionPacketCommander.PacketIndex.ID] != rxPacket.data[MotionPacketCommander.PacketIndex.ID]))
        {
            yield return mono.StartCoroutine(_RxPacketAsync(result, rxPacket));
        }
    }

    /// <summary>
    /// A WRITE packet is the 7-byte prefix, instruction, two address bytes, length parameter bytes
    /// and two CRC bytes, hence length + 12, with LENGTH length + 5; writing one byte gives a
    /// 13-byte packet with LENGTH 6.
    /// </summary>
    public IEnumerator WriteDxlAsnyc(CoroutineCommResult result, int id, int address, int length, byte[] txParam)
    {
        byte[] txPacket = new byte[length + 12];
        CoroutineByteArray rxPacket = new CoroutineByteArray(12);

        txPacket[MotionPacketCommander.PacketIndex.ID] = (byte)id;
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_L] = Dynamixel.getLowByte(length + 5);
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_H] = Dynamixel.getHighByte(length + 5);
        txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION] = (byte)INSTRUCTION.WRITE;
        txPacket[8] = Dynamixel.getLowByte(address);
        txPacket[9] = Dynamixel.getHighByte(address);
        Array.Copy(txParam, 0, txPacket, 10, length);

        yield return mono.StartCoroutine(_TxRxPacketAsync(result, txPacket, rxPacket));
    }

    public IEnumerator WriteByteAsync(CoroutineCommResult result, int id, int address, int txParam)
    {
        // The cast keeps only the low 8 bits of txParam, e.g. 300 is written as 44.
        byte[] data = new byte[] { (byte)txParam };
        yield return mono.StartCoroutine(WriteDxlAsnyc(result, id, address, 1, data));
    }

    public IEnumerator WriteWordDxlAsync(CoroutineCommResult result, int id, int address, int txParam)
    {
        // Low byte first, the same order as the address and length fields.
        byte[] data = new byte[] { Dynamixel.getLowByte(txParam), Dynamixel.getHighByte(txParam) };
        yield return mono.StartCoroutine(WriteDxlAsnyc(result, id, address, 2, data));
    }

    /// <summary>
    /// LENGTH 7 covers instruction, two address bytes, two length bytes and CRC. Reply data starts
    /// at index 9, after the 7-byte prefix, instruction and error bytes, and is copied into
    /// rxParam.data, which must hold at least length bytes; a short reply or short target turns
    /// into RX_CORRUPT. For id 254 nothing is copied.
    /// </summary>
    public IEnumerator ReadDxlAsync(CoroutineCommResult result, int id, int address, int length, CoroutineByteArray rxParam)
    {
        result.data = COMM_RESULT.TX_FAIL;

        byte[] txpacket = new byte[14];
        CoroutineByteArray rxpacket = new CoroutineByteArray(length + 11);

        txpacket[MotionPacketCommander.PacketIndex.ID] = (byte)id;
        txpacket[MotionPacketCommander.PacketIndex.LENGTH_L] = 7;
        txpacket[MotionPacketCommander.PacketIndex.LENGTH_H] = 0;
        txpacket[MotionPacketCommander.PacketIndex.INSTRUCTION] = (byte)INSTRUCTION.READ;
        txpacket[8] = Dynamixel.getLowByte(address);
        txpacket[9] = Dynamixel.getHighByte(address);
        txpacket[10] = Dynamixel.getLowByte(length);
        txpacket[11] = Dynamixel.getHighByte(length);

        yield return mono.StartCoroutine(_TxRxPacketAsync(result, txpacket, rxpacket));
        if ((result.data == COMM_RESULT.RX_SUCCESS) && (id != 254))
        {
            try
            {
                Array.Copy(rxpacket.data, 9, rxParam.data, 0, length);
            }
            catch (Exception)
            {
                Debug.Log(length + ":" + rxpacket.data.Length + ":" + rxParam.data.Length);

                result.data = COMM_RESULT.RX_CORRUPT;
                yield break;
            }
        }
    }

    /// <summary>
    /// Broadcast SYNC_WRITE with no reply read. txParam is copied unchanged after the address and
    /// length fields, and length is written as given, independent of txParam.Length. Six bytes of
    /// txParam give LENGTH 13 and a 20-byte packet.
    /// </summary>
    public IEnumerator SyncWriteAsync(CoroutineCommResult result, int address, int length, byte[] txParam)
    {
        int packetLength = txParam.Length + 7;
        byte[] txPacket = new byte[7 + packetLength];

        txPacket[MotionPacketCommander.PacketIndex.ID] = Dynamixel.ID.BROADCAST;
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_L] = Dynamixel.getLowByte(packetLength);
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_H] = Dynamixel.getHighByte(packetLength);
        txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION] = (byte)INSTRUCTION.SYNC_WRITE;
        txPacket[8] = Dynamixel.getLowByte(address);
        txPacket[9] = Dynamixel.getHighByte(address);
        txPacket[10] = Dynamixel.getLowByte(length);
        txPacket[11] = Dynamixel.getHighByte(length);

        Array.Copy(txParam, 0, txPacket, 12, txParam.Length);

        yield return mono.StartCoroutine(_TxPacketAsync(result, txPacket));
    }

    /// <summary>
    /// Sends a sync read built by Dynamixel.MakeSyncReadPacket and reads one status packet per id,
    /// storing each value at that id's position in rxParam.data. The packet timer is length + 12
    /// per id and ReadTimeout is set from Dynamixel.packetWaitTime, which stays set afterwards. The
    /// first failed reply sets result and stops, leaving later entries untouched.
    /// </summary>
    public IEnumerator SyncReadAsync(CoroutineCommResult result, int address, int length, int[] ids, CoroutineIntArray rxParam)
    {
        byte[] txPacket = Dynamixel.MakeSyncReadPacket(address, length, ids);

        yield return mono.StartCoroutine(_TxPacketAsync(result, txPacket));

        if (result.data != COMM_RESULT.TX_SUCCESS)
        {
            yield break;
        }

        result.data = COMM_RESULT.RX_SUCCESS;

        Dynamixel.SetPacketTimeout((length + 12) * ids.Length);
        SetReadTimeout((int)Dynamixel.packetWaitTime);

        int waitLength = 11 + length;
        for (int ix = 0; ix < ids.Length; ++ix)
        {
            CoroutineCommResult commResult = new CoroutineCommResult();
            CoroutineByteArray rxBytes;

            // A full reply is 11 + length bytes; when that many are already queued the frame-free
            // _RxPacket is used, otherwise the polling reader.
            if (waitLength > BufferCount)
            {
                rxBytes = new CoroutineByteArray();
                yield return mono.StartCoroutine(_RxPacketAsync(commResult, rxBytes));
            }
            else
            {
                rxBytes = new CoroutineByteArray(waitLength);
                _RxPacket(commResult, rxBytes);
            }

            if (commResult.data == COMM_RESULT.RX_SUCCESS)
            {
                int index = Array.IndexOf(ids, (int)rxBytes.data[MotionPacketCommander.PacketIndex.ID]);
                if (index < 0)
                {
                    // A reply from an id not in ids does not use up a slot: ix is stepped back so
                    // the same slot is read again.
                    --ix;
                    continue;
                }
                else
                {
                    rxParam.data[index] = 0;
                    // Little-endian assembly: length 2 with bytes 34 12 (hex) gives 0x1234, that
                    // is 4660.
                    for (int jx = 0; jx < length; ++jx)
                    {
                        rxParam.data[index] += ((int)rxBytes.data[9 + jx]) << (8 * jx);
                    }
                }
            }
            else
            {
                result.data = commResult.data;
                yield break;
            }
        }
    }

    /// <summary>
    /// Empties readBuffer, first logging its contents as ASCII and hex when debug is true; nothing
    /// happens when BufferCount is zero.
    /// </summary>
    public virtual void DiscardInBuffer(bool debug = true)
    {
        if (BufferCount > 0)
        {
            if (debug)
            {
                BluetoothLEHardwareInterface.Log("DiscardInBuffer : " + BufferCount + ":" + GetString(readBuffer.ToArray()) + ":" + GetLogString(readBuffer.ToArray()));
            }

            readBuffer.Clear();
        }
    }

    public virtual void SetBaudrate(int baudrate)
    {
        Dynamixel.SetBaudrate(baudrate);
    }

    /// <summary>
    /// Always returns 57600; values passed to SetBaudrate are not reflected here.
    /// </summary>
    public virtual int GetBaudrate()
    {
        return 57600;
    }

    /// <summary>
    /// Assigns only when the value changes.
    /// </summary>
    public void SetWriteTimeout(int milliseconds)
    {
        if (WriteTimeout != milliseconds)
        {
            WriteTimeout = milliseconds;
        }
    }

    public int GetWriteTimeout()
    {
        return WriteTimeout;
    }

    /// <summary>
    /// Logs and assigns only on change, so repeated calls with the same value stay silent.
    /// </summary>
    public void SetReadTimeout(int milliseconds)
    {
        if (ReadTimeout != milliseconds)
        {
            BluetoothLEHardwareInterface.Log("SetReadTimeout " + milliseconds);
            ReadTimeout = milliseconds;
        }
    }

    public int GetReadTimeout()
    {
        return ReadTimeout;
    }

    /// <summary>
    /// Reads one braced reply into retVal.data, which must already have one slot per expected
    /// value. ---- and 6384 map to MotorInvalidState, ???? to MotorTorqueOff, other tokens must
    /// parse as integers. A wrong count or non-numeric token makes it recurse to read the next
    /// reply, with no limit other than a read leaving parsed.data null, which reports RX_CORRUPT
    /// through OnError; slots filled in a failed attempt keep those values until overwritten.
    /// Success resets ReadErrorCount.
    /// </summary>
    public IEnumerator ReadReturePose(CoroutineIntArray retVal)
    {
        bool retry = false;

        CoroutineStringArray parsed = new CoroutineStringArray();
        yield return mono.StartCoroutine(ParseReceivedData(parsed));

        if (parsed.data == null)
        {
            MotionCommanderBase.OnError(COMM_RESULT.RX_CORRUPT);
            yield break;
        }

        if (parsed.data.Length != retVal.data.Length)
        {
            retry = true;
        }
        else
        {
            for (int ix = 0; ix < parsed.data.Length; ++ix)
            {
                if ((parsed.data[ix] == "----") || (parsed.data[ix] == "6384")) { retVal.data[ix] = MotionCompiler.MotorInvalidState; }       // invalid state
                else if (parsed.data[ix] == "????") { retVal.data[ix] = MotionCompiler.MotorTorqueOff; }        // torque off
                else
                {
                    int binary;
                    if (int.TryParse(parsed.data[ix], out binary))
                    {
                        retVal.data[ix] = binary;
                    }
                    else
                    {
                        retry = true;
                    }
                }
            }
        }

        if (retry)
        {
            yield return mono.StartCoroutine(ReadReturePose(retVal));
        }
        else
        {
            MotionCommanderBase.ReadErrorCount = 0;
        }
    }

    /// <summary>
    /// Waits for {, discarding what came before it, reads up to }, and returns each [ ] item in
    /// order with every ( ) group removed; text outside brackets is ignored. Example:
    /// {[12(a)]x[34]} gives 12 and 34. A lone or reversed bracket or parenthesis sets data to null,
    /// a timeout returns without touching data, and a reply with no brackets gives an empty array.
    /// </summary>
    public IEnumerator ParseReceivedData(CoroutineStringArray rxStringArray)
    {
        CoroutineString recieved = new CoroutineString();
        List<string> parsed = new List<string>();

        yield return mono.StartCoroutine(ReadToAsync(recieved, null, "{"));
        if (recieved.data == null) { yield break; }

        yield return mono.StartCoroutine(ReadToAsync(recieved, null, "}"));
        if (recieved.data == null) { yield break; }

        while (true)
        {
            int idx1, idx2;
            string splited;

            if (recieved.data.Contains("[") && recieved.data.Contains("]"))
            {
                idx1 = recieved.data.IndexOf("[");
                idx2 = recieved.data.IndexOf("]");

                if (idx1 < idx2)
                {
                    splited = recieved.data.Substring(idx1 + 1, idx2 - idx1 - 1);
                    // Drop everything through this ], so the next pass finds the following item.
                    recieved.data = recieved.data.Remove(0, idx2 + 1);
                }
                else
                {
                    rxStringArray.data = null;
                    yield break;
                }
            }
            else if (recieved.data.Contains("[") || recieved.data.Contains("]"))
            {
                rxStringArray.data = null;
                yield break;
            }
            else
            {
                rxStringArray.data = parsed.ToArray();
                yield break;
            }

            while (true)
            {
                if (splited.Contains("(") && splited.Contains(")"))
                {
                    idx1 = splited.IndexOf("(");
                    idx2 = splited.IndexOf(")");

                    if (idx1 < idx2)
                    {
                        // Removes the group with both marks; the loop repeats until none remain.
                        splited = splited.Remove(idx1, idx2 - idx1 + 1);
                    }
                    else
                    {
                        rxStringArray.data = null;
                        yield break;
                    }
                }
                else if (splited.Contains("(") || splited.Contains(")"))
                {
                    rxStringArray.data = null;
                    yield break;
                }
                else
                {
                    break;
                }
            }

            parsed.Add(splited);
        }
    }

    public static byte[] GetBytes(string str)
    {
        return Encoding.ASCII.GetBytes(str);
    }

    /// <summary>
    /// ASCII decoding turns bytes above 0x7F into ?; ReadToAsync calls this with one byte at a
    /// time.
    /// </summary>
    public static string GetString(params byte[] bytes)
    {
        return Encoding.ASCII.GetString(bytes);
    }

    /// <summary>
    /// Hex dump with a trailing space, e.g. bytes FF 0A become "FF 0A ".
    /// </summary>
    public static string GetLogString(byte[] data)
    {
        string str = string.Empty;
        foreach (int value in data)
        {
            str += string.Format("{0:X2} ", value);
        }
        return str;
    }

    /// <summary>
    /// Values above 255 print more than two digits and negatives print eight, e.g. -1 as FFFFFFFF.
    /// </summary>
    public static string GetLogString(int[] data)
    {
        string str = string.Empty;
        foreach (int value in data)
        {
            str += string.Format("{0:X2} ", value);
        }
        return str;
    }

    public static void PrintData(int[] data)
    {
        Debug.Log(GetLogString(data));
    }

    public static void PrintData(byte[] data)
    {
        Debug.Log(GetLogString(data));
    }

    public static void PrintData(string tag, byte[] data)
    {
        Debug.Log(tag + ":" + GetLogString(data));
    }

    public static void PrintData(string tag, int[] data)
    {
        Debug.Log(tag + ":" + GetLogString(data));
    }
    #endregion
}
