// Stand-in for ScottPlot 4's signal plottable: evenly spaced values (x = index) drawn as one line.
using System;
using System.Drawing;

namespace ScottPlot
{
    public class PlottableSignal
    {
        public double[] ys;
        public Color color;
        public int minRenderIndex;
        public int maxRenderIndex;
        public bool visible = true;

        public PlottableSignal(double[] ys, Color color)
        {
            this.ys = ys;
            this.color = color;
            maxRenderIndex = ys.Length - 1;
        }

        /// <summary>
        /// First index drawn.
        /// </summary>
        internal int First => Math.Max(minRenderIndex, 0);

        /// <summary>
        /// Last index drawn (below First when nothing is drawn).
        /// </summary>
        internal int Last => Math.Min(maxRenderIndex, ys.Length - 1);
    }
}
