/*
 * Converts between bool and the configurable TrueString and FalseString values for data binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelveLix.GeoViewer.UI
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(string))]
    public class BooleanToStringConverter : IValueConverter
    {
        public string TrueString
        {
            get;
            set;
        }

        public string FalseString
        {
            get;
            set;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value becomes a null bool?, so GetValueOrDefault(false) picks
            // FalseString.
            return (value as bool?).GetValueOrDefault(false) ? TrueString : FalseString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = value as string;
            // Gives true only when the incoming string equals TrueString exactly; FalseString, any
            // other text or a non-string value gives false.
            return stringValue != null && stringValue.Equals(TrueString);
        }
        #endregion
    }
}
