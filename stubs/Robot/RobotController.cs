// Stand-in for a robot controller with its servos (a device stand-in; no robot is attached to
// these machines). It sits behind a pseudo-terminal and answers what the program sends: servo
// protocol 2.0 packets (controllers like OpenCM9.04) or the text protocol (controllers like
// CM-530), the bootloader download exchange, and playing downloaded pages. It holds the controller
// and servo registers and the controller's memory. Whoever starts it sets the controller model and
// the servos; tests read its state, logs and traces through the members below.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RobotStandIn
{
    public enum ControllerProtocol { Packet, Text }

    /// <summary>
    /// Idle and Edit are the text protocol's states before and after the "v" probe; a packet
    /// controller is always in Edit. Bootloader takes text lines, Download takes page bytes.
    /// </summary>
    public enum ControllerState { Idle, Edit, Bootloader, Download }

    public class LogEntry
    {
        public double TimeMs;
        /// <summary>True for what the program sent, false for what the stand-in answered.</summary>
        public bool Received;
        public string Text;

        public override string ToString()
        {
            return string.Format("{0,9:F1} {1} {2}", TimeMs, Received ? "<-" : "->", Text);
        }
    }

    public class DownloadRecord
    {
        public double TimeMs;
        public int Address;
        /// <summary>The length given to ld, or -1 for the one-argument form.</summary>
        public int Length;
        /// <summary>Payload bytes received, without the trailing checksum byte.</summary>
        public int Received;
        public bool ChecksumOk;
        public bool Stored;
    }

    public partial class RobotController : IDisposable
    {
        public const int PageSize = PageImage.Size;
        public const int PageCount = 256;
        public const int OffsetAddress = 100;
        public const int ModeAddress = 21;
        public const int PlayPageAddress = 66;
        public const int PlayStatusAddress = 68;

        // name, model number, protocol
        static readonly object[][] knownModels =
        {
            new object[] { "OpenCM9.04", 400, ControllerProtocol.Packet },
            new object[] { "OpenCM10.0", 430, ControllerProtocol.Packet },
            new object[] { "CM-730", 29440, ControllerProtocol.Packet },
            new object[] { "CM-530", 390, ControllerProtocol.Text },
            new object[] { "CM-200", 370, ControllerProtocol.Text },
        };

        public readonly string ModelName;
        public int ModelNumber;
        public ControllerProtocol Protocol;
        /// <summary>Firmware version a packet controller reports in its ping status.</summary>
        public byte FirmwareVersion = 40;
        /// <summary>Firmware version a text controller reports after its name, as "CM-530:1.20".</summary>
        public string FirmwareText = "1.20";
        /// <summary>
        /// Where page 0 lives: page k is downloaded to and played from DownloadAddress + 512*k. The
        /// program takes this from its design database (the controller's address), so both must
        /// agree.
        /// </summary>
        public int DownloadAddress;
        /// <summary>Values of the mode register (controller address 21).</summary>
        public const int ManagerModeValue = 0;
        public const int BootloaderModeValue = 1;
        /// <summary>The controller stops answering (a lost connection), though it still takes what comes.</summary>
        public volatile bool Silent;

        public readonly byte[] ControlTable = new byte[512];
        public readonly byte[] Memory = new byte[PageSize * PageCount];
        public readonly SortedDictionary<int, Servo> Servos = new SortedDictionary<int, Servo>();

        public readonly List<LogEntry> Log = new List<LogEntry>();
        public readonly List<DownloadRecord> Downloads = new List<DownloadRecord>();

        /// <summary>Lock this while reading state from another thread.</summary>
        public readonly object Sync = new object();

        public ControllerState State { get; private set; }

        PseudoTerminal pty;
        string linkPath;
        Thread worker;
        volatile bool running;
        readonly Stopwatch clock = new Stopwatch();
        double now;
        double lastInputTime;

        public RobotController(string modelName)
        {
            ModelName = modelName;
            Protocol = ControllerProtocol.Text;
            foreach (object[] model in knownModels)
            {
                if ((string)model[0] == modelName)
                {
                    ModelNumber = (int)model[1];
                    Protocol = (ControllerProtocol)model[2];
                }
            }
            clock.Start();
        }

        /// <summary>Adds a servo with its id and model number (e.g. 350, 12, 1020).</summary>
        public RobotController AddServo(int id, int modelNumber, byte firmware = 30)
        {
            lock (Sync)
            {
                Servos[id] = new Servo(id, modelNumber, firmware);
            }
            return this;
        }

        /// <summary>The pty slave the program opens, e.g. /dev/pts/5.</summary>
        public string SlavePath
        {
            get { return pty == null ? null : pty.SlavePath; }
        }

        /// <summary>The /dev/ttyUSB&lt;n&gt; link to the slave, when Start made one.</summary>
        public string LinkPath
        {
            get { return linkPath; }
        }

        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] static extern int unlink(string path);

        /// <summary>
        /// Opens the pseudo-terminal and starts answering. With a link name such as /dev/ttyUSB0,
        /// the slave is also linked there so that port lists show it; the link goes on Dispose.
        /// </summary>
        public RobotController Start(string link = null)
        {
            lock (Sync)
            {
                ControlTable[0] = (byte)(ModelNumber & 0xFF);
                ControlTable[1] = (byte)(ModelNumber >> 8);
                ControlTable[6] = FirmwareVersion;
                ControlTable[7] = Protocol2.ControllerId;
                State = Protocol == ControllerProtocol.Packet ? ControllerState.Edit : ControllerState.Idle;
            }

            pty = new PseudoTerminal();
            if (link != null)
            {
                if (symlink(pty.SlavePath, link) != 0)
                {
                    int errno = Marshal.GetLastWin32Error();
                    pty.Dispose();
                    throw new IOException("symlink " + link + " failed, errno " + errno);
                }
                linkPath = link;
            }

            running = true;
            worker = new Thread(Run);
            worker.IsBackground = true;
            worker.Name = "RobotStandIn";
            worker.Start();
            return this;
        }

        public void Dispose()
        {
            running = false;
            if (worker != null) worker.Join();
            worker = null;
            if (linkPath != null) unlink(linkPath);
            linkPath = null;
            if (pty != null) pty.Dispose();
            pty = null;
        }

        void Run()
        {
            byte[] buffer = new byte[4096];
            while (running)
            {
                int count = pty.Read(buffer, 5);
                lock (Sync)
                {
                    now = clock.Elapsed.TotalMilliseconds;
                    if (count > 0)
                    {
                        for (int i = 0; i < count; i++) Feed(buffer[i]);
                        lastInputTime = now;
                    }
                    Tick();
                }
            }
        }

        void Feed(byte b)
        {
            switch (State)
            {
                case ControllerState.Download: FeedDownload(b); break;
                case ControllerState.Bootloader: FeedText(b); break;
                default:
                    if (Protocol == ControllerProtocol.Packet) FeedPacket(b);
                    else FeedText(b);
                    break;
            }
        }

        double lastTick;

        void Tick()
        {
            double elapsed = now - lastTick;
            lastTick = now;

            TickPacket();
            TickDownload();
            TickPlay();
            foreach (Servo servo in Servos.Values)
            {
                if (!playing || !playDriven.Contains(servo.Id)) servo.Step(elapsed);
            }
        }

        void Note(bool received, string text)
        {
            Log.Add(new LogEntry { TimeMs = now, Received = received, Text = text });
        }

        /// <summary>Sends one reply, unless the controller is silent.</summary>
        void Send(byte[] data, string logText)
        {
            if (Silent)
            {
                Note(false, "(silent) " + logText);
                return;
            }
            Note(false, logText);
            pty.Write(data);
        }

        void SendText(string text)
        {
            Send(Encoding.ASCII.GetBytes(text), text.Replace("\r", "\\r").Replace("\n", "\\n"));
        }

        #region Test hooks

        /// <summary>Decodes page k of the controller's memory.</summary>
        public PageImage ReadPage(int page)
        {
            lock (Sync)
            {
                return PageImage.Decode(Memory, page * PageSize);
            }
        }

        /// <summary>Moves a servo by hand: sets its present position (and goal, so it stays).</summary>
        public void SetPresent(int id, int value)
        {
            lock (Sync)
            {
                Servos[id].Goal = value;
                Servos[id].Present = value;
            }
        }

        /// <summary>The offset kept for joint id, decoded (a stored value above 1024 is 1024 minus it).</summary>
        public int GetOffset(int id)
        {
            lock (Sync)
            {
                return DecodeOffset(id);
            }
        }

        int DecodeOffset(int id)
        {
            if (id < 0 || id >= 26) return 0;
            int value = ControlTable[OffsetAddress + 2 * id] | (ControlTable[OffsetAddress + 2 * id + 1] << 8);
            return value > 1024 ? 1024 - value : value;
        }

        #endregion
    }
}
