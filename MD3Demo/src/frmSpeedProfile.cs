/*
 * Plots a velocity-versus-step profile for a move from its acceleration, step count and target
 * speed. The constructor takes the first values, and each speed profile change event from the
 * parent form replaces them and redraws; closing removes that subscription. Load styles the chart
 * once and draws the first profile. Each redraw clears the points and markers, finds the
 * acceleration distance and peak velocity, plots a trapezoid or a triangle, and places two cyan
 * markers at the end of acceleration and the start of deceleration.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using SyreLix;

namespace MD3Demo
{
    public partial class frmSpeedProfile : Form
    {
        int mAccelerationDeceleration;
        Form1 mForm1;
        uint mSelectedSpeed;
        int mStepsToMove;

        public frmSpeedProfile(Form1 form1, int accelerationDeceleration, int stepsToMove, uint speed)
        {
            mForm1 = form1;
            mAccelerationDeceleration = accelerationDeceleration;
            mStepsToMove = stepsToMove;
            mSelectedSpeed = speed;
            Text = "Speed Profile";
            // The handler redraws at once, so it needs the chart that InitializeComponent creates
            // just below.
            mForm1.OnSpeedProfileChange += form1_OnSpeedProfileChange;

            InitializeComponent();
        }

        void form1_OnSpeedProfileChange(SpeedProfileChangeEventArgs args)
        {
            mAccelerationDeceleration = args.AccelerationDeceleration;
            mStepsToMove = args.StepsToMove;
            mSelectedSpeed = args.Speed;
            UpdateSpeedProfile();
        }

        /// <summary>
        /// Unsubscribing stops the parent form's event from reaching this form after it closes.
        /// </summary>
        private void frmSpeedProfile_FormClosing(object sender, FormClosingEventArgs e)
        {
            mForm1.OnSpeedProfileChange -= form1_OnSpeedProfileChange;

        }

        /// <summary>
        /// Styles the chart and draws the profile for the values the form was given.
        /// </summary>
        private void frmSpeedProfile_Load(object sender, EventArgs e)
        {
            SetupSpeedProfileChart();
            UpdateSpeedProfile();
        }

        /// <summary>
        /// The "draw" area and "Velocity" series names must match the ones given in
        /// InitializeComponent.
        /// </summary>
        private void SetupSpeedProfileChart()
        {
            SpeedProfileChart.ChartAreas["draw"].AxisX.MajorGrid.LineColor = Color.White;
            SpeedProfileChart.ChartAreas["draw"].AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
            SpeedProfileChart.ChartAreas["draw"].AxisY.MajorGrid.LineColor = Color.White;
            SpeedProfileChart.ChartAreas["draw"].AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
            SpeedProfileChart.ChartAreas["draw"].BackColor = Color.Black;

            SpeedProfileChart.Series["Velocity"].ChartType = SeriesChartType.Line;
            SpeedProfileChart.Series["Velocity"].Color = Color.LightGreen;
            SpeedProfileChart.Series["Velocity"].BorderWidth = 3;
            SpeedProfileChart.Series["Velocity"].LegendText = "Velocity";
        }

       /// <summary>
       /// Only the absolute step count shapes the curve; the sign of mStepsToMove only flips
       /// velocity below zero.
       /// </summary>
       private void UpdateSpeedProfile()
        {
            int stepsToMoveAbs = Math.Abs(mStepsToMove);
            SpeedProfileChart.Series["Velocity"].Points.Clear();
            SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines.Clear();
            // NaN returns the Y axis to automatic scaling, which is what remains when nothing gets
            // plotted.
            SpeedProfileChart.ChartAreas["draw"].AxisY.Minimum = double.NaN;
            SpeedProfileChart.ChartAreas["draw"].AxisY.Maximum = double.NaN;
            SpeedProfileChart.ChartAreas["draw"].AxisX.Minimum = 0;
            SpeedProfileChart.ChartAreas["draw"].AxisX.Maximum = stepsToMoveAbs;
            // An interval equal to the full length labels only 0 and the end of the move.
            SpeedProfileChart.ChartAreas["draw"].AxisX.Interval = stepsToMoveAbs;

            // With under two steps, a speed below 2 or no positive acceleration, nothing is
            // plotted and the cleared chart stays empty: no markers, and an automatic Y range.
            if (Math.Abs(stepsToMoveAbs) > 1 && Math.Abs(mSelectedSpeed) > 1 && mAccelerationDeceleration > 0)
            {
                // Integer division drops the odd step: 10001 steps gives 5000.
                int halfOfSteps = stepsToMoveAbs / 2;

                // Distance to full speed (Vf^2/2a)
                long accelerationRange = ((long)mSelectedSpeed * mSelectedSpeed) / (2 * mAccelerationDeceleration);

                // Maximum Velocity, If we do not reach full speed, use the speed towards the half way point
                double maxVelocity = mSelectedSpeed;
                // If full speed can't be reached by the midpoint, the profile is a triangle
                // peaking at the midpoint. Example: 10000 steps, speed 4000, acceleration 1000
                // gives 8000 > 5000, so the peak is sqrt(2*1000*5000) ≈ 3162 and acceleration is
                // clamped to 5000 steps.
                if (accelerationRange > halfOfSteps)
                {
                    // Formula: Vf2 = Vo2 + 2*a*d 
                    // Since Vo = 0, Vf2 = 2*a*d, d = Vf2/(2*a)
                    maxVelocity = Math.Sqrt(2.0 * mAccelerationDeceleration * halfOfSteps);
                    accelerationRange = halfOfSteps;
                }

                // Example: 50000 steps, speed 4000, acceleration 1000 gives 4000*4000/2000 = 8000
                // steps of acceleration and 34000 of cruising. An odd count in the triangular case
                // leaves a 1-step cruise and takes the four-point branch.
                double cruisingRange = stepsToMoveAbs - (accelerationRange * 2);

                // The range keeps 10% headroom past the peak and is mirrored below zero for
                // negative moves. A peak of 4000 gives a 0 to 4400 range with a 4000 interval.
                SpeedProfileChart.ChartAreas["draw"].AxisY.Minimum = mStepsToMove > 0 ? 0 : Math.Round(-maxVelocity * 1.1);
                SpeedProfileChart.ChartAreas["draw"].AxisY.Maximum = mStepsToMove > 0 ? Math.Round(maxVelocity * 1.1) : 0;
                SpeedProfileChart.ChartAreas["draw"].AxisY.Interval = Math.Round(maxVelocity);

                SpeedProfileChart.Series["Velocity"].Points.AddXY(0, 0);
                // The trapezoid plots 0, end of acceleration, start of deceleration and the end;
                // the 50000-step example gives (0,0), (8000,4000), (42000,4000), (50000,0).
                if (cruisingRange > 0)
                {
                    SpeedProfileChart.Series["Velocity"].Points.AddXY(accelerationRange, mStepsToMove > 0 ? maxVelocity : -maxVelocity);
                    SpeedProfileChart.Series["Velocity"].Points.AddXY(accelerationRange + cruisingRange, mStepsToMove > 0 ? maxVelocity : -maxVelocity);
                    SpeedProfileChart.Series["Velocity"].Points.AddXY(accelerationRange + cruisingRange + accelerationRange, 0);
                }
                else
                {
                    SpeedProfileChart.Series["Velocity"].Points.AddXY(halfOfSteps, mStepsToMove > 0 ? maxVelocity : -maxVelocity);
                    SpeedProfileChart.Series["Velocity"].Points.AddXY(stepsToMoveAbs, 0);
                }

                // The two markers are created again on each plotted redraw, after the clear above.
                // Index 0 marks the end of acceleration and index 1 the start of deceleration.
                if (SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines.Count == 0)
                {
                    // The two markers differ only in text alignment, Far for the first and Near
                    // for the second.
                    StripLine line1 = new StripLine();
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines.Add(line1);
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].BackColor = Color.Cyan;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].ForeColor = Color.Cyan;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].StripWidth = 1;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].StripWidthType = DateTimeIntervalType.Number;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].TextOrientation = TextOrientation.Horizontal;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].TextAlignment = StringAlignment.Far;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].TextLineAlignment = StringAlignment.Far;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].IntervalOffsetType = DateTimeIntervalType.Auto;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].IntervalType = DateTimeIntervalType.Auto;

                    StripLine line2 = new StripLine();
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines.Add(line2);
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].BackColor = Color.Cyan;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].ForeColor = Color.Cyan;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].StripWidth = 1;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].StripWidthType = DateTimeIntervalType.Number;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].TextOrientation = TextOrientation.Horizontal;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].TextAlignment = StringAlignment.Near;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].TextLineAlignment = StringAlignment.Far;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].IntervalOffsetType = DateTimeIntervalType.Auto;
                    SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].IntervalType = DateTimeIntervalType.Auto;
                }

                // A very thin strip draws as a line; short moves of 5 steps or fewer get a wider
                // one.
                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].StripWidth = Math.Abs(stepsToMoveAbs) > 5 ? .001 : .01;
                // Repeating every full move length puts the next copy at or past the axis end, so
                // one marker shows.
                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].IntervalOffset = accelerationRange;
                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].Text = accelerationRange.ToString("F0");
                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[0].Interval = stepsToMoveAbs;

                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].StripWidth = Math.Abs(stepsToMoveAbs) > 5 ? .001 : .01;
                // In the triangular case cruising is 0, so both markers sit at the midpoint.
                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].IntervalOffset = accelerationRange + cruisingRange;
                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].Text = (accelerationRange + cruisingRange).ToString("F0");
                SpeedProfileChart.ChartAreas["draw"].AxisX.StripLines[1].Interval = stepsToMoveAbs;
            }

        }
    }
}
