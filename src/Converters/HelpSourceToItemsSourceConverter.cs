/*
 * Splits a help string into a list of TextBlock elements for display in a one-way binding. Each
 * piece that starts at a '[' is cut at ']' into a headline and a body paragraph. The two styles
 * are read from the application resources on every conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TelneVia.UltrasonicEvalSoftware.Converters
{
    public class HelpSourceToItemsSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string helpSource)
            {
                Style headlineStyle = (Style)Application.Current.Resources["HelpTextHeadline"];
                Style textStyle = (Style)Application.Current.Resources["HelpText"];

                List<TextBlock> items = new List<TextBlock>();

                // Example: "Intro[Title]Body" gives "Intro" as plain text, then "Title" as a
                // headline and "Body" as text. Empty pieces from adjacent brackets are dropped.
                foreach (string item in helpSource.Split(new[] { '[' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] split = item.Split(new[] { ']' }, StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length == 2)
                    {
                        items.Add(new TextBlock() { Text = split[0].Trim(), Style = headlineStyle });
                        items.Add(new TextBlock() { Text = split[1].Trim(), Style = textStyle });
                    }
                    else
                    {
                        // A piece without exactly two non-empty parts, such as "Title]" or
                        // "a]b]c", is shown whole as body text, with its brackets kept.
                        items.Add(new TextBlock() { Text = item.Trim(), Style = textStyle });
                    }
                }

                return items;
            }
            // A non-string value, including null, leaves the binding target unchanged.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
