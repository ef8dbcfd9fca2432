// Stand-in for the Bluetooth LE plug-in's receiver component BluetoothDeviceScript, through which
// the plug-in reports what the adapter finds. This machine has no Bluetooth adapter: BLE is not
// supported and no peripheral is ever discovered.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BluetoothDeviceScript : MonoBehaviour
{
	/// <summary>
	/// Called for each characteristic discovered on a connected peripheral.
	/// </summary>
	public Action<string, string, string> DiscoveredCharacteristicAction;

	/// <summary>
	/// Peripheral ids by address, as seen during scans.
	/// </summary>
	Dictionary<string, string> mDiscovered = new Dictionary<string, string>();

	public static bool IsSupportedBLE
	{
		get { return false; }
	}

	/// <summary>
	/// The peripheral id seen for this address during a scan, or null.
	/// </summary>
	public string FindUuid(string address)
	{
		string uuid;
		if (address != null && mDiscovered.TryGetValue(address, out uuid))
			return uuid;
		return null;
	}
}
