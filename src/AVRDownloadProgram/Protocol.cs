/*
 * Drives a serial bootloader protocol: MJSerialObj opens the port, sends one-byte commands and
 * feeds every received byte into a state machine keyed by mTrans. The blocking calls
 * GetDeviceStatus, DownloadFirmware and DownloadUserProgram each set mTrans, send a command and
 * start a 200 ms timer. They then poll every 50 ms with Application.DoEvents until mTrans is back
 * at Idel. The state machine runs on the serial receive thread, moves the transfer on page by
 * page, and returns to Idel on success or error. The timer returns to Idel and flags an error when
 * no reply arrives in time. A device-change detector forwards serial port arrivals and removals as
 * events and closes the open port when that port goes away.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using BluetoothSet;
using System.Threading;

namespace AVRDownloadProgram
{
    /// <summary>
    /// Holds one serial port plus the shared transfer state: the receive handler and the timer
    /// write it, and the polling methods read it.
    /// </summary>
    public class MJSerialObj
    {
        #region Data

        //serialport
        private SerialPort mSerial;
        //buffer for data to reply
        private int mBytesToRead;
        //buffer for data to reply
        private byte[] mBuffer;
        //status of transmittion
        private MJComDeviceStatus mStatus;

        /// <summary>
        /// Current step of the state machine; every wait loop waits for it to return to Idel.
        /// </summary>
        private MJComTransStatus mTrans;

        private BluetoothSet.DriveDetector mDetector;

        private System.Timers.Timer mTimer;

        /// <summary>
        /// When true, an 0xEB byte received while idle is answered with B and followed by a status
        /// query.
        /// </summary>
        private Boolean mWaitBootloader;

        /// <summary>
        /// Set by the timeout and by fatal protocol replies; each download clears it before it
        /// starts.
        /// </summary>
        private Boolean mDownloadErrorFlag;

        private byte mPageCount;       // page count of user program, 128 bytes per page
        /// <summary>
        /// Index of the page being sent; page n is read from bytes n*128 to n*128+127 of
        /// mSendBuffer.
        /// </summary>
        private byte mPageID;
        /// <summary>
        /// The downloads store a clone of the caller's array here, so later changes to that array
        /// do not reach the pages being sent.
        /// </summary>
        private byte[] mSendBuffer;

        /// <summary>
        /// Resends used for the current page, compared with RetryMax.
        /// </summary>
        private int mRetryTime;
        private const int RetryMax = 3;

        #endregion

        #region Receive Event

        /// <summary>
        /// Raised after each received chunk has gone through the state machine, with null event
        /// args.
        /// </summary>
        public event EventHandler DataReceived;

        /// <summary>
        /// Raised once a status reply has been decoded, on the serial receive thread.
        /// </summary>
        public event EventHandler ComDeviceStatusChanged;

        /// <summary>
        /// Raised once for each page the device confirms with 0xE8, on the serial receive thread.
        /// </summary>
        public event EventHandler SendOnePageSucces;

        /// <summary>
        /// Forwarded from the detector with the arriving port's name.
        /// </summary>
        public event EventHandler<USBUartDetectorEventArgs> DeviceConnected;

        /// <summary>
        /// Raised on any serial port removal, not only the removal of this object's port.
        /// </summary>
        public event EventHandler DeviceDisconnected;

        #endregion

        // 线程互斥对象
        private Mutex mut = new Mutex();

        /// <summary>
        /// Constructor
        /// </summary>
        public MJSerialObj()
        {
            //initial receive status

            mStatus = MJComDeviceStatus.Unknown;
            // While idle, received bytes are ignored, except for the bootloader start marker.
            mTrans = MJComTransStatus.Idel;

            //Binds the event handler
            mSerial = new SerialPort();
            // Every received byte goes through mSerial_DataReceived, which runs on a serial port
            // thread rather than the UI thread.
            mSerial.DataReceived += new SerialDataReceivedEventHandler(mSerial_DataReceived);
                        
            mTimer = new System.Timers.Timer();
            mTimer.Enabled = false;
            // Reply timeout of 200 ms. It ticks on a pool thread, so it also runs out when it was
            // started on the serial receive thread.
            mTimer.Interval = 200;
            mTimer.Elapsed += new System.Timers.ElapsedEventHandler(mTimer_Elapsed);
            
            // Creating the detector creates and shows its window, so each MJSerialObj has its own
            // device-change listener.
            mDetector = new BluetoothSet.DriveDetector();
            mDetector.DeviceArrived += new DriveDetectorEventHandler(mDetector_DeviceArrived);
            mDetector.DeviceRemoved += new DriveDetectorEventHandler(mDetector_DeviceRemoved);

            mWaitBootloader = false;

        }

        //serialport
        public SerialPort SerialPort
        {
            get
            {
                return mSerial;
            }
            set
            {
                mSerial = value;
            }
        }

        //是否打开
        public Boolean IsOpen
        {
            get
            {
                return mSerial.IsOpen;
            }
        }

        //buffer for data to reply
        public int BytesToRead
        {
            get
            {
                return mBytesToRead;
            }
        }

        //status of receive
        public MJComDeviceStatus DeviceState
        {
            get
            {
                return mStatus;
            }
        }

        public Boolean WaitBootloader
        {
            get
            {
                return mWaitBootloader;
            }
            set	
            {
                mWaitBootloader = value;
            }
        }

        /// <summary>
        ///     Performs all the work required to open and configure the serial port
        ///     on the users system.
        /// </summary>
        public Boolean OpenSerialPort(string PortName, int BaudRate, int DataBits, StopBits StopBit, Parity parity)
        {
            mSerial.BaudRate = BaudRate;
            mSerial.DataBits = DataBits;
            mSerial.Parity = parity;
            mSerial.StopBits = StopBit;
            // A threshold of 1 raises DataReceived as soon as one byte is waiting, so single-byte
            // replies such as 0xEC are handled without waiting for more.
            mSerial.ReceivedBytesThreshold = 1;

            mSerial.PortName = PortName;

            try
            {
                // On failure a message box shows the port name and the exception, and false is
                // returned; the settings above stay applied.
                mSerial.Open();
                return true;
            }
            catch (Exception e)
            {
                ShowError("无法打开" + PortName, e.ToString());
                return false;
            }
        }

        /// <summary>
        ///     Performs all the work required to close and dispose the serial port.
        /// </summary>
        public Boolean CloseSerialPort()
        {
            try
            {
                // A port that is already closed counts as success.
                if (mSerial.IsOpen)
                    mSerial.Close();
                return true;
            }
            catch (Exception e)
            {
                ShowError("无法关闭串口", e.ToString());
                return false;
            }
        }

        /// <summary>
        ///     Reads a byte from the serial port
        /// </summary>
        public byte ReadByte()
        {
            // Returns the first byte of the latest received chunk, or 0 when nothing has been
            // received yet.
            byte[] byte1 = new byte[1];
            Read(byte1, 0, 1);

            return byte1[0];
        }

        /// <summary>
        ///     Reads data from the serial port, it combines the serial ports Read()
        ///     and ReadExisting() into one.
        /// </summary>
        public void Read(byte[] buffer, int offset, int count)
        {
            // Copies only from the latest received chunk, starting at offset there but at index 0
            // in buffer. For example, with 5 bytes held, offset 2 and count 10, endPos is 5, so
            // bytes 2 to 4 land in buffer[0..2]. An offset at or past the held count copies
            // nothing.
            if (offset <= mBytesToRead - 1)
            {
                int endPos = Math.Min(mBytesToRead, offset + count);

                for (int i = offset; i < endPos; i++)
                {
                    buffer[i - offset] = mBuffer[i];
                }
            }
        }

        /// <summary>
        ///     Writes data to a serial port.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            // Bytes are dropped without error while the port is closed.
            if (mSerial.IsOpen)
                mSerial.Write(buffer, offset, count);
        }

        /// <summary>
        ///     Writes a byte to the serial port.
        /// </summary>
        public void Write(byte data)
        {
            this.Write(MyEncode(data), 0, 1);
        }

        /// <summary>
        /// MyEncode keeps only the low 8 bits of the char.
        /// </summary>
        public void Write(char data)
        {
            this.Write(MyEncode(data), 0, 1);
        }

        public void Write(int data)
        {
            // Sends the two low bytes, high byte first: 0x1234 sends 0x12, then 0x34. Values
            // outside 0 to 65535 make Convert.ToByte throw OverflowException.
            byte data_h = Convert.ToByte(data >> 8);
            byte data_l = Convert.ToByte(data & 0xFF);
            this.Write(MyEncode(data_h), 0, 1);
            this.Write(MyEncode(data_l), 0, 1);
        }
        /// <summary>
        ///     Writes a string to the serial port.
        /// </summary>
        public void Write(string data)
        {
            if (data.Length < 1)
                return;
            // Encoding.Default is the system's default code page on .NET Framework, so the bytes
            // sent for non-ASCII text depend on the machine.
            var codes = System.Text.Encoding.Default.GetBytes(data);
            this.Write(codes, 0, codes.Length);
        }

        /// <summary>
        /// 检查设备状态
        /// </summary>
        public void CheckDeviceStatus()
        {
            // Non-blocking query: ProcessData later decodes the reply to H, sets mStatus and
            // raises ComDeviceStatusChanged. If nothing comes, the timer ends the query with
            // mStatus still Unknown.
            mStatus = MJComDeviceStatus.Unknown;
            mTrans = MJComTransStatus.CheckStatus;
            Write('H');
            mTimer.Start();
        }

        /// <summary>
        /// Same query as CheckDeviceStatus, but it waits. It pumps messages and sleeps 50 ms per
        /// turn until the receive handler or the 200 ms timeout sets mTrans back to Idel. After a
        /// timeout it returns Unknown.
        /// </summary>
        public MJComDeviceStatus GetDeviceStatus()
        {
            mStatus = MJComDeviceStatus.Unknown;
            mTrans = MJComTransStatus.CheckStatus;
            Write('H');
            mTimer.Start();

            while (mTrans == MJComTransStatus.CheckStatus)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return mStatus;
        }

        /// <summary>
        /// Moves the device to the requested mode and reports whether a second query confirms it.
        /// An Unknown current state, or any target other than the two modes, returns false. A
        /// device already in the target mode returns true without any command.
        /// </summary>
        public Boolean SetDeviceState(MJComDeviceStatus state)
        {
            MJComDeviceStatus status = GetDeviceStatus();
            if (status == MJComDeviceStatus.Unknown)
                return false;
            switch (state)
            {
                case MJComDeviceStatus.Bootloader:
                    if(status == MJComDeviceStatus.AppRun)
                    {
                        // R asks the running application to enter the bootloader; about 200 ms of
                        // message pumping passes before the check.
                        Write('R');
                        for(int i=0; i<4; i++)
                        {
                            Application.DoEvents();
                            Thread.Sleep(50);
                        }
                        status = GetDeviceStatus();
                        if (status == MJComDeviceStatus.Bootloader)
                            return true;
                        else
                            return false; 
                    }
                    else if (status == MJComDeviceStatus.Bootloader)
                        return true;
                    else
                        return false; 
                 
                case MJComDeviceStatus.AppRun:
                    if (status == MJComDeviceStatus.Bootloader)
                    {
                        // T starts the application from the bootloader; the wait here is about 120
                        // ms.
                        Write('T');
                        for (int i = 0; i < 4; i++)
                        {
                            Application.DoEvents();
                            Thread.Sleep(30);
                        }
                        status = GetDeviceStatus();
                        if (status == MJComDeviceStatus.AppRun)
                            return true;
                        else
                            return false; 
                    }
                    else if (status == MJComDeviceStatus.AppRun)
                        return true;
                    else
                        return false;
                 
                default:
                    return false;
            }
        }

        /// <summary>
        /// The caller must pass a buffer of at least page*128 bytes. If the device cannot be put
        /// into bootloader mode, nothing is sent and false is returned.
        /// </summary>
        public Boolean DownloadFirmware(byte[] buffer, byte page)
        {
            if (!SetDeviceState(MJComDeviceStatus.Bootloader))
                return false;

            mPageCount = page;
            mSendBuffer = (byte[])buffer.Clone();
            mPageID = 0;
            // The flag is cleared only after SetDeviceState, whose status queries may already have
            // set it through a timeout.
            mDownloadErrorFlag = false;
            mTrans = MJComTransStatus.DownCore;
            // E opens a firmware transfer. The device's 0xEC reply starts the page sequence in
            // ProcessData; if that reply does not come within 200 ms, the timer ends the wait with
            // an error.
            Write('E');
            mTimer.Start();
            // Blocks until the state machine ends with Q, a fatal reply or a timeout; each of
            // these sets Idel.
            while (mTrans != MJComTransStatus.Idel)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }

            if (mDownloadErrorFlag)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same sequence as DownloadFirmware, but opened with D and without switching the device
        /// mode first.
        /// </summary>
        public Boolean DownloadUserProgram(byte[] buffer, byte page)
        {
            mPageCount = page;
            mSendBuffer = (byte[])buffer.Clone();
            mPageID = 0;
            mDownloadErrorFlag = false;
            mTrans = MJComTransStatus.DownUser;
            Write('D');
            mTimer.Start();
            while (mTrans != MJComTransStatus.Idel)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }

            if (mDownloadErrorFlag)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// J here and T in RunFirmware are sent without waiting for any reply.
        /// </summary>
        public void Reset()
        {
            Write('J');
        }

        public void RunFirmware()
        {
            Write('T');
        }

        /// <summary>
        ///     Method that is called when serial port recceive data
        /// </summary>
        private void mSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The mutex keeps handler runs from overlapping, so bytes are processed in arrival
            // order and mBuffer is not replaced in the middle of the loop.
            mut.WaitOne();
            // Save data in the buffer
            mBytesToRead = mSerial.BytesToRead;
            // mBuffer is replaced for every chunk, so Read and ReadByte only ever see the most
            // recent one.
            mBuffer = new byte[mBytesToRead];
            mSerial.Read(mBuffer, 0, mBytesToRead);

            for (int i = 0; i < mBytesToRead; i++)
            {
                ProcessData(mBuffer[i]);
            }

            // invoke the user method
            if (DataReceived != null)
                DataReceived(sender, null);
            mut.ReleaseMutex();
        }

        /// <summary>
        /// 传输超时处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mTimer_Elapsed(object sender, EventArgs e)
        {
            // Ends whatever step was pending as failed: a status query returns Unknown and a
            // download returns false.
            mTimer.Stop();
            mTrans = MJComTransStatus.Idel;
            mDownloadErrorFlag = true;
        }

        private void mDetector_DeviceRemoved(object sender, USBUartDetectorEventArgs e)
        {
            // Only the removal of this object's own port closes it, and any error from closing is
            // swallowed.
            if (e.Port == mSerial.PortName)
            {
                try
                {
                    if (mSerial.IsOpen)
                        mSerial.Close();
                }
                catch { }
            }
            // Raised for every removed serial port, whether or not it matched.
            if (DeviceDisconnected != null)
                DeviceDisconnected(this, null);   
        }

        private void mDetector_DeviceArrived(object sender, USBUartDetectorEventArgs e)
        {
            if (DeviceConnected != null)
                DeviceConnected(this, e);
        }

        #region Send Data

        private static void ShowError(string errorMessage1, string errorMessage2)
        {
            // Shows both messages on two lines in a modal error box; the state machine also calls
            // this from the receive thread.
            MessageBox.Show(errorMessage1 + "\n" + errorMessage2, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static byte[] MyEncode(Byte value)
        {
            return new byte[] { value };
        }

        private static byte[] MyEncode(char value)
        {
            return new byte[] { (byte)value };
        }

        #endregion

        #region 命令传输协议

        /// <summary>
        /// 接收数据处理状态机
        /// </summary>
        /// <param name="data"></param>
        private void ProcessData(byte data)
        {
            switch (mTrans)
            {
                case MJComTransStatus.Idel:
                    // The bootloader's start marker is acknowledged with B. After 100 ms a status
                    // query starts, and the CheckStatus case handles its reply.
                    if (data == 0xEB && mWaitBootloader)  // Bootloader 启动标记
                    {
                        Write('B');  // 确认
                        Thread.Sleep(100);
                        CheckDeviceStatus();
                    }
                    break;
                case MJComTransStatus.DownCore:
                case MJComTransStatus.DownUser:
                    // 0xEC acknowledges E or D: the page count byte goes out, then page 0, with 10
                    // ms pauses around the count.
                    if (data == 0xEC)   //接收确认
                    {
                        Thread.Sleep(10);
                        Write(mPageCount);
                        mRetryTime = 0;
                        Thread.Sleep(10);
                        //发送一个flash page
                        SendOneFlashPage();
                        // Every page send restarts the 200 ms timeout.
                        mTimer.Start();
                    }
                    else if (data == 0xE8)   // 一个flash page接收成功
                    {
                        mTimer.Stop();
                        if (SendOnePageSucces != null)
                            SendOnePageSucces(this, null);
                        // For example, when page 3 of 4 is confirmed, mPageID becomes 4. Q then
                        // closes the transfer and Idel releases the waiting download call.
                        mPageID++;
                        // Each new page starts with no resends used.
                        mRetryTime = 0;
                        if (mPageID < mPageCount)
                        {
                            SendOneFlashPage();                            
                            mTimer.Start();
                        }
                        else
                        {
                            Write('Q');
                            mTrans = MJComTransStatus.Idel;
                        }
                    }
                    else if (data == 0xE9)   // 数据传输错误
                    {
                        mTimer.Stop();
                        // mRetryTime is reset for each page, so every page has its own three retries.
                        if (mRetryTime < RetryMax)
                        {
                            mRetryTime++;
                            SendOneFlashPage();
                            mTimer.Start();
                        }
                        else
                        {
                           // When a page has been resent three times and fails again, the transfer
                           // is closed with Q and marked as failed.
                           Write('Q');
                            mDownloadErrorFlag = true;
                            mTrans = MJComTransStatus.Idel;

                            ShowError("数据传输错误", "");
                        }
                    }
                    else if (data == 0xEA)   // Flash数据校验错误
                    {
                        // 0xEA fails the transfer at once, with no resend.
                        mTimer.Stop();
                        Write('Q');
                        mDownloadErrorFlag = true;
                        mTrans = MJComTransStatus.Idel;
                        ShowError("Flash校验错误", "");
                    }
                    break;
                case MJComTransStatus.CheckStatus:
                    // 判断上传了哪一条给自己
                    if (data == 'B')
                    {
                        mStatus = MJComDeviceStatus.Bootloader;
                    }
                    else if (data == 'R')
                    {
                        mStatus = MJComDeviceStatus.AppRun;
                    }
                    else
                    {
                        mStatus = MJComDeviceStatus.Unknown;
                    }
                    // Any byte other than 'B' or 'R' ends the query as Unknown; the event runs on
                    // the serial receive thread. Once a reply came, the timeout must not end a
                    // transfer started next.
                    mTimer.Stop();
                    if (ComDeviceStatusChanged != null)
                        ComDeviceStatusChanged(this, null);

                    mTrans = MJComTransStatus.Idel;
                    break;
            }         
        }

        /// <summary>
        /// Sends W, waits 10 ms, then sends 129 bytes: the 128 bytes of page mPageID and their sum
        /// kept to 8 bits. For example, two bytes of 0x80 with the rest zero sum to 0x100, so the
        /// check byte is 0x00. Nothing is sent once mPageID reaches mPageCount.
        /// </summary>
        private void SendOneFlashPage()
        {
            if (mPageID < mPageCount)
            {
                Write('W'); //起始符
                Thread.Sleep(10);

                byte[] buffer = new byte[129];
                byte checkSum = 0;
                for (int i = 0; i < 128; i++)
                {
                    buffer[i] = mSendBuffer[mPageID*128 + i];
                    checkSum += buffer[i];
                }
                buffer[128] = checkSum;
                Write(buffer, 0, 129);  // 发送数据
            }
        }
        #endregion
    }

    /// <summary>
    /// 设备状态
    /// </summary>
    public enum MJComDeviceStatus       
    {
        /// <summary>
        /// Booloader state
        /// </summary>
        Bootloader,
        /// <summary>
        /// App runing state
        /// </summary>
        AppRun,
        /// <summary>
        /// unkown state
        /// </summary>
        Unknown
    }
    /// <summary>
    /// Step of the receive state machine; Idel means no reply is being awaited.
    /// </summary>
    enum MJComTransStatus
    {
        Idel,
        DownCore,
        DownUser,
        CheckStatus
    }
    
}
