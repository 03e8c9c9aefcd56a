/*
 * Drives MJSerialObj directly against board.py over its port at 57600 8N1. Covers reading and
 * switching the board state, downloads compared byte for byte with the board's output file, board
 * options that make a download fail, a board stopped with SIGSTOP partway through, Reset with and
 * without the bootloader wait, an object that was never opened, and WM_DEVICECHANGE messages fed
 * through the detector window.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AVRDownloadProgram;
using BluetoothSet;
using Xunit;

namespace FirmwareUpload.Tests
{
    public class ProtocolTests
    {
        private static MJSerialObj Open(BoardProcess board)
        {
            MJSerialObj serial = new MJSerialObj();
            Assert.True(serial.OpenSerialPort(board.Port, 57600, 8, StopBits.One, Parity.None));
            return serial;
        }

        private static byte[] Image(int pages)
        {
            // Each byte is i * 7 + i / 128 cut to a byte, so pages differ: byte 1 is 7, byte 128
            // is 897 mod 256 = 129. Swapped or repeated pages would fail the comparison.
            return Enumerable.Range(0, pages * 128).Select(i => (byte)(i * 7 + i / 128)).ToArray();
        }

        [Fact]
        public void StatusAndStateSwitching()
        {
            using (BoardProcess board = new BoardProcess())
            {
                MJSerialObj serial = Open(board);
                Assert.Equal(MJComDeviceStatus.AppRun, serial.GetDeviceStatus());
                Assert.True(serial.SetDeviceState(MJComDeviceStatus.Bootloader));
                Assert.Equal(MJComDeviceStatus.Bootloader, serial.GetDeviceStatus());
                Assert.True(serial.SetDeviceState(MJComDeviceStatus.AppRun));
                Assert.Equal(MJComDeviceStatus.AppRun, serial.GetDeviceStatus());
                serial.CloseSerialPort();
            }
        }

        [Fact]
        public void FirmwareAndUserProgramDownloadPageByPage()
        {
            using (BoardProcess board = new BoardProcess())
            {
                MJSerialObj serial = Open(board);
                int pagesSent = 0;
                serial.SendOnePageSucces += (s, e) => pagesSent++;

                byte[] firmware = Image(5);
                Assert.True(serial.DownloadFirmware(firmware, 5));
                // One SendOnePageSucces is counted for each page sent.
                Assert.Equal(5, pagesSent);
                Assert.Equal(firmware, File.ReadAllBytes(board.OutFile));

                // Reversed so that the second image differs from the first; the output file must
                // then hold only the newer download.
                byte[] program = Image(3).Reverse().ToArray();
                Assert.True(serial.DownloadUserProgram(program, 3));
                // The counter is not reset, so 5 firmware pages plus 3 program pages give 8.
                Assert.Equal(8, pagesSent);
                Assert.Equal(program, File.ReadAllBytes(board.OutFile));
                serial.CloseSerialPort();
            }
        }

        /// <summary>
        /// Each case passes options to board.py with a 4-page image; only the --noise 1 case must
        /// succeed, and --flash-pages 3 is one page short of the image.
        /// </summary>
        [Theory]
        [InlineData("--noise 1", true)]
        [InlineData("--noise 4", false)]
        [InlineData("--flash-pages 3", false)]
        public void PageRetriesAndFlashErrors(string options, bool succeeds)
        {
            using (BoardProcess board = new BoardProcess(options))
            {
                MJSerialObj serial = Open(board);
                Assert.Equal(succeeds, serial.DownloadFirmware(Image(4), 4));
                serial.CloseSerialPort();
            }
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void DownloadFailsWhenTheBoardStopsAnswering(bool firmware, int pagesAnswered)
        {
            using (BoardProcess board = new BoardProcess())
            {
                MJSerialObj serial = Open(board);
                int pagesSent = 0;
                // The board is stopped inside the page event, so the page after the answered ones
                // gets no answer.
                serial.SendOnePageSucces += (s, e) => { if (++pagesSent == pagesAnswered) board.Pause(); };
                // With zero answered pages, the board is stopped before the first page is sent.
                if (pagesAnswered == 0)
                    board.Pause();
                // a download still waiting after 3 s gets its board back, and then succeeds
                using (new System.Threading.Timer(_ => board.Resume(), null, 3000, Timeout.Infinite))
                    Assert.False(firmware ? serial.DownloadFirmware(Image(3), 3) : serial.DownloadUserProgram(Image(3), 3));
                // No page event follows the stall.
                Assert.Equal(pagesAnswered, pagesSent);
                serial.CloseSerialPort();
            }
        }

        [Fact]
        public void ResetWaitsForTheBootloaderOnlyWhenAsked()
        {
            using (BoardProcess board = new BoardProcess())
            {
                MJSerialObj serial = Open(board);
                // The event comes from another thread, so the test waits on an event object rather
                // than a plain flag.
                ManualResetEvent changed = new ManualResetEvent(false);
                serial.ComDeviceStatusChanged += (s, e) => changed.Set();
                serial.WaitBootloader = true;
                serial.Reset();
                Assert.True(changed.WaitOne(3000));
                Assert.Equal(MJComDeviceStatus.Bootloader, serial.DeviceState);

                // Without the wait, Reset returns without any state event, and the status read
                // afterwards must be AppRun again.
                serial.WaitBootloader = false;
                serial.Reset();
                // the board's restart ends 300 ms after its start mark
                Thread.Sleep(500);
                Assert.Equal(MJComDeviceStatus.AppRun, serial.GetDeviceStatus());
                serial.CloseSerialPort();
            }
        }

        [Fact]
        public void NoBoardGivesUnknownAndNoDownload()
        {
            // The port was never opened: the status is Unknown and the download returns false.
            MJSerialObj serial = new MJSerialObj();
            Assert.Equal(MJComDeviceStatus.Unknown, serial.GetDeviceStatus());
            Assert.False(serial.DownloadFirmware(Image(1), 1));
        }

        [Fact]
        public void DeviceChangeMessagesReachTheSerialObject()
        {
            using (BoardProcess board = new BoardProcess())
            {
                MJSerialObj serial = Open(board);
                // Application.OpenForms keeps the order in which forms opened, so Last takes the
                // newest detector window.
                DetectorForm form = Application.OpenForms.OfType<DetectorForm>().Last();
                string connected = null;
                bool disconnected = false;
                serial.DeviceConnected += (s, e) => connected = e.Port;
                serial.DeviceDisconnected += (s, e) => disconnected = true;

                // 0x8000 is DBT_DEVICEARRIVAL; arrival leaves the open port open, while 0x8004,
                // DBT_DEVICEREMOVECOMPLETE for the same port, must close it.
                SendDeviceChange(form, 0x8000, board.Port);
                Assert.Equal(board.Port, connected);
                Assert.True(serial.IsOpen);
                SendDeviceChange(form, 0x8004, board.Port);
                Assert.True(disconnected);
                Assert.False(serial.IsOpen);
            }
        }

        // WM_DEVICECHANGE with a DEV_BROADCAST_PORT: size, device type (port), reserved, name
        private static void SendDeviceChange(Form form, int eventType, string port)
        {
            IntPtr name = Marshal.StringToHGlobalAuto(port);
            // Counts the terminating character too: a 10-character name with 2-byte characters
            // takes 22 bytes, 34 with the header.
            int nameSize = (port.Length + 1) * Marshal.SystemDefaultCharSize;
            // The 12 header bytes are the three Int32 fields written below.
            IntPtr broadcast = Marshal.AllocHGlobal(12 + nameSize);
            byte[] bytes = new byte[nameSize];
            // Marshal.Copy cannot copy from one native block to another directly, so the name
            // passes through a managed array.
            Marshal.Copy(name, bytes, 0, nameSize);
            Marshal.Copy(bytes, 0, broadcast + 12, nameSize);
            Marshal.WriteInt32(broadcast, 0, 12 + nameSize);
            Marshal.WriteInt32(broadcast, 4, 3);
            Marshal.WriteInt32(broadcast, 8, 0);
            // 0x0219 is WM_DEVICECHANGE; WParam carries the event type and LParam the address of
            // the structure.
            Message m = Message.Create(form.Handle, 0x0219, (IntPtr)eventType, broadcast);
            // WndProc is protected, so reflection calls it. The call runs on this thread and
            // returns only after the detector has handled the message, so the asserts that follow
            // see its effects.
            typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(form, new object[] { m });
            // Both blocks are freed only after WndProc has returned, once nothing reads them any
            // more.
            Marshal.FreeHGlobal(name);
            Marshal.FreeHGlobal(broadcast);
        }
    }
}
