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

    [Fact]
    public void PingAndItsStatusCarryTheProtocolCrc()
    {
        // Ping to servo 1, its CRC 0x4E19 (low byte first).
        Assert.Equal(0x4E19, Dynamixel.UpdateCRC(0, Bytes("FF FF FD 00 01 03 00 01 19 4E"), 8));

        // Status of servo 1: model 1030, firmware 38.
        byte[] status = Bytes("FF FF FD 00 01 07 00 55 00 06 04 26 65 5D");
        Assert.True(Dynamixel.FindPacketHeader(status, 0));
        Assert.Equal(1030, Dynamixel.makeWord(status[9], status[10]));
    }

    [Fact]
    public void AHeaderInTheParametersIsStuffedBeforeTheCrcAndUnstuffedOnReceipt()
    {
        // Write to servo 1, address 0x74, the data FF FF FD 00 (header and CRC not yet written).
        byte[] packet = Bytes("00 00 00 00 01 09 00 03 74 00 FF FF FD 00 00 00");
        Dynamixel.AddStuffing(ref packet);
        Assert.Equal(Bytes("00 00 00 00 01 0A 00 03 74 00 FF FF FD FD 00 00 00"), packet);

        byte[] received = Bytes("FF FF FD 00 01 0A 00 03 74 00 FF FF FD FD 00 21 E7");
        Dynamixel.RemoveStuffing(ref received);
        Assert.Equal(Bytes("FF FF FD 00 01 09 00 03 74 00 FF FF FD 00 21 E7"), received);
    }

    [Fact]
    public void SyncReadAsksEveryIdForTheSameRange()
    {
        byte[] packet = Dynamixel.MakeSyncReadPacket(132, 4, new[] { 1, 2 });
        Assert.Equal(Bytes("00 00 00 00 FE 09 00 82 84 00 04 00 01 02 00 00"), packet);
    }
}
