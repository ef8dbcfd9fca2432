// Stand-in for the Bluetooth LE plug-in's static facade BluetoothLEHardwareInterface. This machine
// has no Bluetooth adapter: initialising reports failure, a scan finds nothing, nothing connects,
// and writes go nowhere. Log prints to the console.
using System;
using UnityEngine;

public static class BluetoothLEHardwareInterface
{
	static GameObject mReceiver;

	/// <summary>
	/// Whether a peripheral link is open. There is no adapter, so never.
	/// </summary>
	public static bool IsOpen
	{
		get { return false; }
	}

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	/// <summary>
	/// Creates the receiver object the plug-in reports through and starts the adapter. There is
	/// no adapter, so errorAction is called.
	/// </summary>
	public static BluetoothDeviceScript Initialize(bool asCentral, bool asPeripheral, Action action, Action errorAction)
	{
		if (mReceiver == null)
		{
			mReceiver = new GameObject("BluetoothLEReceiver");
			mReceiver.AddComponent<BluetoothDeviceScript>();
			UnityEngine.Object.DontDestroyOnLoad(mReceiver);
		}

		Log("Bluetooth LE: no adapter");
		if (errorAction != null)
			errorAction();

		return mReceiver.GetComponent<BluetoothDeviceScript>();
	}

	public static void DeInitialize()
	{
		if (mReceiver != null)
		{
			UnityEngine.Object.Destroy(mReceiver);
			mReceiver = null;
		}
	}

	/// <summary>
	/// Scans for peripherals offering the services; each one found is reported through action as
	/// (uuid, name, address). There is no adapter, so none is.
	/// </summary>
	public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string, string> action)
	{
	}

	public static void StopScan()
	{
	}

	public static void RemoveCharacteristics()
	{
	}

	/// <summary>
	/// Connects to the peripheral with this id. No peripheral was found, so none of the actions
	/// is called.
	/// </summary>
	public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction, Action<string, string, string> characteristicAction)
	{
	}

	/// <summary>
	/// Drops the link to the peripheral; it is not connected, so it is reported disconnected at
	/// once through action.
	/// </summary>
	public static void DisconnectPeripheral(string name, Action<string> action)
	{
		if (action != null)
			action(name);
	}

	public static void SubscribeCharacteristic(string name, string service, string characteristic, Action<string> notificationAction, Action<string, byte[]> action)
	{
	}

	public static void UnSubscribeCharacteristic(string name, string service, string characteristic, Action<string> action)
	{
	}

	public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length, bool withResponse, Action<string> action)
	{
	}
}
