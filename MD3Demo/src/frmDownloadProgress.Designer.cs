namespace MD3Demo
{
    partial class frmDownloadProgress
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblInfo = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtRestoreInfo = new System.Windows.Forms.TextBox();
            this.txtFactoryDefaultsInfo = new System.Windows.Forms.TextBox();
            this.optRestoreFactoryDefaults = new System.Windows.Forms.RadioButton();
            this.optRestoreFromEEPROM = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(12, 192);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(401, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 0;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(12, 176);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(282, 13);
            this.lblInfo.TabIndex = 1;
            this.lblInfo.Text = "Do not disconnect the device while downloading firmware.";
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox1.Controls.Add(this.txtRestoreInfo);
            this.groupBox1.Controls.Add(this.txtFactoryDefaultsInfo);
            this.groupBox1.Controls.Add(this.optRestoreFactoryDefaults);
            this.groupBox1.Controls.Add(this.optRestoreFromEEPROM);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(401, 125);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Configuration After Firmware Download";
            // 
            // txtRestoreInfo
            // 
            this.txtRestoreInfo.BackColor = System.Drawing.SystemColors.Control;
            this.txtRestoreInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtRestoreInfo.Location = new System.Drawing.Point(19, 52);
            this.txtRestoreInfo.Multiline = true;
            this.txtRestoreInfo.Name = "txtRestoreInfo";
            this.txtRestoreInfo.Size = new System.Drawing.Size(178, 44);
            this.txtRestoreInfo.TabIndex = 2;
            this.txtRestoreInfo.Text = "The current settings will be saved to EEPROM prior downloading the firmware.";
            // 
            // txtFactoryDefaultsInfo
            // 
            this.txtFactoryDefaultsInfo.BackColor = System.Drawing.SystemColors.Control;
            this.txtFactoryDefaultsInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtFactoryDefaultsInfo.Location = new System.Drawing.Point(227, 52);
            this.txtFactoryDefaultsInfo.Multiline = true;
            this.txtFactoryDefaultsInfo.Name = "txtFactoryDefaultsInfo";
            this.txtFactoryDefaultsInfo.Size = new System.Drawing.Size(168, 67);
            this.txtFactoryDefaultsInfo.TabIndex = 2;
            this.txtFactoryDefaultsInfo.Text = "The current settings will be replaced with factory defaults and written to the EEPROM after downloading the firmware. The baud rate will be set to 9600.";
            // 
            // optRestoreFactoryDefaults
            // 
            this.optRestoreFactoryDefaults.AutoSize = true;
            this.optRestoreFactoryDefaults.Location = new System.Drawing.Point(227, 29);
            this.optRestoreFactoryDefaults.Name = "optRestoreFactoryDefaults";
            this.optRestoreFactoryDefaults.Size = new System.Drawing.Size(154, 17);
            this.optRestoreFactoryDefaults.TabIndex = 1;
            this.optRestoreFactoryDefaults.Text = "Restore to Factory Defaults";
            this.toolTip1.SetToolTip(this.optRestoreFactoryDefaults, "The device settings will be set to factory defaults after the firmware has been downloaded.");
            this.optRestoreFactoryDefaults.UseVisualStyleBackColor = true;
            // 
            // optRestoreFromEEPROM
            // 
            this.optRestoreFromEEPROM.AutoSize = true;
            this.optRestoreFromEEPROM.Checked = true;
            this.optRestoreFromEEPROM.Location = new System.Drawing.Point(19, 29);
            this.optRestoreFromEEPROM.Name = "optRestoreFromEEPROM";
            this.optRestoreFromEEPROM.Size = new System.Drawing.Size(122, 17);
            this.optRestoreFromEEPROM.TabIndex = 0;
            this.optRestoreFromEEPROM.TabStop = true;
            this.optRestoreFromEEPROM.Text = "Use Current Settings";
            this.toolTip1.SetToolTip(this.optRestoreFromEEPROM, "The save and use current EEPROM settings.");
            this.optRestoreFromEEPROM.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(134, 143);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(218, 143);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmDownloadProgress
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(425, 227);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDownloadProgress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Download Firmware at BaudRate";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDownloadProgress_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optRestoreFromEEPROM;
        private System.Windows.Forms.RadioButton optRestoreFactoryDefaults;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtRestoreInfo;
        private System.Windows.Forms.TextBox txtFactoryDefaultsInfo;
    }
}
