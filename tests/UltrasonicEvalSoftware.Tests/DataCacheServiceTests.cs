/*
 * Checks DataCacheService against an AS6031 opened by TestDevice. It covers which graph buffers
 * the service names for a device, that capturing appends one point per MeasurementUpdate until
 * paused, and that clearing empties both buffer lists. Each test instance counts the
 * DataBuffersChanged raises in changes, so a test can assert how many times the service announced
 * a buffer change.
 */
using System.Linq;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Services;
using TelneVia.Usb;
using Xunit;

namespace TelneVia.UltrasonicEvalSoftware.Tests
{
    public class DataCacheServiceTests
    {
        private readonly DataCacheService service = new DataCacheService();
        private readonly AS6031 device = TestDevice.Open();
        private int changes;

        public DataCacheServiceTests()
        {
            // The buffers are static: start each test from none
            service.ClearDataBuffers();
            // Subscribing after the clear above keeps that clear's event out of changes, so each
            // test counts only the events raised by its own calls.
            service.DataBuffersChanged += (s, e) => changes++;
        }

        [Fact]
        public void InitializeDataBuffersNamesTheGraphsBuffers()
        {
            // The null device goes first; since changes must end at 1, only one of these two calls
            // may raise DataBuffersChanged.
            service.InitializeDataBuffers(null);
            service.InitializeDataBuffers(device);

            Assert.Equal(new[]
            {
                Strings.GraphsTypeTemperatureTref, Strings.GraphsTypeTemperatureTcold, Strings.GraphsTypeTemperatureThot,
                Strings.GraphsTypeTemperatureRatioColdRef, Strings.GraphsTypeTemperatureRatioHotRef,
                Strings.GraphsTypeTemperatureCold, Strings.GraphsTypeTemperatureHot, Strings.GraphsTypeTemperatureInternal
            }, service.GetTemperatureDataCacheBuffers().Select(b => b.ToString()));
            // The TOF buffers come in this order: the three sum averages, then up hits 0, 3 and 6,
            // then down hits 0, 3 and 6. The capture test below builds its expected values in the
            // same order and compares them index by index.
            Assert.Equal(new[]
            {
                Strings.GraphsTypeTofSumAvgUp, Strings.GraphsTypeTofSumAvgDown, Strings.GraphsTypeTofDiffAvg,
                Strings.GraphsTypeTofUp0, Strings.GraphsTypeTofUp3, Strings.GraphsTypeTofUp6,
                Strings.GraphsTypeTofDown0, Strings.GraphsTypeTofDown3, Strings.GraphsTypeTofDown6
            }, service.GetTofDataCacheBuffers().Select(b => b.ToString()));
            Assert.Equal(1, changes);
        }

        [Fact]
        public void CapturingAppendsEachMeasurementUntilPaused()
        {
            service.InitializeDataBuffers(device);
            Assert.True(device.SetupMeasurement());
            service.StartCapturingAll();
            device.MeasurementUpdate();
            device.MeasurementUpdate();
            // These values are read after the second update and before pausing, so they are the
            // last point the buffers should hold.
            AS6031.TofDataBuffer tof = device.FrontendDataBufferTOF;
            double[] current =
            {
                tof.FDB_US_TOF_SUM_OF_ALL_U_AVG, tof.FDB_US_TOF_SUM_OF_ALL_D_AVG, tof.FDB_US_TOF_SUM_OF_ALL_DIFF_AVG,
                tof.FDB_US_TOF_0_U, tof.FDB_US_TOF_3_U, tof.FDB_US_TOF_6_U, tof.FDB_US_TOF_0_D, tof.FDB_US_TOF_3_D, tof.FDB_US_TOF_6_D
            };
            service.PauseCapturingAll();
            // This update comes after the pause. End staying at 2 and Data[1] matching the
            // snapshot show that it appended nothing.
            device.MeasurementUpdate();

            var buffers = service.GetTofDataCacheBuffers();
            Assert.All(buffers, b => Assert.Equal(2, b.End));
            Assert.Equal(current, buffers.Select(b => b.Data[1]));
        }

        [Fact]
        public void ClearDataBuffersEmptiesThem()
        {
            service.InitializeDataBuffers(device);
            // Reset here so that only the ClearDataBuffers call below is counted.
            changes = 0;

            service.ClearDataBuffers();

            Assert.Empty(service.GetTemperatureDataCacheBuffers());
            Assert.Empty(service.GetTofDataCacheBuffers());
            Assert.Equal(1, changes);
        }
    }
}
