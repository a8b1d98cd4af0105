/*
 * Drives MD3Demo's Form1 and its dialogs by reading their private control fields through
 * reflection, then clicking or setting those controls. A DeviceStandIn on COM31 answers at address
 * 1. Each test gets a new Form1 already pointed at COM31 and shown, and most tests click btnOpen
 * first. The tests then check the register list, the log, the speed profile chart or a firmware
 * download. Whether the restore choice is kept is checked by running MD3Demo.exe three times in
 * new AppDomains. The choice goes in and the value read comes out through domain data.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using MD3Demo;
using Xunit;

namespace SyreLix.Tests
{
    /// <summary>
    /// MD3Demo's forms, shown for real (under Xvfb), against the device stand-in.
    /// </summary>
    public class MD3DemoTests : IDisposable
    {
        private const string PORT = "COM31";
        private readonly DeviceStandIn mDevice = new DeviceStandIn(PORT, "1");
        private readonly Form1 mForm = new Form1();

        public MD3DemoTests()
        {
            Control<TextBox>(mForm, "txtPortName").Text = PORT;
            mForm.Show();
        }

        public void Dispose()
        {
            mForm.Close();
            mDevice.Dispose();
        }

        private static T Control<T>(object form, string name)
        {
            // With these flags, GetField finds only non-public instance fields declared on the
            // object's own runtime type. A wrong name yields null, and the GetValue call then
            // throws NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private string Log
        {
            get { return Control<TextBox>(mForm, "txtLog").Text; }
        }

        private string[] Row(int register)
        {
            // Rows are indexed by register number. The returned texts are the row's columns in
            // order: address, name and value, as the assertions below show.
            ListViewItem row = Control<ListView>(mForm, "lvwRegisters").Items[register];
            return row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(item => item.Text).ToArray();
        }

        /// <summary>
        /// Runs frmDownloadProgress on a firmware file as Form1 does after its file dialog, with OK
        /// clicked once the dialog is shown.
        /// </summary>
        private void DownloadFirmware(bool restoreFromEEPROM)
        {
            string file = Path.GetTempFileName();
            // With 200 bytes, the 32% and 96% checked later are exactly 64 and 192 bytes of the
            // file.
            File.WriteAllBytes(file, Enumerable.Range(0, 200).Select(i => (byte)i).ToArray());
            mForm.DownloadFileName = file;
            using (var dialog = new frmDownloadProgress(Control<MD3>(mForm, "mMD3"), mForm))
            {
                // The handler runs once the modal dialog is on screen, so ShowDialog returns OK
                // with no user input.
                dialog.Shown += (sender, e) =>
                {
                    Control<RadioButton>(dialog, restoreFromEEPROM ? "optRestoreFromEEPROM" : "optRestoreFactoryDefaults").Checked = true;
                    Control<Button>(dialog, "btnOK").PerformClick();
                };
                Assert.Equal(DialogResult.OK, dialog.ShowDialog(mForm));
                Assert.Equal(restoreFromEEPROM, dialog.RestoreFromEEPROM);
            }
            File.Delete(file);
            // ReinitializeAfterDownload is private, so it is invoked by reflection with the same
            // restore choice. By this point the temporary file has already been deleted.
            typeof(Form1).GetMethod("ReinitializeAfterDownload", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(mForm, new object[] { restoreFromEEPROM });
        }

        /// <summary>
        /// Starts MD3Demo.exe with its own configuration file in a new AppDomain, as a new run of the
        /// program. Once Form1 is shown, frmDownloadProgress is opened, its restore choice read, set to
        /// restoreFromEEPROM and closed, and Form1 is closed. Returns the choice read.
        /// </summary>
        private static bool StartMD3Demo(bool restoreFromEEPROM)
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain program = AppDomain.CreateDomain("MD3Demo.exe", null, new AppDomainSetup
            {
                ApplicationBase = directory,
                ConfigurationFile = Path.Combine(directory, "MD3Demo.exe.config")
            });
            // Domain data is the only channel between the domains. choice goes in before the
            // program starts, and restored comes out after ExecuteAssembly returns, which happens
            // once Form1 has closed.
            program.SetData("choice", restoreFromEEPROM);
            // DoCallBack runs the static method inside the new domain, so the Idle handler it
            // attaches belongs to that domain's Application.
            program.DoCallBack(ChooseRestoreOnceShown);
            program.ExecuteAssembly(Path.Combine(directory, "MD3Demo.exe"));
            return (bool)program.GetData("restored");
        }

        private static void ChooseRestoreOnceShown()
        {
            Application.Idle += ChooseRestore;
        }

        private static void ChooseRestore(object sender, EventArgs e)
        {
            // Detaching first makes the handler run only on the first idle moment, when Form1 is
            // already the first open form.
            Application.Idle -= ChooseRestore;
            var form = (Form1)Application.OpenForms[0];
            using (var dialog = new frmDownloadProgress(Control<MD3>(form, "mMD3"), form))
            {
                // The choice is recorded as it was loaded at start, before the radio button is
                // changed below.
                AppDomain.CurrentDomain.SetData("restored", dialog.RestoreFromEEPROM);
                dialog.Show();
                bool choice = (bool)AppDomain.CurrentDomain.GetData("choice");
                Control<RadioButton>(dialog, choice ? "optRestoreFromEEPROM" : "optRestoreFactoryDefaults").Checked = true;
                dialog.Close();
            }
            form.Close();
        }

        [Fact]
        public void OpensThePortAndListsTheRegisters()
        {
            Control<Button>(mForm, "btnOpen").PerformClick();

            // The 33 rows are registers 0x00 through 0x20.
            Assert.Equal(33, Control<ListView>(mForm, "lvwRegisters").Items.Count);
            Assert.Equal(new[] { "0x02", "Speed", "10000" }, Row(2));
            Assert.Equal(new[] { "0x0E", "SerialNumber", "20001" }, Row(0x0E));
            Assert.Equal(new[] { "0x14", "Reserved", "0" }, Row(0x14));
            Assert.Equal(new[] { "0x20", "FirmwareData", "0" }, Row(0x20));
            Assert.Contains("Opened COM31 at 9600 baud.", Log);
            Assert.Equal("Close", Control<Button>(mForm, "btnOpen").Text);
        }

        [Fact]
        public void ProfileChangesRedrawTheSpeedProfileAndWriteTheDevice()
        {
            Control<Button>(mForm, "btnOpen").PerformClick();
            var profile = new frmSpeedProfile(mForm, 50000, 10000, 40000);
            profile.Show();
            Chart chart = Control<Chart>(profile, "SpeedProfileChart");
            Func<double[]> points = () => chart.Series["Velocity"].Points.SelectMany(p => new[] { p.XValue, Math.Round(p.YValues[0]) }).ToArray();
            Func<string[]> markers = () => chart.ChartAreas["draw"].AxisX.StripLines.Select(s => s.Text).ToArray();

            // These points fit a 10000-step move at acceleration 50000 capped at 40000. Reaching
            // 40000 would take 40000²/(2·50000) = 16000 steps, more than half the move. So the
            // ramps meet at step 5000 at √(2·50000·5000) ≈ 22361, and both markers sit at 5000.
            Assert.Equal(new double[] { 0, 0, 5000, 22361, 10000, 0 }, points());
            Assert.Equal(new[] { "5000", "5000" }, markers());

            Control<NumericUpDown>(mForm, "nudStepsToMove").Value = -50000;
            // The profile now follows the form: 50000 steps backwards at speed 10000 with
            // acceleration 50000. Each ramp takes 10000²/(2·50000) = 1000 steps, so velocity is
            // −10000 from step 1000 to step 49000.
            Assert.Equal(new double[] { 0, 0, 1000, -10000, 49000, -10000, 50000, 0 }, points());
            Assert.Equal(new[] { "1000", "49000" }, markers());

            Control<NumericUpDown>(mForm, "nudSpeed").Value = 40000;
            Control<NumericUpDown>(mForm, "nudAcceleration").Value = 20000;
            // At speed 40000 and acceleration 20000, each ramp would need 40000 steps, more than
            // half of 50000. So the peak is −√(2·20000·25000) ≈ −31623 at step 25000.
            Assert.Equal(new double[] { 0, 0, 25000, -31623, 50000, 0 }, points());

            // A second MD3 on the form's open port reads registers 0 to 3 back, showing that the
            // form wrote the new values to the device.
            var md3 = new MD3(1, Control<MD3>(mForm, "mMD3").SerialPort);
            md3.ReadAllRegisters(0, 4, true);
            Assert.Equal(new[] { -50000, 40000 }, new[] { md3.StepsToMove, md3.Speed });
            Assert.Equal(20000u, md3.AccelerationDeceleration);
            md3.Close();
            profile.Close();
        }

        [Fact]
        public void DownloadKeepsTheSettingsSavedBeforeIt()
        {
            Control<Button>(mForm, "btnOpen").PerformClick();
            Control<NumericUpDown>(mForm, "nudSpeed").Value = 2222;

            DownloadFirmware(true);

            Assert.Contains("Saved the device settings to EEPROM.", Log);
            Assert.Contains("Downloading firmware... 32%.  Do not disconnect device.", Log);
            Assert.Contains("Downloading firmware... 96%.  Do not disconnect device.", Log);
            Assert.Contains("Firmware download complete. Please wait while device is re-initializing...", Log);
            Assert.DoesNotContain("Error", Log);
            // Row 2, Speed, still shows 2222 after reinitialising, matching the save to EEPROM
            // logged before the download.
            Assert.Equal("2222", Row(2)[2]);
        }

        [Fact]
        public void TheFactoryDefaultsChoiceRestoresTheDeviceAt9600()
        {
            using (new DeviceStandIn("COM32", "1 --baud 19200"))
            {
                Control<TextBox>(mForm, "txtPortName").Text = "COM32";
                // Index 2 is the one used here to open the device that answers at 19200.
                Control<ComboBox>(mForm, "cboBaudRate").SelectedIndex = 2;
                Control<Button>(mForm, "btnOpen").PerformClick();
                Control<NumericUpDown>(mForm, "nudSpeed").Value = 2222;

                DownloadFirmware(false);

                Assert.DoesNotContain("Saved the device settings", Log);
                Assert.Contains("Opened COM32 at 9600 baud.", Log);
                // After factory defaults the device is at 9600. So the form reopens at that rate,
                // moves to index 1 and shows speed 10000 instead of 2222.
                Assert.Equal(1, mForm.SelectedBaudRateIndex);
                Assert.Equal("10000", Row(2)[2]);
                Assert.Equal("1", Row(0x0D)[2]);
                using (var dialog = new frmDownloadProgress(Control<MD3>(mForm, "mMD3"), mForm))
                    Assert.Equal("Download Firmware at Baud Rate 9600", dialog.Text);
            }
        }

        [Fact]
        public void TheRestoreChoiceIsKeptForTheNextStart()
        {
            // The first run only stores false, so the second run reads false whatever earlier
            // tests left. The second run then stores true for the third run to read.
            StartMD3Demo(false);
            Assert.False(StartMD3Demo(true));
            Assert.True(StartMD3Demo(true));
        }
    }
}
