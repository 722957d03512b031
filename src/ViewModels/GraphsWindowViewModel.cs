/*
 * Exposes cached time-of-flight, temperature and CPU series from a data cache service so two graph
 * panels can each show one selectable group of buffers. The constructor subscribes to the cache's
 * buffer-change event and Dispose unsubscribes. On each change it notifies the temperature and
 * time-of-flight properties, clears both panel selections and, when a device interface exists,
 * rebuilds the buffer choices and the default selections. StopAll passes a stop request to the
 * cache.
 */
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelneVia.UltrasonicEvalSoftware.Localization;
using ScottPlot;
using TelneVia.Common.Services.Interfaces;
using static TelneVia.Usb.AS6031;


namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    public class GraphsWindowViewModel : PicoProgViewModelBase, IGraphsWindowViewModel
    {
        #region Properties

        /// <summary>
        /// These three properties query the service on every read, so they always reflect its
        /// current collections.
        /// </summary>
        public IList<SeriesBuffer<Double>> TemperatureDataCacheBuffers => DataCacheService.GetTemperatureDataCacheBuffers();
        public IList<SeriesBuffer<Double>> TofDataCacheBuffers => DataCacheService.GetTofDataCacheBuffers();
        public ObservableCollection<SeriesBuffer<Double>> CpuDataCacheBuffers => DataCacheService.GetCpuDataCacheBuffers();
        public IList<PlotBufferType> PlotBufferTypes { get; protected set; }
        ICollection<SeriesBuffer<Double>> plotBuffers1;
        ICollection<SeriesBuffer<Double>> plotBuffers2;
        /// <summary>
        /// SetProperty raises change notification, so bound panels follow reassignment of either
        /// buffer selection.
        /// </summary>
        public ICollection<SeriesBuffer<Double>> PlotBuffers1 { get => plotBuffers1; set => SetProperty(ref plotBuffers1, value); }
        public ICollection<SeriesBuffer<Double>> PlotBuffers2 { get => plotBuffers2; set => SetProperty(ref plotBuffers2, value); }

        PlottableSignal signalPlot1_1;
        PlottableSignal signalPlot1_2;
        PlottableSignal signalPlot1_3;
        PlottableSignal signalPlot1_4;
        PlottableSignal signalPlot2_1;
        PlottableSignal signalPlot2_2;
        PlottableSignal signalPlot2_3;
        PlottableSignal signalPlot2_4;
        public PlottableSignal SignalPlot1_1 { get => signalPlot1_1; set => SetProperty(ref signalPlot1_1, value); }
        public PlottableSignal SignalPlot1_2 { get => signalPlot1_2; set => SetProperty(ref signalPlot1_2, value); }
        public PlottableSignal SignalPlot1_3 { get => signalPlot1_3; set => SetProperty(ref signalPlot1_3, value); }
        public PlottableSignal SignalPlot1_4 { get => signalPlot1_4; set => SetProperty(ref signalPlot1_4, value); }
        public PlottableSignal SignalPlot2_1 { get => signalPlot2_1; set => SetProperty(ref signalPlot2_1, value); }
        public PlottableSignal SignalPlot2_2 { get => signalPlot2_2; set => SetProperty(ref signalPlot2_2, value); }
        public PlottableSignal SignalPlot2_3 { get => signalPlot2_3; set => SetProperty(ref signalPlot2_3, value); }
        public PlottableSignal SignalPlot2_4 { get => signalPlot2_4; set => SetProperty(ref signalPlot2_4, value); }

        /// <summary>
        /// Assigned only in the constructor; every buffer query and StopAll go through it.
        /// </summary>
        protected IDataCacheService DataCacheService { get; private set; }
        #endregion

        #region Constructors and Destructor

        public GraphsWindowViewModel(IPicoProgService picoProgService,
                                     IAssemblyInfoService assemblyInfoService,
                                     IHelpService helpService,
                                     IDataCacheService dataCacheService) : base(picoProgService, assemblyInfoService, helpService)
        {
            DataCacheService = dataCacheService;
            // Paired with the removal in Dispose.
            DataCacheService.DataBuffersChanged += OnDataBuffersChanged;

            // Without a device interface, PlotBufferTypes and both panel selections stay null
            // until a later buffer-change event finds a device.
            if (DeviceInterface != null)
            {
                InitPlotBufferTypes();
            }

        }

        /// <summary>
        /// Removing the handler stops the service from holding a reference to this view model
        /// through its event and calling it after disposal.
        /// </summary>
        public override void Dispose()
        {
            DataCacheService.DataBuffersChanged -= OnDataBuffersChanged;
        }

        #endregion

        #region Methods

        protected override void OnDeviceChanged(Object sender, EventArgs e)
        {
            base.OnDeviceChanged(sender, e);
        }

        protected void OnDataBuffersChanged(Object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TemperatureDataCacheBuffers));
            OnPropertyChanged(nameof(TofDataCacheBuffers));

            // Clearing first makes the later assignment differ from the current value even when
            // the service hands back the same collection instances; with no device the panels stay
            // empty.
            PlotBuffers1 = null;
            PlotBuffers2 = null;

            if (DeviceInterface != null)
            {
                InitPlotBufferTypes();
            }
        }

        protected void InitPlotBufferTypes()
        {
            // The order here fixes the indices used below: 0 is time-of-flight, 1 is temperature,
            // 2 is CPU.
            PlotBufferTypes = new List<PlotBufferType>() {
                new PlotBufferType(){ Name = Strings.GraphsWindowBufferTypeTof, BufferType = TofDataCacheBuffers},
                new PlotBufferType(){ Name = Strings.GraphsWindowBufferTypeTemperature, BufferType = TemperatureDataCacheBuffers},
                new PlotBufferType(){ Name = Strings.GraphsWindowBufferTypeCpu, BufferType = CpuDataCacheBuffers },
            };

            // With that order, panel 1 defaults to temperature and panel 2 to time-of-flight.
            PlotBuffers1 = PlotBufferTypes.ElementAt(1).BufferType;
            PlotBuffers2 = PlotBufferTypes.ElementAt(0).BufferType;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Stops capturing in the cache for every series at once.
        /// </summary>
        public void StopAll()
        {
            DataCacheService.StopCapturingAll();
        }
        #endregion
    }
}
