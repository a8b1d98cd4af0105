/*
 * Drives an MD3 device from a form: the connection inputs configure the single MD3 object and open
 * it, and the device's registers then fill the register list and the three move inputs. Edits to
 * those inputs are written to the device one property at a time and are announced through
 * OnSpeedProfileChange whether or not the device is open. The mShowingDevice flag marks values
 * that come from the device, so reading them in never writes them back. A firmware download runs
 * in a progress dialog that shares the MD3 object, and is followed by either a reread or a factory
 * reset and reopen.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SyreLix;

namespace MD3Demo
{
    public partial class Form1 : Form
    {
        public enum LogType
        {
            Status,
            Error
        }

        /// <summary>
        /// Position of "9600" in cboBaudRate's items; it is used at startup and again after a
        /// factory reset.
        /// </summary>
        private const int BAUD_RATE_9600_INDEX = 1;
        private const uint COMMAND_SAVE_USER_PARAMETERS_TO_EEPROM = 1;

        private readonly MD3 mMD3 = new MD3();
        /// <summary>
        /// True only while ReadRegisters copies device values into the inputs, so
        /// SpeedProfile_ValueChanged skips its write-back.
        /// </summary>
        private bool mShowingDevice;

        public event SpeedProfileChangeEventHandler OnSpeedProfileChange;

        /// <summary>
        /// Lists every register with its description; the values come from the device once it is open.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            mMD3.OnError += mMD3_OnError;
            cboBaudRate.SelectedIndex = BAUD_RATE_9600_INDEX;
            // Row i of the list is register i; ReadRegisters fills the rows by position in the
            // same order.
            for (int register = 0; register <= (int)MD3.Register.FirmwareData; register++)
            {
                lvwRegisters.Items.Add(new ListViewItem(new[] { string.Format("0x{0:X2}", register),
                    Properties.Resources.ResourceManager.GetString(string.Format("register_0x{0:x2}", register)), string.Empty }));
            }
        }

        public string DownloadFileName { get; set; }

        /// <summary>
        /// The MD3 baud-rate code of the selected baud rate.
        /// </summary>
        public int SelectedBaudRateIndex
        {
            get { return cboBaudRate.SelectedIndex; }
        }

        public void Log(LogType logType, string message)
        {
            txtLog.AppendText((logType == LogType.Error ? "Error: " : string.Empty) + message + Environment.NewLine);
        }

        void mMD3_OnError(ErrorMessageEventArgs args)
        {
            Log(LogType.Error, args.Message);
        }

        /// <summary>
        /// Saves the device's settings to its EEPROM, with the longer timeout that the write needs.
        /// </summary>
        public void SaveUserRegisters()
        {
            mMD3.ExtendedTimeout = true;
            // The success message is logged only when WriteRegister returns true, and the extended
            // timeout applies to this one write.
            if (mMD3.WriteRegister(MD3.Register.SaveParameters, COMMAND_SAVE_USER_PARAMETERS_TO_EEPROM))
                Log(LogType.Status, "Saved the device settings to EEPROM.");
            mMD3.ExtendedTimeout = false;
        }

        private void OpenMD3()
        {
            mMD3.PortName = txtPortName.Text;
            // The combo index is passed as the MD3 baud-rate code, so the order of cboBaudRate's
            // items must match those codes.
            mMD3.BaudRate = mMD3.BaudRateCodeToBaudRate(SelectedBaudRateIndex);
            mMD3.Address = (byte)nudAddress.Value;
            mMD3.Open();
            if (mMD3.IsOpen)
            {
                Log(LogType.Status, string.Format("Opened {0} at {1} baud.", mMD3.PortName, mMD3.BaudRate));
                ReadRegisters();
            }
            // The button text follows IsOpen, so an Open that fails leaves it reading "Open".
            btnOpen.Text = mMD3.IsOpen ? "Close" : "Open";
        }

        /// <summary>
        /// Shows the device's values in the register list and in the speed profile inputs, without
        /// writing them back.
        /// </summary>
        private void ReadRegisters()
        {
            // Reads the registers in blocks of 16 from 0 and from 16, plus FirmwareData alone; if
            // any read returns null, nothing on screen changes.
            uint[] low = mMD3.ReadAllRegisters(0, 16, true);
            uint[] high = mMD3.ReadAllRegisters(16, 16, true);
            uint[] last = mMD3.ReadAllRegisters((byte)MD3.Register.FirmwareData, 1, true);
            if (low == null || high == null || last == null)
                return;

            uint[] values = low.Concat(high).Concat(last).ToArray();
            for (int register = 0; register < values.Length; register++)
            {
                // Casting to int shows a value with its top bit set as negative, so 0xFFFFFFFF
                // appears as -1.
                lvwRegisters.Items[register].SubItems[2].Text = ((int)values[register]).ToString();
            }
            mShowingDevice = true;
            ShowValue(nudAcceleration, mMD3.AccelerationDeceleration);
            ShowValue(nudStepsToMove, mMD3.StepsToMove);
            // Speed is widened to long before Math.Abs, so even the most negative value has a
            // positive result; a device speed of -5000 shows as 5000.
            ShowValue(nudSpeed, Math.Abs((long)mMD3.Speed));
            mShowingDevice = false;
        }

        private static void ShowValue(NumericUpDown input, decimal value)
        {
            // NumericUpDown.Value throws outside Minimum..Maximum, so the value is clamped first.
            // A device speed of 50000 shows as 40000, and that shown value is not written back
            // because mShowingDevice is set.
            input.Value = Math.Min(Math.Max(value, input.Minimum), input.Maximum);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (mMD3.IsOpen)
            {
                mMD3.Close();
                btnOpen.Text = "Open";
                Log(LogType.Status, "Closed " + mMD3.PortName + ".");
            }
            else
                OpenMD3();
        }

        private void btnReadRegisters_Click(object sender, EventArgs e)
        {
            ReadRegisters();
        }

        private void SpeedProfile_ValueChanged(object sender, EventArgs e)
        {
            if (mMD3.IsOpen && !mShowingDevice)
            {
                // Only the property for the input that changed is written; any other sender is
                // treated as nudSpeed.
                if (sender == nudAcceleration)
                    mMD3.AccelerationDeceleration = (uint)nudAcceleration.Value;
                else if (sender == nudStepsToMove)
                    mMD3.StepsToMove = (int)nudStepsToMove.Value;
                else
                    mMD3.Speed = (int)nudSpeed.Value;
            }
            OnSpeedProfileChange?.Invoke(new SpeedProfileChangeEventArgs((int)nudAcceleration.Value, (int)nudStepsToMove.Value, (uint)nudSpeed.Value));
        }

        private void btnSpeedProfile_Click(object sender, EventArgs e)
        {
            new frmSpeedProfile(this, (int)nudAcceleration.Value, (int)nudStepsToMove.Value, (uint)nudSpeed.Value).Show(this);
        }

        private void btnDownloadFirmware_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) != DialogResult.OK)
                return;
            // The file name is stored on the form before the progress dialog is created with this
            // form as its owner.
            DownloadFileName = openFileDialog1.FileName;
            using (var downloadProgress = new frmDownloadProgress(mMD3, this))
            {
                if (downloadProgress.ShowDialog(this) == DialogResult.OK)
                    ReinitializeAfterDownload(downloadProgress.RestoreFromEEPROM);
            }
        }

        /// <summary>
        /// After a download the device runs with the settings of its EEPROM. Without
        /// restoreFromEEPROM it is set to its factory defaults, which bring it to 9600 baud.
        /// </summary>
        private void ReinitializeAfterDownload(bool restoreFromEEPROM)
        {
            if (restoreFromEEPROM)
            {
                ReadRegisters();
                return;
            }
            // The order matters: the reset is written at the old baud rate, then the port is
            // closed and reopened at 9600, and OpenMD3 rereads the registers.
            mMD3.ExtendedTimeout = true;
            mMD3.WriteRegister(MD3.Register.EepromControl, (uint)MD3.EepromControlValues.RestoreFactoryDefaults);
            mMD3.ExtendedTimeout = false;
            mMD3.Close();
            cboBaudRate.SelectedIndex = BAUD_RATE_9600_INDEX;
            OpenMD3();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the port and persists user settings such as RestoreEEPROMAfterDownload.
            mMD3.Close();
            Properties.Settings.Default.Save();
        }
    }
}
