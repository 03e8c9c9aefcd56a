using System;
using System.Windows.Forms;
using AVRDownloadProgram;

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

            mSerial = new MJSerialObj();
            comManager.SerialObj = mSerial;
        }
    }
}
