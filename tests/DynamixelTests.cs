using Xunit;

// Packets as servo protocol 2.0 defines them, with the bytes worked out by hand.
public class DynamixelTests
{
    static byte[] Bytes(string hex)
    {
        string[] parts = hex.Split(' ');
        byte[] bytes = new byte[parts.Length];
        for (int i = 0; i < parts.Length; i++) bytes[i] = System.Convert.ToByte(parts[i], 16);
        return bytes;
    }

    // Header and CRC as BluetoothBase._TxPacketAsync writes them.
    static void Seal(byte[] packet)
    {
        packet[0] = 0xFF; packet[1] = 0xFF; packet[2] = 0xFD; packet[3] = 0x00;
        ushort crc = Dynamixel.UpdateCRC(0, packet, (ushort)(packet.Length - 2));
        packet[packet.Length - 2] = Dynamixel.getLowByte(crc);
        packet[packet.Length - 1] = Dynamixel.getHighByte(crc);
    }

    [Fact]
    public void PingAndItsStatusCarryTheProtocolCrc()
    {
        byte[] ping = Bytes("00 00 00 00 01 03 00 01 00 00");
        Seal(ping);
        Assert.Equal(Bytes("FF FF FD 00 01 03 00 01 19 4E"), ping);

        // Status of servo 1: model 1030, firmware 38.
        byte[] status = Bytes("FF FF FD 00 01 07 00 55 00 06 04 26 65 5D");
        Assert.True(Dynamixel.FindPacketHeader(status, 0));
        Assert.Equal(Dynamixel.makeWord(status[12], status[13]), Dynamixel.UpdateCRC(0, status, 12));
        Assert.Equal(1030, Dynamixel.makeWord(status[9], status[10]));
    }

    [Fact]
    public void AHeaderInTheParametersIsStuffedBeforeTheCrcAndUnstuffedOnReceipt()
    {
        // Write to servo 1, address 0x74, the data FF FF FD 00.
        byte[] plain = Bytes("00 00 00 00 01 09 00 03 74 00 FF FF FD 00 00 00");
        byte[] packet = (byte[])plain.Clone();
        Dynamixel.AddStuffing(ref packet);
        Seal(packet);
        Assert.Equal(Bytes("FF FF FD 00 01 0A 00 03 74 00 FF FF FD FD 00 21 E7"), packet);

        Dynamixel.RemoveStuffing(ref packet);
        Assert.Equal(Bytes("FF FF FD 00 01 09 00 03 74 00 FF FF FD 00 21 E7"), packet);
    }

    [Fact]
    public void SyncReadAsksEveryIdForTheSameRange()
    {
        byte[] packet = Dynamixel.MakeSyncReadPacket(132, 4, new[] { 1, 2 });
        Seal(packet);
        Assert.Equal(Bytes("FF FF FD 00 FE 09 00 82 84 00 04 00 01 02 CE FA"), packet);
    }
}
