using System;
using System.IO;
using System.IO.Ports;
using System.Collections;
using UnityEngine;

/// <summary>
/// Desktop transport over the serial port SerialPortCTRL holds (a USB serial adapter, or a
/// Bluetooth link the system shows as a serial port). Bytes the port has received are moved into
/// readBuffer whenever the buffer is counted, and lines end with the port's NewLine.
/// </summary>
public class BluetoothForSerial : BluetoothBase
{
    public BluetoothForSerial(MonoBehaviour mono) : base(mono)
    {
    }

    public override int WriteTimeout { get; set; }
    public override int ReadTimeout { get; set; }

    public override int BufferCount
    {
        get
        {
            _ReceivePort();
            return readBuffer.Count;
        }
    }

    void _ReceivePort()
    {
        if (!IsOpen()) return;

        try
        {
            int count = SerialPortCTRL.port.BytesToRead;
            if (count > 0)
            {
                byte[] received = new byte[count];
                int readCount = SerialPortCTRL.port.Read(received, 0, count);
                for (int ix = 0; ix < readCount; ++ix)
                {
                    readBuffer.Enqueue(received[ix]);
                }
            }
        }
        catch (Exception e)
        {
            // A port that fails while reading leaves the reply missing, and the reader's timeout
            // reports it.
            SerialPortCTRL.exceptionMessage = e.Message;
        }
    }

    public override bool IsSupportedBLE
    {
        get { return false; }
    }

    public override bool IsSupportedClassic
    {
        get
        {
            // A paired BT-110 or BT-210 shows up as a serial port of the system.
            return true;
        }
    }

    public override void SetBluetoothEnable(bool enable, Action<string> action)
    {
        // Serial ports need no enabling.
        isEnabledBluetooth = enable;
        action(true.ToString());
    }

    /// <summary>
    /// The system's serial ports, sorted, each as "name\nport" with the port as GetPortNames gives
    /// it. Nothing is reported through action; the caller lists the returned ports.
    /// </summary>
    public override string[] DoSearchBluetooth(Action<string> action)
    {
        string[] names = SerialPort.GetPortNames();
        Array.Sort(names, StringComparer.Ordinal);

        string[] ports = new string[names.Length];
        for (int ix = 0; ix < names.Length; ++ix)
        {
            ports[ix] = string.Format("{0}\n{1}", Path.GetFileName(names[ix]), names[ix]);
        }
        return ports;
    }

    public override IEnumerator DoConnect(string portName, Action<string> action)
    {
        isConnectingBluetooth = true;

        readBuffer.Clear();
        string address = Tool.SplitNewline(portName)[1];
        bool opened = SerialPortCTRL.openPort(PlatformPluginsManager.ConvertAddressPrefix(address));
        BluetoothLEHardwareInterface.Log("DoConnect " + address + " : " + opened);

        action(opened.ToString());
        yield break;
    }

    public override IEnumerator WaitForInitialized()
    {
        BluetoothLEHardwareInterface.Log("WaitForInitialized");
        yield return new WaitForSeconds(0.5f);
        DiscardInBuffer(true);
    }

    public override IEnumerator DoDisconnect()
    {
        if (SerialPortCTRL.port != null)
        {
            SerialPortCTRL.closePort();
        }
        readBuffer.Clear();
        IsConnected = false;
        yield break;
    }

    public override bool IsOpen()
    {
        return SerialPortCTRL.port != null && SerialPortCTRL.port.IsOpen;
    }

    public override void Write(byte[] buffer, int count, bool debug = true)
    {
        if (debug)
        {
            BluetoothLEHardwareInterface.Log("Write : " + count + " : " + GetLogString(buffer));
        }

        SerialPortCTRL.port.Write(buffer, 0, count);
    }

    public override void Write(string data, bool debug = true)
    {
        if (debug)
        {
            BluetoothLEHardwareInterface.Log("Write : " + data);
        }

        SerialPortCTRL.port.Write(data);
    }

    public override void WriteLine(string data, bool debug = true)
    {
        if (debug)
        {
            BluetoothLEHardwareInterface.Log("WriteLine : " + data);
        }

        SerialPortCTRL.port.WriteLine(data);
    }

    protected override IEnumerator _ReopenMagicString(bool magicString)
    {
        // Not reached: isMicroUSB is never set on this transport.
        yield break;
    }
}
