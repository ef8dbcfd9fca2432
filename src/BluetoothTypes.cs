/// <summary>
/// Kind of Bluetooth link: BLE (BT-410) or classic serial Bluetooth (BT-110, BT-210).
/// </summary>
public enum BluetoothGeneration
{
    BLE,
    Classic,
}

/// <summary>
/// The nRF8001 UART service as the iOS transport names it: the controller sends on TXD and
/// receives on RXD, the same characteristics as BluetoothBase.BleUUID seen from the phone.
/// </summary>
public static class IOSUUIDList
{
    public const string UUID_nRF8001_SERVICE = BluetoothBase.BleUUID.service;
    public const string UUID_nRF8001_SERVICE_TXD = BluetoothBase.BleUUID.rxCharacteristic;
    public const string UUID_nRF8001_SERVICE_RXD = BluetoothBase.BleUUID.txCharacteristic;
}
