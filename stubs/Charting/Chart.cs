// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Chart throws at BeginInit
// under mono: a small Chart control with the members the demo's main window uses. It draws each
// line series of the first chart area over axes with grid, labels in the axis label format and
// the X axis title.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum GradientStyle
    {
        None,
        TopBottom,
        VerticalCenter
    }

    public enum SeriesChartType
    {
        Line
    }

    public class Chart : Control, ISupportInitialize
    {
        private const int m_tickCount = 5;
        private const int m_margin = 8;

        public Chart()
        {
            ChartAreas = new ChartAreaCollection();
            Series = new SeriesCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public GradientStyle BackGradientStyle { get; set; }

        public Color BackSecondaryColor { get; set; }

        public ChartAreaCollection ChartAreas { get; private set; }

        public SeriesCollection Series { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = ClientRectangle;
            if (bounds.Width <= 2 * m_margin || bounds.Height <= 2 * m_margin)
            {
                return;
            }

            FillBackground(g, bounds, BackColor, BackSecondaryColor, BackGradientStyle);
            if (ChartAreas.Count == 0)
            {
                return;
            }

            ChartArea area = ChartAreas[0];
            List<Series> series = Series.Where(el => string.IsNullOrEmpty(el.ChartArea) || el.ChartArea == area.Name).ToList();
            List<DataPoint> points = series.SelectMany(el => el.Points).Where(IsFinite).ToList();

            double xMin = points.Count == 0 ? 0 : points.Min(el => el.XValue);
            double xMax = points.Count == 0 ? 1 : points.Max(el => el.XValue);
            double yMin = points.Count == 0 ? 0 : points.Min(el => el.YValues[0]);
            double yMax = points.Count == 0 ? 1 : points.Max(el => el.YValues[0]);
            Widen(ref xMin, ref xMax);
            Widen(ref yMin, ref yMax);

            // Each axis gets five equal intervals spanning exactly the data range, widened by 0.5
            // each way when the data are flat. The library instead picks rounded automatic
            // intervals.
            string[] xLabels = Labels(xMin, xMax, area.AxisX.LabelStyle.Format);
            string[] yLabels = Labels(yMin, yMax, area.AxisY.LabelStyle.Format);
            float yLabelWidth = yLabels.Max(el => g.MeasureString(el, Font).Width);
            float xLabelWidth = xLabels.Max(el => g.MeasureString(el, Font).Width);
            int titleHeight = string.IsNullOrEmpty(area.AxisX.Title) ? 0 : Font.Height;

            RectangleF plot = RectangleF.FromLTRB(m_margin + yLabelWidth + 4,
                                                  m_margin + Font.Height / 2,
                                                  bounds.Width - m_margin - xLabelWidth / 2,
                                                  bounds.Height - m_margin - Font.Height - titleHeight - 4);
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }

            FillBackground(g, Rectangle.Round(plot), area.BackColor, area.BackSecondaryColor, area.BackGradientStyle);

            using (Pen grid = new Pen(area.AxisX.MajorGrid.LineColor))
            using (Pen tick = new Pen(area.AxisX.MajorTickMark.LineColor))
            using (Brush label = new SolidBrush(area.AxisX.LabelStyle.ForeColor))
            {
                for (int i = 0; i <= m_tickCount; i++)
                {
                    float x = plot.Left + plot.Width * i / m_tickCount;
                    g.DrawLine(grid, x, plot.Top, x, plot.Bottom);
                    g.DrawLine(tick, x, plot.Bottom, x, plot.Bottom + 4);
                    SizeF size = g.MeasureString(xLabels[i], Font);
                    g.DrawString(xLabels[i], Font, label, x - size.Width / 2, plot.Bottom + 4);
                }
            }

            using (Pen grid = new Pen(area.AxisY.MajorGrid.LineColor))
            using (Pen tick = new Pen(area.AxisY.MajorTickMark.LineColor))
            using (Brush label = new SolidBrush(area.AxisY.LabelStyle.ForeColor))
            {
                for (int i = 0; i <= m_tickCount; i++)
                {
                    float y = plot.Bottom - plot.Height * i / m_tickCount;
                    g.DrawLine(grid, plot.Left, y, plot.Right, y);
                    g.DrawLine(tick, plot.Left - 4, y, plot.Left, y);
                    SizeF size = g.MeasureString(yLabels[i], Font);
                    g.DrawString(yLabels[i], Font, label, plot.Left - 4 - size.Width, y - size.Height / 2);
                }
            }

            using (Pen axisX = new Pen(area.AxisX.LineColor))
            using (Pen axisY = new Pen(area.AxisY.LineColor))
            {
                g.DrawLine(axisX, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                g.DrawLine(axisY, plot.Left, plot.Top, plot.Left, plot.Bottom);
            }

            if (titleHeight > 0)
            {
                using (Brush title = new SolidBrush(area.AxisX.TitleForeColor))
                {
                    SizeF size = g.MeasureString(area.AxisX.Title, Font);
                    g.DrawString(area.AxisX.Title, Font, title, plot.Left + (plot.Width - size.Width) / 2, plot.Bottom + 4 + Font.Height);
                }
            }

            g.SetClip(plot);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (Series s in series.Where(el => el.ChartType == SeriesChartType.Line))
            {
                // A point that is not a number breaks the line.
                List<List<PointF>> runs = new List<List<PointF>> { new List<PointF>() };
                foreach (DataPoint point in s.Points)
                {
                    if (!IsFinite(point))
                    {
                        runs.Add(new List<PointF>());
                        continue;
                    }

                    runs.Last().Add(new PointF((float)(plot.Left + (point.XValue - xMin) / (xMax - xMin) * plot.Width),
                                               (float)(plot.Bottom - (point.YValues[0] - yMin) / (yMax - yMin) * plot.Height)));
                }

                using (Pen shadow = new Pen(s.ShadowColor, s.BorderWidth))
                using (Pen line = new Pen(s.Color, s.BorderWidth))
                {
                    foreach (List<PointF> run in runs.Where(el => el.Count > 1))
                    {
                        if (s.ShadowOffset > 0)
                        {
                            g.DrawLines(shadow, run.Select(el => new PointF(el.X + s.ShadowOffset, el.Y + s.ShadowOffset)).ToArray());
                        }

                        g.DrawLines(line, run.ToArray());
                    }
                }
            }

            g.ResetClip();
        }

        private static bool IsFinite(DataPoint point)
        {
            return point.YValues.Length > 0 && !double.IsNaN(point.XValue) && !double.IsInfinity(point.XValue) && !double.IsNaN(point.YValues[0]) && !double.IsInfinity(point.YValues[0]);
        }

        private static void Widen(ref double min, ref double max)
        {
            if (max - min <= Math.Abs(max) * 1e-12)
            {
                min -= 0.5;
                max += 0.5;
            }
        }

        private static string[] Labels(double min, double max, string format)
        {
            return Enumerable.Range(0, m_tickCount + 1)
                             .Select(el => (min + (max - min) * el / m_tickCount).ToString(string.IsNullOrEmpty(format) ? "G5" : format, CultureInfo.CurrentCulture))
                             .ToArray();
        }

        private static void FillBackground(Graphics g, Rectangle bounds, Color color, Color secondaryColor, GradientStyle style)
        {
            if (style == GradientStyle.None)
            {
                using (Brush brush = new SolidBrush(color))
                {
                    g.FillRectangle(brush, bounds);
                }

                return;
            }

            using (LinearGradientBrush brush = new LinearGradientBrush(bounds, color, secondaryColor, LinearGradientMode.Vertical))
            {
                if (style == GradientStyle.VerticalCenter)
                {
                    brush.SetBlendTriangularShape(0.5f);
                }

                g.FillRectangle(brush, bounds);
            }
        }
    }

    public class ChartArea
    {
        public ChartArea()
        {
            AxisX = new Axis();
            AxisY = new Axis();
        }

        public string Name { get; set; }

        public Axis AxisX { get; private set; }

        public Axis AxisY { get; private set; }

        public Color BackColor { get; set; }

        public GradientStyle BackGradientStyle { get; set; }

        public Color BackSecondaryColor { get; set; }
    }

    public class Axis
    {
        public Axis()
        {
            LabelStyle = new LabelStyle();
            LineColor = Color.Black;
            MajorGrid = new Grid();
            MinorGrid = new Grid();
            MajorTickMark = new TickMark();
            MinorTickMark = new TickMark();
            ScaleBreakStyle = new AxisScaleBreakStyle();
            TitleForeColor = Color.Black;
        }

        public string Title { get; set; }

        public Color TitleForeColor { get; set; }

        public LabelStyle LabelStyle { get; private set; }

        public Color LineColor { get; set; }

        public Grid MajorGrid { get; private set; }

        /// <summary>
        /// Stored but never drawn here. The library draws minor grid lines and tick marks when they
        /// are enabled.
        /// </summary>
        public Grid MinorGrid { get; private set; }

        public TickMark MajorTickMark { get; private set; }

        public TickMark MinorTickMark { get; private set; }

        /// <summary>
        /// Only a color here. The library's scale break style also has Enabled and other settings
        /// that can break the axis.
        /// </summary>
        public AxisScaleBreakStyle ScaleBreakStyle { get; private set; }
    }

    public class LabelStyle
    {
        public LabelStyle()
        {
            ForeColor = Color.Black;
        }

        public Color ForeColor { get; set; }

        /// <summary>
        /// A numeric format string for the labels, such as "f2".
        /// </summary>
        public string Format { get; set; }
    }

    public class Grid
    {
        public Grid()
        {
            LineColor = Color.Gray;
        }

        public Color LineColor { get; set; }
    }

    public class TickMark : Grid
    {
    }

    public class AxisScaleBreakStyle
    {
        public Color LineColor { get; set; }
    }

    public class Series
    {
        internal Chart m_chart;

        public Series()
        {
            Points = new DataPointCollection(this);
            BorderWidth = 1;
            // Line by default here, while a library Series starts as Column.
            ChartType = SeriesChartType.Line;
            // Fixed blue here, where the library takes each series' color from the chart palette.
            Color = Color.Blue;
        }

        public string Name { get; set; }

        public string ChartArea { get; set; }

        public SeriesChartType ChartType { get; set; }

        public Color Color { get; set; }

        public int BorderWidth { get; set; }

        public GradientStyle BackGradientStyle { get; set; }

        public Color BackSecondaryColor { get; set; }

        public Color ShadowColor { get; set; }

        public int ShadowOffset { get; set; }

        public DataPointCollection Points { get; private set; }

        internal void Invalidate()
        {
            if (m_chart != null)
            {
                m_chart.Invalidate();
            }
        }
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double[] yValues)
        {
            XValue = xValue;
            YValues = yValues;
        }

        public double XValue { get; set; }

        public double[] YValues { get; set; }
    }

    public class ChartAreaCollection : Collection<ChartArea>
    {
    }

    public class SeriesCollection : Collection<Series>
    {
        private Chart m_chart;

        internal SeriesCollection(Chart chart)
        {
            m_chart = chart;
        }

        public Series this[string name]
        {
            // An unknown name throws InvalidOperationException from First here, where the library
            // throws ArgumentException.
            get { return this.First(el => el.Name == name); }
        }

        protected override void InsertItem(int index, Series item)
        {
            item.m_chart = m_chart;
            base.InsertItem(index, item);
            m_chart.Invalidate();
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        private Series m_series;

        internal DataPointCollection(Series series)
        {
            m_series = series;
        }

        /// <summary>
        /// Replaces the points with one point for each item of the source: x from the xField
        /// member, y from the comma-separated yFields members. otherFields is not used.
        /// </summary>
        public void DataBind(IEnumerable dataSource, string xField, string yFields, string otherFields)
        {
            // The library, unlike this stub, binds the otherFields list to further point
            // properties such as labels and tooltips.
            Items.Clear();
            string[] yNames = yFields.Split(',').Select(el => el.Trim()).ToArray();
            foreach (object item in dataSource)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                Items.Add(new DataPoint(Convert.ToDouble(properties[xField].GetValue(item), CultureInfo.InvariantCulture),
                                        yNames.Select(el => Convert.ToDouble(properties[el].GetValue(item), CultureInfo.InvariantCulture)).ToArray()));
            }

            m_series.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            m_series.Invalidate();
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            m_series.Invalidate();
        }
    }
}
