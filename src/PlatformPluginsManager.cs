using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Platform layer: the platform flags, the robot link (bluetooth) chosen for the platform, and
/// Request* coroutines that run the link's Do* steps and keep their results for the commanders.
/// </summary>
public class PlatformPluginsManager : SingletonBase<PlatformPluginsManager>
{
    const string activityUseNewPath = "UseNewPath";
    const string activityUsePackageName = "UsePackageName";
    const string recentAddressKey = "recentAddress";

    static BluetoothBase _bluetooth;

    /// <summary>
    /// The robot link: BluetoothForAndroid, BluetoothForIOS, or the serial port on a computer.
    /// The manager chooses it when it wakes, and reaching Instance wakes it (on an object of its
    /// own when the scene has none).
    /// </summary>
    public static BluetoothBase bluetooth
    {
        get { return Instance.transport; }
    }

    BluetoothBase transport
    {
        get { return _bluetooth; }
    }

    static bool _isMobileEmulation;

    /// <summary>
    /// In the editor, drives the 3D view from touches (e.g. a phone running Unity Remote) instead
    /// of the mouse.
    /// </summary>
    public bool mobileEmulation;

    public bool debugNow;
    public int debugCount;
    public bool bluetoothIndicator;
    public int syncReadTry;
    public int syncReadError;

    /// <summary>
    /// Address of the last port connected to, kept across runs.
    /// </summary>
    public string recentAddress;
    /// <summary>
    /// Called with "name\naddress" for every port or device a search finds.
    /// </summary>
    public Action<string> onFindDeviceAction;

    public bool IsSucceedStartStringEdit;
    public bool IsSucceedStartStringDownload;
    public bool IsSucceedExitStringDownload;
    public bool IsSucceedStartPacketDownload;
    public bool IsSucceedExitPacketDownload;
    public bool IsSucceedDownloadBigData;

    /// <summary>
    /// [0] controller name, [1] firmware version, from the text controller's edit-mode reply.
    /// </summary>
    public string[] ControllerInfo;
    /// <summary>
    /// One "id:model" entry per servo, from the text controller's edit-mode reply.
    /// </summary>
    public string[] JointsInfo;

    public MotionCommanderType MotionCommanderType { get; private set; }

    AndroidJavaObject playerActivity;

    #region Platform
    public static bool IsWindows
    {
        get { return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor; }
    }

    public static bool IsOSX
    {
        get { return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor; }
    }

    public static bool IsAndroid
    {
        get { return Application.platform == RuntimePlatform.Android; }
    }

    public static bool IsIOS
    {
        get { return Application.platform == RuntimePlatform.IPhonePlayer; }
    }

    public static bool IsMobile
    {
        get { return IsAndroid || IsIOS; }
    }

    public static bool IsComputer
    {
        get { return !IsMobile; }
    }

    public static bool IsMobileEmulation
    {
        get { return _isMobileEmulation; }
    }
    #endregion

    protected override void OnAwake()
    {
        base.OnAwake();

        // The link counts its timeouts in frames of 1000 / targetFrameRate ms.
        Application.targetFrameRate = 60;
        _isMobileEmulation = mobileEmulation && Application.isEditor;
        recentAddress = Configuration.GetValue(recentAddressKey);

        if (IsAndroid)
        {
            playerActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            _bluetooth = new BluetoothForAndroid(this, playerActivity);
            _bluetooth.SetBluetoothEnable(true, null);
            _bluetooth.isEnabledBluetooth = true;
        }
        else if (IsIOS)
        {
            _bluetooth = new BluetoothForIOS(this);
            _bluetooth.SetBluetoothEnable(true, delegate(string result)
            {
                _bluetooth.isEnablingBluetooth = false;
                _bluetooth.isEnabledBluetooth = result == true.ToString();
            });
        }
        else
        {
            _bluetooth = new BluetoothForSerial(this);
        }
    }

    #region Static services
    public static IFileWindow GetFileWindow()
    {
        return GUIMainBase.Instance.fileWindow;
    }

    /// <summary>
    /// The name to open a listed port by. Windows opens COM ports through the device namespace
    /// (needed from COM10 up); elsewhere a bare name is a device under /dev and a path stays as it
    /// is.
    /// </summary>
    public static string ConvertAddressPrefix(string address)
    {
        if (IsWindows)
        {
            return address.StartsWith("COM") ? @"\\.\" + address : address;
        }
        return address.StartsWith("/") ? address : "/dev/" + address;
    }

    /// <summary>
    /// Composes decomposed (NFD) text, as OSX file names come, into NFC.
    /// </summary>
    public static string ConvertNfdToNfc(string text)
    {
        return text.Normalize(NormalizationForm.FormC);
    }
    #endregion

    #region Android launch
    /// <summary>
    /// Android: the path the launching app asked to save a new motion to.
    /// </summary>
    public string UseNewPath()
    {
        return IsAndroid ? playerActivity.Call<string>(activityUseNewPath) : null;
    }

    /// <summary>
    /// Android: the package name of the app that launched the editor, or empty.
    /// </summary>
    public string UsePackageName()
    {
        return IsAndroid ? playerActivity.Call<string>(activityUsePackageName) : null;
    }
    #endregion

    #region Requests
    /// <summary>
    /// Lists the ports or devices in the connect window, recent address first, and reports each
    /// through onFindDeviceAction. On mobile the list starts empty and found devices are added by
    /// onFindDeviceAction alone, under the name filter.
    /// </summary>
    public IEnumerator RequestSearchBluetooth()
    {
        string[] ports = bluetooth.DoSearchBluetooth(_OnFindDevice);
        if (ports != null)
        {
            List<string> sorted = new List<string>(ports);
            int recent = sorted.FindIndex(delegate(string port) { return Tool.SplitNewline(port)[1] == recentAddress; });
            if (recent > 0)
            {
                string port = sorted[recent];
                sorted.RemoveAt(recent);
                sorted.Insert(0, port);
            }
            ports = sorted.ToArray();
        }

        GUIMain.Main.connectWindow.LoadPortList(IsMobile ? null : ports);

        if (ports != null)
        {
            foreach (string port in ports)
            {
                _OnFindDevice(port);
            }
        }
        yield break;
    }

    void _OnFindDevice(string port)
    {
        if (onFindDeviceAction != null) onFindDeviceAction(port);
    }

    /// <summary>
    /// Opens the link to portName ("name\naddress"). bluetooth.IsConnected tells the outcome, and
    /// a connected address becomes the recent one.
    /// </summary>
    public IEnumerator RequestConnectBluetooth(string portName)
    {
        string result = null;

        bluetooth.IsConnected = false;
        bluetooth.BluetoothType = IsIOS || portName.Contains("BT-410") ? BluetoothGeneration.BLE : BluetoothGeneration.Classic;

        yield return StartCoroutine(bluetooth.DoConnect(portName, delegate(string r) { result = r; }));

        // Android answers nothing: its link opens in the background, so it is awaited up to 4 s.
        float waited = 0;
        while (result == null && !bluetooth.IsOpen() && waited < 4)
        {
            waited += Time.deltaTime;
            yield return null;
        }
        bluetooth.isConnectingBluetooth = false;

        if (result == null ? bluetooth.IsOpen() : result == true.ToString())
        {
            yield return StartCoroutine(bluetooth.WaitForInitialized());
            bluetooth.IsConnected = true;

            recentAddress = Tool.SplitNewline(portName)[1];
            Configuration.SetValue(recentAddressKey, recentAddress);
        }
    }

    /// <summary>
    /// Tells which commander the connected controller needs: a {...} answer to "v0" is the text
    /// firmware; otherwise a controller answering a protocol 2.0 ping (which also fills
    /// MotionCommanderBase.controllerPing) takes packets. Anything else stays Unknown.
    /// </summary>
    public IEnumerator RequestSearchCommander()
    {
        string result = null;
        int prevReadTimeout = bluetooth.GetReadTimeout();
        MotionCommanderType = MotionCommanderType.Unknown;

        yield return StartCoroutine(bluetooth.DoSearchCommander(delegate(string r) { result = r; }));
        bluetooth.isSearchingCommander = false;

        if (result == "String")
        {
            MotionCommanderType = MotionCommanderType.OldStyle_String;
        }
        else
        {
            CoroutineCommResult commResult = new CoroutineCommResult();
            yield return StartCoroutine(bluetooth.PingController(commResult));
            if (commResult.data == COMM_RESULT.RX_SUCCESS)
            {
                MotionCommanderType = MotionCommanderType.NewStyle_Packet;
            }
        }

        // The search's long wait for a text reply is not kept for the commander's reads.
        bluetooth.SetReadTimeout(prevReadTimeout);
    }

    public IEnumerator RequestStartStringEdit()
    {
        string result = null;
        string controller = null;
        string joints = null;
        IsSucceedStartStringEdit = false;

        yield return StartCoroutine(bluetooth.DoStartStringEdit(
            delegate(string r) { result = r; },
            delegate(string r) { controller = r; },
            delegate(string r) { },
            delegate(string r) { joints = r; }));
        bluetooth.isStartingStringEdit = false;

        if (result == true.ToString())
        {
            // "[CM-530:1.1977]" gives name and version; "[1:012(AX-12A)][2:012(AX-12A)]" gives
            // "1:012" and "2:012".
            string[] controllerItems = _SplitItems(controller);
            ControllerInfo = controllerItems.Length > 0 ? Tool.SplitColon(controllerItems[0]) : controllerItems;
            JointsInfo = _SplitItems(joints);
            IsSucceedStartStringEdit = ControllerInfo.Length >= 2;
        }
    }

    /// <summary>
    /// The [...] items of a reply block, each without its (...) parts.
    /// </summary>
    static string[] _SplitItems(string block)
    {
        MatchCollection matches = Regex.Matches(block, @"\[([^\[\]]*)\]");
        string[] items = new string[matches.Count];
        for (int ix = 0; ix < matches.Count; ++ix)
        {
            items[ix] = Regex.Replace(matches[ix].Groups[1].Value, @"\([^()]*\)", string.Empty);
        }
        return items;
    }

    public IEnumerator RequestExitStringEdit()
    {
        yield return StartCoroutine(bluetooth.DoExitStringEdit(delegate(string r) { }));
        bluetooth.isExitingStringEdit = false;
    }

    public IEnumerator RequestStartStringDownload()
    {
        string result = null;
        yield return StartCoroutine(bluetooth.DoStartStringDownload(delegate(string r) { result = r; }));
        bluetooth.isStartingStringDownload = false;
        IsSucceedStartStringDownload = result == true.ToString();
    }

    public IEnumerator RequestExitStringDownload()
    {
        string result = null;
        yield return StartCoroutine(bluetooth.DoExitStringDownload(delegate(string r) { result = r; }));
        bluetooth.isExitingStringDownload = false;
        IsSucceedExitStringDownload = result == true.ToString();
    }

    public IEnumerator RequestStartPacketDownload()
    {
        string result = null;
        yield return StartCoroutine(bluetooth.DoStartPacketDownload(delegate(string r) { result = r; }));
        bluetooth.isStartingPacketDownload = false;
        IsSucceedStartPacketDownload = result == true.ToString();
    }

    public IEnumerator RequestExitPacketDownload()
    {
        string result = null;
        yield return StartCoroutine(bluetooth.DoExitPacketDownload(delegate(string r) { result = r; }));
        bluetooth.isExitingPacketDownload = false;
        IsSucceedExitPacketDownload = result == true.ToString();
    }

    /// <summary>
    /// Sends the pages and their checksum, showing the progress in the progress window. Android
    /// hands the whole buffer to its native side and answers nothing: the hand-over counts as sent
    /// while the link is open.
    /// </summary>
    public IEnumerator RequestDownloadBigData(byte[] bigBuffer)
    {
        string result = null;
        bluetooth.currentProgress = 0;

        yield return StartCoroutine(bluetooth.DoDownloadBigData(bigBuffer,
            delegate(string r) { result = r; },
            delegate(string sent)
            {
                bluetooth.currentProgress = int.Parse(sent);
                GUIMain.Main.progressWindow.contentLabel.text = string.Format("{0:f1}%", bluetooth.currentProgress * 100.0f / bigBuffer.Length);
            }));
        bluetooth.isDownloadingBigData = false;

        IsSucceedDownloadBigData = result == null ? bluetooth.IsOpen() : result == true.ToString();
    }
    #endregion
}
