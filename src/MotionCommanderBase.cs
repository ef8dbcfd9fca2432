/*
 * Drives a robot controller over the platform's Bluetooth link and sequences the work that
 * subclasses supply as coroutines. StartEditModeAsync runs OnStartEditing, checks the reported
 * firmware against the database minimum and then sets IsReady. DownloadBucket and DownloadOffset
 * both go through OnDownload, which runs OnStartDownloading, then OnDownloadByPlatform, then
 * OnExitDownloading. Subclass coroutines report their outcome through the protected success flags,
 * which the base reads after each one finishes. The static ControllerName, ReadErrorCount and
 * lost-connection callbacks are shared by every instance.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Schema;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO.Ports;

// ReSharper disable once CheckNamespace
public abstract class MotionCommanderBase : MonoBehaviour
{
    public static PingInfo controllerPing;
    /// <summary>
    /// Backing flag for IsReady; it is read only together with the link state, so it can stay true
    /// after the link drops while IsReady reports false.
    /// </summary>
    private bool _isReady;

    /// <summary>
    /// Set in Initialize and cleared in Terminate; the base class itself talks only through
    /// PlatformPluginsManager.bluetooth.
    /// </summary>
    protected SerialPort _port;
    public MotionCommanderType ControlType { get; protected set; }
    /// <summary>
    /// Static, so one name is shared by all commanders; the version check, the download address and
    /// the page storage are all looked up by it.
    /// </summary>
    public static string ControllerName { get; protected set; }
    public string VersionName { get; protected set; }
    /// <summary>
    /// Created only in Initialize; the IsReady setter clears it on false, so Initialize must run
    /// before IsReady is ever assigned.
    /// </summary>
    public List<Motion2.Joint> Joints { get; protected set; }
    public bool IsBusy { get; set; }

    public bool IsReady
    {
        get { return _isReady && PlatformPluginsManager.bluetooth.IsOpen(); }
        protected set
        {
            // A closed link forces the value to false, so callers cannot mark a disconnected
            // controller ready.
            value = value && PlatformPluginsManager.bluetooth.IsOpen();

            if (!value)
            {
                ControllerName = string.Empty;
                VersionName = string.Empty;
                // On false, the name, version and joints are cleared so stale identity data does
                // not outlive the connection; on true, the read error count starts fresh.
                Joints.Clear();
            }
            else
            {
                ReadErrorCount = 0;
            }
			
            // The callback and CheckChangedState both run before _isReady is stored, so a handler
            // that reads IsReady still sees the old value.
            if (onReadyAction != null) 
            {
                onReadyAction(value);
            }
            GUIMain.CheckChangedState (this.gameObject);
            _isReady = value;
        }
    }

    public Action<bool> onReadyAction;

    //--------------------------------------------
    public Action onRPlay;
    public Action onRExit;
    public Action onRStop;

    /// <summary>
    /// Returns 0 for a controller the database does not know, so any parsable version passes
    /// _CheckVersion.
    /// </summary>
    public static float GetMustVersion(string controllerName)
    {
        var deviceCategory = SingletonBase<DesignDatabase>.Instance.FindController(controllerName);
        return deviceCategory == null ? 0.0f : deviceCategory.minimumVersion;
    }

    /// <summary>
    /// int.MinValue marks an unknown controller; after the page offset is added it stays negative
    /// (int.MinValue + 512 &lt; 0), which makes OnDownloadByPlatform abort.
    /// </summary>
    public static int GetDownloadAddress(string controllerName)
    {
        var deviceCategory = SingletonBase<DesignDatabase>.Instance.FindController(controllerName);
        return deviceCategory == null ? int.MinValue : deviceCategory.address;
    }

    #region Communication
    public static int ReadErrorCount { get; set; }
    public static Action onLostConnectionLevel1;
    public static Action onLostConnectionLevel2;
    /// <summary>
    /// Sorts link results into two escalation levels and ignores successes.
    /// </summary>
    public static void OnError(COMM_RESULT log)
    {
        switch (log)
        {
            case COMM_RESULT.RX_TIMEOUT:
            case COMM_RESULT.RX_CORRUPT:
                {
                    // The count is reset only when it trips, or when IsReady becomes true, not by
                    // RX_SUCCESS. The first timeout raises it to 1 and only logs; the second
                    // raises it to 2 and fires Level1.
                    ++ReadErrorCount;
                    Debug.LogWarning("OnError Level1 : " + log + ":" + ReadErrorCount);
                    if (ReadErrorCount > 1)
                    {
                        ReadErrorCount = 0;
                        if (onLostConnectionLevel1 != null) onLostConnectionLevel1();
                    }
                }
                break;

            // UNKNOWN falls through and is treated like TX_FAIL, which fires Level2 at once with
            // no counting.
            case COMM_RESULT.UNKNOWN:

            case COMM_RESULT.TX_FAIL:
                {
                    Debug.LogWarning("OnError Level2 : " + log);
                    if (onLostConnectionLevel2 != null) onLostConnectionLevel2();
                }
                break;

            case COMM_RESULT.TX_SUCCESS:
            case COMM_RESULT.RX_SUCCESS:
                break;
            default:
                Debug.LogWarning("OnError : " + log);
                break;
        }
    }
    #endregion 

    /// <summary>
    /// Must be called before any other member, because Joints and the port are only set up here.
    /// </summary>
    public void Initialize(SerialPort serialPort, MotionCommanderType controlType)
    {
        _port = serialPort;
        ControlType = controlType;

        Joints = new List<Motion2.Joint>();
    }

    public void Terminate()
    {
        // IsReady is cleared first, while Joints still exists, so the setter's cleanup and
        // notifications run before the port is dropped.
        IsReady = false;
        _port = null;
        ControlType = MotionCommanderType.Unknown;
        ControllerName = string.Empty;
        VersionName = string.Empty;
    }

    /// <summary>
    /// Opens the progress window, lets the subclass enter edit mode, and then either marks the
    /// controller ready or rejects it and disconnects.
    /// </summary>
    public IEnumerator StartEditModeAsync()
    {
        IsReady = false;
        GUIMain.Main.progressWindow.titleText.text = "Connecting...";
        GUIMain.Main.progressWindow.Open();

        // Reset before the subclass runs, so a success left over from an earlier attempt cannot be
        // reused.
        _enteringEditModeInSucceed = false;

        yield return StartCoroutine(OnStartEditing());

        if (_enteringEditModeInSucceed)
        {
            var mustVersion = GetMustVersion(ControllerName);
            // Readiness is granted only when the firmware meets the minimum; otherwise the flag is
            // cleared here, which sends control to the disconnect below.
            if (_CheckVersion(mustVersion))
            {
                IsReady = _enteringEditModeInSucceed;
                var localizedStr = SingletonBase<Localization>.Instance.Get("Controller : {0}, Joints Count : {1}");
                GUIMainBase.Log(GUIMainBase.LogType.Notice, string.Format(localizedStr, ControllerName, Joints.Count));
                GUIMain.Main.PageStorage = MotionCompiler.GetPageStorage(ControllerName);
            }
            else
            {
                _enteringEditModeInSucceed = false;
                var localizedStr = SingletonBase<Localization>.Instance.Get("Cannot use controller with this firmware version. Update firmware of {0} from v {1} to v {2} with RoboPlus Manager.");
                GUIMain.Main.messageWindow.onOK = null;
                GUIMain.Main.messageWindow.textViewer.Text = string.Format(localizedStr, ControllerName, VersionName, mustVersion);
                GUIMain.Main.messageWindow.Open();
            }
            // Reached only when edit mode was entered, whether or not the version passed.
            GUIMain.IsAutoSynchronizing = false;
        }

        if (!_enteringEditModeInSucceed)
        {
            // Covers both a failed subclass handshake and a rejected firmware version.
            yield return StartCoroutine(PlatformPluginsManager.bluetooth.DoDisconnect());
        }
        GUIMain.Main.progressWindow.Close();
    }

    public IEnumerator ExitEditModeAsync()
    {
        IsReady = false;

        yield return StartCoroutine(OnExitEditing());
    }

    /// <summary>
    /// Removes all spaces before parsing. For example, " 1. 5" becomes "1.5", which passes a
    /// minimum of 1.2; an empty or non-numeric version returns false.
    /// </summary>
    private bool _CheckVersion(float mustVersion)
    {
        float curVersion;
        if (float.TryParse(VersionName.Trim().Replace(" ", string.Empty), out curVersion))
        {
            if (curVersion >= mustVersion)
            {
                return true;
            }
        }
        return false;
    }

    public void DownloadBucket(System.IO.MemoryStream pagesStream)
    {
        GUIMain.CheckChangedState(this.gameObject);
        var pageStorage = MotionCompiler.GetPageStorage(ControllerName);
        // Downloads pages from 1 up to the smaller of the compiler's last valid page and the
        // controller's page storage, with no delay beforehand.
        StartCoroutine(OnDownload(pagesStream, 1, Mathf.Min(MotionCompiler.lastValidPageNumber, pageStorage), 0.0f));
    }

    public void DownloadOffset(MemoryStream offsetPageStream)
    {
        GUIMain.CheckChangedState(this.gameObject);
        // The offset data is a single page written at page 0, after a 0.2 s wait.
        StartCoroutine(OnDownload(offsetPageStream, 0, 1, 0.2f));
    }

    /// <summary>
    /// Like RStop and RExit, this only starts the subclass coroutine and returns before the robot
    /// has responded.
    /// </summary>
    public void RPlay(MemoryStream pagesSteam, int pageCount)
    {
        if (!PlatformPluginsManager.IsMobile)
        {
            GUIMain.Log(GUIMain.LogType.Notice, "Play robot motion");
        }
        StartCoroutine(OnRPlay(pagesSteam, pageCount));
    }

    public void RStop()
    {
        StartCoroutine(OnRStop());
    }

    public void RExit()
    {
        StartCoroutine(OnRExit());
    }

    /// <summary>
    /// Success flags written by subclass coroutines and by OnDownloadByPlatform, and read by the
    /// base once each coroutine has finished.
    /// </summary>
    protected bool _enteringEditModeInSucceed;
    protected bool _enteringBootloaderIsSucceed;
    protected bool _pageDownloadIsSucceed;

    /// <summary>
    /// IsBusy stays true for the whole call. The transfer runs only if GUIMain reports changes, and
    /// that mark is cleared before anything is sent.
    /// </summary>
    protected IEnumerator OnDownload(MemoryStream stream, int startPage, int pageCount, float beforeDelay)
    {
        IsBusy = true;

        if (GUIMain.IsChanged)
        {

            GUIMain.IsChanged = false;

            GUIMain.Main.progressWindow.titleText.text = "Downloading...";
            GUIMain.Main.progressWindow.Open();

            // The read timeout is saved here and restored after the whole sequence, because the
            // download steps change it.
            int prevReadTimeout = PlatformPluginsManager.bluetooth.GetReadTimeout();

            _enteringBootloaderIsSucceed = false;

            if (beforeDelay > 0)
            {
                yield return new WaitForSeconds(beforeDelay);
            }

            yield return StartCoroutine(OnStartDownloading());

            if (_enteringBootloaderIsSucceed)
            {
                yield return StartCoroutine(OnDownloadByPlatform(startPage, pageCount, stream));
                yield return StartCoroutine(OnExitDownloading());

                if (_pageDownloadIsSucceed)
                {
                    //Download success
                    GUIMain.Log(GUIMain.LogType.Notice, "Succeed to download.");
                }
                else
                {
                    //Download failure
                    GUIMain.Log(GUIMain.LogType.Error, "Failed to download.");
                    GUIMain.CheckChangedState(this.gameObject);
                }
            }
            else
            {
                // Failing to enter the bootloader counts as a TX_FAIL, so it escalates straight to
                // Level2.
                OnError(COMM_RESULT.TX_FAIL);
            }

            PlatformPluginsManager.bluetooth.SetReadTimeout(prevReadTimeout);

            GUIMain.Main.progressWindow.Close();
            GUIMain.Main.progressWindow.contentLabel.text = string.Empty;
            GUIMain.Main.progressWindow.titleText.text = string.Empty;
        }
        else
        {
            yield return null;
        }

        IsBusy = false;
        // In debug mode, each finished download counts itself and triggers another download click,
        // which repeats the cycle.
        if (SingletonBase<PlatformPluginsManager>.Instance.debugNow)
        {
            SingletonBase<PlatformPluginsManager>.Instance.debugCount++;
            GUIMainBase.Instance.SendMessage("OnClickDownloadBucket");
        }
    }


    /// <summary>
    /// Sends the load command, waits for the "Ready.." prompt, and packs count pages plus a
    /// checksum byte into one buffer. It then hands that buffer to the platform transfer and waits
    /// for "Success" or "Error".
    /// </summary>
    protected IEnumerator OnDownloadByPlatform(int startIndex, int count, MemoryStream stream)
    {
        _pageDownloadIsSucceed = false;

        // Pages are read from the stream in halves of 256 bytes, so there are two reads per page.
        int count2 = count * 2;
        int prevReadTimeout = PlatformPluginsManager.bluetooth.GetReadTimeout();
        int prevWriteTimeout = PlatformPluginsManager.bluetooth.GetWriteTimeout();

        PlatformPluginsManager.bluetooth.DiscardInBuffer(true);

        int pageSize = 512;
        // For example, with startIndex 1 the address is the controller's base address plus 512.
        int startAddress = GetDownloadAddress(ControllerName) + (pageSize * startIndex);

        if (startAddress < 0)
        {
            _pageDownloadIsSucceed = false;
            yield break;
        }
        Debug.Log("ControllerName : " + ControllerName);
        // These four controllers also receive the length in hex. For example, address 4096 with 2
        // pages gives "ld 1000 400"; other controllers get the address alone.
        string command = ControllerName == "CM-530" || ControllerName == "CM-200" || ControllerName == "OpenCM9.04" || ControllerName == "OpenCM10.0"?
                              string.Format("ld {0:x} {1:x}", startAddress, pageSize * count) :
                              string.Format("ld {0:x}", startAddress);

        // A failed write is reported, but the method still goes on to wait for the prompt.
        if (!PlatformPluginsManager.bluetooth.WriteLineSafe(command, true))
        {
            OnError(COMM_RESULT.TX_FAIL);
        }

        // Allows up to 8 s for the controller to answer with its prompt.
        PlatformPluginsManager.bluetooth.SetReadTimeout(8000);

        CoroutineString rxString = new CoroutineString();
        CoroutineInt rxIndex = new CoroutineInt();
        yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadToAsync(rxString, rxIndex, "Ready.."));

        // An empty reply means no prompt arrived; nothing is sent and the success flag stays
        // false.
        if (!string.IsNullOrEmpty(rxString.data))
        {
            PlatformPluginsManager.bluetooth.DiscardInBuffer(true);

            long byteSum = 0;

            // Page 1 sits at stream offset 0, so startIndex 3 seeks to 1024, while both 0 and 1
            // read from the start of the stream.
            stream.Seek(startIndex > 1 ? pageSize * (startIndex - 1) : 0, SeekOrigin.Begin);
            PlatformPluginsManager.bluetooth.SetWriteTimeout(200);

            int halfPageSize = pageSize / 2;
            byte[] buffer = new byte[halfPageSize];
            // One extra byte at the end holds the checksum.
            byte[] bigBuffer = new byte[(pageSize * count) + 1];
            var offset = 0;
            for (int ix = 0; ix < count2; ++ix)
            {
                stream.Read(buffer, 0, halfPageSize);

                foreach (byte b in buffer)
                {
                    byteSum += b;
                }
                Array.Copy(buffer, 0, bigBuffer, offset, halfPageSize);
                offset += halfPageSize;
            }
            // The checksum is the low byte of the sum of all bytes sent; a sum of 0x1234 gives
            // 0x34.
            bigBuffer[bigBuffer.Length - 1] = (byte)(byteSum & 0xFF);
            try
            {
                Debug.Log(MotionCompiler.BinPath);
                // A copy of the image is written to BinPath; any file error is swallowed so the
                // transfer still goes ahead.
                File.WriteAllBytes(MotionCompiler.BinPath, bigBuffer);
            }
            catch { }
            yield return StartCoroutine(SingletonBase<PlatformPluginsManager>.Instance.RequestDownloadBigData(bigBuffer));

            if (SingletonBase<PlatformPluginsManager>.Instance.IsSucceedDownloadBigData)
            {
                yield return StartCoroutine(PlatformPluginsManager.bluetooth.ReadToAsync(rxString, rxIndex, "Success", "Error"));
                // Success is accepted only when the first pattern, "Success", matched; "Error" gives
                // index 1 and a timeout -1.
                if (rxIndex.data == 0)
                {
                    _pageDownloadIsSucceed = true;
                    Debug.Log("Download Succeed");
                }
                else
                {
                    _pageDownloadIsSucceed = false;
                    Debug.Log("Download Failed : " + rxString.data + ":" + rxIndex.data);
                }

                if (_pageDownloadIsSucceed)
                {
                    // The bar is shown as 100% only after the controller confirms success.
                    GUIMain.Main.progressWindow.contentLabel.text = string.Format("{0:f1}%", 100.0f);
                }
            }
            else
            {
                _pageDownloadIsSucceed = false;
                Debug.Log("Download Failed");
            }
        }

        // Both timeouts are restored on every path past the address check; the early exit above
        // runs before either timeout is changed.
        PlatformPluginsManager.bluetooth.SetReadTimeout(prevReadTimeout);
        PlatformPluginsManager.bluetooth.SetWriteTimeout(prevWriteTimeout);
    }

    #region DRIVING PROTOTYPE
    // ReSharper disable once StyleCop.SA1306
    protected abstract IEnumerator OnStartEditing();
    // ReSharper disable once StyleCop.SA1306
    protected abstract IEnumerator OnExitEditing();
    // ReSharper disable once StyleCop.SA1306
    protected abstract IEnumerator OnStartDownloading();
    // ReSharper disable once StyleCop.SA1306
    protected abstract IEnumerator OnExitDownloading();
    // ReSharper disable once StyleCop.SA1306
    protected abstract IEnumerator OnRPlay(MemoryStream stream, int pageCount);
    // ReSharper disable once StyleCop.SA1306
    protected abstract IEnumerator OnRStop();
    // ReSharper disable once StyleCop.SA1306
    protected abstract IEnumerator OnRExit();

    /// <summary>
    /// The pose operations are coroutines, and those that return data fill the CoroutineIntArray
    /// holder passed in instead of returning a value.
    /// </summary>
    public abstract IEnumerator SetPose(int[] ids, int[] pose, CoroutineIntArray returnPose);
    public abstract IEnumerator GetPose(int[] ids, CoroutineIntArray returnPose);
    public abstract IEnumerator SetOffset(int[] ids, int[] offsetPose);
    public abstract IEnumerator GetOffset(int[] ids, CoroutineIntArray offset);
    public abstract IEnumerator TorqueOnOff(int[] ids, bool onOff, CoroutineIntArray pose);
    #endregion
}
