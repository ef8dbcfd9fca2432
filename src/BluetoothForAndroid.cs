/*
 * Adapts the Bluetooth base interface to Android by forwarding each operation to a method on the
 * Java activity object, named by the string constants below. The constructor starts a coroutine
 * that polls that object every frame and moves received bytes into the shared readBuffer, which
 * BufferCount reports. Enabling, searching, connecting and big-data download return early in the
 * editor. Outside the editor, enable, connect and download only set their base-class flag and make
 * the Java call; they never invoke the action callback.
 */
using UnityEngine;
using System.Collections;

public class BluetoothForAndroid :BluetoothBase
{
    const string deviceIsNotSupportBLE = "IsNotSupportedBLE";
    const string deviceSetBluetoothEnable = "SetBluetoothEnable";
    const string deviceDoSearchBluetooth = "DoSearchBluetooth";
    const string deviceDoConnectBluetooth = "DoConnectBluetooth";
    const string deviceClose = "Close";
    const string deviceIsOpen = "IsOpen";
    const string deviceAvailableCountString = "AvailableCount";
    const string deviceReadByteString = "ReadByte";
    const string deviceWriteBufferString = "WriteBuffer";
    const string deviceWriteString = "WriteString";
    const string deviceDoDownloadBigData = "DoDownloadBigData";

    //BluetoothForAndroid

	public AndroidJavaObject playerActivity;

	public BluetoothForAndroid(MonoBehaviour mono, AndroidJavaObject playerActivity):base(mono)
	{
		this.playerActivity = playerActivity;
		// Polling runs on the supplied MonoBehaviour, and the loop itself never exits.
		mono.StartCoroutine(_ReadEvent());
	}

	IEnumerator _ReadEvent()
	{
		while(true)
		{
			// Polling pauses while isDownloadingBigData is set. playerActivity is null-checked
			// before IsOpen because IsOpen calls into it.
			if (!isDownloadingBigData && playerActivity != null && IsOpen())
			{
                int count = playerActivity.Call<int>(deviceAvailableCountString);
				if (count > 0)
				{
					for (int ix = 0; ix < count; ix++)
					{
						// Each byte costs one Java call, and the cast keeps only the low 8 bits of
						// the returned int.
						byte uart = (byte)playerActivity.Call<int> (deviceReadByteString);
						readBuffer.Enqueue(uart);
					}
				}
			}
			
			yield return null;
		}
	}

	//BluetoothInterface
	public override int WriteTimeout {get;set;}
	public override int ReadTimeout {get;set;}

	public override int BufferCount
    {
        get
        {
            return readBuffer.Count;
        }
    }

    public override bool IsSupportedBLE
    {
        get
        {
            // In the editor this returns false without touching playerActivity; on a device it
            // negates the Java IsNotSupportedBLE answer.
            return Application.isEditor ? false : !playerActivity.Call<bool>(deviceIsNotSupportBLE);
        }
    }

    public override bool IsSupportedClassic
    {
        get
        {
            return true;
        }
    }

    public override void SetBluetoothEnable(bool enable, System.Action<string> action)
    {
        if (Application.isEditor) { return;  }

        isEnablingBluetooth = true;
        playerActivity.Call(deviceSetBluetoothEnable, enable);
    }

    public override string[] DoSearchBluetooth(System.Action<string> action)
    {
        if (Application.isEditor) return null;
        return playerActivity.Call<string[]>(deviceDoSearchBluetooth);
    }

    public override IEnumerator DoConnect(string portName, System.Action<string> action)
    {
        if (Application.isEditor) { yield break; }

        isConnectingBluetooth = true;
        // Only the second element of portName, split on newlines, is passed to Java.
        playerActivity.Call(deviceDoConnectBluetooth, Tool.SplitNewline(portName)[1]);        
    }

    public override IEnumerator WaitForInitialized()
    {
        BluetoothLEHardwareInterface.Log("WaitForInitialized");
        // Waits 3 s for BLE or 0.5 s otherwise, then clears buffered input.
        yield return new WaitForSeconds(BluetoothType == BluetoothGeneration.BLE ? 3 : 0.5f);
        DiscardInBuffer(true);
    }

    public override IEnumerator DoDisconnect()
    {
        playerActivity.Call(deviceClose);
        yield break;
    }

    public override bool IsOpen()
    {
        return playerActivity.Call<bool>(deviceIsOpen);
    }

    public override IEnumerator DoDownloadBigData(byte[] bigBuffer, System.Action<string> action, System.Action<string> progressResult)
    {
        if (Application.isEditor) { yield break; }

        isDownloadingBigData = true;
        playerActivity.Call(deviceDoDownloadBigData, bigBuffer);
    }

	public override void Write(byte[] buffer, int count, bool debug=true)
	{
		if (debug)
		{
            // The log shows buffer.Length, but only the first count bytes from offset 0 are sent.
            BluetoothLEHardwareInterface.Log("Write : "+buffer.Length+" : "+GetLogString(buffer));
		}

		playerActivity.Call(deviceWriteBufferString, buffer, 0, count);
	}

	public override void Write(string data, bool debug=true)
	{
		if (debug)
		{
            BluetoothLEHardwareInterface.Log("Write : "+data);
		}
    
        playerActivity.Call(deviceWriteString, data);
	}

	public override void WriteLine(string data, bool debug=true)
	{
        if (debug)
        {
            BluetoothLEHardwareInterface.Log("WriteLine : "+data);
        }

        // Uses the same Java method as Write(string), with a line feed appended.
        playerActivity.Call(deviceWriteString, data + "\n");
	}

	protected override IEnumerator _ReopenMagicString(bool magicString)
	{
		yield break;
	}
}
