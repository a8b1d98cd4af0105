namespace MD3Demo
{
    partial class frmSpeedProfile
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
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint1 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(0D, 0D);
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint2 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(16000D, 40000D);
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint3 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(34000D, 40000D);
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint4 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(50000D, 0D);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSpeedProfile));
            this.SpeedProfileChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.SpeedProfileChart)).BeginInit();
            this.SuspendLayout();
            // 
            // SpeedProfileChart
            // 
            this.SpeedProfileChart.BackColor = System.Drawing.Color.Gainsboro;
            chartArea1.AxisX.Title = "Steps";
            chartArea1.AxisY.Title = "Speed (Steps / Second)";
            chartArea1.Name = "draw";
            this.SpeedProfileChart.ChartAreas.Add(chartArea1);
            this.SpeedProfileChart.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.SpeedProfileChart.Legends.Add(legend1);
            this.SpeedProfileChart.Location = new System.Drawing.Point(0, 0);
            this.SpeedProfileChart.Name = "SpeedProfileChart";
            series1.ChartArea = "draw";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series1.Legend = "Legend1";
            series1.Name = "Velocity";
            series1.Points.Add(dataPoint1);
            series1.Points.Add(dataPoint2);
            series1.Points.Add(dataPoint3);
            series1.Points.Add(dataPoint4);
            this.SpeedProfileChart.Series.Add(series1);
            this.SpeedProfileChart.Size = new System.Drawing.Size(813, 372);
            this.SpeedProfileChart.TabIndex = 122;
            this.SpeedProfileChart.Text = "chart1";
            // 
            // frmSpeedProfile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(813, 372);
            this.Controls.Add(this.SpeedProfileChart);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmSpeedProfile";
            this.Text = "Speed Profile";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSpeedProfile_FormClosing);
            this.Load += new System.EventHandler(this.frmSpeedProfile_Load);
            ((System.ComponentModel.ISupportInitialize)(this.SpeedProfileChart)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataVisualization.Charting.Chart SpeedProfileChart;
    }
}
