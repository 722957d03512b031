/*
 * Contract for a cache of measurement series buffers for temperature, time of flight and CPU
 * values, set up from an AS6031 device interface. It has start, pause and stop control over
 * capturing, and an event for changes to the buffer set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;

namespace TelneVia.UltrasonicEvalSoftware.Services.Interfaces
{
    public interface IDataCacheService
    {
        event EventHandler DataBuffersChanged;

        uint BufferSize { get; }

        IList<SeriesBuffer<double>> GetTemperatureDataCacheBuffers();
        IList<SeriesBuffer<double>> GetTofDataCacheBuffers();
        /// <summary>
        /// The CPU buffers come back as an observable collection, so listeners can follow series
        /// being added or removed.
        /// </summary>
        ObservableCollection<SeriesBuffer<double>> GetCpuDataCacheBuffers();

        void InitializeDataBuffers(AS6031 deviceInterface);
        void ClearDataBuffers();
        void PauseCapturingAll();
        void StartCapturingAll();
        void StopCapturingAll();
    }
}
