using System;
using System.Windows.Forms;

namespace BluetoothSet
{
    /// <summary>
    /// Hidden window of a DriveDetector: Windows sends WM_DEVICECHANGE to its handle, and every
    /// message is handed on to the detector.
    /// </summary>
    internal class DetectorForm : Form
    {
        private DriveDetector mDetector;

        public DetectorForm(DriveDetector detector)
        {
            mDetector = detector;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// Show creates the handle, but the window never becomes visible.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
                CreateHandle();
            base.SetVisibleCore(false);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            mDetector.WndProc(ref m);
        }
    }
}
