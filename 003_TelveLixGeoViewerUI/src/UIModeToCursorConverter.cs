/*
 * Maps the viewer's current action mode to a mouse cursor for WPF bindings. The constructor loads
 * five custom cursors once from .cur files packed in the application's resource assembly and takes
 * the rest from the stock cursors. Convert then returns these cached instances rather than
 * creating new ones, and Dispose releases only the five loaded cursors, so the converter should
 * stay alive as long as any binding shows its cursors.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    ///     Converts a <see cref="LTIViewerAction" /> to a
    ///     <see cref="Cursor" />
    /// </summary>
    public class UIModeToCursorConverter : IValueConverter, IDisposable
    {
        public UIModeToCursorConverter()
        {
            var resourcebase = string.Format(
                "pack://application:,,,/{0};component/Resources/", System.Windows.Application.ResourceAssembly.GetName().Name);
            m_hand =
                new Cursor(
                    System.Windows.Application.GetResourceStream(new Uri(resourcebase + "hand.cur")).Stream);
            m_zoom =
                new Cursor(
                    System.Windows.Application.GetResourceStream(new Uri(resourcebase + "zoom.cur")).Stream);
            m_zoomin =
                new Cursor(
                    System.Windows.Application.GetResourceStream(new Uri(resourcebase + "zoomin.cur")).Stream);
            m_zoomout =
                new Cursor(
                    System.Windows.Application.GetResourceStream(new Uri(resourcebase + "zoomout.cur")).Stream);
            m_select =
                new Cursor(
                    System.Windows.Application.GetResourceStream(new Uri(resourcebase + "select.cur")).Stream);
            // These are shared system cursors, so Dispose leaves them alone.
            m_measure = Cursors.Cross;
            m_arrow = Cursors.Arrow;
            m_removePoint = Cursors.No;
        }

        private Cursor m_hand;

        private Cursor m_zoom;

        private Cursor m_zoomin;

        private Cursor m_zoomout;

        private Cursor m_select;

        private Cursor m_measure;

        private Cursor m_arrow;

        private Cursor m_removePoint;

        #region IValueConverter Members

        /// <summary>
        ///     Provides a custom logic routine to convert a value from a backend
        ///     provider format (Action) to a user-interface format (Cursor).
        /// </summary>
        /// <param name="value">A <see cref="LTIViewerAction" />.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>
        ///     An appropriate <see cref="Cursor">Cursor</see>.
        /// </returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The unboxing cast needs value to be a boxed LTIViewerAction or its underlying
            // integer; a null or an unrelated type throws here rather than reaching the default
            // branch.
            switch ((LTIViewerAction) value)
            {
                // Both pan modes share the hand cursor, just as both measure modes below share the
                // cross.
                case LTIViewerAction.PAN:
                case LTIViewerAction.HDPAN:
                    return m_hand;
                case LTIViewerAction.FIXEDZOOM:
                    return m_zoom;
                case LTIViewerAction.ZOOMIN:
                    return m_zoomin;
                case LTIViewerAction.ZOOMOUT:
                    return m_zoomout;
                case LTIViewerAction.SELECT:
                    return m_select;
                case LTIViewerAction.MEASURE:
                case LTIViewerAction.MEASURELINE:
                    return m_measure;
                case LTIViewerAction.NAVIGATIONMODE:
                    return m_arrow;
                case LTIViewerAction.REMOVEPOINTMODE:
                    return m_removePoint;
                // Any action without its own case shows the standard arrow.
                default:
                    return Cursors.Arrow;
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Conversion runs one way only, so a two-way binding on this converter throws here.
            throw new NotImplementedException();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// With disposing true, the five cursors built from resource streams are released; with
        /// false, nothing is touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_hand.Dispose();
                m_zoom.Dispose();
                m_zoomin.Dispose();
                m_zoomout.Dispose();
                m_select.Dispose();
            }
        }

        /// <summary>
        ///     Implements IDispsable method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
