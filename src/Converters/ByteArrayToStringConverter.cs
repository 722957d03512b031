/*
 * Turns a byte array into space-separated hexadecimal text for display in a one-way WPF binding.
 * Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelneVia.UltrasonicEvalSoftware.Converters
{
    public class ByteArrayToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is byte[] arrValue)
            {
                // BitConverter writes each byte as two uppercase hex digits joined by dashes, so
                // {0x0A, 0xFF} becomes "0A-FF" and then "0A FF".
                return BitConverter.ToString(arrValue).Replace("-", " ");
            }
            // A non-array value, including null, leaves the binding target unchanged.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
