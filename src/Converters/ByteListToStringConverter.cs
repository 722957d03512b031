/*
 * Formats the first bound value, when it is a byte sequence, as space-separated hex pairs for
 * display, optionally skipping leading bytes and capping how many are shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TelneVia.UltrasonicEvalSoftware.Converters
{
    public class ByteListToStringConverter : IMultiValueConverter
    {
        #region Properties

        public int Skip { get; set; }
        public int Take { get; set; }

        #endregion Properties

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length > 0)
            {

                if (values[0] is IEnumerable<byte> byteList)
                {
                    if (Skip > 0)
                    {
                        byteList = byteList.Skip(Skip);
                    }

                    // Zero or negative Take means no limit; for example bytes 01 02 03 04 with
                    // Skip 1 and Take 2 give "02 03".
                    if (Take > 0 && byteList.Count() > Take)
                    {
                        byteList = byteList.Take(Take);
                    }

                    return BitConverter.ToString(byteList.ToArray()).Replace("-", " ");
                }
            }
            // Null, empty or non-byte input leaves the target value unchanged.
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Display only; edits cannot be parsed back into bytes.
            throw new NotSupportedException();
        }
    }
}
