// Stand-in for System.IO.Ports.SerialPort, compiled into the program on Linux builds only: under
// Mono setting ReceivedBytesThreshold throws NotImplementedException, DataReceived is never raised
// and a pseudo-terminal cannot be opened. It has only the members the program calls and drives
// the tty through libc: it opens it, makes it raw at the baud rate (8 data bits, no parity, one
// stop bit, the only framing the program asks for), reads, writes, and a background thread raises
// DataReceived whenever ReceivedBytesThreshold bytes wait.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;
        private const int TCSANOW = 0, F_SETFL = 4, FIONREAD = 0x541B;

        private int mFd = -1;
        // the thread raising DataReceived for the port as opened now
        private Thread mWatcher;

        public event SerialDataReceivedEventHandler DataReceived;

        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public Parity Parity { get; set; } = Parity.None;
        public StopBits StopBits { get; set; } = StopBits.One;
        public int ReceivedBytesThreshold { get; set; } = 1;
        public string PortName { get; set; } = "/dev/ttyS0";

        public bool IsOpen
        {
            get { return mFd >= 0; }
        }

        public int BytesToRead
        {
            get
            {
                int count;
                return ioctl(mFd, (UIntPtr)FIONREAD, out count) == 0 ? count : 0;
            }
        }

        public static string[] GetPortNames()
        {
            List<string> names = new List<string>(Directory.GetFiles("/dev", "ttyS*"));
            names.AddRange(Directory.GetFiles("/dev", "ttyUSB*"));
            return names.ToArray();
        }

        public void Open()
        {
            // Opened without waiting for carrier, then made blocking once the line is raw.
            int fd = open(PortName, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (fd < 0)
                throw new IOException("Cannot open " + PortName + " (errno " + Marshal.GetLastWin32Error() + ")");
            byte[] termios = new byte[256];
            bool raw = tcgetattr(fd, termios) == 0;
            if (raw)
            {
                cfmakeraw(termios);
                raw = cfsetspeed(termios, (uint)BaudRate) == 0 && tcsetattr(fd, TCSANOW, termios) == 0
                    && fcntl(fd, F_SETFL, 0) == 0;
            }
            if (!raw)
            {
                int errno = Marshal.GetLastWin32Error();
                close(fd);
                throw new IOException(PortName + " is not a serial port at " + BaudRate + " bps (errno " + errno + ")");
            }
            mFd = fd;
            mWatcher = new Thread(Watch);
            mWatcher.IsBackground = true;
            mWatcher.Start();
        }

        public void Close()
        {
            int fd = mFd;
            mFd = -1;
            mWatcher = null;
            close(fd);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count];
            int n = read(mFd, data, (IntPtr)count);
            if (n < 0)
                throw new IOException("Cannot read " + PortName + " (errno " + Marshal.GetLastWin32Error() + ")");
            Array.Copy(data, 0, buffer, offset, n);
            return n;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            if (write(mFd, data, (IntPtr)count) != count)
                throw new IOException("Cannot write " + PortName + " (errno " + Marshal.GetLastWin32Error() + ")");
        }

        private void Watch()
        {
            while (mWatcher == Thread.CurrentThread)
            {
                SerialDataReceivedEventHandler handler = DataReceived;
                if (handler != null && BytesToRead >= ReceivedBytesThreshold)
                    handler(this, null);
                else
                    Thread.Sleep(5);
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern int read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern int write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern int ioctl(int fd, UIntPtr request, out int count);
        [DllImport("libc", SetLastError = true)]
        private static extern int fcntl(int fd, int command, int argument);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int cfsetspeed(byte[] termios, uint speed);
    }
}
