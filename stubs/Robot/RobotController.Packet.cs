// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// The packet side: servo protocol 2.0 instructions to the controller (id 200), to the servos and
// to all (id 254). Malformed packets (bad CRC, impossible length, cut short) are dropped without an
// answer, so the program sees a timeout as with a real controller.
using System;
using System.Collections.Generic;
using System.Text;

namespace RobotStandIn
{
    public partial class RobotController
    {
        const int MaxPacketLength = 1024;
        const double PacketGapMs = 100;

        readonly List<byte> packetBuffer = new List<byte>();

        void FeedPacket(byte b)
        {
            packetBuffer.Add(b);

            // Bytes before a header are not packets ("v0", line ends): drop them, keeping a tail
            // that may still begin one.
            int start = FindHeader();
            if (start < 0)
            {
                int keep = Math.Min(packetBuffer.Count, 3);
                packetBuffer.RemoveRange(0, packetBuffer.Count - keep);
                return;
            }
            if (start > 0) packetBuffer.RemoveRange(0, start);
            if (packetBuffer.Count < 7) return;

            int length = packetBuffer[5] | (packetBuffer[6] << 8);
            if (length < 3 || length > MaxPacketLength)
            {
                Note(true, "dropped: packet length " + length);
                packetBuffer.RemoveRange(0, 3);
                return;
            }
            if (packetBuffer.Count < length + 7) return;

            byte[] packet = packetBuffer.GetRange(0, length + 7).ToArray();
            packetBuffer.RemoveRange(0, length + 7);

            ushort crc = (ushort)(packet[packet.Length - 2] | (packet[packet.Length - 1] << 8));
            if (Protocol2.Crc(packet, packet.Length - 2) != crc)
            {
                Note(true, "dropped: bad CRC " + Protocol2.Hex(packet));
                return;
            }
            HandlePacket(packet);
        }

        int FindHeader()
        {
            for (int i = 0; i + 3 < packetBuffer.Count; i++)
            {
                if (packetBuffer[i] == 0xFF && packetBuffer[i + 1] == 0xFF && packetBuffer[i + 2] == 0xFD && packetBuffer[i + 3] != 0xFD)
                {
                    return i;
                }
            }
            return -1;
        }

        void TickPacket()
        {
            // A packet cut short is dropped once the line has been quiet for a while.
            if (packetBuffer.Count >= 4 && now - lastInputTime > PacketGapMs && FindHeader() == 0)
            {
                Note(true, "dropped: incomplete packet " + Protocol2.Hex(packetBuffer.ToArray()));
                packetBuffer.Clear();
            }
        }

        void HandlePacket(byte[] packet)
        {
            byte id = packet[4];
            int length = packet[5] | (packet[6] << 8);
            byte[] body = Protocol2.Unstuff(packet, 7, length - 2);
            byte instruction = body[0];

            switch (instruction)
            {
                case Protocol2.Ping:
                    Note(true, "PING " + id);
                    if (id == Protocol2.BroadcastId) BroadcastPing();
                    else if (Exists(id)) SendStatus(id, 0, PingParameters(id));
                    break;

                case Protocol2.Read:
                    {
                        if (body.Length != 5) { Note(true, "dropped: READ length"); break; }
                        int address = body[1] | (body[2] << 8);
                        int count = body[3] | (body[4] << 8);
                        Note(true, string.Format("READ {0} @{1} x{2}", id, address, count));
                        if (!Exists(id)) break;
                        byte[] table = TableOf(id);
                        if (address + count > table.Length) { SendStatus(id, Protocol2.AccessError, new byte[0]); break; }
                        byte[] data = new byte[count];
                        Array.Copy(table, address, data, 0, count);
                        SendStatus(id, 0, data);
                    }
                    break;

                case Protocol2.Write:
                    {
                        if (body.Length < 4) { Note(true, "dropped: WRITE length"); break; }
                        int address = body[1] | (body[2] << 8);
                        byte[] data = new byte[body.Length - 3];
                        Array.Copy(body, 3, data, 0, data.Length);
                        Note(true, string.Format("WRITE {0} @{1} [{2}]", id, address, Protocol2.Hex(data)));
                        if (id == Protocol2.BroadcastId)
                        {
                            foreach (Servo servo in Servos.Values) WriteRegisters(servo.Id, address, data);
                            break;
                        }
                        if (!Exists(id)) break;
                        if (address + data.Length > TableOf(id).Length) { SendStatus(id, Protocol2.AccessError, new byte[0]); break; }
                        // The status goes out before the write takes effect, so a switch into the
                        // bootloader is answered as a packet.
                        SendStatus(id, 0, new byte[0]);
                        WriteRegisters(id, address, data);
                    }
                    break;

                case Protocol2.SyncWrite:
                    {
                        if (body.Length < 5) { Note(true, "dropped: SYNC_WRITE length"); break; }
                        int address = body[1] | (body[2] << 8);
                        int count = body[3] | (body[4] << 8);
                        StringBuilder text = new StringBuilder(string.Format("SYNC_WRITE @{0} x{1}", address, count));
                        if (count == 0 || (body.Length - 5) % (count + 1) != 0) { Note(true, "dropped: " + text + " length"); break; }
                        for (int i = 5; i < body.Length; i += count + 1)
                        {
                            byte[] data = new byte[count];
                            Array.Copy(body, i + 1, data, 0, count);
                            text.AppendFormat(" {0}:[{1}]", body[i], Protocol2.Hex(data));
                            if (Servos.ContainsKey(body[i]) && address + count <= TableOf(body[i]).Length) WriteRegisters(body[i], address, data);
                        }
                        Note(true, text.ToString());
                    }
                    break;

                case Protocol2.SyncRead:
                    {
                        if (body.Length < 5) { Note(true, "dropped: SYNC_READ length"); break; }
                        int address = body[1] | (body[2] << 8);
                        int count = body[3] | (body[4] << 8);
                        StringBuilder text = new StringBuilder(string.Format("SYNC_READ @{0} x{1}", address, count));
                        List<byte> replies = new List<byte>();
                        for (int i = 5; i < body.Length; i++)
                        {
                            text.Append(" " + body[i]);
                            if (!Servos.ContainsKey(body[i])) continue;
                            byte[] table = TableOf(body[i]);
                            if (address + count > table.Length) continue;
                            byte[] data = new byte[count];
                            Array.Copy(table, address, data, 0, count);
                            replies.AddRange(MakeStatus(body[i], 0, data));
                        }
                        Note(true, text.ToString());
                        if (replies.Count > 0) Send(replies.ToArray(), Protocol2.Hex(replies.ToArray()));
                    }
                    break;

                default:
                    Note(true, string.Format("instruction 0x{0:X2} to {1}", instruction, id));
                    if (id != Protocol2.BroadcastId && Exists(id)) SendStatus(id, Protocol2.InstructionError, new byte[0]);
                    break;
            }
        }

        bool Exists(int id)
        {
            return id == Protocol2.ControllerId || Servos.ContainsKey(id);
        }

        byte[] TableOf(int id)
        {
            return id == Protocol2.ControllerId ? ControlTable : Servos[id].Table;
        }

        byte[] PingParameters(int id)
        {
            if (id == Protocol2.ControllerId)
            {
                return new byte[] { (byte)(ModelNumber & 0xFF), (byte)(ModelNumber >> 8), FirmwareVersion };
            }
            Servo servo = Servos[id];
            return new byte[] { (byte)(servo.Model & 0xFF), (byte)(servo.Model >> 8), servo.Table[servo.NewLayout ? 6 : 2] };
        }

        /// <summary>Every device answers, lowest id first, back to back.</summary>
        void BroadcastPing()
        {
            List<byte> replies = new List<byte>();
            foreach (Servo servo in Servos.Values)
            {
                replies.AddRange(MakeStatus((byte)servo.Id, 0, PingParameters(servo.Id)));
            }
            replies.AddRange(MakeStatus(Protocol2.ControllerId, 0, PingParameters(Protocol2.ControllerId)));
            if (replies.Count > 0) Send(replies.ToArray(), Protocol2.Hex(replies.ToArray()));
        }

        byte[] MakeStatus(byte id, byte error, byte[] parameters)
        {
            return Protocol2.StatusPacket(id, error, parameters);
        }

        /// <summary>
        /// This stub sends every status reply, whatever the addressed servo's status return level
        /// says. A real protocol 2.0 servo follows that register and can hold back its replies to
        /// instructions other than PING.
        /// </summary>
        void SendStatus(byte id, byte error, byte[] parameters)
        {
            byte[] packet = MakeStatus(id, error, parameters);
            Send(packet, Protocol2.Hex(packet));
        }

        /// <summary>Writes registers and does what the write asks of the controller.</summary>
        void WriteRegisters(int id, int address, byte[] data)
        {
            byte[] table = TableOf(id);
            Array.Copy(data, 0, table, address, data.Length);
            if (id != Protocol2.ControllerId) return;

            if (address <= ModeAddress && ModeAddress < address + data.Length && table[ModeAddress] == BootloaderModeValue)
            {
                EnterBootloader();
            }
            if (address <= PlayPageAddress && PlayPageAddress + 1 < address + data.Length)
            {
                int page = table[PlayPageAddress] | (table[PlayPageAddress + 1] << 8);
                if (page == 0xFFFF) StopPlay();
                else if (page == 0) ExitPlay();
                else if (Play(page)) SendText("\r\nMTN\r\n");
            }
        }
    }
}
