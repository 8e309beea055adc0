/*
 * Converts every value to an empty string, regardless of input, parameter or culture, and
 * converting back yields null.
 */
using System;
using System.Windows.Data;

namespace BELROREL.DIOS.Modules.ImageView.Converter
{
    public class ValueRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
