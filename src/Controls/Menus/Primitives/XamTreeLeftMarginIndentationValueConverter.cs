using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Infragistics.Controls.Menus.Primitives
{
    /// <summary>
    /// An IValueConverter used to convert the indentation level of a XamTreeItem to a
    /// Thickness value, which can then be bound to a margin property.
    /// </summary>
    public class XamTreeLeftMarginIndentationValueConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Left indent equals level times the numeric parameter. For example, level 3 with
        /// parameter "16" gives Thickness(48,0,0,0). The parameter is parsed with the current
        /// culture, not the culture argument, and a non-numeric string throws. Any other value or
        /// parameter type gives a zero Thickness.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Int32 && parameter is String)
            {
                Int32 indentationLevel = (Int32)value;

                Double indentationLevelMultiplier = Double.Parse(parameter.ToString(), CultureInfo.CurrentCulture);

                return new Thickness(indentationLevel * indentationLevelMultiplier, 0.0, 0.0, 0.0);
            }

            return new Thickness();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
