using System;
using System.ComponentModel;
using System.Globalization;

namespace Infragistics
{
    /// <summary>
    /// Converts a nullable enum from and to its member's name, so that XAML can set it as text.
    /// An empty string gives null.
    /// </summary>
    /// <typeparam name="T">The enum type.</typeparam>
    public class NullableEnumTypeConverter<T> : TypeConverter where T : struct
    {
        /// <summary>
        /// Returns true for a string.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns true for a string.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Gives null for an empty string, else the member of T of that name, case ignored.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;

            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            if (text.Length == 0)
            {
                return null;
            }

            return Enum.Parse(typeof(T), text, true);
        }

        /// <summary>
        /// Gives the member's name, or an empty string for null.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return value == null ? string.Empty : value.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
