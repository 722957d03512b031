/*
 * Contract for the graphs window. It exposes the cached temperature, time-of-flight and CPU series
 * buffers. It also has two settable collections of buffers chosen for plotting, and eight settable
 * ScottPlot signal plottables grouped by name into two sets of four.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static TelneVia.Usb.AS6031;
using ScottPlot;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface IGraphsWindowViewModel
    {
        IList<SeriesBuffer<double>> TemperatureDataCacheBuffers { get; }
        IList<SeriesBuffer<double>> TofDataCacheBuffers { get; }
        /// <summary>
        /// Only the CPU buffers are observable, which matches the data cache contract.
        /// </summary>
        ObservableCollection<SeriesBuffer<double>> CpuDataCacheBuffers { get; }
        ICollection<SeriesBuffer<double>> PlotBuffers1 { get; set; }
        ICollection<SeriesBuffer<double>> PlotBuffers2 { get; set; }

        PlottableSignal SignalPlot1_1 { get; set; }
        PlottableSignal SignalPlot1_2 { get; set; }
        PlottableSignal SignalPlot1_3 { get; set; }
        PlottableSignal SignalPlot1_4 { get; set; }
        PlottableSignal SignalPlot2_1 { get; set; }
        PlottableSignal SignalPlot2_2 { get; set; }
        PlottableSignal SignalPlot2_3 { get; set; }
        PlottableSignal SignalPlot2_4 { get; set; }

        /// <summary>
        /// One call that stops activity across the whole window.
        /// </summary>
        void StopAll();
    }
}
