// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// A pseudo-terminal opened through libc: the stand-in reads and writes the master side, and the
// program opens the slave side (e.g. /dev/pts/5) as its serial port.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace RobotStandIn
{
    public sealed class PseudoTerminal : IDisposable
    {
        const int O_RDWR = 0x2;
        const int O_NOCTTY = 0x100;
        const int O_NONBLOCK = 0x800;
        const int F_GETFL = 3;
        const int F_SETFL = 4;
        const int TCSANOW = 0;
        const short POLLIN = 0x1;
        const short POLLOUT = 0x4;
        const int EINTR = 4;
        const int EAGAIN = 11;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int ptsname_r(int fd, byte[] buf, UIntPtr buflen);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, UIntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, UIntPtr count);

        int master = -1;
        int slave = -1;

        /// <summary>The path the program opens as its serial port, e.g. /dev/pts/5.</summary>
        public string SlavePath { get; private set; }

        /// <summary>
        /// Opens a new pseudo-terminal in raw mode. One slave descriptor stays open for the life of
        /// this object, so the master keeps working while the program closes and reopens its port.
        /// </summary>
        public PseudoTerminal()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0) Fail("posix_openpt");
            if (grantpt(master) != 0) Fail("grantpt");
            if (unlockpt(master) != 0) Fail("unlockpt");

            byte[] name = new byte[128];
            if (ptsname_r(master, name, (UIntPtr)name.Length) != 0) Fail("ptsname_r");
            SlavePath = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

            slave = open(SlavePath, O_RDWR | O_NOCTTY);
            if (slave < 0) Fail("open " + SlavePath);

            byte[] termios = new byte[256];
            if (tcgetattr(slave, termios) != 0) Fail("tcgetattr");
            cfmakeraw(termios);
            if (tcsetattr(slave, TCSANOW, termios) != 0) Fail("tcsetattr");

            // Writes never block: what the program does not read is dropped, as on a real line.
            fcntl(master, F_SETFL, fcntl(master, F_GETFL, 0) | O_NONBLOCK);
        }

        void Fail(string what)
        {
            int errno = Marshal.GetLastWin32Error();
            Dispose();
            throw new IOException(what + " failed, errno " + errno);
        }

        /// <summary>
        /// Waits up to timeoutMs for bytes from the program and reads what is there. Returns the
        /// count read, 0 when nothing came.
        /// </summary>
        public int Read(byte[] buffer, int timeoutMs)
        {
            PollFd[] fds = { new PollFd { fd = master, events = POLLIN } };
            int ready = poll(fds, (UIntPtr)1, timeoutMs);
            if (ready <= 0 || (fds[0].revents & POLLIN) == 0)
            {
                // A hang-up or error with nothing to read would make poll return at once; pause
                // for the timeout instead of spinning.
                if (ready > 0) System.Threading.Thread.Sleep(timeoutMs);
                return 0;
            }

            long n = (long)read(master, buffer, (UIntPtr)buffer.Length);
            return n > 0 ? (int)n : 0;
        }

        /// <summary>
        /// Writes to the program. When its input queue stays full for 200 ms, the rest is dropped.
        /// </summary>
        public void Write(byte[] data)
        {
            int offset = 0;
            int waited = 0;
            while (offset < data.Length)
            {
                byte[] rest = offset == 0 ? data : new byte[data.Length - offset];
                if (offset > 0) Array.Copy(data, offset, rest, 0, rest.Length);

                long n = (long)write(master, rest, (UIntPtr)rest.Length);
                if (n > 0)
                {
                    offset += (int)n;
                    continue;
                }

                int errno = Marshal.GetLastWin32Error();
                if ((errno != EAGAIN && errno != EINTR) || waited >= 200) return;
                PollFd[] fds = { new PollFd { fd = master, events = POLLOUT } };
                poll(fds, (UIntPtr)1, 10);
                waited += 10;
            }
        }

        public void Dispose()
        {
            if (slave >= 0) close(slave);
            if (master >= 0) close(master);
            slave = -1;
            master = -1;
        }
    }
}
