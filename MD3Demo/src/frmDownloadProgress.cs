/*
 * Runs a firmware download after the user chooses whether to keep the current device settings or
 * restore factory defaults, showing progress as it goes. The constructor subscribes to the
 * device's progress event and preselects the option stored in settings. OK optionally saves user
 * registers, invalidates the EEPROM, then starts the download. Progress is shown on the bar and
 * logged to the parent form, and closing unsubscribes and writes the chosen option back to
 * settings.
 */
using System;
using System.Windows.Forms;
using SyreLix;

namespace MD3Demo
{
    public partial class frmDownloadProgress : Form
    {
        private MD3 mMD3;
        private Form1 mParentForm;
        
        public frmDownloadProgress(MD3 md3, Form1 parentForm)
        {
            InitializeComponent();
            mMD3 = md3;
            mParentForm = parentForm;
            mMD3.OnDownloadProgress += new MessageEventHandler(mMD3_OnDownloadProgress);
            // The title shows the baud rate converted from the parent form's selected index.
            Text = "Download Firmware at Baud Rate " + mMD3.BaudRateCodeToBaudRate(mParentForm.SelectedBaudRateIndex).ToString();
            if (Properties.Settings.Default.RestoreEEPROMAfterDownload)
                optRestoreFromEEPROM.Checked = true;
            else 
                optRestoreFactoryDefaults.Checked = true;
        }

        /// <summary>
        /// Progress may arrive off the UI thread, so the handler re-invokes itself there and
        /// returns. The exact string "100" resets and hides the bar.
        /// </summary>
        void mMD3_OnDownloadProgress(MessageEventArgs args)
        {
            if (InvokeRequired)
            {
                MethodInvoker inv = delegate { mMD3_OnDownloadProgress(args); };
                Invoke(inv);
                return;
            }

            if (progressBar1 != null)
            {
                progressBar1.Value = int.Parse(args.Data);
                if (args.Data == "100")
                {
                    progressBar1.Value = 0;
                    mParentForm.Log(Form1.LogType.Status, "Firmware download complete. Please wait while device is re-initializing...");
                }

                else
                    mParentForm.Log(Form1.LogType.Status, string.Format("Downloading firmware... {0}%.  Do not disconnect device.", args.Data));
                progressBar1.Visible = progressBar1.Value > 0;
            }
        }

        private void frmDownloadProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mMD3 != null)
            {
                mMD3.OnDownloadProgress -= mMD3_OnDownloadProgress;
            }
            Properties.Settings.Default.RestoreEEPROMAfterDownload = optRestoreFromEEPROM.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            btnCancel.Enabled = false;
            btnOK.Enabled = false;

            if (optRestoreFromEEPROM.Checked)
            {
                // User registers are saved only when current settings are kept, and always before
                // the EEPROM is invalidated.
                mParentForm.SaveUserRegisters();
            }

            InvalidateEEPROM();
            lblInfo.Text = "Do not disconnect the device while downloading firmware. Downloading firmware...";
            mMD3.DownloadFirmwareFile(mParentForm.DownloadFileName, "Encoders");
            DialogResult = DialogResult.OK;
        }

        private void InvalidateEEPROM()
        {
            // The extended timeout is on only for this one register write.
            mMD3.ExtendedTimeout = true;
            mMD3.WriteRegister(MD3.Register.EepromControl, (uint)MD3.EepromControlValues.EepromInvalidate);
            mMD3.ExtendedTimeout = false;
        }

        public bool RestoreFromEEPROM
        {
            get { return optRestoreFromEEPROM.Checked; }
        }
    }
}
