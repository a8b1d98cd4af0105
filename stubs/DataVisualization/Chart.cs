// Stand-in for System.Windows.Forms.DataVisualization, whose Mono build throws
// NotImplementedException on ChartAreas.Add, and which no package serves for net48. It holds just
// the members that MD3Demo's frmSpeedProfile and its designer use, and paints plainly: the area's
// back colour, a dashed grid, each series as a polyline scaled to the axis minimum and maximum,
// strip lines as vertical lines with their text, and the axis titles.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartDashStyle
    {
        NotSet,
        Dash
    }

    public enum SeriesChartType
    {
        Line
    }

    public enum DateTimeIntervalType
    {
        Auto,
        Number
    }

    public enum TextOrientation
    {
        Horizontal
    }

    public abstract class ChartNamedElement
    {
        public string Name { get; set; }
    }

    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        private readonly Chart mChart;

        internal ChartNamedElementCollection(Chart chart)
        {
            mChart = chart;
        }

        public T this[string name]
        {
            get { return this.First(element => element.Name == name); }
        }

        protected override void InsertItem(int index, T item)
        {
            if (item is Series series)
                series.Points.Chart = mChart;
            base.InsertItem(index, item);
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        private const int MARGIN = 20;
        private const int AXIS_TITLE_SPACE = 40;

        public Chart()
        {
            ChartAreas = new ChartNamedElementCollection<ChartArea>(this);
            Legends = new ChartNamedElementCollection<Legend>(this);
            Series = new ChartNamedElementCollection<Series>(this);
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public ChartNamedElementCollection<ChartArea> ChartAreas { get; }
        /// <summary>
        /// Legends and each series' LegendText are never drawn in this stub, whereas the library
        /// draws a legend box.
        /// </summary>
        public ChartNamedElementCollection<Legend> Legends { get; }
        public ChartNamedElementCollection<Series> Series { get; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.Clear(BackColor);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (ChartArea area in ChartAreas)
            {
                // Every chart area gets the whole control's plot rectangle here, so several areas
                // overlap; the library lays them out separately.
                var plot = Rectangle.FromLTRB(AXIS_TITLE_SPACE + MARGIN, MARGIN, Width - MARGIN, Height - AXIS_TITLE_SPACE - MARGIN);
                if (plot.Width <= 0 || plot.Height <= 0)
                    continue;
                Series[] series = Series.Where(s => s.ChartArea == area.Name).ToArray();
                DataPoint[] points = series.SelectMany(s => s.Points).ToArray();
                double[] x = area.AxisX.Range(points.Select(p => p.XValue));
                double[] y = area.AxisY.Range(points.Select(p => p.YValues[0]));
                Func<double, float> left = value => (float)(plot.Left + (value - x[0]) / (x[1] - x[0]) * plot.Width);
                Func<double, float> top = value => (float)(plot.Bottom - (value - y[0]) / (y[1] - y[0]) * plot.Height);

                using (var back = new SolidBrush(area.BackColor))
                    graphics.FillRectangle(back, plot);
                // An Interval of 0 draws no grid lines in this stub, whereas the library treats 0
                // as an automatic interval.
                using (var grid = area.AxisX.MajorGrid.Pen())
                    for (double value = x[0]; area.AxisX.Interval > 0 && value <= x[1]; value += area.AxisX.Interval)
                        graphics.DrawLine(grid, left(value), plot.Top, left(value), plot.Bottom);
                using (var grid = area.AxisY.MajorGrid.Pen())
                    for (double value = y[0]; area.AxisY.Interval > 0 && value <= y[1]; value += area.AxisY.Interval)
                        graphics.DrawLine(grid, plot.Left, top(value), plot.Right, top(value));

                foreach (Series line in series.Where(s => s.Points.Count > 1))
                    using (var pen = new Pen(line.Color, line.BorderWidth))
                        graphics.DrawLines(pen, line.Points.Select(p => new PointF(left(p.XValue), top(p.YValues[0]))).ToArray());

                foreach (StripLine strip in area.AxisX.StripLines)
                {
                    // Each strip is drawn only once, at IntervalOffset; StripWidth, Interval and
                    // TextOrientation are ignored, whereas the library draws a band StripWidth
                    // wide, repeated every Interval.
                    float at = left(strip.IntervalOffset);
                    using (var pen = new Pen(strip.BackColor))
                        graphics.DrawLine(pen, at, plot.Top, at, plot.Bottom);
                    using (var brush = new SolidBrush(strip.ForeColor))
                    using (var format = new StringFormat { Alignment = strip.TextAlignment, LineAlignment = strip.TextLineAlignment })
                        graphics.DrawString(strip.Text, Font, brush, new RectangleF(strip.TextAlignment == StringAlignment.Far ? at - plot.Width : at, plot.Top, plot.Width, plot.Height), format);
                }

                using (var brush = new SolidBrush(ForeColor))
                using (var centred = new StringFormat { Alignment = StringAlignment.Center })
                {
                    graphics.DrawString(area.AxisX.Title, Font, brush, plot.Left + plot.Width / 2, plot.Bottom + MARGIN, centred);
                    graphics.TranslateTransform(MARGIN, plot.Top + plot.Height / 2);
                    graphics.RotateTransform(-90);
                    graphics.DrawString(area.AxisY.Title, Font, brush, 0, 0, centred);
                    graphics.ResetTransform();
                }
            }
        }
    }

    public class ChartArea : ChartNamedElement
    {
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Color BackColor { get; set; } = Color.White;
    }

    public class Axis
    {
        public string Title { get; set; }
        public Grid MajorGrid { get; } = new Grid();
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public double Interval { get; set; }
        public Collection<StripLine> StripLines { get; } = new Collection<StripLine>();

        /// <summary>
        /// Minimum and Maximum, each taken from the values where it is not set.
        /// </summary>
        internal double[] Range(Collections.Generic.IEnumerable<double> values)
        {
            double minimum = double.IsNaN(Minimum) ? values.DefaultIfEmpty(0).Min() : Minimum;
            double maximum = double.IsNaN(Maximum) ? values.DefaultIfEmpty(1).Max() : Maximum;
            return new[] { minimum, maximum > minimum ? maximum : minimum + 1 };
        }
    }

    public class Grid
    {
        public Color LineColor { get; set; } = Color.Black;
        public ChartDashStyle LineDashStyle { get; set; }

        internal Pen Pen()
        {
            return new Pen(LineColor) { DashStyle = LineDashStyle == ChartDashStyle.Dash ? DashStyle.Dash : DashStyle.Solid };
        }
    }

    public class Legend : ChartNamedElement
    {
    }

    public class Series : ChartNamedElement
    {
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public string LegendText { get; set; }
        public SeriesChartType ChartType { get; set; }
        /// <summary>
        /// A series without a set colour draws blue in this stub, whereas the library picks one
        /// from the chart's palette.
        /// </summary>
        public Color Color { get; set; } = Color.Blue;
        public int BorderWidth { get; set; } = 1;
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    /// <summary>
    /// The points of a series; a change repaints the chart that holds the series.
    /// </summary>
    public class DataPointCollection : Collection<DataPoint>
    {
        internal Chart Chart { get; set; }

        public void AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, yValue));
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            Chart?.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Chart?.Invalidate();
        }
    }

    public class StripLine
    {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public double StripWidth { get; set; }
        public DateTimeIntervalType StripWidthType { get; set; }
        public TextOrientation TextOrientation { get; set; }
        public StringAlignment TextAlignment { get; set; }
        public StringAlignment TextLineAlignment { get; set; }
        public DateTimeIntervalType IntervalOffsetType { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public double IntervalOffset { get; set; }
        public double Interval { get; set; }
        public string Text { get; set; }
    }
}
