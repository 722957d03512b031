/*
 * Shows up to eight live signal traces on two ScottPlot charts, four per chart: ids 1 to 4 go to
 * plot1 and ids 5 to 8 to plot2. Choosing a SeriesBuffer<double> in a combo box creates a
 * PlottableSignal over the buffer's data and stores it in the view model slot for that id. It also
 * hooks the buffer's PropertyChanged to the render handler for that chart, counts the window as an
 * observer and starts the buffer. Each notification is marshalled to the UI thread, where Render
 * moves the visible end of the chart's signals and adjusts the axes. Clearing resets buffer ends,
 * and disposal (on close or on device change, depending on a setting) stops everything and
 * detaches the charts.
 */
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using TelneVia.UltrasonicEvalSoftware.ViewModels;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Interaction logic for GraphsWindow.xaml
    /// </summary>
    public partial class GraphsWindow : Window
    {

        /// <summary>
        /// Filled in Window_Loaded in id order, so index id - 1 is the combo box for signal id;
        /// DelSignalPlot_Clicked relies on that ordering.
        /// </summary>
        private List<ComboBox> cbos;
        /// <summary>
        /// Highest signal id; ForAllSignals walks ids 1 to maxId, matching the eight slots in
        /// GetSignalById.
        /// </summary>
        private const int maxId = 8;

        /// <summary>
        /// The view model is kept only as the DataContext, so the setter also makes it the source
        /// for the XAML bindings.
        /// </summary>
        private IGraphsWindowViewModel ViewModel
        {
            get => (IGraphsWindowViewModel)DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Uses an "as" cast, and the two properties below read through it, so they need a view
        /// model derived from PicoProgViewModelBase.
        /// </summary>
        private PicoProgViewModelBase PicoProgViewModel => ViewModel as PicoProgViewModelBase;
        private IPicoProgService PicoProgService => PicoProgViewModel.PicoProgService;
        private AS6031 DeviceInterface => PicoProgViewModel.DeviceInterface;

        /// <summary>
        /// System.Drawing colors for ScottPlot; GetColorById assigns the first four by position
        /// within a chart, and secondary900 colors the X axis label.
        /// </summary>
        private Color yellow = Color.FromArgb(0xCC, 0xCC, 0x14);
        private Color red = Color.FromArgb(0xCC, 0x14, 0x14);
        private Color green = Color.FromArgb(0x14, 0xCC, 0x57);
        private Color blue = Color.FromArgb(0x16, 0x9A, 0xCC);
        private Color secondary900 = Color.FromArgb(39, 66, 56);

        public GraphsWindow(IGraphsWindowViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Listed in id order so that cbos[id - 1] lines up with the Tag ids used by the
            // handlers.
            cbos = new List<ComboBox>()
            {
                cboPlot1_1,
                cboPlot1_2,
                cboPlot1_3,
                cboPlot1_4,
                cboPlot2_1,
                cboPlot2_2,
                cboPlot2_3,
                cboPlot2_4
            };

            // Subscribes only when windows are kept alive; in that mode Window_Closing does not
            // dispose, so a device change is the point where the charts are reset.
            if (!At2Tools.Shepherd.Config.Settings.DisposeWindows)
            {
                PicoProgService.DeviceChanged += (s, b) =>
                {
                    App.Current?.Dispatcher?.Invoke(() =>
                    {
                        // Clearing each SelectedItem raises Plot_SelectionChanged, which stops or
                        // unsubscribes the buffer and removes its signal before DisposeBuffers
                        // runs.
                        cbos.ForEach(c => c.SelectedItem = null);
                        DisposeBuffers();
                        pnlMain.IsEnabled = DeviceInterface != null;
                    });
                };
            }

            // Each chart is initialised only if its buffer collection has entries.
            if (ViewModel.TemperatureDataCacheBuffers.Count > 0)
            {
                InitPlot(plot1);
            }

            if (ViewModel.TofDataCacheBuffers.Count > 0)
            {
                InitPlot(plot2);
            }

            // The controls stay disabled while no device interface is present.
            pnlMain.IsEnabled = DeviceInterface != null;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Buffers are released on close only when windows are disposed; otherwise they keep
            // their state for the next opening.
            if (At2Tools.Shepherd.Config.Settings.DisposeWindows)
            {
                DisposeBuffers();
            }
        }

        /// <summary>
        /// All of the work is guarded by the temperature collection count, so if it is empty the
        /// TOF and CPU buffers are left untouched. StopAll runs before the handlers are detached.
        /// </summary>
        private void DisposeBuffers()
        {
            if (ViewModel.TemperatureDataCacheBuffers.Count > 0)
            {
                ViewModel.StopAll();

                foreach (var b in ViewModel.TemperatureDataCacheBuffers)
                {
                    DisposeBuffer(b);
                }

                foreach (var b in ViewModel.TofDataCacheBuffers)
                {
                    DisposeBuffer(b);
                }

                foreach (var b in ViewModel.CpuDataCacheBuffers)
                {
                    DisposeBuffer(b);
                }

                // The loop does not track which chart holds which signal, so each of the eight
                // slots is passed to Remove on both charts; Clear then empties anything left.
                ForAllSignals(s =>
                {
                    plot1.plt.Remove(s);
                    plot2.plt.Remove(s);
                });

                plot1.plt.Clear();
                plot2.plt.Clear();

                ClearHistory();
            }
        }

        /// <summary>
        /// Overload for callers that do not need the id.
        /// </summary>
        private void ForAllSignals(Action<ScottPlot.PlottableSignal> action)
        {
            ForAllSignals((s, i) => action(s));
        }

        private void ForAllSignals(Action<ScottPlot.PlottableSignal, int> action)
        {
            // The signal passed in is null for a slot that has never been assigned, so callers
            // must check it.
            for (int i = 1; i <= maxId; i++)
            {
                action(GetSignalById(i), i);
            }
        }

        /// <summary>
        /// Removes both render handlers because a buffer may have been attached to either chart. It
        /// then sets ObserverCount to 0, so the next selection counts observers from scratch.
        /// </summary>
        private void DisposeBuffer<T>(SeriesBuffer<T> buffer)
        {
            if (buffer != null)
            {
                buffer.PropertyChanged -= RenderUpper;
                buffer.PropertyChanged -= RenderLower;
                buffer.ObserverCount = 0;
            }
        }

        /// <summary>
        /// Labels the X axis "Samples" in secondary900 and renders at full quality.
        /// </summary>
        private void InitPlot(ScottPlot.WpfPlot plot)
        {
            if (plot != null)
            {
                plot.plt.XLabel("Samples", secondary900, null, null, 12, true);
                plot.Render(lowQuality: false, skipIfCurrentlyRendering: false, capture: false);
            }
        }

        /// <summary>
        /// Ids above 4 belong to the lower chart: id 6 gives true and plot2, id 4 gives false and
        /// plot1.
        /// </summary>
        private bool IsPlotLower(int id)
        {
            return id > 4;
        }

        private ScottPlot.WpfPlot GetPlot(int id)
        {
            return IsPlotLower(id) ? plot2 : plot1;
        }

        /// <summary>
        /// Turns auto-fit back on, sets End to 0 on every buffer, and gives each existing signal a
        /// render window of index 5 to 6 before autoscaling and redrawing both charts.
        /// </summary>
        private void ClearHistory()
        {
            chkAutoFit.IsChecked = true;

            foreach (var b in ViewModel.TemperatureDataCacheBuffers)
            {
                b.End = 0;
            }

            foreach (var b in ViewModel.TofDataCacheBuffers)
            {
                b.End = 0;
            }

            foreach (var b in ViewModel.CpuDataCacheBuffers)
            {
                b.End = 0;
            }

            ForAllSignals(signal =>
            {
                if (signal != null)
                {
                    signal.maxRenderIndex = 6;
                    signal.minRenderIndex = 5;
                }
            });

            plot1.plt.AxisAuto(0.05, 0.1, false, false, true);
            plot1.Render(lowQuality: false, skipIfCurrentlyRendering: false, capture: false);

            plot2.plt.AxisAuto(0.05, 0.1, false, false, true);
            plot2.Render(lowQuality: false, skipIfCurrentlyRendering: false, capture: false);
        }

        /// <summary>
        /// Notifications can arrive off the UI thread, so Invoke runs the render synchronously on
        /// the dispatcher; only SeriesBuffer&lt;double&gt; senders are drawn.
        /// </summary>
        private void RenderUpper(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (sender is SeriesBuffer<double> buffer)
                {
                    Render(buffer, false);
                }
            });
        }

        private void RenderLower(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (sender is SeriesBuffer<double> buffer)
                {
                    Render(buffer, true);
                }
            });
        }

        /// <summary>
        /// Uses End - 1 as the last drawable index when End is above 1: End 100 gives 99, while End
        /// 1 stays 1 and End 0 stays 0. Every signal on the same chart gets this index, not only
        /// the sender's.
        /// </summary>
        private void Render(SeriesBuffer<double> buffer, bool lower)
        {
            int maxIdx = buffer.End;
            if (maxIdx > 1)
            {
                maxIdx--;
            }

            ForAllSignals((signal, id) =>
            {
                if (IsPlotLower(id) == lower)
                {
                    if (signal != null)
                    {
                        signal.maxRenderIndex = maxIdx;
                    }
                }
            });

            var plot = lower ? plot2 : plot1;

            // Auto-fit takes precedence over live mode.
            if (chkAutoFit.IsChecked == true)
            {
                plot.plt.AxisAuto(0.05, 0.5, false, false, true);
            }
            else if (chkLive.IsChecked == true)
            {
                // Axis() returns xMin, xMax, yMin, yMax. Live mode slides the X window so its
                // right edge meets End while keeping its width: [0, 100] with End 130 gives diff
                // 30 and [30, 130].
                var currentAxis = plot.plt.Axis();
                var diff = buffer.End - currentAxis[1];
                plot.plt.Axis(currentAxis[0] + diff, currentAxis[1] + diff);
            }

            // Low quality keeps the frequent live redraws cheap.
            plot.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            ClearHistory();
        }

        private void ZoomFitAll_Click(object sender, RoutedEventArgs e)
        {
            plot1.plt.AxisAuto(0.05, 0.5, false, false, true);
            plot1.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);

            plot2.plt.AxisAuto(0.05, 0.5, false, false, true);
            plot2.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);
        }

        /// <summary>
        /// Returns the End of the first buffer whose End is above 0, or 0 if none is: Ends 0, 250,
        /// 300 give 250.
        /// </summary>
        private int GetEnd(ICollection<SeriesBuffer<double>> bufs)
        {
            foreach (SeriesBuffer<double> b in bufs)
            {
                if (b.End > 0)
                {
                    return b.End;
                }
            }
            return 0;
        }

        /// <summary>
        /// Selects the buffer collection of the chart that id belongs to.
        /// </summary>
        private int GetEnd(int id)
        {
            return GetEnd(IsPlotLower(id) ? ViewModel.PlotBuffers2 : ViewModel.PlotBuffers1);
        }

        private void ZoomFitX_Click(object sender, RoutedEventArgs e)
        {
            plot1.plt.AxisAutoX(0.05, false);
            plot1.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);

            plot2.plt.AxisAutoX(0.05, false);
            plot2.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);
        }

        private void ZoomFitY_Click(object sender, RoutedEventArgs e)
        {
            plot1.plt.AxisAutoY(0.5, false);
            plot1.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);

            plot2.plt.AxisAutoY(0.5, false);
            plot2.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);
        }

        /// <summary>
        /// The combo box Tag holds the id as a string. The removed buffer is handled first, then
        /// the added one.
        /// </summary>
        private void Plot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cbo)
            {
                if (cbo.Tag is string s && int.TryParse(s, out int id))
                {
                    if (e.RemovedItems.Count == 1)
                    {
                        if (e.RemovedItems[0] is SeriesBuffer<double> b)
                        {
                            // The buffer is stopped only when this window was its last observer;
                            // other observers keep it running.
                            if (b.ObserverCount <= 1)
                            {
                                b.Stop();
                            }

                            b.PropertyChanged -= IsPlotLower(id) ? new System.ComponentModel.PropertyChangedEventHandler(RenderLower) : new System.ComponentModel.PropertyChangedEventHandler(RenderUpper);
                            // The decrement is clamped so the count never drops below 0.
                            b.ObserverCount = Math.Max(0, b.ObserverCount - 1);

                            var plot = GetPlot(id);
                            plot.plt.Remove(GetSignalById(id));
                        }
                    }

                    if (e.AddedItems.Count == 1)
                    {
                        if (e.AddedItems[0] is SeriesBuffer<double> b)
                        {
                            b.End = GetEnd(id); // Reset so that it also works with another device selected.

                            var plot = GetPlot(id);
                            // The signal plots b.Data directly, so later writes into the buffer
                            // appear on redraw.
                            var signal = plot.plt.PlotSignal(b.Data, color: GetColorById(id));

                            signal.maxRenderIndex = 0;
                            // With maxRenderIndex 0 and minRenderIndex one past the aligned End,
                            // samples already in the buffer are not drawn; Render raises
                            // maxRenderIndex as new data arrives.
                            signal.minRenderIndex = Math.Max(b.End + 1, 0);

                            // Stored in the view model so ForAllSignals, Render and removal can
                            // find it by id.
                            SetSignalById(id, signal);
                            b.PropertyChanged += IsPlotLower(id) ? new System.ComponentModel.PropertyChangedEventHandler(RenderLower) : new System.ComponentModel.PropertyChangedEventHandler(RenderUpper);
                            b.ObserverCount++;
                            b.Start();

                            plot.plt.AxisAutoY(0.5, false);
                            plot.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The checkbox Tag carries the signal itself. The owning chart is not known here, so both
        /// charts are redrawn.
        /// </summary>
        private void Plot_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cbo)
            {
                if (cbo.Tag is ScottPlot.PlottableSignal s)
                {
                    s.visible = cbo.IsChecked == true;

                    plot1.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);
                    plot2.Render(lowQuality: true, skipIfCurrentlyRendering: false, capture: false);
                }
            }
        }

        /// <summary>
        /// Clearing the matching combo box routes removal through Plot_SelectionChanged, so
        /// stopping, unsubscribing and removing happen in one place.
        /// </summary>
        private void DelSignalPlot_Clicked(object sender, RoutedEventArgs e)
        {
            if (sender is TelneVia.Common.Controls.IconButton btn)
            {
                if (btn.Tag is string s && int.TryParse(s, out int id))
                {
                    cbos[id - 1].SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Signal slots live in the view model rather than the window. Ids outside 1 to 8 return
        /// null.
        /// </summary>
        private ScottPlot.PlottableSignal GetSignalById(int id)
        {
            return id switch
            {
                1 => ViewModel.SignalPlot1_1,
                2 => ViewModel.SignalPlot1_2,
                3 => ViewModel.SignalPlot1_3,
                4 => ViewModel.SignalPlot1_4,
                5 => ViewModel.SignalPlot2_1,
                6 => ViewModel.SignalPlot2_2,
                7 => ViewModel.SignalPlot2_3,
                8 => ViewModel.SignalPlot2_4,
                _ => null,
            };
        }

        /// <summary>
        /// Ids outside 1 to 8 are ignored.
        /// </summary>
        private void SetSignalById(int id, ScottPlot.PlottableSignal signal)
        {
            switch (id)
            {
                case 1:
                    ViewModel.SignalPlot1_1 = signal;
                    break;

                case 2:
                    ViewModel.SignalPlot1_2 = signal;
                    break;

                case 3:
                    ViewModel.SignalPlot1_3 = signal;
                    break;

                case 4:
                    ViewModel.SignalPlot1_4 = signal;
                    break;

                case 5:
                    ViewModel.SignalPlot2_1 = signal;
                    break;

                case 6:
                    ViewModel.SignalPlot2_2 = signal;
                    break;

                case 7:
                    ViewModel.SignalPlot2_3 = signal;
                    break;

                case 8:
                    ViewModel.SignalPlot2_4 = signal;
                    break;

            }
        }

        /// <summary>
        /// The same position on both charts shares a color: ids 1 and 5 are yellow, 2 and 6 red, 3
        /// and 7 green, and 4, 8 or any other id blue.
        /// </summary>
        private Color GetColorById(int id)
        {
            return id switch
            {
                1 or 5 => yellow,
                2 or 6 => red,
                3 or 7 => green,
                _ => blue,
            };
        }
    }
}
