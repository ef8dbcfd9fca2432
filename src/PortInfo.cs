/// <summary>
/// A port in the connect window's list. portName is a serial port name, or "name\naddress" for a
/// Bluetooth device.
/// </summary>
public class PortInfo
{
	/// <summary>
	/// The names are localization keys.
	/// </summary>
	public enum PortType
	{
		Serial,
		BLE,
		Classic,
		Recently_Device,
		Searched_Bluetooth
	}

	public PortType portType;
	public string portName;
}
