// Stand-in for ScottPlot 4's Plot: keeps the signals, the axis limits and the x label, and draws them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DrawingColor = System.Drawing.Color;

namespace ScottPlot
{
    public class Plot
    {
        private const double Padding = 10;

        private readonly List<PlottableSignal> signals = new List<PlottableSignal>();
        // x min, x max, y min, y max
        private readonly double[] limits = { -10, 10, -10, 10 };
        private string xLabel;
        private DrawingColor xLabelColor = DrawingColor.Black;
        private bool xLabelEnabled = true;
        private string xLabelFontName = "Segoe UI";
        private float xLabelFontSize = 12;
        private bool xLabelBold;

        /// <summary>
        /// Sets the x axis label; null arguments keep the current setting.
        /// </summary>
        public void XLabel(string xLabel, DrawingColor? color, bool? enable, string fontName, float? fontSize, bool? bold)
        {
            this.xLabel = xLabel ?? this.xLabel;
            xLabelColor = color ?? xLabelColor;
            xLabelEnabled = enable ?? xLabelEnabled;
            xLabelFontName = fontName ?? xLabelFontName;
            xLabelFontSize = fontSize ?? xLabelFontSize;
            xLabelBold = bold ?? xLabelBold;
        }

        public PlottableSignal PlotSignal(double[] ys, DrawingColor color)
        {
            var signal = new PlottableSignal(ys, color);
            signals.Add(signal);
            return signal;
        }

        public void Remove(PlottableSignal signal)
        {
            signals.Remove(signal);
        }

        public void Clear()
        {
            signals.Clear();
        }

        /// <summary>
        /// Gets the axis limits (x min, x max, y min, y max), after setting the x limits given.
        /// </summary>
        public double[] Axis(double? x1 = null, double? x2 = null)
        {
            // Only the x limits can be set here, unlike ScottPlot's Axis, which also takes y1 and
            // y2 to set the y limits.
            limits[0] = x1 ?? limits[0];
            limits[1] = x2 ?? limits[1];
            return (double[])limits.Clone();
        }

        /// <summary>
        /// Fits the y limits (and the x limits when autoX) to the drawn data, with the margins as fractions of the span.
        /// </summary>
        public void AxisAuto(double horizontalMargin, double verticalMargin, bool xExpandOnly, bool yExpandOnly, bool autoX)
        {
            if (autoX)
            {
                AxisAutoX(horizontalMargin, xExpandOnly);
            }
            AxisAutoY(verticalMargin, yExpandOnly);
        }

        public void AxisAutoX(double margin, bool expandOnly) => Fit(0, margin, expandOnly, (s, i) => i);

        public void AxisAutoY(double margin, bool expandOnly) => Fit(2, margin, expandOnly, (s, i) => s.ys[i]);

        private void Fit(int axis, double margin, bool expandOnly, Func<PlottableSignal, int, double> value)
        {
            double min = double.PositiveInfinity, max = double.NegativeInfinity;
            foreach (PlottableSignal signal in signals.Where(s => s.visible))
            {
                for (int i = signal.First; i <= signal.Last; i++)
                {
                    double v = value(signal, i);
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            }
            if (min > max)
            {
                return;
            }
            double pad = max > min ? (max - min) * margin / 2 : 1;
            limits[axis] = expandOnly ? Math.Min(limits[axis], min - pad) : min - pad;
            limits[axis + 1] = expandOnly ? Math.Max(limits[axis + 1], max + pad) : max + pad;
        }

        /// <summary>
        /// Draws the frame, each visible signal's drawn range as a line and the x label into the bounds.
        /// </summary>
        internal void Draw(DrawingContext dc, Rect bounds, double pixelsPerDip)
        {
            // Only a frame, the signal lines and the x label are drawn here, unlike ScottPlot,
            // which also draws grid lines and tick labels.
            dc.DrawRectangle(Brushes.White, null, bounds);
            FormattedText label = null;
            if (xLabelEnabled && !string.IsNullOrEmpty(xLabel))
            {
                var typeface = new Typeface(new FontFamily(xLabelFontName), FontStyles.Normal, xLabelBold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
                label = new FormattedText(xLabel, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, xLabelFontSize, Brush(xLabelColor), pixelsPerDip);
            }
            var area = new Rect(Padding, Padding,
                Math.Max(bounds.Width - 2 * Padding, 1), Math.Max(bounds.Height - 2 * Padding - (label?.Height ?? 0), 1));
            dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), area);
            if (label != null)
            {
                dc.DrawText(label, new Point(area.Left + (area.Width - label.Width) / 2, area.Bottom + Padding / 2));
            }

            dc.PushClip(new RectangleGeometry(area));
            foreach (PlottableSignal signal in signals.Where(s => s.visible && s.Last >= s.First))
            {
                var geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(ToPixel(area, signal.First, signal.ys[signal.First]), false, false);
                    for (int i = signal.First + 1; i <= signal.Last; i++)
                    {
                        context.LineTo(ToPixel(area, i, signal.ys[i]), true, false);
                    }
                }
                dc.DrawGeometry(null, new Pen(Brush(signal.color), 1), geometry);
            }
            dc.Pop();
        }

        private Point ToPixel(Rect area, double x, double y)
        {
            return new Point(area.Left + (x - limits[0]) / (limits[1] - limits[0]) * area.Width,
                area.Bottom - (y - limits[2]) / (limits[3] - limits[2]) * area.Height);
        }

        private static SolidColorBrush Brush(DrawingColor color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
