using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Servo protocol 2.0 helpers: the header FF FF FD 00, id, 16-bit length, instruction, parameters
/// and a CRC-16 (polynomial 0x8005) stored low byte first. Packet layouts follow
/// MotionPacketCommander.PacketIndex.
/// </summary>
public static class Dynamixel
{
    public static class ID
    {
        public const byte CONTROLLER = 200;
        public const byte BROADCAST = 254;
    }

    // USB serial adapters deliver received bytes in batches up to this many ms apart.
    const double LATENCY_TIMER = 16.0;

    static readonly ushort[] crcTable = _MakeCRCTable();
    static readonly Stopwatch clock = Stopwatch.StartNew();

    static double txTimePerByte = 10000.0 / SerialPortCTRL.DEFAULT_BAUDRATE;
    static double packetStartTime;

    /// <summary>
    /// Time allowed for the packet being awaited, in ms, as set by SetPacketTimeout.
    /// </summary>
    public static double packetWaitTime;

    public static ushort makeWord(byte low, byte high)
    {
        return (ushort)(low | (high << 8));
    }

    public static byte getLowByte(int word)
    {
        return (byte)(word & 0xFF);
    }

    public static byte getHighByte(int word)
    {
        return (byte)((word >> 8) & 0xFF);
    }

    static ushort[] _MakeCRCTable()
    {
        ushort[] table = new ushort[256];
        for (int ix = 0; ix < 256; ++ix)
        {
            int crc = ix << 8;
            for (int bit = 0; bit < 8; ++bit)
            {
                crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1;
            }
            table[ix] = (ushort)crc;
        }
        return table;
    }

    /// <summary>
    /// Adds the first size bytes of data to crcAccum (start with 0 for a whole packet).
    /// </summary>
    public static ushort UpdateCRC(ushort crcAccum, byte[] data, ushort size)
    {
        for (int ix = 0; ix < size; ++ix)
        {
            int index = ((crcAccum >> 8) ^ data[ix]) & 0xFF;
            crcAccum = (ushort)((crcAccum << 8) ^ crcTable[index]);
        }
        return crcAccum;
    }

    /// <summary>
    /// True when FF FF FD starts at index.
    /// </summary>
    public static bool FindPacketHeader(byte[] packet, int index)
    {
        return (packet[index] == 0xFF) && (packet[index + 1] == 0xFF) && (packet[index + 2] == 0xFD);
    }

    /// <summary>
    /// Inserts an extra FD after every FF FF FD inside the instruction and parameters, grows the
    /// array and the length field to match. The two CRC bytes at the end are kept after them.
    /// </summary>
    public static void AddStuffing(ref byte[] packet)
    {
        int length = makeWord(packet[MotionPacketCommander.PacketIndex.LENGTH_L], packet[MotionPacketCommander.PacketIndex.LENGTH_H]);
        int start = MotionPacketCommander.PacketIndex.INSTRUCTION;
        int end = start + length - 2;

        List<byte> stuffed = new List<byte>(packet.Length + 8);
        for (int ix = 0; ix < start; ++ix) stuffed.Add(packet[ix]);
        for (int ix = start; ix < end; ++ix)
        {
            stuffed.Add(packet[ix]);
            if ((ix - 2 >= start) && (packet[ix - 2] == 0xFF) && (packet[ix - 1] == 0xFF) && (packet[ix] == 0xFD))
            {
                stuffed.Add(0xFD);
            }
        }
        for (int ix = end; ix < packet.Length; ++ix) stuffed.Add(packet[ix]);

        int added = stuffed.Count - packet.Length;
        if (added == 0) return;

        packet = stuffed.ToArray();
        packet[MotionPacketCommander.PacketIndex.LENGTH_L] = getLowByte(length + added);
        packet[MotionPacketCommander.PacketIndex.LENGTH_H] = getHighByte(length + added);
    }

    /// <summary>
    /// Drops the extra FD of every FF FF FD FD inside the instruction and parameters, shrinking the
    /// array and the length field to match.
    /// </summary>
    public static void RemoveStuffing(ref byte[] packet)
    {
        int length = makeWord(packet[MotionPacketCommander.PacketIndex.LENGTH_L], packet[MotionPacketCommander.PacketIndex.LENGTH_H]);
        int start = MotionPacketCommander.PacketIndex.INSTRUCTION;
        int end = start + length - 2;

        List<byte> unstuffed = new List<byte>(packet.Length);
        for (int ix = 0; ix < start; ++ix) unstuffed.Add(packet[ix]);
        for (int ix = start; ix < end; ++ix)
        {
            if ((ix - 3 >= start) && (packet[ix - 3] == 0xFF) && (packet[ix - 2] == 0xFF) && (packet[ix - 1] == 0xFD) && (packet[ix] == 0xFD))
            {
                continue;
            }
            unstuffed.Add(packet[ix]);
        }
        for (int ix = end; ix < packet.Length; ++ix) unstuffed.Add(packet[ix]);

        int removed = packet.Length - unstuffed.Count;
        if (removed == 0) return;

        packet = unstuffed.ToArray();
        packet[MotionPacketCommander.PacketIndex.LENGTH_L] = getLowByte(length - removed);
        packet[MotionPacketCommander.PacketIndex.LENGTH_H] = getHighByte(length - removed);
    }

    /// <summary>
    /// A SYNC_READ to the broadcast id: address, data length, then one id per servo. Header and CRC
    /// are left for the sender to fill in.
    /// </summary>
    public static byte[] MakeSyncReadPacket(int address, int length, int[] ids)
    {
        // Instruction, 2 address bytes, 2 length bytes, the ids and the 2-byte CRC.
        int packetLength = ids.Length + 7;
        byte[] txPacket = new byte[7 + packetLength];

        txPacket[MotionPacketCommander.PacketIndex.ID] = ID.BROADCAST;
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_L] = getLowByte(packetLength);
        txPacket[MotionPacketCommander.PacketIndex.LENGTH_H] = getHighByte(packetLength);
        txPacket[MotionPacketCommander.PacketIndex.INSTRUCTION] = (byte)INSTRUCTION.SYNC_READ;
        txPacket[8] = getLowByte(address);
        txPacket[9] = getHighByte(address);
        txPacket[10] = getLowByte(length);
        txPacket[11] = getHighByte(length);
        for (int ix = 0; ix < ids.Length; ++ix)
        {
            txPacket[12 + ix] = (byte)ids[ix];
        }
        return txPacket;
    }

    /// <summary>
    /// The per-byte time of the link, used by the byte-count packet timeout.
    /// </summary>
    public static void SetBaudrate(int baudrate)
    {
        // 10 bits per byte on the wire: start, 8 data, stop.
        txTimePerByte = 10000.0 / baudrate;
    }

    /// <summary>
    /// Starts waiting for a packet of packetLength bytes: their transmission time plus the adapter
    /// latency both ways and 2 ms.
    /// </summary>
    public static void SetPacketTimeout(int packetLength)
    {
        packetStartTime = _GetCurrentTime();
        packetWaitTime = (txTimePerByte * packetLength) + (LATENCY_TIMER * 2.0) + 2.0;
    }

    public static void SetPacketTimeout(double msec)
    {
        packetStartTime = _GetCurrentTime();
        packetWaitTime = msec;
    }

    public static bool IsPacketTimeout()
    {
        return GetPacketTime() > packetWaitTime;
    }

    /// <summary>
    /// Milliseconds since the last SetPacketTimeout.
    /// </summary>
    public static double GetPacketTime()
    {
        return _GetCurrentTime() - packetStartTime;
    }

    static double _GetCurrentTime()
    {
        return clock.Elapsed.TotalMilliseconds;
    }
}
