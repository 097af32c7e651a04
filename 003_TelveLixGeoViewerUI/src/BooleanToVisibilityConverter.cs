/*
 * Maps a boolean or nullable boolean binding value to Visible or Collapsed, and maps a Visibility
 * back to a boolean. An optional parameter, read as boolean text, flips the mapping the same way
 * in both directions, so "True" gives Collapsed for true and Visible for false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Takes a boolean and returns System.Windows.Visibility visibility based
    /// on user defined parameter.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(
              object value,
              Type targetType,
              object parameter,
              CultureInfo culture)
        {
            // Anything that is not a bool, including null or a nullable without a value, counts as
            // false and ends up Collapsed unless inverted.
            bool booleanValue = false;

            if (value is bool) {
                booleanValue = (bool) value;
            }
            else if (value is bool?) {
                booleanValue = ((bool?) value).GetValueOrDefault();
            }

            // A non-null parameter must read "True" or "False" in any letter case, since
            // bool.Parse accepts nothing else.
            if (
                  (parameter != null) &&
                  bool.Parse((string) parameter)
                ) {
                booleanValue = !booleanValue;
            }

            return booleanValue ?
                Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Hidden and Collapsed both give false, as does any value that is not a Visibility.
            bool visibility =
                (value is Visibility) &&
                (Visibility) value == Visibility.Visible;

            if (
                  (parameter != null) &&
                  bool.Parse(parameter.ToString())
                ) {
                visibility = !visibility;
            }

            return visibility;            
        }
        #endregion // IValueConverter Members        
    }
}
