/*
 * A user control for choosing a serial port and a baud rate. The constructor fills the port list
 * from the system's port names and the baud list with fixed rates. It then selects the port whose
 * Plug and Play device name marks it as a USB serial adapter, found by a WMI query of
 * Win32_PnPEntity. The refresh button lists the ports again and defers the USB selection through
 * BeginInvoke. COM and Baud read and set the choices as plain text, and SerialObj holds a serial
 * object assigned from outside.
 */
using System;
using System.Windows.Forms;
using System.Management;

namespace AVRDownloadProgram
{
    partial class ComManager : UserControl
    {
        //serial port object
        private MJSerialObj mSerial;
                
        // language resouce
        System.Resources.ResourceManager rm;

        /// <summary>
        /// Reads and writes the baud combo box text; ResetComSetting fills the list with rates from
        /// 1200 to 115200 and sets it to 57600.
        /// </summary>
        public string Baud
        {
            get { return cbBaud.Text; }
            set { cbBaud.Text = value; }
        }

        /// <summary>
        /// com port
        /// </summary>
        public string COM
        {
            get
            {
                return cbComPort.Text;
            }
            set
            {
                cbComPort.Text = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ComManager()
        {
            InitializeComponent();

            // language setting
            rm = FirmwareUpload.Program.LangRM();
            // Label and button text come from the language resource manager by key, replacing the
            // text set in the designer.
            lCOM.Text = rm.GetString("COM");
            
            btCOMRefresh.Text = rm.GetString("Refresh");
            
            // ResetComSetting must run first, because GetUsbComPort only selects among items
            // already in the port list.
            ResetComSetting();
            GetUsbComPort();
        }

        /// <summary>
        /// combox com port events
        /// </summary>
        public event EventHandler ComOpenEvent;

        /// <summary>
        /// combox com port event
        /// </summary>
        public event EventHandler ComCloseEvent;

        //serialport object
        internal MJSerialObj SerialObj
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

        /// <summary>
        /// Selects port only if an item with the same text is in the list; with no match or an
        /// empty list the current choice stays.
        /// </summary>
        public void SelectedPort(string port)
        {
            if (cbComPort.Items.Count == 0)
                return;
            foreach (Object p in cbComPort.Items)
            {
                if (port == p.ToString())
                {
                    cbComPort.Text = port;
                    break;
                }
            }
        }
        
        /// <summary>
        /// 获取可用的USB串口
        /// </summary>
        private void GetUsbComPort()
        {
            // GetUSBPort returns an empty string when no adapter is found, and the selection is
            // then left unchanged. The loop does not stop at a match, so with several equal items
            // the last one is selected.
            String usbPort = GetUSBPort();
            if (usbPort != "")
            {
                // 将find到的port选中
                foreach (object p in cbComPort.Items)
                {
                    if (p.ToString() == usbPort)
                        cbComPort.SelectedItem = p;
                }
            }
        }
        
        /// <summary>
        /// 重置com port setting
        /// </summary>
        private void ResetComSetting()
        {    
            // getting device infomation
            string[] Port = System.IO.Ports.SerialPort.GetPortNames();

            //init com port
            cbComPort.Items.Clear();
            // cbComPort is Sorted, so names show in string order: for example, COM10 comes before
            // COM3.
            cbComPort.Items.AddRange(Port);

            // init baud
            cbBaud.Items.Clear();
            cbBaud.Items.Add("1200");
            cbBaud.Items.Add("2400");
            cbBaud.Items.Add("4800");
            cbBaud.Items.Add("9600");
            cbBaud.Items.Add("19200");
            cbBaud.Items.Add("38400");
            cbBaud.Items.Add("57600");
            cbBaud.Items.Add("115200");
            //defalut baud rate
            cbBaud.Text = "57600";
        }

        /// <summary>
        /// refresh com port
        /// </summary>
        public void RefreshCOMPort()
        {
            string[] Port = System.IO.Ports.SerialPort.GetPortNames();

            // Clearing the items also drops the current selection, which is why the USB port is
            // picked again afterwards.
            cbComPort.Items.Clear();
            cbComPort.Items.AddRange(Port);

            // BeginInvoke posts the selection to the control's message queue, so it runs after
            // this call returns rather than inside it.
            this.BeginInvoke(new MethodInvoker(()=>{
                GetUsbComPort();
            }));         
        }

        /// <summary>
        /// refresh com port botton clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btCOMRefresh_Click(object sender, EventArgs e)
        {
            RefreshCOMPort();
        }

        /// <summary>
        /// Get USB port
        /// </summary>
        /// <returns>port id, "" not found</returns>
        private string GetUSBPort()
        {
            try
            {
                // Win32_PnPEntity lists every Plug and Play device. Only names containing one of
                // the two USB serial phrases count, and the first such device decides the result.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
                using (ManagementObjectCollection objects = searcher.Get())
                if (searcher != null && objects != null)
                {
                    // avalable ports
                    foreach (ManagementObject obj in objects)
                    {
                        if (obj.Properties["Name"].Value != null)                        
                            if (obj.Properties["Name"].Value.ToString().Contains("USB-to-Serial") ||
                                obj.Properties["Name"].Value.ToString().Contains("USB Serial Port"))
                            {
                                // find COM
                                String usbName = obj.Properties["Name"].Value.ToString();
                                // The port runs from COM to the end minus the last character. For
                                // example, in "USB Serial Port (COM3)" COM is at index 17 and the
                                // length is 22, so Substring(17, 4) gives "COM3". If COM is at
                                // index 0 or absent, the result is an empty string.
                                int iCom = usbName.IndexOf("COM");
                                if (iCom > 0)
                                    return usbName.Substring(iCom, usbName.Length - iCom - 1);
                                else
                                    return "";
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any WMI failure is shown in a message box, and the method then falls through to
                // return an empty string.
                MessageBox.Show(ex.ToString());
            }
            return "";
        }  
    }
}
