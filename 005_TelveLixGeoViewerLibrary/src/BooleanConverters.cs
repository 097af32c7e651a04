/*
 * Two WPF binding converters: one inverts a bool for a nullable IsChecked target, and the other
 * maps a bool to Visible or Collapsed, optionally inverted by a "true"/"false" string parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace TelveLix.GeoViewer.Library
{
  [ValueConversion( typeof( bool ), typeof( Nullable<bool> ) )]
  public class InverseBooleanToIsCheckedConverter : IValueConverter
  {
    public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
    {
      // Only a bool? target is accepted; any other target type throws before the value is read.
      if( targetType != typeof( Nullable<bool> ) )
        throw new InvalidOperationException( "The target must be a nullable boolean" );

      return !(bool)value;
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
    {
      Nullable<bool> val = (Nullable<bool>)value;
      // An indeterminate (null) check state converts back to true, the same result as an unchecked
      // box.
      return val.HasValue ? !val : true;
    }
  }

  [ValueConversion( typeof( bool ), typeof( Visibility ) )]
  public sealed class BooleanToVisibilityConverter : IValueConverter
  {
    public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture
        )
    {
      // Any value that is not a bool counts as false, so it ends up Collapsed unless the parameter
      // inverts it.
      bool visible = false;

      if( value is bool )
        visible = ( bool )value;
      else if( value is Nullable<bool> )
        visible = ( ( Nullable<bool> )value ).GetValueOrDefault();

      // Convert casts the parameter to string, and bool.Parse must accept it; "True" inverts the
      // result, so true becomes Collapsed.
      if( parameter != null && bool.Parse( ( string )parameter ) )
        visible = !visible;

      if( visible )
        return Visibility.Visible;
      else
        return Visibility.Collapsed;
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture
        )
    {
      bool visible = value is Visibility && ( Visibility )value == Visibility.Visible;
      if( parameter != null && bool.Parse( parameter.ToString() ) )
        visible = !visible;

      return visible;
    }
  }
}
