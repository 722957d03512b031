// Stand-in for TelneVia.Common's enum converter: turns an enum type into items with their localized texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TelneVia.Common.Localization;

namespace TelneVia.Common.Converters
{
    /// <summary>
    /// Converts an enum System.Type to one EnumItem a member. The text is looked up under
    /// "&lt;declaring class or namespace&gt;.&lt;enum&gt;.&lt;member&gt;", falling back to the member name.
    /// </summary>
    public class EnumToItemsSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumType = (Type)value;
            string typeKey = string.Join(".", enumType.FullName.Replace('+', '.').Split('.').TakeLast(2));
            var items = new List<object>();
            foreach (Enum member in Enum.GetValues(enumType))
            {
                string key = $"{typeKey}.{member}";
                string text = LocalizationProvider.Localize(key);
                items.Add(new EnumItem(member, text == key ? member.ToString() : text));
            }
            return items;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class EnumItem
    {
        public EnumItem(object value, string text)
        {
            Value = value;
            Text = text;
        }

        public object Value { get; }

        public string Text { get; }
    }
}
