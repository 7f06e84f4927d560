/*
 * Converts a bound value into a bool that is true unless the value is a ValidationError, so a
 * control bound to it is enabled only while no error is present. Only one-way use works, because
 * ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;


namespace Jaldalix._3DMaker.Converters
{
    [ValueConversion(typeof(ValidationError), typeof(bool))]
    public class HasErrorToIsEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value and any object that is not a ValidationError both give true.
            return value as ValidationError == null;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
