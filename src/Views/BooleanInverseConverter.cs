/*
 * Binding converter that negates a bool in both directions, so true becomes false and false
 * becomes true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace UValueCalculator.Views
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BooleanInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return !b;
            }
            // Null or any non-bool value yields false rather than an error.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return !b;
            }
            return false;
        }
    }
}
