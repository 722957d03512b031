/*
 * Keeps process-wide lists of SeriesBuffer objects for temperature, TOF and CPU series in static
 * fields, so every instance of the service shares them. InitializeDataBuffers fills the
 * temperature and TOF lists from an AS6031 device, binding each buffer to one named property of
 * the device's front-end data buffers. The getters hand out those same lists. The capture methods
 * fan Start, Pause or Stop out to every buffer in all three lists. ClearDataBuffers stops and
 * empties everything so a later InitializeDataBuffers builds fresh buffers, and both raise
 * DataBuffersChanged so listeners can fetch the lists again.
 */
using At2Tools.Shepherd.Logging;
using TelneVia.Usb;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using System;
using System.Collections.Generic;
using static TelneVia.Usb.AS6031;
using TelneVia.UltrasonicEvalSoftware.Localization;
using System.Collections.ObjectModel;

namespace TelneVia.UltrasonicEvalSoftware.Services
{
    public class DataCacheService : IDataCacheService
    {
        /// <summary>
        /// Static, so the eight temperature buffers created by InitializeDataBuffers outlive any
        /// single service instance and are seen by every instance.
        /// </summary>
        private static List<SeriesBuffer<double>> temperatureDataBuffers = new List<SeriesBuffer<double>>();
        /// <summary>
        /// Static like the temperature list; it holds nine TOF buffers once initialized.
        /// </summary>
        private static List<SeriesBuffer<double>> tofDataBuffers = new List<SeriesBuffer<double>>();
        /// <summary>
        /// An ObservableCollection rather than a List, so the getter hands out a collection that
        /// raises change notifications; in this class it is only cleared, and its items are
        /// started, paused or stopped.
        /// </summary>
        private static ObservableCollection<SeriesBuffer<double>> cpuDataBuffers = new ObservableCollection<SeriesBuffer<double>>();
        /// <summary>
        /// Every SeriesBuffer this class creates is constructed with this same capacity of 400000.
        /// </summary>
        public uint BufferSize { get; } = 400000;

        /// <summary>
        /// Raised after initialization with a non-null device and after clearing.
        /// </summary>
        public event EventHandler DataBuffersChanged;
        


        /// <summary>
        /// Does nothing, and raises no event, when the device is null. Each list is filled only
        /// while it is empty, so calling again adds no duplicates. Buffers already present stay
        /// bound to the device from the earlier call, even if a different device is passed now.
        /// </summary>
        public void InitializeDataBuffers(AS6031 deviceInterface)
        {
            if (deviceInterface is object)
            {
                // Each buffer gets a localized label, the TM2W front-end data object, the name of
                // one of its properties, and BufferSize; the order of these Add calls fixes each
                // series' index in the returned list.
                if (temperatureDataBuffers.Count == 0)
                {
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureTref, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_T_R), BufferSize));
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureTcold, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_T_C), BufferSize));
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureThot, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_T_H), BufferSize));
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureRatioColdRef, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_RC_RREF), BufferSize));
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureRatioHotRef, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_RH_RREF), BufferSize));
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureCold, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_TemperatureCold), BufferSize));
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureHot, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_TemperatureHot), BufferSize));
                    temperatureDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTemperatureInternal, deviceInterface.FrontendDataBufferTM2W, nameof(deviceInterface.FrontendDataBufferTM2W.TPM1_TI), BufferSize));
                }

                // Checked separately from the temperature list, so one list may be filled while
                // the other already holds buffers.
                if (tofDataBuffers.Count == 0)
                {
                    // Order fixes the index each series has in the list from
                    // GetTofDataCacheBuffers: the three averaged sums come first, then the 0, 3
                    // and 6 up entries, then the matching down entries.
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofSumAvgUp, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_SUM_OF_ALL_U_AVG), BufferSize));
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofSumAvgDown, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_SUM_OF_ALL_D_AVG), BufferSize));
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofDiffAvg, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_SUM_OF_ALL_DIFF_AVG), BufferSize));
                    
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofUp0, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_0_U), BufferSize));
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofUp3, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_3_U), BufferSize));
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofUp6, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_6_U), BufferSize));
                    
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofDown0, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_0_D), BufferSize));
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofDown3, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_3_D), BufferSize));
                    tofDataBuffers.Add(new SeriesBuffer<double>(Strings.GraphsTypeTofDown6, deviceInterface.FrontendDataBufferTOF, nameof(deviceInterface.FrontendDataBufferTOF.FDB_US_TOF_6_D), BufferSize));
                }

                // Raised even when both lists were already populated and nothing was added.
                DataBuffersChanged?.Invoke(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Returns the static list itself, so callers see later additions and clearing, and any
        /// change a caller makes alters the shared cache.
        /// </summary>
        public IList<SeriesBuffer<double>> GetTemperatureDataCacheBuffers()
        { 
            return temperatureDataBuffers;
        }

        public IList<SeriesBuffer<double>> GetTofDataCacheBuffers()
        {
            return tofDataBuffers;
        }

        /// <summary>
        /// Returned as the live collection, so a bound view can track Clear calls through its
        /// notifications.
        /// </summary>
        public ObservableCollection<SeriesBuffer<double>> GetCpuDataCacheBuffers()
        {
            return cpuDataBuffers;
        }

        /// <summary>
        /// Leaves all three lists empty. InitializeDataBuffers will then build new buffers, because
        /// its empty-list checks pass again.
        /// </summary>
        public void ClearDataBuffers()
        {
            // Stops every buffer first, because once the lists are cleared StopCapturingAll can no
            // longer reach the removed buffers.
            StopCapturingAll();

            temperatureDataBuffers.Clear();
            tofDataBuffers.Clear();
            cpuDataBuffers.Clear();

            DataBuffersChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Order is temperature, then TOF, then CPU; an empty list makes its step a no-op.
        /// </summary>
        public void StartCapturingAll()
        {
            temperatureDataBuffers.ForEach(b => b.Start());
            tofDataBuffers.ForEach(b => b.Start());
            // ObservableCollection has no ForEach method, so the CPU buffers are walked with a
            // loop.
            foreach (SeriesBuffer<double> cpu in cpuDataBuffers)
            {
                cpu.Start();
            }
        }

        /// <summary>
        /// Same fan-out and order as StartCapturingAll, calling Pause on each buffer.
        /// </summary>
        public void PauseCapturingAll()
        {
            temperatureDataBuffers.ForEach(b => b.Pause());
            tofDataBuffers.ForEach(b => b.Pause());
            foreach (SeriesBuffer<double> cpu in cpuDataBuffers)
            {
                cpu.Pause();
            }
        }

        /// <summary>
        /// Also called by ClearDataBuffers before the lists are emptied.
        /// </summary>
        public void StopCapturingAll()
        {
            temperatureDataBuffers.ForEach(b => b.Stop());
            tofDataBuffers.ForEach(b => b.Stop());
            foreach (SeriesBuffer<double> cpu in cpuDataBuffers)
            {
                cpu.Stop();
            }
        }
    }
}
