/*
 * Converts a GradientModes value to a bool for bindings in which each control carries one mode
 * name as its ConverterParameter. The result is true when the bound mode matches that name, and
 * converting back returns the named mode.
 */
using System;

namespace TelveLix.LidarViewerLib
{
    [System.Windows.Data.ValueConversion(typeof(GradientModes), typeof(bool))]
    public class GradientModeToBoolean : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a boxed GradientModes. A null or different value throws instead of
            // returning false.
            GradientModes mode = (GradientModes)value;

            // The parameter must be a string naming a GradientModes member, matched
            // case-sensitively. A null parameter or an unknown name makes Enum.Parse throw.
            GradientModes parmMode = (GradientModes)Enum.Parse(typeof(GradientModes), (string)parameter);

            return mode == parmMode;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When value is false nothing is written back. Otherwise the parameter's mode is returned.
            if (value is bool && !(bool)value)
                return System.Windows.Data.Binding.DoNothing;
            return (GradientModes)Enum.Parse(typeof(GradientModes), (string)parameter);
        }
    }
}
