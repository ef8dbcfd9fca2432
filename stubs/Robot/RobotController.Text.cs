// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// The text side: the "v"/"E" keystrokes and the command lines of text controllers (Get, go, on,
// off, OGet, OSet, play, exit, Download), ESC, and the bootloader both kinds of controller share
// (ld with address and length, "Ready..", the page bytes with their sum, Success or Error, and AT&GM
// or go to leave). Lines end with CR, LF or CR LF.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RobotStandIn
{
    public partial class RobotController
    {
        const int JointSlots = 26;
        const double OneArgumentEndMs = 300;

        readonly StringBuilder line = new StringBuilder();
        bool lastWasCr;
        bool afterV;

        ControllerState stateBeforeBootloader;
        int downloadAddress;
        int downloadLength;
        readonly List<byte> downloadData = new List<byte>();

        void FeedText(byte b)
        {
            bool wasCr = lastWasCr;
            lastWasCr = b == '\r';

            if (State != ControllerState.Bootloader)
            {
                if (b == 0x1B)
                {
                    Note(true, "ESC");
                    StopPlay();
                    return;
                }
                if (afterV)
                {
                    afterV = false;
                    Note(true, "key " + (char)b);
                    if (b == 'E') SendInfo();
                    if (b != '\r' && b != '\n') return;
                }
                if (b == 'v' && (State == ControllerState.Idle || line.Length == 0))
                {
                    Note(true, "key v");
                    afterV = true;
                    line.Length = 0;
                    State = ControllerState.Edit;
                    SendText("\r\n\n" + Block(ModelName + ":" + FirmwareText));
                    return;
                }
                // Before the "v" probe the controller takes keystrokes only; other bytes are lost.
                if (State == ControllerState.Idle) return;
            }

            if (b == '\n' && wasCr) return;
            if (b == '\r' || b == '\n')
            {
                string text = line.ToString();
                line.Length = 0;
                Note(true, text);
                if (State == ControllerState.Bootloader) HandleBootLine(text);
                else HandleCommand(text);
                return;
            }
            line.Append((char)b);
        }

        static string Block(params string[] items)
        {
            StringBuilder text = new StringBuilder("{");
            foreach (string item in items) text.Append("[" + item + "]");
            return text.Append("}").ToString();
        }

        /// <summary>The answer to "E" after "v": controller, baud rates, servo list, servo count.</summary>
        void SendInfo()
        {
            List<string> servos = new List<string>();
            foreach (Servo servo in Servos.Values)
            {
                servos.Add(string.Format("{0}:{1:D3}({2})", servo.Id, servo.Model, ServoName(servo.Model)));
            }
            SendText(Block(ModelName + ":" + FirmwareText)
                + Block("PC:57600(BPS)", "DXL:1000000(BPS)")
                + Block(servos.ToArray())
                + Block("DXL:" + Servos.Count + "(PCS)")
                + Block("ME") + "\r\n");
        }

        static string ServoName(int model)
        {
            switch (model)
            {
                case 12: return "AX-12A";
                case 18: return "AX-18A";
                case 300: return "AX-12W";
                case 29: return "MX-28";
                case 310: return "MX-64";
                case 320: return "MX-106";
                case 350: return "XL-320";
                default: return "DXL";
            }
        }

        void HandleCommand(string text)
        {
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : string.Empty;

            switch (command)
            {
                case "":
                    ExitPlay();
                    break;

                case "Get":
                    {
                        string[] items = new string[JointSlots];
                        for (int id = 0; id < JointSlots; id++) items[id] = PoseItem(id);
                        SendText(Block(items) + "\r\n");
                    }
                    break;

                case "go":
                    {
                        string[] items = new string[JointSlots];
                        for (int id = 0; id < JointSlots; id++)
                        {
                            int value;
                            Servo servo;
                            if (id + 1 < words.Length && int.TryParse(words[id + 1], out value) && Servos.TryGetValue(id, out servo) && servo.Torque)
                            {
                                servo.Goal = Clamp(value + DecodeOffset(id), servo.Resolution);
                                items[id] = (servo.Goal - DecodeOffset(id)).ToString();
                            }
                            else
                            {
                                items[id] = PoseItem(id);
                            }
                        }
                        SendText(Block(items) + "\r\n");
                    }
                    break;

                case "on":
                case "off":
                    {
                        List<string> items = new List<string>();
                        List<int> ids = new List<int>();
                        for (int i = 1; i < words.Length; i++)
                        {
                            int id;
                            if (!int.TryParse(words[i], out id)) continue;
                            ids.Add(id);
                            Servo servo;
                            if (Servos.TryGetValue(id, out servo))
                            {
                                servo.Torque = command == "on";
                                // A servo taking torque holds where it is.
                                if (servo.Torque) servo.Goal = servo.Present;
                            }
                        }
                        foreach (int id in ids) items.Add(PoseItem(id));
                        SendText(Block(items.ToArray()) + "\r\n");
                    }
                    break;

                case "OSet":
                    {
                        int id, value;
                        if (words.Length < 3 || !int.TryParse(words[1], out id) || !int.TryParse(words[2], out value) || id < 0 || id >= JointSlots)
                        {
                            SendText(Block("ERROR") + "\r\n");
                            break;
                        }
                        ControlTable[OffsetAddress + 2 * id] = (byte)(value & 0xFF);
                        ControlTable[OffsetAddress + 2 * id + 1] = (byte)(value >> 8);
                        SendText(Block(value.ToString()) + "\r\n");
                    }
                    break;

                case "OGet":
                    {
                        string[] items = new string[JointSlots];
                        for (int id = 0; id < JointSlots; id++)
                        {
                            items[id] = (ControlTable[OffsetAddress + 2 * id] | (ControlTable[OffsetAddress + 2 * id + 1] << 8)).ToString();
                        }
                        SendText(Block(items) + "\r\n");
                    }
                    break;

                case "play":
                    {
                        int page;
                        if (words.Length > 1 && int.TryParse(words[1], out page)) Play(page);
                    }
                    break;

                case "exit":
                    ExitPlay();
                    State = ControllerState.Idle;
                    break;

                case "Download":
                    SendText(text + "\r\nSYSTEM O.K.\r\n" + Prompt());
                    EnterBootloader();
                    break;
            }
        }

        /// <summary>"----" for no servo, "????" for a servo without torque, else its position less its offset.</summary>
        string PoseItem(int id)
        {
            Servo servo;
            if (!Servos.TryGetValue(id, out servo)) return "----";
            if (!servo.Torque) return "????";
            return (servo.Present - DecodeOffset(id)).ToString();
        }

        static int Clamp(int value, int resolution)
        {
            return value < 0 ? 0 : (value >= resolution ? resolution - 1 : value);
        }

        string Prompt()
        {
            return "-";
        }

        void EnterBootloader()
        {
            stateBeforeBootloader = State;
            State = ControllerState.Bootloader;
            line.Length = 0;
            lastWasCr = false;
            Note(false, "(bootloader)");
        }

        void LeaveBootloader()
        {
            State = stateBeforeBootloader;
            ControlTable[ModeAddress] = (byte)ManagerModeValue;
            packetBuffer.Clear();
            line.Length = 0;
            Note(false, "(bootloader left)");
        }

        void HandleBootLine(string text)
        {
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : string.Empty;

            if (command == "ld" && words.Length >= 2)
            {
                int address, length = -1;
                if (!int.TryParse(words[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address)
                    || (words.Length > 2 && !int.TryParse(words[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out length)))
                {
                    SendText(text + "\r\nError\r\n" + Prompt());
                    return;
                }
                downloadAddress = address;
                downloadLength = length;
                downloadData.Clear();
                State = ControllerState.Download;
                // Silent from here until the page bytes and their sum are in.
                SendText(text + "\r\nReady..");
                return;
            }
            if (command == "AT&GM")
            {
                SendText(text + "\r\n[" + ModelName + "]\r\n");
                LeaveBootloader();
                return;
            }
            if (command == "go")
            {
                SendText(text + "\r\n" + Block(ModelName + ":" + FirmwareText) + "\r\n");
                LeaveBootloader();
                return;
            }
            SendText(text + "\r\n" + Prompt());
        }

        void FeedDownload(byte b)
        {
            downloadData.Add(b);
            if (downloadLength >= 0 && downloadData.Count == downloadLength + 1) EndDownload();
        }

        void TickDownload()
        {
            // The one-argument ld gives no length: the payload ends when the line goes quiet.
            if (State == ControllerState.Download && downloadLength < 0 && downloadData.Count > 0 && now - lastInputTime > OneArgumentEndMs)
            {
                EndDownload();
            }
        }

        void EndDownload()
        {
            int count = downloadData.Count - 1;
            int sum = 0;
            for (int i = 0; i < count; i++) sum += downloadData[i];

            DownloadRecord record = new DownloadRecord
            {
                TimeMs = now,
                Address = downloadAddress,
                Length = downloadLength,
                Received = count,
                ChecksumOk = (sum & 0xFF) == downloadData[count],
            };
            int offset = downloadAddress - DownloadAddress;
            record.Stored = record.ChecksumOk && offset >= 0 && offset + count <= Memory.Length;
            if (record.Stored) downloadData.CopyTo(0, Memory, offset, count);
            Downloads.Add(record);
            Note(true, string.Format("data: {0} bytes to 0x{1:x}, sum {2}", count, downloadAddress, record.ChecksumOk ? "ok" : "wrong"));

            State = ControllerState.Bootloader;
            if (record.Stored) SendText("\r\nSuccess\r\n" + Prompt());
            else SendText("\r\nError\r\n" + Prompt());
        }
    }
}
