namespace MD3Demo
{
    partial class Form1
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
            this.grpConnection = new System.Windows.Forms.GroupBox();
            this.btnOpen = new System.Windows.Forms.Button();
            this.nudAddress = new System.Windows.Forms.NumericUpDown();
            this.lblAddress = new System.Windows.Forms.Label();
            this.cboBaudRate = new System.Windows.Forms.ComboBox();
            this.lblBaudRate = new System.Windows.Forms.Label();
            this.txtPortName = new System.Windows.Forms.TextBox();
            this.lblPortName = new System.Windows.Forms.Label();
            this.grpSpeedProfile = new System.Windows.Forms.GroupBox();
            this.btnSpeedProfile = new System.Windows.Forms.Button();
            this.nudSpeed = new System.Windows.Forms.NumericUpDown();
            this.lblSpeed = new System.Windows.Forms.Label();
            this.nudStepsToMove = new System.Windows.Forms.NumericUpDown();
            this.lblStepsToMove = new System.Windows.Forms.Label();
            this.nudAcceleration = new System.Windows.Forms.NumericUpDown();
            this.lblAcceleration = new System.Windows.Forms.Label();
            this.btnDownloadFirmware = new System.Windows.Forms.Button();
            this.lvwRegisters = new System.Windows.Forms.ListView();
            this.colRegister = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colDescription = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colValue = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.btnReadRegisters = new System.Windows.Forms.Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.grpConnection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAddress)).BeginInit();
            this.grpSpeedProfile.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSpeed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStepsToMove)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAcceleration)).BeginInit();
            this.SuspendLayout();
            // 
            // grpConnection
            // 
            this.grpConnection.Controls.Add(this.btnOpen);
            this.grpConnection.Controls.Add(this.nudAddress);
            this.grpConnection.Controls.Add(this.lblAddress);
            this.grpConnection.Controls.Add(this.cboBaudRate);
            this.grpConnection.Controls.Add(this.lblBaudRate);
            this.grpConnection.Controls.Add(this.txtPortName);
            this.grpConnection.Controls.Add(this.lblPortName);
            this.grpConnection.Location = new System.Drawing.Point(12, 12);
            this.grpConnection.Name = "grpConnection";
            this.grpConnection.Size = new System.Drawing.Size(300, 130);
            this.grpConnection.TabIndex = 0;
            this.grpConnection.TabStop = false;
            this.grpConnection.Text = "Connection";
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new System.Drawing.Point(110, 98);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(75, 23);
            this.btnOpen.TabIndex = 6;
            this.btnOpen.Text = "Open";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // nudAddress
            // 
            this.nudAddress.Location = new System.Drawing.Point(110, 72);
            this.nudAddress.Maximum = new decimal(new int[] {
            247,
            0,
            0,
            0});
            this.nudAddress.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudAddress.Name = "nudAddress";
            this.nudAddress.Size = new System.Drawing.Size(120, 20);
            this.nudAddress.TabIndex = 5;
            this.nudAddress.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblAddress
            // 
            this.lblAddress.AutoSize = true;
            this.lblAddress.Location = new System.Drawing.Point(12, 74);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(45, 13);
            this.lblAddress.TabIndex = 4;
            this.lblAddress.Text = "Address";
            // 
            // cboBaudRate
            // 
            this.cboBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBaudRate.FormattingEnabled = true;
            this.cboBaudRate.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400",
            "460800"});
            this.cboBaudRate.Location = new System.Drawing.Point(110, 45);
            this.cboBaudRate.Name = "cboBaudRate";
            this.cboBaudRate.Size = new System.Drawing.Size(120, 21);
            this.cboBaudRate.TabIndex = 3;
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.AutoSize = true;
            this.lblBaudRate.Location = new System.Drawing.Point(12, 48);
            this.lblBaudRate.Name = "lblBaudRate";
            this.lblBaudRate.Size = new System.Drawing.Size(58, 13);
            this.lblBaudRate.TabIndex = 2;
            this.lblBaudRate.Text = "Baud Rate";
            // 
            // txtPortName
            // 
            this.txtPortName.Location = new System.Drawing.Point(110, 19);
            this.txtPortName.Name = "txtPortName";
            this.txtPortName.Size = new System.Drawing.Size(120, 20);
            this.txtPortName.TabIndex = 1;
            this.txtPortName.Text = "COM3";
            // 
            // lblPortName
            // 
            this.lblPortName.AutoSize = true;
            this.lblPortName.Location = new System.Drawing.Point(12, 22);
            this.lblPortName.Name = "lblPortName";
            this.lblPortName.Size = new System.Drawing.Size(57, 13);
            this.lblPortName.TabIndex = 0;
            this.lblPortName.Text = "Port Name";
            // 
            // grpSpeedProfile
            // 
            this.grpSpeedProfile.Controls.Add(this.btnSpeedProfile);
            this.grpSpeedProfile.Controls.Add(this.nudSpeed);
            this.grpSpeedProfile.Controls.Add(this.lblSpeed);
            this.grpSpeedProfile.Controls.Add(this.nudStepsToMove);
            this.grpSpeedProfile.Controls.Add(this.lblStepsToMove);
            this.grpSpeedProfile.Controls.Add(this.nudAcceleration);
            this.grpSpeedProfile.Controls.Add(this.lblAcceleration);
            this.grpSpeedProfile.Location = new System.Drawing.Point(12, 150);
            this.grpSpeedProfile.Name = "grpSpeedProfile";
            this.grpSpeedProfile.Size = new System.Drawing.Size(300, 130);
            this.grpSpeedProfile.TabIndex = 1;
            this.grpSpeedProfile.TabStop = false;
            this.grpSpeedProfile.Text = "Move";
            // 
            // btnSpeedProfile
            // 
            this.btnSpeedProfile.Location = new System.Drawing.Point(110, 98);
            this.btnSpeedProfile.Name = "btnSpeedProfile";
            this.btnSpeedProfile.Size = new System.Drawing.Size(120, 23);
            this.btnSpeedProfile.TabIndex = 6;
            this.btnSpeedProfile.Text = "Speed Profile";
            this.btnSpeedProfile.UseVisualStyleBackColor = true;
            this.btnSpeedProfile.Click += new System.EventHandler(this.btnSpeedProfile_Click);
            // 
            // nudSpeed
            // 
            this.nudSpeed.Location = new System.Drawing.Point(110, 72);
            this.nudSpeed.Maximum = new decimal(new int[] {
            40000,
            0,
            0,
            0});
            this.nudSpeed.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSpeed.Name = "nudSpeed";
            this.nudSpeed.Size = new System.Drawing.Size(120, 20);
            this.nudSpeed.TabIndex = 5;
            this.nudSpeed.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudSpeed.ValueChanged += new System.EventHandler(this.SpeedProfile_ValueChanged);
            // 
            // lblSpeed
            // 
            this.lblSpeed.AutoSize = true;
            this.lblSpeed.Location = new System.Drawing.Point(12, 74);
            this.lblSpeed.Name = "lblSpeed";
            this.lblSpeed.Size = new System.Drawing.Size(38, 13);
            this.lblSpeed.TabIndex = 4;
            this.lblSpeed.Text = "Speed";
            // 
            // nudStepsToMove
            // 
            this.nudStepsToMove.Location = new System.Drawing.Point(110, 45);
            this.nudStepsToMove.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.nudStepsToMove.Minimum = new decimal(new int[] {
            -2147483648,
            0,
            0,
            -2147483648});
            this.nudStepsToMove.Name = "nudStepsToMove";
            this.nudStepsToMove.Size = new System.Drawing.Size(120, 20);
            this.nudStepsToMove.TabIndex = 3;
            this.nudStepsToMove.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudStepsToMove.ValueChanged += new System.EventHandler(this.SpeedProfile_ValueChanged);
            // 
            // lblStepsToMove
            // 
            this.lblStepsToMove.AutoSize = true;
            this.lblStepsToMove.Location = new System.Drawing.Point(12, 48);
            this.lblStepsToMove.Name = "lblStepsToMove";
            this.lblStepsToMove.Size = new System.Drawing.Size(75, 13);
            this.lblStepsToMove.TabIndex = 2;
            this.lblStepsToMove.Text = "Steps to Move";
            // 
            // nudAcceleration
            // 
            this.nudAcceleration.Location = new System.Drawing.Point(110, 19);
            this.nudAcceleration.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.nudAcceleration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudAcceleration.Name = "nudAcceleration";
            this.nudAcceleration.Size = new System.Drawing.Size(120, 20);
            this.nudAcceleration.TabIndex = 1;
            this.nudAcceleration.Value = new decimal(new int[] {
            50000,
            0,
            0,
            0});
            this.nudAcceleration.ValueChanged += new System.EventHandler(this.SpeedProfile_ValueChanged);
            // 
            // lblAcceleration
            // 
            this.lblAcceleration.AutoSize = true;
            this.lblAcceleration.Location = new System.Drawing.Point(12, 22);
            this.lblAcceleration.Name = "lblAcceleration";
            this.lblAcceleration.Size = new System.Drawing.Size(66, 13);
            this.lblAcceleration.TabIndex = 0;
            this.lblAcceleration.Text = "Acceleration";
            // 
            // btnDownloadFirmware
            // 
            this.btnDownloadFirmware.Location = new System.Drawing.Point(122, 290);
            this.btnDownloadFirmware.Name = "btnDownloadFirmware";
            this.btnDownloadFirmware.Size = new System.Drawing.Size(120, 23);
            this.btnDownloadFirmware.TabIndex = 2;
            this.btnDownloadFirmware.Text = "Download Firmware";
            this.btnDownloadFirmware.UseVisualStyleBackColor = true;
            this.btnDownloadFirmware.Click += new System.EventHandler(this.btnDownloadFirmware_Click);
            // 
            // lvwRegisters
            // 
            this.lvwRegisters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colRegister,
            this.colDescription,
            this.colValue});
            this.lvwRegisters.FullRowSelect = true;
            this.lvwRegisters.HideSelection = false;
            this.lvwRegisters.Location = new System.Drawing.Point(324, 12);
            this.lvwRegisters.Name = "lvwRegisters";
            this.lvwRegisters.Size = new System.Drawing.Size(424, 372);
            this.lvwRegisters.TabIndex = 3;
            this.lvwRegisters.UseCompatibleStateImageBehavior = false;
            this.lvwRegisters.View = System.Windows.Forms.View.Details;
            // 
            // colRegister
            // 
            this.colRegister.Text = "Register";
            this.colRegister.Width = 70;
            // 
            // colDescription
            // 
            this.colDescription.Text = "Description";
            this.colDescription.Width = 200;
            // 
            // colValue
            // 
            this.colValue.Text = "Value";
            this.colValue.Width = 120;
            // 
            // btnReadRegisters
            // 
            this.btnReadRegisters.Location = new System.Drawing.Point(324, 390);
            this.btnReadRegisters.Name = "btnReadRegisters";
            this.btnReadRegisters.Size = new System.Drawing.Size(120, 23);
            this.btnReadRegisters.TabIndex = 4;
            this.btnReadRegisters.Text = "Read Registers";
            this.btnReadRegisters.UseVisualStyleBackColor = true;
            this.btnReadRegisters.Click += new System.EventHandler(this.btnReadRegisters_Click);
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Location = new System.Drawing.Point(12, 422);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(736, 126);
            this.txtLog.TabIndex = 5;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Title = "Download Firmware";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 560);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.btnReadRegisters);
            this.Controls.Add(this.lvwRegisters);
            this.Controls.Add(this.btnDownloadFirmware);
            this.Controls.Add(this.grpSpeedProfile);
            this.Controls.Add(this.grpConnection);
            this.Name = "Form1";
            this.Text = "MD3 Demo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.grpConnection.ResumeLayout(false);
            this.grpConnection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAddress)).EndInit();
            this.grpSpeedProfile.ResumeLayout(false);
            this.grpSpeedProfile.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSpeed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStepsToMove)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAcceleration)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox grpConnection;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.NumericUpDown nudAddress;
        private System.Windows.Forms.Label lblAddress;
        private System.Windows.Forms.ComboBox cboBaudRate;
        private System.Windows.Forms.Label lblBaudRate;
        private System.Windows.Forms.TextBox txtPortName;
        private System.Windows.Forms.Label lblPortName;
        private System.Windows.Forms.GroupBox grpSpeedProfile;
        private System.Windows.Forms.Button btnSpeedProfile;
        private System.Windows.Forms.NumericUpDown nudSpeed;
        private System.Windows.Forms.Label lblSpeed;
        private System.Windows.Forms.NumericUpDown nudStepsToMove;
        private System.Windows.Forms.Label lblStepsToMove;
        private System.Windows.Forms.NumericUpDown nudAcceleration;
        private System.Windows.Forms.Label lblAcceleration;
        private System.Windows.Forms.Button btnDownloadFirmware;
        private System.Windows.Forms.ListView lvwRegisters;
        private System.Windows.Forms.ColumnHeader colRegister;
        private System.Windows.Forms.ColumnHeader colDescription;
        private System.Windows.Forms.ColumnHeader colValue;
        private System.Windows.Forms.Button btnReadRegisters;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
    }
}
