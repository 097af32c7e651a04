/*
 * Two IValueConverter adapters wrap delegates so that the static ConversionUtils helpers can drive
 * WPF bindings. The string converter works one way only, while the int converter converts back
 * only when it is given an int-to-point delegate.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    public class PixelPositionToStringConverter : IValueConverter
    {
        public delegate string pointToString(Point p);

        private pointToString m_convert;

        public PixelPositionToStringConverter(pointToString p2s)
        {
            m_convert = p2s;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a Point, because the unboxing cast throws for anything else.
            return m_convert((Point)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PixelPositionToIntConverter : IValueConverter
    {
        public delegate int pointToInt(Point p, object parameter);

        public delegate Point intToPoint(int d, object parameter);

        private pointToInt m_convert;

        private intToPoint m_convertBack;

        private DataModel m_dataModel;

        public PixelPositionToIntConverter(pointToInt p2d, DataModel dm)
        {
            m_convert = p2d;
            m_dataModel = dm;
            m_convertBack = null;
        }

        /// <summary>
        /// The d2p delegate receives the same converter parameter as p2d, such as "x" or "y".
        /// </summary>
        public PixelPositionToIntConverter(pointToInt p2d, DataModel dm, intToPoint d2p)
        {
            m_convert = p2d;
            m_dataModel = dm;
            m_convertBack = d2p;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return m_convert((Point)value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a back delegate the binding can only flow from source to target.
            if (m_convertBack != null)
            {
                // The value must arrive as a boxed int.
                return m_convertBack((int)value, parameter);
            }
            throw new System.NotImplementedException();
        }
    }
}
