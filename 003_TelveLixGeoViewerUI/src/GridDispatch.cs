/*
 * Connects a grid overlay to either a live image viewer or a self-contained mock geometry, so the
 * same overlay code runs in the application and without a viewer. Which mode applies is fixed by
 * the constructor used. With a viewer, grid settings come from the data model, coordinates go
 * through the viewer, and segments become WPF Paths on the canvas. In mock mode, settings live in
 * a lazily created GridDefinition, coordinates use simple linear formulas over the mock fields,
 * and segments are kept in a list for inspection. Changes to grid settings reach the overlay in
 * both modes through its On...Updated callbacks: from data-model PropertyChanged events, or from
 * the mockSet methods.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.ComponentModel;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Library;
using Unit = TelveLix.GeoViewer.Library.UnitConversion.Unit;
using System.Windows.Data;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Class GridDispatch responds to requests from the GridOverlay overlay.
    /// This class is also used by unit tests, which is why this
    /// class is so large.  Most of its functionality is used to
    /// bridge the gap between the requests of the main code and those
    /// of the unit tests.
    /// </summary>
    public class GridDispatch
    {
        /// <summary>
        /// Null in mock mode; each coordinate method below tests this field to choose between the
        /// viewer and the mock formulas.
        /// </summary>
        private LTIMultiImageStageViewer m_viewer;
        /// <summary>
        /// Null in mock mode, where segments are recorded in m_segmentData instead and getGridColor
        /// falls back to Aqua.
        /// </summary>
        private Canvas m_canvas;

        /// <summary>
        /// When null, getGridDefinition returns the mock definition instead of this model.
        /// </summary>
        private DataModel m_dataModel;
        private Window m_window;

        private GridOverlay m_overlay;

        // mock members
        private GridDefinition m_mockGridDefinition;
        /// <summary>
        /// Set only by the constructors; checkMock throws unless it is true, which keeps the mock
        /// accessors below out of live use.
        /// </summary>
        public bool IsMock;
        /// <summary>
        /// Segment geometries recorded by addSegmentToCanvas in mock mode in place of canvas
        /// children; removeFromCanvas removes from it by endpoint values.
        /// </summary>
        private List<LineGeometry> m_segmentData;
        /// <summary>
        /// Mock image-to-geo mapping: geo = geoUpperLeft + pixel * geoRes, as used by
        /// mockViewerToGeoPos.
        /// </summary>
        private LTIGeomDblPoint geoUpperLeft;
        private double geoResX;
        private double geoResY;
        private int pixelWidth;
        private int pixelHeight;

        /// <summary>
        /// Mock viewer state: the viewer's offset within the magnified image and its magnification,
        /// read by the mock conversion methods.
        /// </summary>
        private LTIGeomIntPoint viewerUpperLeft;
        private double viewerMagnification;
        private int viewerWidth;
        private int viewerHeight;

        /// <summary>
        /// Mock constructor: no viewer, canvas or data model, so every dispatch method falls
        /// through to its mock path. The overlay is not added to any viewer and no property events
        /// are wired.
        /// </summary>
        public GridDispatch(GridOverlay o)
        {
            IsMock = true;
            m_viewer = null;
            m_canvas = null;
            m_dataModel = null;
            m_window = null;

            m_overlay = o;

            m_segmentData = new List<LineGeometry>();
            geoUpperLeft = new LTIGeomDblPoint(0, 0);
            geoResX = 1;
            geoResY = 1;
            pixelWidth = 100;
            pixelHeight = 100;

            // An offset of -10 shifts image coordinates by +10 in mockImageToViewerPos, so image
            // point (0,0) appears at viewer (10,10).
            viewerUpperLeft = new LTIGeomIntPoint(-10, -10);
            viewerMagnification = 1;
            viewerWidth = 200;
            viewerHeight = 200;
        }

        /// <summary>
        /// Live constructor. It subscribes to the data model's PropertyChanged so setting edits
        /// reach the overlay, then registers the overlay with the viewer. The viewer and data model
        /// must be non-null, because both are dereferenced here.
        /// </summary>
        public GridDispatch(LTIMultiImageStageViewer v, Canvas c, DataModel dm, Window w,
            GridOverlay o)
        {
            IsMock = false;
            m_viewer = v;
            m_canvas = c;
            m_dataModel = dm;
            m_overlay = o;

            m_window = w;

            // Add event handler for property update
            m_dataModel.PropertyChanged += ProjectSettings_PropertyChanged;

            // Add the overlay
            m_viewer.addOverlay(m_overlay);
        }

        /// <summary>
        /// Guard for the mock-only members; in live mode they throw ArgumentException rather than
        /// return mock values.
        /// </summary>
        private void checkMock()
        {
            if (!IsMock)
            {
                throw new ArgumentException("Not accessible except in mocks!");
            }
        }

        /// <summary>
        /// Returns the list itself, so the caller sees segments added or removed after the call.
        /// </summary>
        public List<LineGeometry> getSegmentData()
        {
            checkMock();
            return m_segmentData;
        }

        /// <summary>
        /// Each mock property below calls checkMock in both getter and setter, so tests can set up
        /// geometry while live code cannot.
        /// </summary>
        public LTIGeomDblPoint GeoUpperLeft
        {
            get
            {
                checkMock();
                return geoUpperLeft;
            }
            set
            {
                checkMock();
                geoUpperLeft = value;
            }
        }

        public double GeoResX
        {
            get
            {
                checkMock();
                return geoResX;
            }
            set
            {
                checkMock();
                geoResX = value;
            }
        }

        public double GeoResY
        {
            get
            {
                checkMock();
                return geoResY;
            }
            set
            {
                checkMock();
                geoResY = value;
            }
        }

        public int PixelWidth
        {
            get
            {
                checkMock();
                return pixelWidth;
            }
            set
            {
                checkMock();
                pixelWidth = value;
            }
        }

        public int PixelHeight
        {
            get
            {
                checkMock();
                return pixelHeight;
            }
            set
            {
                checkMock();
                pixelHeight = value;
            }
        }

        public LTIGeomIntPoint ViewerUpperLeft
        {
            get
            {
                checkMock();
                return viewerUpperLeft;
            }
            set
            {
                checkMock();
                viewerUpperLeft = value;
            }
        }

        public double ViewerMagnification
        {
            get
            {
                checkMock();
                return viewerMagnification;
            }
            set
            {
                checkMock();
                viewerMagnification = value;
            }
        }

        public int ViewerWidth
        {
            get
            {
                checkMock();
                return viewerWidth;
            }
            set
            {
                checkMock();
                viewerWidth = value;
            }
        }

        public int ViewerHeight
        {
            get
            {
                checkMock();
                return viewerHeight;
            }
            set
            {
                checkMock();
                viewerHeight = value;
            }
        }

        /// <summary>
        /// Stays null until getGridDefinition has run once in mock mode, because that method is
        /// what creates the definition.
        /// </summary>
        public GridDefinition MockGrid
        {
            get
            {
                checkMock();
                return m_mockGridDefinition;
            }
        }

        /// <summary>
        /// The mockSet methods write to the definition that getGridDefinition creates, so it must
        /// have been called first. Each setter notifies the overlay only when the value actually
        /// changes, which mirrors a property-changed event.
        /// </summary>
        public void mockSetIsEnabled(bool enabled)
        {
            checkMock();
            if (m_mockGridDefinition.isEnabledGrid != enabled)
            {
                m_mockGridDefinition.isEnabledGrid = enabled;
                m_overlay.OnIsEnabledUpdated();
            }
        }

        public void mockSetUnits(Unit unit)
        {
            checkMock();
            if (m_mockGridDefinition.intervalUnitGrid != unit)
            {
                m_mockGridDefinition.intervalUnitGrid = unit;
                m_overlay.OnUnitsUpdated();
            }
        }

        /// <summary>
        /// The comparison is exact; since NaN never equals itself, setting NaN always raises
        /// OnXIntervalUpdated.
        /// </summary>
        public void mockSetXInterval(double xInterval)
        {
            checkMock();
            if (m_mockGridDefinition.xIntervalGrid != xInterval)
            {
                m_mockGridDefinition.xIntervalGrid = xInterval;
                m_overlay.OnXIntervalUpdated();
            }
        }

        public void mockSetXNumTiles(uint numTiles)
        {
            checkMock();
            if (m_mockGridDefinition.xNumTilesGrid != numTiles)
            {
                m_mockGridDefinition.xNumTilesGrid = numTiles;
                m_overlay.OnXNumTilesUpdated();
            }
        }

        public void mockSetXMin(double xMin)
        {
            checkMock();
            if (m_mockGridDefinition.xMinGrid != xMin)
            {
                m_mockGridDefinition.xMinGrid = xMin;
                m_overlay.OnXMinUpdated();
            }
        }

        public void mockSetXMax(double xMax)
        {
            checkMock();
            if (m_mockGridDefinition.xMaxGrid != xMax)
            {
                m_mockGridDefinition.xMaxGrid = xMax;
                m_overlay.OnXMaxUpdated();
            }
        }

        public void mockSetYInterval(double yInterval)
        {
            checkMock();
            if (m_mockGridDefinition.yIntervalGrid != yInterval)
            {
                m_mockGridDefinition.yIntervalGrid = yInterval;
                m_overlay.OnYIntervalUpdated();
            }
        }

        public void mockSetYNumTiles(uint numTiles)
        {
            checkMock();
            if (m_mockGridDefinition.yNumTilesGrid != numTiles)
            {
                m_mockGridDefinition.yNumTilesGrid = numTiles;
                m_overlay.OnYNumTilesUpdated();
            }
        }

        public void mockSetYMin(double yMin)
        {
            checkMock();
            if (m_mockGridDefinition.yMinGrid != yMin)
            {
                m_mockGridDefinition.yMinGrid = yMin;
                m_overlay.OnYMinUpdated();
            }
        }

        public void mockSetYMax(double yMax)
        {
            checkMock();
            if (m_mockGridDefinition.yMaxGrid != yMax)
            {
                m_mockGridDefinition.yMaxGrid = yMax;
                m_overlay.OnYMaxUpdated();
            }
        }

        /// <summary>
        /// Returns the data model when there is one. Otherwise it returns one mock GridDefinition,
        /// created on first call with GridDefinition's defaults and reused afterwards, so mockSet
        /// changes stay visible to the overlay.
        /// </summary>
        internal GridDefinitionInterface getGridDefinition()
        {
            if (m_dataModel == null)
            {
                // use the mock version
                if (m_mockGridDefinition == null)
                {
                    // initialize with default values
                    m_mockGridDefinition = new GridDefinition();
                }
                return m_mockGridDefinition;
            }
            return m_dataModel;
        }

        /// <summary>
        /// The live colour is looked up as the "gridColor" resource through the canvas; WPF's
        /// FindResource throws if no such resource is found. Mock mode returns a new Aqua brush on
        /// every call.
        /// </summary>
        internal Brush getGridColor()
        {
            if (m_canvas == null)
            {
                return new SolidColorBrush(Colors.Aqua);
            }
            return (Brush)m_canvas.FindResource("gridColor");
        }

        /// <summary>
        /// Converts a grid definition into image coordinates, through the definition's own
        /// toImageCoords when a viewer exists, or through buildMockImageDefinition otherwise.
        /// </summary>
        internal GridDefinitionInterface getGridImageContext(
            GridDefinitionInterface contextDef,
            LTIScene scene)
        {
            if (m_viewer != null)
            {
                return contextDef.toImageCoords(m_viewer);
            }
            return buildMockImageDefinition(contextDef);
        }

        /// <summary>
        /// Same dispatch as getGridImageContext, but into viewer coordinates.
        /// </summary>
        internal GridDefinitionInterface getGridViewContext(
            GridDefinitionInterface contextDef)
        {
            if (m_viewer != null)
            {
                return contextDef.toViewerCoords(m_viewer);
            }
            return buildMockViewerDefinition(contextDef);
        }

        /// <summary>
        /// Builds a new definition in image coordinates from the mock geometry; the input is not
        /// modified. The result is always in pixel units, so later steps treat its numbers as
        /// pixels.
        /// </summary>
        private GridDefinitionInterface buildMockImageDefinition(
            GridDefinitionInterface definition)
        { 
            GridDefinition result = new GridDefinition();

            // These always stay the same
            result.isEnabledGrid = definition.isEnabledGrid;
            // Forced to Pixels because every number below has been converted into image pixels.
            result.intervalUnitGrid = Unit.Pixels;
            result.xNumTilesGrid = definition.xNumTilesGrid;
            result.yNumTilesGrid = definition.yNumTilesGrid;

            // convert all these values
            if (definition.intervalUnitGrid == Unit.Pixels)
            {
                // translate all these to image pixels already scaled
                LTIGeomDblPoint minPoint = mockGeoToImagePos(new LTIGeomDblPoint(
                    definition.xMinGrid, definition.yMinGrid));
                LTIGeomDblPoint maxPoint = mockGeoToImagePos(new LTIGeomDblPoint(
                    definition.xMaxGrid, definition.yMaxGrid));
                // This converts the point one interval past the minimum, and its distance from the
                // converted minimum is stored as the interval. With the default mock geometry
                // (origin 0,0, resolution 1, magnification 1), a minimum of 10 and an interval of
                // 5 store 5.
                LTIGeomDblPoint intervalPoint = mockGeoToImagePos(new LTIGeomDblPoint(
                    definition.xMinGrid + definition.xIntervalGrid,
                    definition.yMinGrid + definition.yIntervalGrid));
                // No Abs is taken here, so a negative geoRes yields a negative interval and a
                // minimum that may exceed the maximum.
                result.xIntervalGrid = intervalPoint.x - minPoint.x;
                result.yIntervalGrid = intervalPoint.y - minPoint.y;
                result.xMinGrid = minPoint.x;
                result.yMinGrid = minPoint.y;
                result.xMaxGrid = maxPoint.x;
                result.yMaxGrid = maxPoint.y;
            }
            else
            {
                // simply magnify these
                result.xIntervalGrid = definition.xIntervalGrid * viewerMagnification;
                result.yIntervalGrid = definition.yIntervalGrid * viewerMagnification;
                // Only magnification is applied in this branch: with magnification 2, an xMin of
                // 10 becomes 20 and an interval of 5 becomes 10.
                result.xMinGrid = definition.xMinGrid * viewerMagnification;
                result.yMinGrid = definition.yMinGrid * viewerMagnification;
                result.xMaxGrid = definition.xMaxGrid * viewerMagnification;
                result.yMaxGrid = definition.yMaxGrid * viewerMagnification;
            }

            return result;
        }

        /// <summary>
        /// Builds a new definition in integer viewer pixels. Non-pixel units go through a
        /// unit-to-native scale and mockGeoToViewerPos. Pixel units are magnified and offset by
        /// mockImageToViewerPos. Counts and the enabled flag are copied unchanged.
        /// </summary>
        private GridDefinitionInterface buildMockViewerDefinition(
            GridDefinitionInterface definition)
        { 
            GridDefinition result = new GridDefinition();

            // These always stay the same
            result.isEnabledGrid = definition.isEnabledGrid;
            result.intervalUnitGrid = Unit.Pixels;
            result.xNumTilesGrid = definition.xNumTilesGrid;
            result.yNumTilesGrid = definition.yNumTilesGrid;

            // convert all these values
            if (definition.intervalUnitGrid != Unit.Pixels)
            {
                // convert to meters then image pixels then viewer pixels
                double metersPerUnit = UnitConversion.getMetersPerUnit(definition.intervalUnitGrid);
                // The scale from the chosen unit to native units is metersPerUnit divided by
                // meters per native unit, so units already native give a scale of 1.
                double imageUnitsPerMeter = 1 / UnitConversion.getMetersPerUnit(Unit.Native);
                double imagePerUnit = metersPerUnit * imageUnitsPerMeter;
                // Min, max and the point one interval past the min are each converted and rounded
                // to whole viewer pixels, so the stored interval is a difference of rounded
                // values.
                LTIGeomIntPoint minPoint = mockGeoToViewerPos(new LTIGeomDblPoint(
                    definition.xMinGrid * imagePerUnit,
                    definition.yMinGrid * imagePerUnit));
                LTIGeomIntPoint maxPoint = mockGeoToViewerPos(new LTIGeomDblPoint(
                    definition.xMaxGrid * imagePerUnit,
                    definition.yMaxGrid * imagePerUnit));
                LTIGeomIntPoint intPoint = mockGeoToViewerPos(new LTIGeomDblPoint(
                    (definition.xMinGrid + definition.xIntervalGrid) * imagePerUnit,
                    (definition.yMinGrid + definition.yIntervalGrid) * imagePerUnit));
                // Abs, Min and Max keep the interval positive and min at most max even when the
                // mapping flips an axis. For example, with geoResY of -1 and a scale of 1, y
                // bounds 0 and 10 map to 0 and -10, so yMin becomes -10 and yMax 0.
                result.xIntervalGrid = Math.Abs(intPoint.x - minPoint.x);
                result.yIntervalGrid = Math.Abs(intPoint.y - minPoint.y);
                result.xMinGrid = Math.Min(minPoint.x, maxPoint.x);
                result.yMinGrid = Math.Min(minPoint.y, maxPoint.y);
                result.xMaxGrid = Math.Max(minPoint.x, maxPoint.x);
                result.yMaxGrid = Math.Max(minPoint.y, maxPoint.y);
            }
            else
            {
                // simply magnify these with no other changes
                LTIGeomIntPoint minPoint = mockImageToViewerPos(
                    new LTIGeomDblPoint(
                    definition.xMinGrid * viewerMagnification,
                    definition.yMinGrid * viewerMagnification));
                LTIGeomIntPoint maxPoint = mockImageToViewerPos(
                    new LTIGeomDblPoint(
                    definition.xMaxGrid * viewerMagnification,
                    definition.yMaxGrid * viewerMagnification));
                LTIGeomIntPoint intPoint = mockImageToViewerPos(
                    new LTIGeomDblPoint(
                    (definition.xMinGrid + definition.xIntervalGrid) *
                    viewerMagnification,
                    (definition.yMinGrid + definition.yIntervalGrid) *
                    viewerMagnification));

                // With the default mock state (magnification 1, upper-left -10), xMin 5 and
                // interval 5 map to 15 and 20, storing an interval of 5. The int casts in
                // mockImageToViewerPos truncate toward zero.
                result.xIntervalGrid = intPoint.x - minPoint.x;
                result.yIntervalGrid = intPoint.y - minPoint.y;
                result.xMinGrid = minPoint.x;
                result.yMinGrid = minPoint.y;
                result.xMaxGrid = maxPoint.x;
                result.yMaxGrid = maxPoint.y;

            }

            return result;
        }

        /// <summary>
        /// The live path truncates the image position to integers before the viewer call; the mock
        /// path keeps the doubles until its own truncation.
        /// </summary>
        internal LTIGeomIntPoint imageToViewerPos(LTIGeomDblPoint imagePos)
        {
            if (m_viewer != null)
            {
                return m_viewer.imageToViewerPos(
                    new LTIGeomIntPoint((int)imagePos.x, (int)imagePos.y));
            }
            return mockImageToViewerPos(imagePos);
        }

        /// <summary>
        /// Dispatches to the viewer, or to mockViewerToGeoPos, which goes through mock image
        /// coordinates first.
        /// </summary>
        internal LTIGeomDblPoint viewerToGeoPos(LTIGeomIntPoint viewerPos)
        {
            if (m_viewer != null)
            {
                return m_viewer.viewerToGeoPos(viewerPos);
            }
            return mockViewerToGeoPos(viewerPos);
        }

        /// <summary>
        /// The live call passes the viewer a fixed second argument of 1; the mock path applies
        /// viewerMagnification instead.
        /// </summary>
        internal LTIGeomDblPoint geoToImagePos(LTIGeomDblPoint geoPos)
        {
            if (m_viewer != null)
            {
                return m_viewer.geoToImagePos(geoPos,1);
            }
            return mockGeoToImagePos(geoPos);
        }

        /// <summary>
        /// The image position is truncated to integers before either path, so fractional pixels
        /// such as 3.9 are treated as 3.
        /// </summary>
        internal LTIGeomDblPoint imageToGeoPos(LTIGeomDblPoint imgPos)
        {
            LTIGeomIntPoint intPos = new LTIGeomIntPoint((int)imgPos.x,(int)imgPos.y);

            if (m_viewer != null)
            {
                return m_viewer.imageToGeoPos(intPos,1);
            }
            return mockImageToGeoPos(intPos);
        }

        /// <summary>
        /// Maps data-model property names to overlay callbacks. The strings must match the names
        /// the model raises; any other name, including a null or empty one, triggers nothing.
        /// </summary>
        private void ProjectSettings_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "intervalUnitGrid")
            {
                m_overlay.OnUnitsUpdated();
            }
            if (e.PropertyName == "isEnabledGrid")
            {
                m_overlay.OnIsEnabledUpdated();
            }
            if (e.PropertyName == "xNumTilesGrid")
            {
                m_overlay.OnXNumTilesUpdated();
            }
            if (e.PropertyName == "xIntervalGrid")
            {
                m_overlay.OnXIntervalUpdated();
            }
            if (e.PropertyName == "yNumTilesGrid")
            {
                m_overlay.OnYNumTilesUpdated();
            }
            if (e.PropertyName == "yIntervalGrid")
            {
                m_overlay.OnYIntervalUpdated();
            }
            if (e.PropertyName == "xMinGrid")
            {
                m_overlay.OnXMinUpdated();
            }
            if (e.PropertyName == "xMaxGrid")
            {
                m_overlay.OnXMaxUpdated();
            }
            if (e.PropertyName == "yMinGrid")
            {
                m_overlay.OnYMinUpdated();
            }
            if (e.PropertyName == "yMaxGrid")
            {
                m_overlay.OnYMaxUpdated();
            }
        }

        /// <summary>
        /// Creates one grid line as a Path. In live mode it is bound to the project settings and
        /// added to the canvas; in mock mode only its geometry is recorded. The returned Path is
        /// what the caller later passes to removeFromCanvas.
        /// </summary>
        internal Path addSegmentToCanvas(LTIGeomIntPoint pt1, LTIGeomIntPoint pt2)
        {
            Point p1 = new Point(pt1.x,pt1.y);
            Point p2 = new Point(pt2.x, pt2.y);
            Path result = new Path();
            result.Visibility = Visibility.Visible;
            result.Stroke = getGridColor();
            LineGeometry data = new LineGeometry(p1, p2);
            result.Data = data;
            
            // Either add it to the canvas or just keep track in the mock
            if (m_canvas != null)
            {
                // Add the result to the canvas
                Binding bindingGridWidth = new Binding("ProjectSettings.MeasurementLineWidth");
                // Both bindings take their source from the canvas DataContext at this moment, so a
                // DataContext assigned later is not picked up by this segment.
                bindingGridWidth.Source = m_canvas.DataContext;
                result.SetBinding(Path.StrokeThicknessProperty, bindingGridWidth);
                Binding bindingGridVisible = new Binding("ProjectSettings.GridEnabled");
                bindingGridVisible.Source = m_canvas.DataContext;
                // BooleanToVisibilityConverter maps true to Visible and false to Collapsed; this
                // binding replaces the Visible value set above.
                bindingGridVisible.Converter = new BooleanToVisibilityConverter();
                result.SetBinding(Path.VisibilityProperty, bindingGridVisible);
                // In mock mode the Path is returned but not kept, so only the LineGeometry list
                // records the segment.
                m_canvas.Children.Add(result);
            }
            else
            {
                // in a mock, so just record the result
                m_segmentData.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Live mode removes the exact Path from the canvas. Mock mode matches by endpoint values,
        /// because only geometries were recorded, so any recorded segment with the same endpoints
        /// counts as a match. The element's Data must be a LineGeometry, or the cast throws.
        /// </summary>
        internal void removeFromCanvas(Path elt)
        {
            if (m_canvas != null)
            {
                // Remove the element from the canvas
                m_canvas.Children.Remove(elt);
            }
            else
            {
                // find the Path and remove it from the list
                LineGeometry eltData = (LineGeometry)elt.Data;
                // Only the first matching segment is removed, so duplicates need one call each;
                // nothing happens when none match.
                foreach (LineGeometry geom in m_segmentData)
                {

                    if ((geom.StartPoint.X == eltData.StartPoint.X) &&
                        (geom.StartPoint.Y == eltData.StartPoint.Y) &&
                        (geom.EndPoint.X == eltData.EndPoint.X) &&
                        (geom.EndPoint.Y == eltData.EndPoint.Y))
                    {
                        // Returning right after the Remove ends the foreach before it advances,
                        // since List enumeration throws once the list has been modified.
                        m_segmentData.Remove(geom);
                        return;
                    }
                }
            }
        }

        #region MOCK

        /// <summary>
        /// Subtracts the viewer offset and truncates toward zero; no magnification is applied here,
        /// so callers pass already-magnified image positions.
        /// </summary>
        private LTIGeomIntPoint mockImageToViewerPos(LTIGeomDblPoint imagePos)
        {
            LTIGeomIntPoint result = new LTIGeomIntPoint();
            result.x = (int)((imagePos.x) - (viewerUpperLeft.x));
            result.y = (int)((imagePos.y) - (viewerUpperLeft.y));
            return result;
        }

        /// <summary>
        /// Computes pixel * res + upperLeft / magnification. With the defaults, (3,4) maps to
        /// (3,4); with geoUpperLeft.x 10 and magnification 2, x = 3 maps to 3 + 5 = 8.
        /// </summary>
        private LTIGeomDblPoint mockImageToGeoPos(LTIGeomIntPoint imagePos)
        {
            LTIGeomDblPoint result = new LTIGeomDblPoint();
            result.x = (imagePos.x * geoResX) + (geoUpperLeft.x / viewerMagnification);
            result.y = (imagePos.y * geoResY) + (geoUpperLeft.y / viewerMagnification);
            return result;
        }

        /// <summary>
        /// Adds the offset back, then divides by magnification. At magnification 1 this inverts
        /// mockImageToViewerPos: viewer (0,0) maps back to image (-10,-10).
        /// </summary>
        private LTIGeomDblPoint mockViewerToImagePos(LTIGeomIntPoint viewerPos)
        {
            LTIGeomDblPoint result = new LTIGeomDblPoint();
            result.x = (viewerPos.x + viewerUpperLeft.x) / viewerMagnification;
            result.y = (viewerPos.y + viewerUpperLeft.y) / viewerMagnification;
            return result;
        }

        /// <summary>
        /// With the defaults, viewer (0,0) becomes image (-10,-10) and then geo (-10,-10).
        /// </summary>
        private LTIGeomDblPoint mockViewerToGeoPos(LTIGeomIntPoint viewerPos)
        {
            LTIGeomDblPoint result = mockViewerToImagePos(viewerPos);
            // Magnification is not divided out here, because mockViewerToImagePos has already
            // divided once.
            result.x = geoUpperLeft.x + (geoResX * result.x);
            result.y = geoUpperLeft.y + (geoResY * result.y);
            return result;
        }

        /// <summary>
        /// Inverse of the geo mapping, scaled by magnification: with the defaults, geo (10,10)
        /// gives (10,10), and with magnification 2 it gives (20,20).
        /// </summary>
        private LTIGeomDblPoint mockGeoToImagePos(LTIGeomDblPoint geoPos)
        {
            LTIGeomDblPoint result = new LTIGeomDblPoint();
            result.x = ((geoPos.x - geoUpperLeft.x) / geoResX) * viewerMagnification;
            result.y = ((geoPos.y - geoUpperLeft.y) / geoResY) * viewerMagnification;
            return result;
        }

        /// <summary>
        /// Uses the same formula as mockGeoToImagePos, then Math.Round, which by default sends
        /// midpoints to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private LTIGeomIntPoint mockGeoToViewerPos(LTIGeomDblPoint geoPos)
        {
            LTIGeomIntPoint result = new LTIGeomIntPoint();
            result.x = (int)Math.Round(((geoPos.x - geoUpperLeft.x) / geoResX) *
                viewerMagnification);
            result.y = (int)Math.Round(((geoPos.y - geoUpperLeft.y) / geoResY) * 
                viewerMagnification);
            return result;
        }

        #endregion MOCK
    }

}
