/*
 * IOS에서 쓴다. 
 * 
 */

using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// Supports BLE only. device comes from SetBluetoothEnable, and deviceUUID is set once a connect
/// discovers a characteristic. Every write targets the RXD characteristic of that peripheral, while
/// TXD notifications arrive in OnReceiveData and fill readBuffer.
/// </summary>
public class BluetoothForIOS: BluetoothBase
{

    /// <summary>
    /// Null until enabling runs Initialize; search and connect do nothing while it is null.
    /// </summary>
    public BluetoothDeviceScript device;

    /// <summary>
    /// Peripheral identifier used by every write and by disconnect; it is set in the connect
    /// callback and cleared by the disconnect callback.
    /// </summary>
    string deviceUUID;

    public BluetoothForIOS(MonoBehaviour mono) : base(mono) { }

    #region BluetoothInterface

    public override int WriteTimeout { get; set; }
    public override int ReadTimeout { get; set; }

    public override int BufferCount
    {
        get { return readBuffer.Count; }
    }

    public override bool IsSupportedBLE
    {
        get { return BluetoothDeviceScript.IsSupportedBLE; }
    }

    public override bool IsSupportedClassic
    {
        get
        {
            return false;
        }
    }

    public override void SetBluetoothEnable(bool enable, Action<string> action)
    {
        if (Application.isEditor) { return; }

        isEnablingBluetooth = true;
        // Initialize runs only when Bluetooth is not already enabled, and its callbacks report
        // "True" or "False" through action. When it is already enabled, "True" is reported at
        // once.
        if (enable)
        {
            if (!isEnabledBluetooth)
            {
                device = BluetoothLEHardwareInterface.Initialize(true, false, () =>
                     {
                         action(true.ToString());
                     }, () =>
                     {
                         action(false.ToString());
                     });
            }
            else
            {
                action(true.ToString());
            }
        }

        else
        {
            // Deinitializes only if enabled, but drops device either way, which disables later
            // search and connect.
            if (isEnabledBluetooth)
            {
                BluetoothLEHardwareInterface.DeInitialize();
            }

            device = null;
        }
    }


    public override string[] DoSearchBluetooth(Action<string> action)
    {
        if (Application.isEditor) return null;

        if (device != null)
        {
            // Scans only for peripherals advertising the nRF8001 service. Each hit is reported
            // through action as a BleInfo string, so results arrive asynchronously and the array
            // returned here is empty.
            BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(new string[] { IOSUUIDList.UUID_nRF8001_SERVICE },
            (uuid, name, address) => action(new BleInfo(uuid, name, address).ToString()));
        }

        return new string[0];
    }

    public override IEnumerator DoConnect(string portName, Action<string> action)
    {
        if (UnityEngine.Application.isEditor) { yield break; }
        if (device == null) { yield break; }

        isConnectingBluetooth = true;

        var succeed = new CoroutineBool();
        var done = new CoroutineBool();

        // The second newline-separated part of portName is the address, which the device script
        // maps to a peripheral UUID.
        string portAddress = Tool.SplitNewline(portName)[1];
        string uuid = device.FindUuid(portAddress);


        if (!string.IsNullOrEmpty(uuid))
        {
            BluetoothLEHardwareInterface.Log("DoConnectBluetooth " + portAddress + ":" + uuid);

            BluetoothLEHardwareInterface.RemoveCharacteristics();
            BluetoothLEHardwareInterface.ConnectToPeripheral(uuid,
	            null,
	            null,
	            (resultUuid, resultService, resultCharacteristic) => {
                    // Runs per discovered characteristic; success means the reported peripheral
                    // matches the requested UUID.
                    succeed.data = resultUuid == uuid;

		            // Subscribing only when the peripheral changes keeps TXD from being subscribed
		            // twice for the same device.
		            if (deviceUUID != resultUuid)
		            {
			            deviceUUID = resultUuid;
                        BluetoothLEHardwareInterface.Log("SubscribeCharacteristic:6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
			            BluetoothLEHardwareInterface.SubscribeCharacteristic(
				            deviceUUID,
                            IOSUUIDList.UUID_nRF8001_SERVICE,
                            IOSUUIDList.UUID_nRF8001_SERVICE_TXD,
				            OnNotifyState,
				            OnReceiveData);
		            }

		            device.DiscoveredCharacteristicAction = null;
                    done.data = true;
	            });


        }
        else
        {
            BluetoothLEHardwareInterface.Log("Don't ConnectBluetooth " + portName + ":" + uuid);
            // No UUID was found for the address, so it finishes at once with succeed still false.
            done.data = true;
        }

        // Waits frame by frame for the callback. After more than 4 s of accumulated frame time it
        // disconnects and stops waiting, which at 60 fps is about 240 frames.
        float timeout = 0;
        while (!done.data)
        {
            timeout += Time.deltaTime;
            yield return null;

            if (timeout > 4)
            {
                BluetoothLEHardwareInterface.Log("Don't ConnectBluetooth2 " + portName + ":" + uuid);

                BluetoothLEHardwareInterface.DisconnectPeripheral(uuid, null);
                break;
            }
        }

        // Reports "True" or "False" from succeed, which is false unless the matching callback set
        // it.
        action(succeed.data ? true.ToString() : false.ToString());
    }

	public override IEnumerator WaitForInitialized()
	{
        BluetoothLEHardwareInterface.Log("WaitForInitialized");
        yield return new WaitForSeconds(BluetoothType == BluetoothGeneration.BLE ? 3 : 0.5f);
		DiscardInBuffer(false);
	}
	
	public override IEnumerator DoDisconnect()
	{
        BluetoothLEHardwareInterface.Log("DoDisconnect : " + deviceUUID);
        // Clears the connection state. It is passed to DisconnectPeripheral and is also called
        // directly on timeout.
        Action<string> action = (uuid) =>
        {
            deviceUUID = null;
            IsConnected = false;
        };

        BluetoothLEHardwareInterface.StopScan();
        yield return new WaitForSeconds(1);

        BluetoothLEHardwareInterface.UnSubscribeCharacteristic(
            deviceUUID,
            IOSUUIDList.UUID_nRF8001_SERVICE,
            IOSUUIDList.UUID_nRF8001_SERVICE_TXD, OnNotifyState);
        
        BluetoothLEHardwareInterface.DisconnectPeripheral(deviceUUID,action);

        int accumulateTime = 0;
        // Elapsed time is estimated from targetFrameRate, not measured. At 60 fps each frame adds
        // 17 ms, so the 59th check passes 1000 and forces the callback.
        int deltaTime = Mathf.RoundToInt(1000f/Application.targetFrameRate);
        while (IsConnected)
        {
            accumulateTime += deltaTime;
            if (accumulateTime > 1000)
            {
                action(null);
                break;
            }
            yield return null;
        }
	}

    public override bool IsOpen()
    {
        return BluetoothLEHardwareInterface.IsOpen;
    }

	public override IEnumerator DoDownloadBigData(byte[] bigBuffer, Action<string> action, Action<string> progressResult)
	{
        isDownloadingBigData = true;

		var retVal = COMM_RESULT.TX_SUCCESS;
		var unitSize = 32;

		// Clears the read buffer before sending, because any byte that arrives later aborts the
		// transfer.
		GC.Collect();
		yield return new WaitForSeconds(0.2f);
		DiscardInBuffer(true);

		// Sends 32-byte chunks, one per frame, while the offset is below Length-32, then sends the
		// rest in one write. For 100 bytes, chunks start at 0, 32 and 64, and the last 4 bytes go
		// as the remainder.
		if (bigBuffer != null && bigBuffer.Length >= unitSize)
		{
			int ix = 0;
			int jx = 0;

			var ixMax = bigBuffer.Length - unitSize;
			var unitBuffer = new byte[unitSize];

			for (ix = 0; ix < ixMax; ix += unitSize)
			{
				Array.Copy(bigBuffer, ix, unitBuffer, 0, unitSize);
				if (WriteSafe(unitBuffer, unitBuffer.Length, false) == false)
				{
					retVal = COMM_RESULT.TX_FAIL;
					break;
				}

				jx+=unitSize;
				// Reports progress every four chunks (128 bytes) as the offset of the chunk just
				// sent, e.g. 96 after the fourth.
				if (jx >= 128)
				{
					progressResult(ix.ToString());
					jx = 0;
				}

                // Any incoming data stops the transfer: it is read as a string, logged, and the
                // result is marked failed.
                if (BufferCount > 0)
                {
                    var log = new CoroutineString();
                    yield return mono.StartCoroutine(ReadExistingStringAsync(log));
                    BluetoothLEHardwareInterface.Log("Stop Download : " + ix + ":" + log.data);
                    retVal = COMM_RESULT.TX_FAIL;
                    break;
                }

                yield return null;
			}
			
			if (retVal == COMM_RESULT.TX_SUCCESS)
			{
				if (bigBuffer.Length > ix)
				{
					// 나머지 영역을 보낸다.

					var remained = new byte[bigBuffer.Length - ix];
					Array.Copy(bigBuffer, ix, remained, 0, remained.Length);
					if (WriteSafe(remained, remained.Length, true) == false)
					{
						retVal = COMM_RESULT.TX_FAIL;
					}
				}
			}
		}

        if (retVal == COMM_RESULT.TX_SUCCESS)
        {
            action(true.ToString());
        }
        else
        {
            // On failure it waits 4 s and discards whatever arrived before reporting "False".
            yield return new WaitForSeconds(4);
            DiscardInBuffer(true);
            action(false.ToString());
        }
	}

	#region write
	public override void Write(byte[] buffer, int count, bool debug = true)
	{
		if (debug)
		{
            BluetoothLEHardwareInterface.Log("Write : "+buffer.Length+" : "+GetLogString(buffer));
		}

        // Sends only the first count bytes. A count equal to or above buffer.Length sends the
        // whole buffer.
        if (buffer.Length > count)
        {
            byte[] clone = new byte[count];
            Array.Copy(buffer, clone, count);
            BluetoothLEHardwareInterface.WriteCharacteristic(
                deviceUUID,
                IOSUUIDList.UUID_nRF8001_SERVICE,
                IOSUUIDList.UUID_nRF8001_SERVICE_RXD,
                clone, clone.Length, false, null);
        }
        else
        {

            BluetoothLEHardwareInterface.WriteCharacteristic(
                deviceUUID,
                IOSUUIDList.UUID_nRF8001_SERVICE,
                IOSUUIDList.UUID_nRF8001_SERVICE_RXD,
                buffer, buffer.Length, false, null);
        }
	}

	public override void Write(string data, bool debug = true)
	{
        byte[] buffer = GetBytes(data);

		if (debug)
		{
			BluetoothLEHardwareInterface.Log("Write : "+data + ":" + GetLogString(buffer));
		}
        
        BluetoothLEHardwareInterface.WriteCharacteristic(
            deviceUUID,
            IOSUUIDList.UUID_nRF8001_SERVICE,
            IOSUUIDList.UUID_nRF8001_SERVICE_RXD,
            buffer, buffer.Length, false, null);
	}

	

	public override void WriteLine(string data, bool debug = true)
	{
        // A null or empty string sends CR LF (13, 10); otherwise the text gets a single line feed.
        byte[] buffer = string.IsNullOrEmpty(data) ? new byte[] { 13, 10 } : GetBytes(string.Format("{0}\n",data));
        if (debug)
        {
            BluetoothLEHardwareInterface.Log("WriteLine : " + data + ":" + GetLogString(buffer));
        }

		BluetoothLEHardwareInterface.WriteCharacteristic(
			deviceUUID,
            IOSUUIDList.UUID_nRF8001_SERVICE,
            IOSUUIDList.UUID_nRF8001_SERVICE_RXD,
			buffer, buffer.Length, false, null);
	}

	#endregion
	protected override IEnumerator _ReopenMagicString(bool magicString)
	{
		yield break;
	}

    private void OnNotifyState(string state)
    {
        BluetoothLEHardwareInterface.Log("OnNotifyState : " + state);
    }

    private void OnReceiveData(string characteristic, byte[] data)
    {
        // Appends notification bytes in arrival order to readBuffer, which BufferCount counts.
        for (int ix = 0; ix < data.Length; ix++)
        {
            readBuffer.Enqueue(data[ix]);
        }
    }
    #endregion
}
