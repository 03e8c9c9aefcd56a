/*
 * Builds one MJSerialObj, hands it to the port row and turns each button into a call on it:
 * status, reset, run and the two downloads. Every button action first goes through OpenPort, which
 * keeps the open port while its name still matches the chosen one. Page progress and state changes
 * come back as events and are posted to the window with BeginInvoke. Plug and unplug events
 * rebuild the port list, and the port is closed when the window closes.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using AVRDownloadProgram;
using BluetoothSet;

namespace FirmwareUpload
{
    partial class MainForm : Form
    {
        //the program's one serial port object
        private MJSerialObj mSerial;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            // The port row gets the same object the buttons use, so both work on one port.
            mSerial = new MJSerialObj();
            comManager.SerialObj = mSerial;
            mSerial.SendOnePageSucces += new EventHandler(mSerial_SendOnePageSucces);
            mSerial.ComDeviceStatusChanged += new EventHandler(mSerial_ComDeviceStatusChanged);
            mSerial.DeviceConnected += new EventHandler<USBUartDetectorEventArgs>(mSerial_DeviceConnected);
            mSerial.DeviceDisconnected += new EventHandler(mSerial_DeviceDisconnected);
        }

        /// <summary>
        /// Opens the port chosen in the port row, closing and reopening when the choice changed
        /// </summary>
        /// <returns>false when no port is chosen or it won't open</returns>
        private Boolean OpenPort()
        {
            // An empty name means nothing is chosen in the row.
            if (comManager.COM == "")
            {
                MessageBox.Show("No port chosen", "FirmwareUpload");
                return false;
            }
            // An open port is reused only when its name equals the current choice; any other case
            // closes it and opens the chosen one.
            if (mSerial.IsOpen && mSerial.SerialPort.PortName == comManager.COM)
                return true;
            mSerial.CloseSerialPort();
            // Only the baud rate comes from the row; framing is always 8 data bits, no parity, one
            // stop bit.
            return mSerial.OpenSerialPort(comManager.COM, int.Parse(comManager.Baud), 8, StopBits.One, Parity.None);
        }

        private void btStatus_Click(object sender, EventArgs e)
        {
            if (OpenPort())
                lStatus.Text = mSerial.GetDeviceStatus().ToString();
        }

        private void btFirmware_Click(object sender, EventArgs e)
        {
            Download(true);
        }

        private void btUserProgram_Click(object sender, EventArgs e)
        {
            Download(false);
        }

        /// <summary>
        /// Sends a raw binary image, padded with 0xFF to whole 128-byte pages
        /// </summary>
        private void Download(Boolean firmware)
        {
            // The port is opened before the file is asked for, and a cancelled dialog ends here.
            if (!OpenPort() || openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            byte[] image = File.ReadAllBytes(openFileDialog.FileName);
            // Rounds up to whole pages: a 300-byte file gives (300 + 127) / 128 = 3 pages, a
            // 384-byte buffer with its last 84 bytes set to 0xFF. An empty file gives 0 pages and
            // an empty buffer.
            int pages = (image.Length + 127) / 128;
            // The page count is passed as a byte, so 255 pages (32640 bytes) is the largest image
            // accepted.
            if (pages > 255)
            {
                MessageBox.Show(pages + " pages: at most 255 can be sent", "FirmwareUpload");
                return;
            }
            byte[] buffer = new byte[pages * 128];
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = i < image.Length ? image[i] : (byte)0xFF;

            // With the designer's Step of 1, each page event advances the bar by one page out of
            // this maximum.
            progressBar.Maximum = pages;
            progressBar.Value = 0;
            lStatus.Text = "Downloading " + Path.GetFileName(openFileDialog.FileName);
            Boolean done = firmware ? mSerial.DownloadFirmware(buffer, (byte)pages)
                                    : mSerial.DownloadUserProgram(buffer, (byte)pages);
            // The label reports only the Boolean that the download call returns.
            lStatus.Text = done ? "Download succeeded" : "Download failed";
        }

        private void btReset_Click(object sender, EventArgs e)
        {
            if (OpenPort())
                mSerial.Reset();
        }

        private void btRun_Click(object sender, EventArgs e)
        {
            if (OpenPort())
                mSerial.RunFirmware();
        }

        private void cbWaitBootloader_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is stored on the serial object and read there when Reset runs.
            mSerial.WaitBootloader = cbWaitBootloader.Checked;
        }

        // raised on the receive thread
        private void mSerial_SendOnePageSucces(object sender, EventArgs e)
        {
            // BeginInvoke posts the step to the window's thread without making the sending thread
            // wait.
            BeginInvoke(new MethodInvoker(progressBar.PerformStep));
        }

        // raised on the receive thread
        private void mSerial_ComDeviceStatusChanged(object sender, EventArgs e)
        {
            // DeviceState is read when the posted call runs, not when the event was raised.
            BeginInvoke(new MethodInvoker(() => lStatus.Text = mSerial.DeviceState.ToString()));
        }

        private void mSerial_DeviceConnected(object sender, USBUartDetectorEventArgs e)
        {
            // The list is rebuilt first so that the new port is listed before it is selected.
            comManager.RefreshCOMPort();
            comManager.SelectedPort(e.Port);
        }

        private void mSerial_DeviceDisconnected(object sender, EventArgs e)
        {
            comManager.RefreshCOMPort();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            mSerial.CloseSerialPort();
        }
    }
}
