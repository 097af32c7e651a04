/*
 * Supports inspect mode in the 2D viewer: left-button presses and drags store the viewer position
 * in InspectorPoint and move a cross-shaped marker there. InspectorPoint raises PropertyChanged,
 * and the inspection window's x, y, latitude, longitude and colour are bound to it through
 * converters, so they update when the point changes or the viewer redraws. The window is made on
 * the first inspecting click and reused; closing it or leaving inspect mode only hides the window
 * and marker. Dispose unhooks the data model, removes the marker and truly closes the window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Inspect mode: a left click (or drag) picks the viewer position whose pixel, colour and
    /// lat/long the inspection window shows, and a cross marks it. Leaving the mode hides both.
    /// </summary>
    public class InspectorOverlay : LTIViewer.Overlay, INotifyPropertyChanged
    {
        private Canvas m_canvas;
        private DataModel m_dataModel;
        private MainWindow m_main;
        /// <summary>
        /// Null until the first inspecting click; from then on the same instance is shown and
        /// hidden.
        /// </summary>
        private InspectionWindow m_window;
        private Path m_marker;
        private Point m_inspectorPoint;

        /// <summary>
        /// The mask asks the viewer for left-button presses, drags and redraw notices, which the
        /// three overrides below handle.
        /// </summary>
        public InspectorOverlay(Canvas canvas, LTIMultiImageStageViewer viewer, DataModel dataModel, MainWindow main)
            : base(LTIOverlayMask.LTI_OVERLAY_HANDLES_LEFTMOUSEBUTTONDOWN | LTIOverlayMask.LTI_OVERLAY_HANDLES_MOUSEDRAG | LTIOverlayMask.LTI_OVERLAY_WANTS_REDRAW_NOTIFICATION)
        {
            m_canvas = canvas;
            m_dataModel = dataModel;
            m_main = main;

            m_marker = new Path();
            // A 12-pixel cross centred on (0,0), so setting the path's Canvas.Left and Top to the
            // point puts its centre on the point.
            m_marker.Data = Geometry.Parse("M -6,0 L 6,0 M 0,-6 L 0,6");
            m_marker.Stroke = (Brush)m_canvas.FindResource("measurementPointColor");
            m_marker.StrokeThickness = 2;
            // Not hit-testable, so mouse input over the cross passes through to what lies under
            // it.
            m_marker.IsHitTestVisible = false;
            m_marker.Visibility = Visibility.Hidden;
            m_canvas.Children.Add(m_marker);

            // Removed again in Dispose.
            m_dataModel.PropertyChanged += DataModel_PropertyChanged;
        }

        /// <summary>
        /// The inspected position in viewer pixels. The window's x and y edit it through
        /// ConversionUtils, which reads it back.
        /// </summary>
        public Point InspectorPoint
        {
            get { return m_inspectorPoint; }
            set
            {
                m_inspectorPoint = value;
                Canvas.SetLeft(m_marker, value.X);
                Canvas.SetTop(m_marker, value.Y);
                // Raised on every set, even with an unchanged value, so all bindings re-run their
                // converters; typed x and y values come back through this setter too.
                NotifyPropertyChanged("InspectorPoint");
            }
        }

        public override bool onMouseDown(LTIGeomIntPoint viewerPos, uint flags)
        {
            // Returning false leaves the press unclaimed by this overlay.
            if (!inspecting(flags))
            {
                return false;
            }
            InspectorPoint = new Point(viewerPos.x, viewerPos.y);
            showWindow();
            return true;
        }

        public override bool onMouseDragged(LTIGeomIntPoint viewerPos, uint flags)
        {
            if (!inspecting(flags))
            {
                return false;
            }
            // A drag only moves the point; the window is shown by the press that started it.
            InspectorPoint = new Point(viewerPos.x, viewerPos.y);
            return true;
        }

        /// <summary>
        /// After a redraw another pixel may lie under the same viewer position.
        /// </summary>
        public override void onDraw(LTIGeomIntRect viewerRect)
        {
            // Skipped while the window is hidden; re-raising the same point makes the bound
            // converters read the pixel now under it.
            if (m_window != null && m_window.IsVisible)
            {
                NotifyPropertyChanged("InspectorPoint");
            }
        }

        private bool inspecting(uint flags)
        {
            // Needs both inspect mode and the lowest bit of flags; without either the event is not
            // taken.
            return m_dataModel.CurrentUIMode == LTIViewerAction.LTI_VIEWERACTION_INSPECT && (flags & 1u) != 0;
        }

        /// <summary>
        /// Only one window is ever made; closing it hides it.
        /// </summary>
        private void showWindow()
        {
            if (m_window == null)
            {
                m_window = new InspectionWindow(m_dataModel);
                m_window.Owner = m_main;
                // x and y each get their own converter, which maps the point to image coordinates
                // and back through ConversionUtils; the parameter picks the axis.
                bind(InspectionWindow.xCursorProperty, new PixelPositionToIntConverter(ConversionUtils.pointToImgCoord, m_dataModel, ConversionUtils.imgCoordToViewerPoint), "x");
                bind(InspectionWindow.yCursorProperty, new PixelPositionToIntConverter(ConversionUtils.pointToImgCoord, m_dataModel, ConversionUtils.imgCoordToViewerPoint), "y");
                // Latitude, longitude and colour are display-only, so they pass no parameter and
                // bind one way.
                bind(InspectionWindow.LatitudeProperty, new PixelPositionToStringConverter(ConversionUtils.pointToLatitude), null);
                bind(InspectionWindow.LongitudeProperty, new PixelPositionToStringConverter(ConversionUtils.pointToLongitude), null);
                bind(InspectionWindow.ColorProperty, new PixelPositionToStringConverter(ConversionUtils.pointToRGB), null);
                m_window.Closing += Window_Closing;
            }
            // Run on every inspecting click, so a hidden window and marker reappear.
            m_marker.Visibility = Visibility.Visible;
            m_window.Show();
        }

        private void bind(DependencyProperty property, IValueConverter converter, string parameter)
        {
            // The path must match the name passed to NotifyPropertyChanged, or the bindings never
            // refresh.
            Binding binding = new Binding("InspectorPoint");
            binding.Source = this;
            binding.Converter = converter;
            binding.ConverterParameter = parameter;
            // x and y are typed in the window and move the point.
            binding.Mode = parameter == null ? BindingMode.OneWay : BindingMode.TwoWay;
            m_window.SetBinding(property, binding);
        }

        private void hide()
        {
            m_marker.Visibility = Visibility.Hidden;
            if (m_window != null)
            {
                m_window.Hide();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window for reuse; it is only really closed in Dispose, after
            // this handler is detached.
            e.Cancel = true;
            hide();
        }

        private void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any switch away from inspect hides both; returning to inspect shows them again on
            // the next click.
            if (e.PropertyName == "CurrentUIMode" && m_dataModel.CurrentUIMode != LTIViewerAction.LTI_VIEWERACTION_INSPECT)
            {
                hide();
            }
        }

        public override void Dispose()
        {
            m_dataModel.PropertyChanged -= DataModel_PropertyChanged;
            m_canvas.Children.Remove(m_marker);
            if (m_window != null)
            {
                // Detached first, otherwise Window_Closing would cancel this Close.
                m_window.Closing -= Window_Closing;
                m_window.Close();
            }
            base.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
    }
}
