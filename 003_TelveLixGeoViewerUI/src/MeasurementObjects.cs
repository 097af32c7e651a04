/*
 * Builds the WPF shapes for an on-screen measurement and sends their input to a shared
 * MeasurementOverlayDispatch. Points are drawn as grip Paths, each segment is a line Path between
 * two points, and the area is a polygon; the dispatch creates these shapes and removes them from
 * the canvas on Dispose. A point's viewer position is stored in its grip's EllipseGeometry center.
 * Setting that position moves the end of the point's own segment and asks the dispatch to move the
 * next segment. Geo and viewer positions only change together when one of the two Sync methods is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// A value converter that returns a visibiltiy of collapsed if it gets a null string, or visible otherwise.
    /// Refer to:  http://msdn.microsoft.com/en-us/library/7h9bszxx(v=vs.95).aspx
    /// </summary>
    public class StringToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Any non-null value gives Visible, even an empty string, and only null gives Collapsed;
        /// targetType, parameter and culture are never read.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // ignore the targetType that we're given.
            if (value == null)
            {
                return System.Windows.Visibility.Collapsed;
            }
            else
            {
                // string not null.
                return System.Windows.Visibility.Visible;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The converter works in one direction only, so any binding that writes back through
            // it throws.
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// A line between two measurement points; it owns only its Path, not the two grips.
    /// </summary>
    public class MeasurementSegment : IDisposable
    {
        MeasurementOverlayDispatch m_localDispatch = null;

        public Path Segment { get; private set; }
        public MeasurementPoint Grip1 { get; private set; }
        public MeasurementPoint Grip2 { get; private set; }

        public void Dispose()
        {
            // Only the line is removed; both grips stay on the canvas and must be disposed by
            // their own point.
            if (m_localDispatch != null)
            {
                m_localDispatch.RemoveFromCanvas(Segment);
            }
        }

        public MeasurementSegment(MeasurementOverlayDispatch dispatch,
            MeasurementPoint v1, MeasurementPoint v2)
        {
            m_localDispatch = dispatch;

            Grip1 = v1;
            Grip2 = v2;

            if (m_localDispatch != null)
            {
                // With a null dispatch no Path is made and Segment stays null. The owning point's
                // ViewerPoint setter treats this line's EndPoint as its own position, so the
                // owning point is passed as v2, as in both places this file builds a segment.
                Segment = m_localDispatch.CreateSegmentPath(v1.ViewerPoint, v2.ViewerPoint);
            }
        }

    }

    /// <summary>
    /// One measurement vertex: a focusable grip, its geo coordinate, and the segment that joins it
    /// back to the point before it.
    /// </summary>
    public class MeasurementPoint : IDisposable
    {
        /// <summary>Reference to the dispatch object that manages overlay objects.</summary>
        MeasurementOverlayDispatch m_localDispatch = null;

        public LTIGeomDblPoint GeoPoint { get; set; }
        public Path Grip { get; private set; }
        public MeasurementSegment PrecedingSegment { get; private set; }

        /// <summary>The foreground view point associated with this overlay object.</summary>
        public Point ViewerPoint
        {
            get
            {
                // The grip geometry is the only place the viewer position is stored, so reading it
                // requires Grip.Data to be an EllipseGeometry.
                return ((Grip.Data as EllipseGeometry).Center);
            }

            set
            {
                (Grip.Data as EllipseGeometry).Center = value;
                if (PrecedingSegment != null)
                {
                    (PrecedingSegment.Segment.Data as LineGeometry).EndPoint = value;
                }
                // The segment that starts at this point belongs to the next point, so the dispatch
                // has to move it.
                m_localDispatch.UpdateFollowingSegment(this, value);
            }
        }

        /// <summary>
        /// IsHover and IsDrag are set from outside this class, and the enter and leave handlers
        /// read them to decide whether keyboard focus moves.
        /// </summary>
        public bool IsHover { get; set; }
        public bool IsDrag { get; set; }

        /// <summary>
        /// Holds the element that had keyboard focus when the grip took it on mouse enter, so it
        /// can be given back on mouse leave.
        /// </summary>
        System.Windows.IInputElement m_oldKeyboardFocus = null;

        public void Dispose()
        {
            if (PrecedingSegment != null)
            {
                PrecedingSegment.Dispose();
            }
            // The segment to the next point belongs to that point and is not removed here.
            m_localDispatch.RemoveFromCanvas(Grip);
        }

        /// <summary>Create a MeasurementPoint that corresponds to a user's initial click in the main view.</summary>
        public MeasurementPoint(MeasurementOverlayDispatch dispatch, Point viewerPos)
        {
            m_localDispatch = dispatch;

            // The grip has to exist before SyncViewerToGeoPoint runs, because ViewerPoint reads
            // the grip's geometry.
            Grip = m_localDispatch.CreatePointPath(viewerPos);

            Grip.MouseDown += Grip_MouseDown;
            Grip.MouseUp += Grip_MouseUp;
            Grip.MouseEnter += Grip_MouseEnter;
            Grip.MouseLeave += Grip_MouseLeave;
            Grip.KeyDown += Grip_KeyDown;
            Grip.KeyUp += Grip_KeyUp;

            // A focusable grip can receive the KeyDown and KeyUp handlers once mouse enter focuses
            // it; the null FocusVisualStyle hides the focus rectangle.
            Grip.Focusable = true;
            Grip.FocusVisualStyle = null;

            SyncViewerToGeoPoint();

            // If the dispatch already has a last point, this point gets a segment from it; if not,
            // this point starts the chain with no segment.
            MeasurementPoint last = m_localDispatch.GetLastOverlayPoint();
            if (last != null)
            {
                PrecedingSegment = new MeasurementSegment(m_localDispatch, last, this);
            }
        }

        /// <summary>
        /// Pressing or releasing Ctrl or Shift while the grip has focus reports the point as
        /// entered again, but only in the four distance and height modes.
        /// </summary>
        private void Grip_KeyUp(object sender, KeyEventArgs e)
        {
            switch (m_localDispatch.GetUiMode())
            {
                case LTIViewerAction.distance:
                case LTIViewerAction.height:
                case LTIViewerAction.dist_hdelta:
                case LTIViewerAction.dist_hdelta_azimuth:
                    break;

                default:
                    return;
            }

            if (e.Key == Key.LeftCtrl ||
                e.Key == Key.LeftShift ||
                e.Key == Key.RightCtrl ||
                e.Key == Key.RightShift)
            {
                m_localDispatch.PointMouseEntered(this);
            }
        }

        private void Grip_KeyDown(object sender, KeyEventArgs e)
        {
            switch (m_localDispatch.GetUiMode())
            {
                case LTIViewerAction.distance:
                case LTIViewerAction.height:
                case LTIViewerAction.dist_hdelta:
                case LTIViewerAction.dist_hdelta_azimuth:
                    break;

                default:
                    return;
            }
            
            if (e.Key == Key.LeftCtrl ||
                e.Key == Key.LeftShift ||
                e.Key == Key.RightCtrl ||
                e.Key == Key.RightShift)
            {
                m_localDispatch.PointMouseEntered(this);
            }
        }

        /// <summary>Sync the geo position to the viewer position.</summary>
        internal void SyncGeoToViewerPoint()
        {
            // Going through the ViewerPoint setter also moves both segments attached to this
            // point.
            ViewerPoint = m_localDispatch.GeoToViewerPos(GeoPoint);
        }

        /// <summary>Sync the viewer position to the geo position.</summary>
        internal void SyncViewerToGeoPoint()
        {
            // Only GeoPoint changes here; no shape moves.
            GeoPoint = m_localDispatch.ViewerToGeoPos(ViewerPoint);
        }

        /// <summary>Connect this point to the passed point with a line.</summary>
        public void Link(MeasurementPoint toLink)
        {
            if (this.PrecedingSegment != null)
            {
                // if there's a previous line, destroy it.
                this.PrecedingSegment.Dispose();
            }

            // When the dispatch reports two or fewer points, the old segment is disposed and no
            // new one is made.
            if (m_localDispatch.GetNumPoints() > 2)
            {
                // link to the previous point, but not if this is the first point.
                this.PrecedingSegment = new MeasurementSegment(m_localDispatch, toLink, this);
            }
        }

        /// <summary>Unlink this point from its preceeding point (ie, destroy this point's line).</summary>
        public bool UnLink()
        {
            // The result tells the caller whether there was a segment to remove.
            bool val = this.PrecedingSegment != null;
            if (val)
            {
                this.PrecedingSegment.Dispose();
            }
            this.PrecedingSegment = null;
            return val;
        }

        void Grip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LTIViewerAction currAction = m_localDispatch.GetUiMode();
            // This uses MeasurementOverlay.isMeasurementUiMode, while the enter, leave and key
            // handlers check four fixed modes.
            if (!MeasurementOverlay.isMeasurementUiMode(currAction))
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // A double click arrives as a second MouseDown with ClickCount 2, after the first
            // click has already gone to PointMouseDown.
            if (e.ClickCount >= 2)
            {
                m_localDispatch.PointDoubleClick(this);
            }
            else
            {
                m_localDispatch.PointMouseDown(this);
            }
        
            // Marking the event handled stops parent elements' handlers from also treating the
            // click on the grip as a click on the view.
            e.Handled = true;
        }

        void Grip_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LTIViewerAction currAction = m_localDispatch.GetUiMode();
            if (!MeasurementOverlay.isMeasurementUiMode(currAction))
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // If Shift or Ctrl is held when the button is released, the release becomes a remove
            // request instead of PointMouseUp.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
                Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl) )
                m_localDispatch.PointRemoveClick(this);
            else
                m_localDispatch.PointMouseUp(this);

            e.Handled = true;
        }

        void Grip_MouseEnter(object sender, MouseEventArgs e)
        {
            switch (m_localDispatch.GetUiMode())
            {
                case LTIViewerAction.distance:
                case LTIViewerAction.height:
                case LTIViewerAction.dist_hdelta:
                case LTIViewerAction.dist_hdelta_azimuth:
                    break;

                default:
                    return;
            }

            m_localDispatch.PointMouseEntered(this);
            e.Handled = true;

            // Focus is only saved and taken when the point is not already hovered or dragged, so
            // entering again mid-drag does not overwrite the saved element.
            if ((!IsHover) && (!IsDrag))
            {
                m_oldKeyboardFocus = Keyboard.FocusedElement;
                Keyboard.Focus(Grip);
            }
        }

        void Grip_MouseLeave(object sender, MouseEventArgs e)
        {
            switch (m_localDispatch.GetUiMode())
            {
                case LTIViewerAction.distance:
                case LTIViewerAction.height:
                case LTIViewerAction.dist_hdelta:
                case LTIViewerAction.dist_hdelta_azimuth:
                    break;

                default:
                    return;
            }

            m_localDispatch.PointMouseLeft(this);
            e.Handled = true;

            // Focus goes back only if an element was saved on enter.
            if ((!IsHover) && (!IsDrag) && (m_oldKeyboardFocus != null))
            {
                Keyboard.Focus(m_oldKeyboardFocus);
            }
        }

    }

    /// <summary>
    /// A filled polygon whose vertices are copies of the measurement points' viewer positions.
    /// </summary>
    public class MeasurementArea : IDisposable
    {
        public Polygon AreaFill;
        MeasurementOverlayDispatch m_localDispatch = null;

        public MeasurementArea(MeasurementOverlayDispatch dispatch)
        {
            m_localDispatch = dispatch;
            AreaFill = m_localDispatch.CreateAreaPolygon();
        }

        public void Dispose()
        {
            m_localDispatch.RemoveFromCanvas(AreaFill);
        }

        public void AddPoint(MeasurementPoint point)
        {
            // Point is a value type, so the vertex is a copy; moving the grip later does not move
            // the polygon until ResetPoints rebuilds it.
            AreaFill.Points.Add(point.ViewerPoint);
            AreaFill.Points = AreaFill.Points;
        }

        public void RemovePoint(MeasurementPoint point)
        {
            // Removal matches by value: if the point has moved since it was added, no vertex
            // matches and nothing is removed.
            AreaFill.Points.Remove(point.ViewerPoint);
            AreaFill.Points = AreaFill.Points;
        }

        public void ResetPoints(IEnumerable<MeasurementPoint> points)
        {
            // A new collection replaces the old one, and the vertices follow the order the points
            // are listed in.
            AreaFill.Points = new PointCollection();
            foreach (MeasurementPoint p in points)
                AreaFill.Points.Add(p.ViewerPoint);
        }

        /// <summary>
        /// By default the call hides the polygon; passing false shows it again.
        /// </summary>
        public void Hide(bool doHide = true)
        {
            if (doHide)
                AreaFill.Visibility = Visibility.Collapsed;
            else
                AreaFill.Visibility = Visibility.Visible;
        }

    }

}
