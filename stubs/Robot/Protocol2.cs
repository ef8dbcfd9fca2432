// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// The servo bus protocol 2.0 frame as the controller sees it: FF FF FD 00, id, length (low, high),
// instruction, parameters, CRC-16 (polynomial 0x8005, low byte first). The length counts the
// instruction, the parameters and the CRC. Inside the instruction and parameters, FF FF FD is sent
// as FF FF FD FD (byte stuffing).
using System;
using System.Collections.Generic;

namespace RobotStandIn
{
    public static class Protocol2
    {
        public const byte Ping = 0x01;
        public const byte Read = 0x02;
        public const byte Write = 0x03;
        public const byte Status = 0x55;
        public const byte SyncRead = 0x82;
        public const byte SyncWrite = 0x83;

        public const byte BroadcastId = 254;
        public const byte ControllerId = 200;

        // Status error codes.
        public const byte InstructionError = 0x02;
        public const byte AccessError = 0x07;

        static readonly ushort[] crcTable = MakeCrcTable();

        static ushort[] MakeCrcTable()
        {
            ushort[] table = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                int crc = i << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1;
                }
                table[i] = (ushort)crc;
            }
            return table;
        }

        /// <summary>CRC-16 over the first count bytes: initial value 0, no reflection, no final XOR.</summary>
        public static ushort Crc(byte[] data, int count)
        {
            int crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc = ((crc << 8) ^ crcTable[((crc >> 8) ^ data[i]) & 0xFF]) & 0xFFFF;
            }
            return (ushort)crc;
        }

        /// <summary>Adds stuffing: FF FF FD becomes FF FF FD FD.</summary>
        public static byte[] Stuff(byte[] body)
        {
            List<byte> result = new List<byte>(body.Length + 4);
            for (int i = 0; i < body.Length; i++)
            {
                result.Add(body[i]);
                int n = result.Count;
                if (n >= 3 && result[n - 3] == 0xFF && result[n - 2] == 0xFF && result[n - 1] == 0xFD)
                {
                    result.Add(0xFD);
                }
            }
            return result.ToArray();
        }

        /// <summary>Removes stuffing from count bytes at offset: FF FF FD FD becomes FF FF FD.</summary>
        public static byte[] Unstuff(byte[] data, int offset, int count)
        {
            List<byte> result = new List<byte>(count);
            for (int i = offset; i < offset + count; i++)
            {
                if (data[i] == 0xFD && i - 3 >= offset && data[i - 3] == 0xFF && data[i - 2] == 0xFF && data[i - 1] == 0xFD)
                {
                    continue;
                }
                result.Add(data[i]);
            }
            return result.ToArray();
        }

        /// <summary>Builds a whole packet from an id and an unstuffed body (instruction and parameters).</summary>
        public static byte[] Frame(byte id, byte[] body)
        {
            byte[] stuffed = Stuff(body);
            int length = stuffed.Length + 2;
            byte[] packet = new byte[length + 7];
            packet[0] = 0xFF;
            packet[1] = 0xFF;
            packet[2] = 0xFD;
            packet[3] = 0x00;
            packet[4] = id;
            packet[5] = (byte)(length & 0xFF);
            packet[6] = (byte)(length >> 8);
            Array.Copy(stuffed, 0, packet, 7, stuffed.Length);
            ushort crc = Crc(packet, packet.Length - 2);
            packet[packet.Length - 2] = (byte)(crc & 0xFF);
            packet[packet.Length - 1] = (byte)(crc >> 8);
            return packet;
        }

        /// <summary>A status packet: instruction 0x55, the error byte, then the parameters.</summary>
        public static byte[] StatusPacket(byte id, byte error, byte[] parameters)
        {
            byte[] body = new byte[2 + parameters.Length];
            body[0] = Status;
            body[1] = error;
            Array.Copy(parameters, 0, body, 2, parameters.Length);
            return Frame(id, body);
        }

        public static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", " ");
        }
    }
}
