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
            Opacity = 0;
        }

        /// <summary>
        /// Shown once so that the window is made and counted among the open forms, then hidden.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Hide();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            mDetector.WndProc(ref m);
        }
    }
}
