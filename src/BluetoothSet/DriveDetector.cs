/*
 * Turns Windows device-change messages into events for serial ports. WndProc looks at
 * WM_DEVICECHANGE messages, handling device arrival and completed removal. When the broadcast
 * header says the device is a port, it reads the port name from the header and raises
 * DeviceArrived or DeviceRemoved with that name. The constructor creates and shows a DetectorForm
 * given this detector; events fire only when WndProc is called with the window messages.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BluetoothSet
{
    /// <summary>
    /// Fields follow the port broadcast header: size at byte 0, device type at 4, reserved at 8,
    /// and the name from byte 12. WndProc reads these offsets directly from the message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
    public struct DEV_BROADCAST_PORT
    {
         public uint dbcp_size;
         public uint dbcp_devicetype;
         public uint dbcp_reserved;
         public char dbcp_name;
    }

    // USB串口检测事件参数
    public class USBUartDetectorEventArgs : EventArgs
    {
        private string mPort;

        /// <summary>
        /// The port name taken from the broadcast, set once in the constructor and read-only
        /// afterwards.
        /// </summary>
        public string Port  
        {
            get { return mPort; }
        }
        public USBUartDetectorEventArgs(string port)
        {
            mPort = port;
        }
    }
    public delegate void DriveDetectorEventHandler(object sender, USBUartDetectorEventArgs e);

    internal class DriveDetector : IDisposable
    {
        //  In the WParam and LParam parameters of a WM_DEVICECHANGE message,
        //  The WParam parameter contains an event type
        //  The LParam parameter contains a pointer to a structure
        //     that contains more information about the event.
        const UInt32 WM_DEVICECHANGE = 0x0219;
        const UInt32 DBT_DEVICEARRIVAL = 0x8000;  // system detected a new device        
        const UInt32 DBT_DEVICEREMOVECOMPLETE = 0x8004; // device is gone      

        //  device type
        const int DBT_DEVTYP_PORT = 0x00000003; // serial, parallel         

        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;

        public DriveDetector()                 //constructor
        {
            DetectorForm detector = new DetectorForm(this);
            detector.Show();
        }

        /// <summary>
        /// Dispose does nothing; the form created in the constructor is not closed here.
        /// </summary>
        public void Dispose()
        { }

        public void WndProc(ref Message m)
        {
            // Other messages are ignored, and among device-change events only arrival and
            // completed removal are handled.
            if (m.Msg == WM_DEVICECHANGE)  // if we received a system event  
            {
                // The wParam value identifies what is occurring.
                int nEventType = m.WParam.ToInt32();
                switch (nEventType)
                {
                    case (int)DBT_DEVICEARRIVAL:
                        {
                            // Offset 4 holds the device type; only port broadcasts raise an event.
                            if (Marshal.ReadInt32(m.LParam, 4) == DBT_DEVTYP_PORT)
                            {
                                // The name starts at byte 12 and is read as a null-terminated
                                // string in the platform's default character set.
                                string sDevName = Marshal.PtrToStringAuto(m.LParam + 12);

                                if (DeviceArrived != null)
                                {
                                    USBUartDetectorEventArgs args = new USBUartDetectorEventArgs(sDevName);
                                    DeviceArrived(this, args);                                 
                                }
                                break;
                            }
                            break;
                        }

                    case (int)DBT_DEVICEREMOVECOMPLETE:
                        {
                            // Removal uses the same type check and name offset as arrival.
                            if (Marshal.ReadInt32(m.LParam, 4) == DBT_DEVTYP_PORT)
                            {
                                string sDevRemove = Marshal.PtrToStringAuto(m.LParam + 12);
                                if (DeviceRemoved != null)
                                {
                                    USBUartDetectorEventArgs args = new USBUartDetectorEventArgs(sDevRemove);
                                    DeviceRemoved(this, args);
                                }
                            }
                            break;
                        }
                }
            }
        }
    }
}
