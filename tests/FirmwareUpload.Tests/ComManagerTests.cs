/*
 * One test builds the main window and checks its port row: the listed ports against the SerialPort
 * type's own GetPortNames, the baud choices and the 57600 default, the label texts from the
 * language resources, and that SelectedPort takes only listed names.
 */
using System.Linq;
using System.Windows.Forms;
using AVRDownloadProgram;
using FirmwareUpload;
using Xunit;

namespace FirmwareUpload.Tests
{
    public class ComManagerTests
    {
        [Fact]
        public void MainWindowPortRowListsThePortsAndTakesOnlyListedNames()
        {
            // the SerialPort type the program is built with (the stand-in on Linux)
            var portType = typeof(MJSerialObj).GetProperty("SerialPort").PropertyType;
            // GetPortNames is static, so it is invoked with a null target.
            var expected = (string[])portType.GetMethod("GetPortNames").Invoke(null, null);

            using (MainForm form = new MainForm())
            {
                ComManager com = form.Controls.OfType<ComManager>().Single();
                ComboBox ports = (ComboBox)com.Controls["cbComPort"];
                ComboBox bauds = (ComboBox)com.Controls["cbBaud"];
                // Both sides are sorted, so the order of the combo box does not matter.
                Assert.Equal(expected.OrderBy(p => p), ports.Items.Cast<string>().OrderBy(p => p));
                Assert.Contains("115200", bauds.Items.Cast<string>());
                Assert.Equal("57600", com.Baud);
                Assert.Equal(Program.LangRM().GetString("COM"), com.Controls["lCOM"].Text);
                Assert.Equal(Program.LangRM().GetString("Refresh"), com.Controls["btCOMRefresh"].Text);

                // The selection half needs at least one real port.
                Assert.NotEmpty(expected);
                // Max picks one listed name, so the same name is chosen on every run.
                string listed = expected.Max();
                com.SelectedPort(listed);
                Assert.Equal(listed, com.COM);
                // An unlisted name leaves the previous choice in place.
                com.SelectedPort("/dev/not-a-port");
                Assert.Equal(listed, com.COM);
            }
        }
    }
}
