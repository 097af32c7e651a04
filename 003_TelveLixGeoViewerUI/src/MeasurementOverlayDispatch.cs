/*
 * Connects a measurement overlay to the viewer, the drawing canvas, the data model and a
 * measurement dialog, and gives the overlay one place to read settings, draw shapes and convert
 * coordinates. The full constructor wires all of these up. The overlay-only constructor leaves
 * them null, and most methods then fall back to stored defaults or identity conversions. Shapes
 * are created from overlay brushes and added to the canvas only when one exists. Segment lengths
 * use either a flat Euclidean formula or the viewer's reprojector. Point events are forwarded to
 * the overlay, and the public overloads that take an LTIGeomIntPoint locate the point by its
 * viewer coordinates first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    public class MeasurementOverlayDispatch
	{
		private LTIMultiImageStageViewer m_viewer;
		private Canvas m_canvas;
		private CommandDispatch m_commandDispatch;
		private DataModel m_dataModel;
		private Window m_window;
		private MeasurementWindow m_measurementWindow;
		private MeasurementOverlay m_overlay;
		private MeasurementControl m_control;

        /// <summary>
        /// These stand in for the data model and dialog when those are null; only the constructor
        /// and SetUiMode assign them.
        /// </summary>
        private LTIViewerAction storedViewerAction;
        private UnitConversion.Unit storedUnit;
        private UnitConversion.AreaUnit storedAreaUnit;

        /// <summary>
        /// Overlay-only constructor: the viewer, canvas, data model, dialog window and control all
        /// stay null, so the dialog getters return the stored units, the source factor is 1.0, and
        /// the LTIGeomIntPoint overloads below are permitted.
        /// </summary>
        public MeasurementOverlayDispatch(MeasurementOverlay overlay)
        {
            m_overlay = overlay;
            m_viewer = null;
            m_canvas = null;
            m_commandDispatch = null;
            m_dataModel = null;
            m_window = null;


            storedViewerAction = LTIViewerAction.NONE;
            storedUnit = UnitConversion.Unit.Meters;
            storedAreaUnit = UnitConversion.AreaUnit.SqMeters;
        }


        /// <summary>
        /// Registers the Loaded handler, adds the overlay to the viewer, then creates the dialog
        /// and takes its control; v and w are dereferenced directly, so neither may be null here.
        /// </summary>
        public MeasurementOverlayDispatch(LTIMultiImageStageViewer v, Canvas c, CommandDispatch cd, DataModel dm, Window w, MeasurementOverlay o)
        {
            this.m_viewer = v;
            this.m_canvas = c;
            this.m_commandDispatch = cd;
            this.m_dataModel = dm;
            this.m_window = w;
            this.m_overlay = o;

            // The handler positions m_measurementWindow, which is only assigned further down in
            // this constructor.
            w.Loaded += MainWindow_Loaded;

            m_viewer.addOverlay(m_overlay);

            m_measurementWindow = new MeasurementWindow(m_commandDispatch, m_dataModel, m_overlay, m_viewer);
            m_control = m_measurementWindow.getControl();
        }

        /// <summary>
        /// With no data model the mode is kept locally, so GetUiMode still returns the last value
        /// set.
        /// </summary>
        public void SetUiMode(LTIViewerAction uiMode)
        { 
            if(null != m_dataModel)
            {
                m_dataModel.CurrentUIMode = uiMode;
            }
            else
            {
                storedViewerAction = uiMode;
            }
        }
        
        public LTIViewerAction GetUiMode()
        {
            if (null != m_dataModel)
            {
                return m_dataModel.CurrentUIMode;
            }
            else
            {
                return storedViewerAction;
            }
        }
        
        /// <summary>
        /// The dialog's properties take precedence over the stored unit, which defaults to Meters.
        /// </summary>
        public UnitConversion.Unit GetDialogUnit()
        {
            if(null != m_control)
            {
                return m_control.Properties.DisplayUnits;
            }

            return storedUnit;
        }

        /// <summary>
        /// Without a dialog the factor is derived from storedUnit through getMetersPerUnit rather
        /// than kept separately.
        /// </summary>
        public double GetDialogUnitFactor()
        {
            if (null != m_control)
            {
                return m_control.Properties.DisplayUnitFactor;
            }

            return UnitConversion.getMetersPerUnit(storedUnit);
        }

        /// <summary>
        /// A fallback of 1.0 means GetGeoLength treats raw coordinate differences as already being
        /// in meters.
        /// </summary>
        public double GetDialogSourceUnitFactor()
        {
            if (null != m_control)
            {
                return m_control.Properties.SourceUnitFactor;
            }

            return 1.0;
        }

        public UnitConversion.AreaUnit GetDialogAreaUnit()
        {
            if (null != m_control)
            {
                return m_control.Properties.DisplayAreaUnits;
            }

            return storedAreaUnit;
        }

        public double GetDialogAreaUnitFactor()
        {
            if (null != m_control)
            {
                return m_control.Properties.DisplayAreaUnitFactor;
            }

            return UnitConversion.getSqMetersPerUnit(storedAreaUnit);
        }

        /// <summary>
        /// Without a dialog nothing is subscribed, so the callback will never be raised.
        /// </summary>
        internal void SetDialogPropertyChangedCb(PropertyChangedEventHandler propertyCb)
        {
            if (null != m_control)
            {
                m_control.Properties.PropertyChanged += propertyCb;
            }
        }

        /// <summary>
        /// With no data model, for example under the overlay-only constructor, the overlay counts
        /// as licensed.
        /// </summary>
        internal bool IsLicensed()
        {
            return null == m_dataModel || m_dataModel.IsLicensed;
        }

        /// <summary>
        /// WPF's FindResource throws if the key is not found on the canvas or its ancestors, and
        /// the cast requires the resource to be a Brush.
        /// </summary>
        internal Brush GetCanvasBrush(string brushId)
        {
            if(null != m_canvas)
            {
                return (Brush)m_canvas.FindResource(brushId);
            }

            return new SolidColorBrush(Colors.OliveDrab);  // Just a default.
        }

        internal void SetDialogSegmentsText(string text)
        {
            if (null != m_control)
            {
                m_control.Properties.LineSegments = text;
            }
        }

        internal void SetDialogTotalLengthText(string text)
        {
            if (null != m_control)
            {
                m_control.Properties.SegmentsTotal = text;
            }
        }

        internal void SetDialogPolygonArea(string text)
        {
            if (null != m_control)
            {
                m_control.Properties.PolygonArea = text;
            }
        }

        /// <summary>
        /// The flags are cumulative, so numPoints 1 sets HasOnePoint true and HasOneLine false,
        /// while 2 or more sets both true.
        /// </summary>
        internal void SetDialogNumPoints(int numPoints)
        {
            if (null != m_control)
            {
                m_control.Properties.HasOnePoint = numPoints > 0;
                m_control.Properties.HasOneLine = numPoints > 1;
            }
        }

        /// <summary>
        /// No-op without a canvas, matching the create methods, which only add shapes when a canvas
        /// exists.
        /// </summary>
        internal void RemoveFromCanvas(UIElement toRemove)
        {
            if (null != m_canvas)
            {
                m_canvas.Children.Remove(toRemove);
            }
        }

        /// <summary>
        /// Builds a straight line that is not hit-testable, so it does not take mouse input meant
        /// for the points. Its Data must stay a LineGeometry, because UpdateFollowingSegment casts
        /// it. Without a canvas the path is returned unbound and not attached.
        /// </summary>
        internal Path CreateSegmentPath(Point p1, Point p2)
        {
            Path line = new Path();
            {
                line.Visibility = System.Windows.Visibility.Visible;
                line.IsHitTestVisible = false;
                line.Stroke = m_overlay.LineStroke;
                line.Data = new LineGeometry(p1, p2);
                if (null != m_canvas)
                {
                    // The thickness follows the project setting through the canvas DataContext, so
                    // a change to the setting restyles every existing segment.
                    Binding lineWidthBinding = new Binding("ProjectSettings.MeasurementLineWidth");
                    lineWidthBinding.Source = m_canvas.DataContext;
                    line.SetBinding(Shape.StrokeThicknessProperty, lineWidthBinding);

                    m_canvas.Children.Add(line);
                }
            };

            return line;
        }
        /// <summary>
        /// Draws a circle of radius 1 at pt; the visible size comes from the stroke thickness bound
        /// to MeasurementPointSize. Unlike segments, this path stays hit-testable.
        /// </summary>
        internal Path CreatePointPath(Point pt)
        {
            Path pointPath = new Path();
            {
                pointPath.Visibility = System.Windows.Visibility.Visible;
                pointPath.Stroke = m_overlay.GripStroke;
                pointPath.Data = new EllipseGeometry(pt, 1.0, 1.0);

                if (null != m_canvas)
                {
                    Binding lineWidthBinding = new Binding("ProjectSettings.MeasurementPointSize");
                    lineWidthBinding.Source = m_canvas.DataContext;
                    pointPath.SetBinding(Shape.StrokeThicknessProperty, lineWidthBinding);

                    m_canvas.Children.Add(pointPath);
                }
            };

            return pointPath;
        }
        /// <summary>
        /// Builds a fill from the overlay's points as they are at the time of the call. Later point
        /// moves do not update this collection.
        /// </summary>
        internal Polygon CreateAreaPolygon()
        {
            Polygon fillPolygon = new Polygon();
            {
                fillPolygon.Visibility = System.Windows.Visibility.Visible;
                fillPolygon.IsHitTestVisible = false;
                // The clone keeps the 25% opacity from changing the overlay's shared GripStroke,
                // which is still used for point outlines.
                fillPolygon.Fill = m_overlay.GripStroke.Clone();
                fillPolygon.Fill.Opacity = 0.25;
                fillPolygon.Stroke = new SolidColorBrush();
                fillPolygon.Stroke.Opacity = 0.0;

                fillPolygon.Points = new PointCollection();
                foreach (MeasurementPoint pt in m_overlay.Points)
                {
                    fillPolygon.Points.Add(pt.ViewerPoint);
                }

                if (null != m_canvas)
                {
                    m_canvas.Children.Add(fillPolygon);
                }
            };

            return fillPolygon;
        }

        /// <summary>
        /// The node after target holds the segment that starts at target. For the last point this
        /// wraps to the first point, which closes the shape. With points A, B, C and target C, A's
        /// PrecedingSegment gets the new start point. A target not in the list is ignored.
        /// </summary>
        internal void UpdateFollowingSegment(MeasurementPoint target, Point newLocation)
        {
            LinkedListNode<MeasurementPoint> curr = m_overlay.Points.Find(target);
            if (null == curr)
            {
                return;
            }
            curr = curr.Next;
            if (null == curr)
            {
                curr = m_overlay.Points.First;
            }
            if (null != curr && null != curr.Value.PrecedingSegment)
            {
                ((LineGeometry)curr.Value.PrecedingSegment.Segment.Data).StartPoint = newLocation;
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the overlay has no points.
        /// </summary>
        internal MeasurementPoint GetLastOverlayPoint()
        {
            if(m_overlay.Points.Count > 0)
            {
                return m_overlay.Points.Last.Value;
            }

            return null;
        }

        /// <summary>
        /// True when there is no data model, no WKT, a WKT of none, no viewer or no reprojector;
        /// any one of these sends GetGeoLength to the flat formula.
        /// </summary>
        internal bool cartesianCoords()
        {
            return null == m_dataModel || null == m_dataModel.MapRecord.WKT ||
                m_dataModel.MapRecord.WKT.IsNone() || null == m_viewer || null == m_viewer.MGRSReprojector;
        }

        /// <summary>
        /// Computes the raw distance, then divides it by the display unit factor unless convert is
        /// false. For example, grips at (0,0) and (3,4) with a source factor of 1 give 5, and a
        /// display factor of 1000 turns that into 0.005.
        /// </summary>
        internal double GetGeoLength(MeasurementSegment seg, bool convert = true)
        {
            double rawGeoDist;
            double factor = GetDialogUnitFactor();
            double rawParentDistToMeters = GetDialogSourceUnitFactor();
            if(cartesianCoords())
            {
                // Coordinate differences are scaled by the source factor before Pythagoras, so the
                // raw result is in meters.
                double x = Math.Abs(seg.Grip1.GeoPoint.x - seg.Grip2.GeoPoint.x) * rawParentDistToMeters;
                double y = Math.Abs(seg.Grip1.GeoPoint.y - seg.Grip2.GeoPoint.y) * rawParentDistToMeters;
                rawGeoDist = Math.Sqrt((x * x) + (y * y));
            }
            else
            {
                if (m_dataModel.MapRecord.WKT.EPSG == 3857)
                {
                    //Do not use MGRSReprojector to calculate web-mercator geo distances.  Instead, WGS84 ellipsoid geo dist will reasonably approximate the results
                    LTIReprojectPointToMGRS measureReproj = new LTIReprojectPointToMGRS();
                    double lat1;
                    double lon1;
                    double lat2;
                    double lon2;
                    string notUsed;
                    // Each grip is reprojected by the MGRS reprojector, then the two results are
                    // measured by a separate LTIReprojectPointToMGRS. reproject() gives latitude
                    // first, and distance() takes points as (longitude, latitude).
                    m_viewer.MGRSReprojector.reproject(seg.Grip1.GeoPoint.x, seg.Grip1.GeoPoint.y, out lat1, out lon1, out notUsed);
                    m_viewer.MGRSReprojector.reproject(seg.Grip2.GeoPoint.x, seg.Grip2.GeoPoint.y, out lat2, out lon2, out notUsed);
                    rawGeoDist = measureReproj.distance(new LTIGeomDblPoint(lon1,lat1), new LTIGeomDblPoint(lon2, lat2));
                }
                else
                {
                    // For other projections the reprojector measures directly between the two geo
                    // points.
                    rawGeoDist = m_viewer.MGRSReprojector.distance(seg.Grip1.GeoPoint, seg.Grip2.GeoPoint);
                }
            }
            return convert ? rawGeoDist/factor : rawGeoDist;
        }

        /// <summary>
        /// The distance is measured in image pixels after mapping each grip through geoToImagePos.
        /// Without a viewer it falls back to the converted geo length, so the result is then in
        /// display units, not pixels.
        /// </summary>
        internal double GetPixelLength(MeasurementSegment seg)
        {
            double rawImageDist;
            if(null != m_viewer)
            {
                LTIGeomDblPoint p1ImagePos = m_viewer.geoToImagePos(seg.Grip1.GeoPoint.x, seg.Grip1.GeoPoint.y);
                LTIGeomDblPoint p2ImagePos = m_viewer.geoToImagePos(seg.Grip2.GeoPoint.x, seg.Grip2.GeoPoint.y);
                double x = Math.Abs(p1ImagePos.x - p2ImagePos.x);
                double y = Math.Abs(p1ImagePos.y - p2ImagePos.y);
                rawImageDist = Math.Sqrt((x * x) + (y * y));
            }
            else
            {
                rawImageDist = GetGeoLength(seg);
            }
            return rawImageDist;
        }

        /// <summary>
        /// Direction runs from Grip1 to Grip2. Without a viewer it is the plain geo difference,
        /// with no scaling.
        /// </summary>
        internal LTIGeomDblPoint GetPixelVector(MeasurementSegment seg)
        {
            LTIGeomDblPoint vec;
            if (null != m_viewer)
            {
                LTIGeomDblPoint p1ImagePos = m_viewer.geoToImagePos(seg.Grip1.GeoPoint);
                LTIGeomDblPoint p2ImagePos = m_viewer.geoToImagePos(seg.Grip2.GeoPoint);
                vec = new LTIGeomDblPoint(p2ImagePos.x - p1ImagePos.x, p2ImagePos.y - p1ImagePos.y);
            }
            else
            {
                vec = new LTIGeomDblPoint(seg.Grip2.GeoPoint.x - seg.Grip1.GeoPoint.x, seg.Grip2.GeoPoint.y - seg.Grip1.GeoPoint.y);
            }
            return vec;
        }

        /// <summary>
        /// Without a viewer, this and GeoToViewerPos are both identity mappings, so in the
        /// overlay-only mode viewer and geo coordinates coincide.
        /// </summary>
        internal LTIGeomDblPoint ViewerToGeoPos(Point viewerPos)
        {
            if(null != m_viewer)
            {
                return m_viewer.viewerToGeoPos(new LTIGeomIntPoint(viewerPos));
            }
            return new LTIGeomDblPoint(viewerPos.X, viewerPos.Y);  // kind of nice for testing, not likely to be needed in real life, or at least not often..
        }
        internal Point GeoToViewerPos(LTIGeomDblPoint geoPos)
        {
            if (null != m_viewer)
            {
                LTIGeomIntPoint viewerPos = m_viewer.geoToViewerPos(geoPos,true,true);
                return new Point(viewerPos.x, viewerPos.y);
            }
            return new Point(geoPos.x, geoPos.y);  // kind of nice for testing, not likely to be needed in real life, or at least not often..
        }
        /// <summary>
        /// Counts the overlay's points directly; there is no null check on m_overlay.
        /// </summary>
        internal int GetNumPoints()
        {
            return m_overlay.Points.Count;
        }


        /// <summary>
        /// Makes the loading window the dialog's owner and keeps the dialog hidden. It then places
        /// the dialog manually, e.g. an owner 1200 wide and a dialog 300 wide give Left 900, with
        /// Top worked out the same way from the heights.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            m_measurementWindow.Owner = (Window)sender;
            m_measurementWindow.Visibility = System.Windows.Visibility.Hidden;
            m_measurementWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            m_measurementWindow.Left = m_measurementWindow.Owner.Width - m_measurementWindow.Width;
            m_measurementWindow.Top = m_measurementWindow.Owner.Height - m_measurementWindow.Height;
        }

        /// <summary>
        /// These internal handlers only forward to the overlay, which owns the point interaction
        /// logic.
        /// </summary>
        internal void PointDoubleClick(MeasurementPoint target)
        {
            m_overlay.PointDoubleClick(target);
        }

        internal void PointMouseDown(MeasurementPoint target)
        {
           m_overlay.PointMouseDown(target);
        }

        internal void PointRemoveClick(MeasurementPoint target)
        {
            m_overlay.PointRemoveClick(target);
        }

        internal void PointMouseUp(MeasurementPoint target)
        {
            m_overlay.PointMouseUp(target);
        }

        internal void PointMouseEntered(MeasurementPoint target)
        {
            m_overlay.PointMouseEntered(target);
        }

        internal void PointMouseLeft(MeasurementPoint target)
        {
            m_overlay.PointMouseLeft(target);
        }

        // Testing only -- Since we can't easily make MeasurementPoint's constructor and member functions internal and have them visible to our test code.. :
        public void PointDoubleClick(LTIGeomIntPoint target)
        {
            // A data model is present only under the full constructor, so these overloads work
            // only with the overlay-only one. The point is matched by exact viewer X and Y
            // equality; if none matches, nothing happens.
            if(null != m_dataModel)
            {
                throw new System.InvalidOperationException("Only call this from tests!");
            }
            // Only the first point at those coordinates receives the event, even if several share
            // them.
            foreach(var pt in m_overlay.Points)
            {
                if(pt.ViewerPoint.X == target.x && pt.ViewerPoint.Y == target.y)
                {
                    PointDoubleClick(pt);
                    break;
                }
            }
        }

        /// <summary>
        /// Same guard and coordinate lookup as the double-click overload, forwarding a mouse-down.
        /// </summary>
        public void PointMouseDown(LTIGeomIntPoint target)
        {
            if (null != m_dataModel)
            {
                throw new System.InvalidOperationException("Only call this from tests!");
            }
            foreach (var pt in m_overlay.Points)
            {
                if (pt.ViewerPoint.X == target.x && pt.ViewerPoint.Y == target.y)
                {
                    PointMouseDown(pt);
                    break;
                }
            }
        }

        /// <summary>
        /// Same guard and lookup, forwarding a remove request to the overlay.
        /// </summary>
        public void PointRemoveClick(LTIGeomIntPoint target)
        {
            if (null != m_dataModel)
            {
                throw new System.InvalidOperationException("Only call this from tests!");
            }
            foreach (var pt in m_overlay.Points)
            {
                if (pt.ViewerPoint.X == target.x && pt.ViewerPoint.Y == target.y)
                {
                    PointRemoveClick(pt);
                    break;
                }
            }
        }

        /// <summary>
        /// Same guard and lookup, forwarding a mouse-up.
        /// </summary>
        public void PointMouseUp(LTIGeomIntPoint target)
        {
            if (null != m_dataModel)
            {
                throw new System.InvalidOperationException("Only call this from tests!");
            }
            foreach (var pt in m_overlay.Points)
            {
                if (pt.ViewerPoint.X == target.x && pt.ViewerPoint.Y == target.y)
                {
                    PointMouseUp(pt);
                    break;
                }
            }
        }

        /// <summary>
        /// Same guard and lookup, forwarding a mouse-enter.
        /// </summary>
        public void PointMouseEntered(LTIGeomIntPoint target)
        {
            if (null != m_dataModel)
            {
                throw new System.InvalidOperationException("Only call this from tests!");
            }
            foreach (var pt in m_overlay.Points)
            {
                if (pt.ViewerPoint.X == target.x && pt.ViewerPoint.Y == target.y)
                {
                    PointMouseEntered(pt);
                    break;
                }
            }
        }

        /// <summary>
        /// Same guard and lookup, forwarding a mouse-leave.
        /// </summary>
        public void PointMouseLeft(LTIGeomIntPoint target)
        {
            if (null != m_dataModel)
            {
                throw new System.InvalidOperationException("Only call this from tests!");
            }
            foreach (var pt in m_overlay.Points)
            {
                if (pt.ViewerPoint.X == target.x && pt.ViewerPoint.Y == target.y)
                {
                    PointMouseLeft(pt);
                    break;
                }
            }
        }
    }
}
