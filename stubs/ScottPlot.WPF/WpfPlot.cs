// Stand-in for ScottPlot 4's WPF plot control: draws its Plot whenever Render asks for it.
using System.Windows;
using System.Windows.Media;

namespace ScottPlot
{
    public class WpfPlot : FrameworkElement
    {
        public Plot plt { get; } = new Plot();

        /// <summary>
        /// Redraws the plot; lowQuality draws without anti-aliasing. WPF already coalesces redraws,
        /// so skipIfCurrentlyRendering and capture change nothing here.
        /// </summary>
        public void Render(bool lowQuality = false, bool skipIfCurrentlyRendering = false, bool capture = false)
        {
            RenderOptions.SetEdgeMode(this, lowQuality ? EdgeMode.Aliased : EdgeMode.Unspecified);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            plt.Draw(drawingContext, new Rect(RenderSize), VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
