/*
 * Drives the real window against a simulated board linked at /dev/ttyUSB97: Status writes the
 * board's state into the label at once, and Reset with the bootloader wait on changes the label
 * later through the posted status event.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AVRDownloadProgram;
using Xunit;

namespace FirmwareUpload.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StatusAndResetButtonsShowTheBoardState()
        {
            // The board starts first, so its link already exists when the window lists ports and
            // SelectedPort accepts it.
            using (BoardProcess board = new BoardProcess("--link /dev/ttyUSB97"))
            using (MainForm form = new MainForm())
            {
                // Showing the window creates its handle, which BeginInvoke needs.
                form.Show();
                form.Controls.OfType<ComManager>().Single().SelectedPort("/dev/ttyUSB97");
                Label status = (Label)form.Controls["lStatus"];

                ((Button)form.Controls["btStatus"]).PerformClick();
                Assert.Equal("AppRun", status.Text);

                ((CheckBox)form.Controls["cbWaitBootloader"]).Checked = true;
                ((Button)form.Controls["btReset"]).PerformClick();
                // The label changes only when the posted call runs, so the loop pumps messages
                // with DoEvents, for at most 3 s.
                DateTime deadline = DateTime.Now.AddSeconds(3);
                while (status.Text != "Bootloader" && DateTime.Now < deadline)
                    Application.DoEvents();
                Assert.Equal("Bootloader", status.Text);
                form.Close();
            }
        }
    }
}
