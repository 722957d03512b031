// Stand-in for the maker's TelneVia.Usb driver library: the frontend data buffers filled by each measurement,
// the series buffers the graphs sample from them, and the CSV data logger.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TelneVia.Usb
{
    public partial class AS6031
    {
        private static void Assign(IReadOnlyList<FDBItem> items, IEnumerable<double> values)
        {
            int i = 0;
            foreach (double value in values)
            {
                items[i++].Value = value;
            }
        }

        /// <summary>
        /// A result value of the frontend data buffer
        /// </summary>
        public class FDBItem : NotifyPropertyChangedBase
        {
            private double value;

            internal FDBItem(string name, string unit, int tag)
            {
                Name = name;
                Unit = unit;
                Tag = tag;
            }

            public string Name { get; }

            public double Value
            {
                get => value;
                internal set => SetField(ref this.value, value);
            }

            public string Unit { get; }

            /// <summary>
            /// Group of the item: direction (0 up, 1 down, 2 difference) or temperature measurement (1, 2)
            /// </summary>
            public int Tag { get; }
        }

        /// <summary>
        /// A raw result word of the frontend data buffer
        /// </summary>
        public class FDBItemUint : NotifyPropertyChangedBase
        {
            private uint value;

            internal FDBItemUint(string name, int tag)
            {
                Name = name;
                Tag = tag;
            }

            public string Name { get; }

            public uint Value
            {
                get => value;
                internal set => SetField(ref this.value, value);
            }

            public int Tag { get; }
        }

        /// <summary>
        /// Base of the buffers whose named values notify after each update
        /// </summary>
        public abstract class FrontendDataBuffer : NotifyPropertyChangedBase
        {
            protected void OnValuesChanged()
            {
                foreach (PropertyInfo property in GetType().GetProperties().Where(p => p.PropertyType.IsValueType))
                {
                    OnPropertyChanged(property.Name);
                }
            }
        }

        /// <summary>
        /// Times of flight in seconds: the averages of the summed hits, then hit 0-7 up, down and difference
        /// </summary>
        public class TofDataBuffer : FrontendDataBuffer
        {
            internal TofDataBuffer()
            {
                var items = new List<FDBItem>
                {
                    new FDBItem("TOF_SUM_OF_ALL_U_AVG", "s", 0),
                    new FDBItem("TOF_SUM_OF_ALL_D_AVG", "s", 1),
                    new FDBItem("TOF_SUM_OF_ALL_DIFF_AVG", "s", 2),
                    new FDBItem("TOF_SUM_OF_ALL_SUM_AVG", "s", 3)
                };
                for (int i = 0; i < 8; i++)
                {
                    items.AddRange(new[] { new FDBItem($"TOF_{i}_U", "s", 0), new FDBItem($"TOF_{i}_D", "s", 1), new FDBItem($"TOF_{i}_DIFF", "s", 2) });
                }
                Data = items;
            }

            public IReadOnlyList<FDBItem> Data { get; }

            public double FDB_US_TOF_SUM_OF_ALL_U_AVG => Data[0].Value;
            public double FDB_US_TOF_SUM_OF_ALL_D_AVG => Data[1].Value;
            public double FDB_US_TOF_SUM_OF_ALL_DIFF_AVG => Data[2].Value;
            public double FDB_US_TOF_0_U => Data[4].Value;
            public double FDB_US_TOF_3_U => Data[13].Value;
            public double FDB_US_TOF_6_U => Data[22].Value;
            public double FDB_US_TOF_0_D => Data[5].Value;
            public double FDB_US_TOF_3_D => Data[14].Value;
            public double FDB_US_TOF_6_D => Data[23].Value;

            internal void Update(uint[] fdb, double scale, int hits)
            {
                double up = fdb[0] * scale / hits;
                double down = fdb[4] * scale / hits;
                var values = new List<double> { up, down, up - down, up + down };
                for (int i = 0; i < 8; i++)
                {
                    values.AddRange(new[] { fdb[8 + i] * scale, fdb[16 + i] * scale, (fdb[8 + i] - (double)fdb[16 + i]) * scale });
                }
                Assign(Data, values);
                OnValuesChanged();
            }
        }

        /// <summary>
        /// Amplitudes in mV and first hit pulse width ratios, up and down
        /// </summary>
        public class AmplitudeDataBuffer
        {
            public IReadOnlyList<FDBItem> Data { get; } = new[]
            {
                new FDBItem("AM_U", "mV", 0),
                new FDBItem("AM_D", "mV", 1),
                new FDBItem("PW_U", "", 0),
                new FDBItem("PW_D", "", 1)
            };

            internal void Update(uint[] fdb)
            {
                Assign(Data, new[] { fdb[2] / 1000.0, fdb[6] / 1000.0, fdb[1] / 128.0, fdb[5] / 128.0 });
            }
        }

        /// <summary>
        /// 2-wire PT1000 temperature measurements 1 and 2 (tags): raw discharge times and the calculated values
        /// </summary>
        public class TemperatureDataBuffer : FrontendDataBuffer
        {
            private static readonly string[] rawNames = { "T_R", "T_C", "T_H", "T_I" };
            private static readonly string[] calculatedNames = { "RC_RREF", "RH_RREF", "TemperatureCold", "TemperatureHot", "TI" };

            internal TemperatureDataBuffer()
            {
                RawData = new[] { 1, 2 }.SelectMany(t => rawNames.Select(n => new FDBItemUint($"TPM{t}_{n}", t))).ToList();
                CalculatedData = new[] { 1, 2 }.SelectMany(t => calculatedNames.Select((n, i) => new FDBItem($"TPM{t}_{n}", (i < 2) ? "" : "°C", t))).ToList();
            }

            public IReadOnlyList<FDBItemUint> RawData { get; }

            public IReadOnlyList<FDBItem> CalculatedData { get; }

            public uint TPM1_T_R => RawData[0].Value;
            public uint TPM1_T_C => RawData[1].Value;
            public uint TPM1_T_H => RawData[2].Value;
            public double TPM1_RC_RREF => CalculatedData[0].Value;
            public double TPM1_RH_RREF => CalculatedData[1].Value;
            public double TPM1_TemperatureCold => CalculatedData[2].Value;
            public double TPM1_TemperatureHot => CalculatedData[3].Value;
            public double TPM1_TI => CalculatedData[4].Value;

            internal void Update(uint[] fdb)
            {
                var values = new List<double>();
                for (int m = 0; m < 2; m++)
                {
                    int r = 0x18 + 4 * m;
                    double cold = fdb[r + 1] / (double)fdb[r];
                    double hot = fdb[r + 2] / (double)fdb[r];
                    values.AddRange(new[] { cold, hot, Pt1000Temperature(cold), Pt1000Temperature(hot), (fdb[r + 3] == 0) ? 0 : fdb[r + 3] / 1000.0 - 273.15 });
                }
                for (int i = 0; i < RawData.Count; i++)
                {
                    RawData[i].Value = fdb[0x18 + i];
                }
                Assign(CalculatedData, values);
                OnValuesChanged();
            }

            private static double Pt1000Temperature(double ratio)
            {
                const double a = 3.9083e-3, b = -5.775e-7;
                return (ratio > 0) ? (-a + Math.Sqrt(a * a - 4 * b * (1 - ratio))) / (2 * b) : 0;
            }
        }

        /// <summary>
        /// Samples a source property into a ring buffer while started
        /// </summary>
        public class SeriesBuffer<T> : NotifyPropertyChangedBase
        {
            private readonly string name;
            private readonly object source;
            private readonly string propertyName;
            private readonly uint size;
            private T[] data;
            private bool running;

            public SeriesBuffer(string name, object source, string propertyName, uint bufferSize)
            {
                this.name = name;
                this.source = source;
                this.propertyName = propertyName;
                size = bufferSize;
                ((INotifyPropertyChanged)source).PropertyChanged += Source_PropertyChanged;
            }

            public T[] Data => data ??= new T[size];

            /// <summary>
            /// Index of the next sample; wraps to 0 at the end of Data
            /// </summary>
            public int End { get; set; }

            public int ObserverCount { get; set; }

            public void Start()
            {
                running = true;
            }

            public void Pause()
            {
                running = false;
            }

            /// <summary>
            /// Stops sampling; the next start begins at index 0
            /// </summary>
            public void Stop()
            {
                Pause();
                End = 0;
            }

            public override string ToString()
            {
                return name;
            }

            private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (running && (e.PropertyName == propertyName))
                {
                    if (End >= Data.Length)
                    {
                        End = 0;
                    }
                    Data[End++] = (T)Convert.ChangeType(source.GetType().GetProperty(propertyName).GetValue(source), typeof(T));
                    OnPropertyChanged(nameof(Data));
                }
            }
        }

        /// <summary>
        /// Appends a CSV line of the results to Path after each measurement
        /// </summary>
        public class DataLogger : NotifyPropertyChangedBase
        {
            private string path;

            public string Path
            {
                get => path;
                set => SetField(ref path, value);
            }

            /// <summary>
            /// Logs the times of flight too
            /// </summary>
            public bool TOF { get; set; }

            public bool UseCommaAsDecimalSeparator { get; set; }

            public CultureInfo Locale { get; set; } = CultureInfo.InvariantCulture;

            internal void Append(AS6031 device)
            {
                if (string.IsNullOrWhiteSpace(Path))
                {
                    return;
                }

                var items = (TOF ? device.FrontendDataBufferTOF.Data : Enumerable.Empty<FDBItem>())
                    .Concat(device.FrontendDataBufferAM.Data)
                    .Concat(device.FrontendDataBufferTM2W.CalculatedData)
                    .ToList();
                var format = (NumberFormatInfo)Locale.NumberFormat.Clone();
                format.NumberDecimalSeparator = UseCommaAsDecimalSeparator ? "," : ".";
                string separator = UseCommaAsDecimalSeparator ? ";" : ",";

                if (!File.Exists(Path))
                {
                    File.AppendAllText(Path, string.Join(separator, items.Select(i => i.Name).Prepend("Time")) + Environment.NewLine);
                }
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                File.AppendAllText(Path, string.Join(separator, items.Select(i => i.Value.ToString("G9", format)).Prepend(time)) + Environment.NewLine);
            }
        }
    }
}
