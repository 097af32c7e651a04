/*
 * Draws a rectangular grid over an image viewer as a set of line segments, and keeps the grid's
 * extents, interval and tile count consistent with one another. A GridDispatch supplies the grid
 * definition, the stroke brush and conversions between image and geographic positions, and the
 * overlay edits that definition in place. Each notification handler recomputes whichever of
 * interval or tile count was not edited, caps the count, and redraws. A stopListening flag makes
 * any handler that is called while another is running return at once. Each redraw releases every
 * existing segment and, if the grid is enabled, builds new vertical and horizontal segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using static TelveLix.GeoViewer.Base.LTIViewer;
using TelveLix.GeoViewer.Library;
using static TelveLix.GeoViewer.Library.UnitConversion;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    public class GridOverlay : Overlay
    {
        #region constants ------------------------------------
        /// <summary>
        /// Cap on xNumTilesGrid and yNumTilesGrid, applied by clampNumTilesX and clampNumTilesY
        /// whenever a count is set or recomputed.
        /// </summary>
        private const uint maximumDivisions = 100;
        /// <summary>
        /// Tolerance for comparing a derived interval with the stored one; a difference at or below
        /// it leaves the stored interval untouched.
        /// </summary>
        private const double clipDelta = .0000000001;
        #endregion

        #region private members ------------------------------

        /// <summary>
        /// Segments currently on screen; drawSegments releases each one before clearing the list,
        /// so stale lines do not stay drawn.
        /// </summary>
        private List<GridSegment> segments;

        /// <summary>
        /// Grid settings from the dispatch; reloaded in the constructors and on enabling, otherwise
        /// changed field by field by the handlers below.
        /// </summary>
        private GridDefinitionInterface m_gridDefinition;
        private GridDispatch m_localDispatch;

        /// <summary>
        /// Stored by the Scene setter and returned by the getter; drawing does not read it.
        /// </summary>
        private double m_magnification;

        /// <summary>
        /// Unit the extents and intervals were last expressed in; OnUnitsUpdated compares it with
        /// intervalUnitGrid to decide whether a conversion is needed.
        /// </summary>
        private UnitConversion.Unit m_oldUnit;

        /// <summary>
        /// Re-entrancy guard set for the duration of each handler.
        /// </summary>
        private bool stopListening;

        #endregion

        public Brush GridStroke { get; private set; }

        // Higher-level usage
        public GridDispatch Dispatch
        {
            // The dispatch is only handed out when it reports IsMock; otherwise reading this
            // property throws ArgumentException.
            get
            {
                if (m_localDispatch.IsMock)
                {
                    return m_localDispatch;
                }
                else
                {
                    throw new ArgumentException("Inaccessible unless we are mocking!");
                }
            }
        }

        /// <summary>
        /// Builds a dispatch from the overlay alone; the viewer-backed constructor runs this first
        /// and then replaces the dispatch.
        /// </summary>
        public GridOverlay()
            : base(LTIOverlayMask.IOM_GRID)
        {
            m_localDispatch = new GridDispatch(this);

            m_gridDefinition = m_localDispatch.getGridDefinition();
            GridStroke = m_localDispatch.getGridColor();
            
            segments = new List<GridSegment>();

            m_magnification = 1f;

            m_oldUnit = UnitConversion.Unit.Feet;

            stopListening = false;
        }

        public GridOverlay(LTIMultiImageStageViewer v, System.Windows.Controls.Canvas c, DataModel dm, System.Windows.Window w)
            : this()
        {
            // Replaces the dispatch made by this(), so the definition and stroke are reloaded from
            // the new one.
            m_localDispatch = new GridDispatch(v, c, dm, w, this);

            m_gridDefinition = m_localDispatch.getGridDefinition();
            GridStroke = m_localDispatch.getGridColor();
        }

        public TelveLix.GeoViewer.Types.LTIScene Scene
        {
            get
            {
                // Width and height are extent differences, e.g. xMinGrid 10 and xMaxGrid 50 give
                // width 40.
                return new LTIScene(
                    m_gridDefinition.xMinGrid,
                    m_gridDefinition.yMinGrid,
                    m_gridDefinition.xMaxGrid - m_gridDefinition.xMinGrid,
                    m_gridDefinition.yMaxGrid - m_gridDefinition.yMinGrid,
                    m_magnification);
            }

            set
            {
                // Both corners go through imageToGeoPos, and Min/Max then reorder them so the min
                // fields hold the smaller value even if the conversion reverses an axis.
                LTIGeomDblPoint tl = m_localDispatch.imageToGeoPos(new LTIGeomDblPoint(value.ulX, value.ulY));
                LTIGeomDblPoint br = m_localDispatch.imageToGeoPos(new LTIGeomDblPoint(value.ulX + value.width, value.ulY + value.height));

                m_magnification = value.magnification;

                m_gridDefinition.xMinGrid = Math.Min(tl.x, br.x);
                m_gridDefinition.yMinGrid = Math.Min(tl.y, br.y);
                m_gridDefinition.xMaxGrid = Math.Max(tl.x, br.x);
                m_gridDefinition.yMaxGrid = Math.Max(tl.y, br.y);
            }
        }

        #region notifications ---------------------------

        public void OnIsEnabledUpdated()
        {
            // Ignores the call while a handler is already running.
            if (stopListening) return;
            stopListening = true;

            if (m_gridDefinition.isEnabledGrid)
            {
                enableOverlay();
                
                // The definition is fetched again after enabling so later edits act on the
                // dispatch's current values.
                m_gridDefinition = m_localDispatch.getGridDefinition();
            }
            else
            {
                disableOverlay();
            }
            // Runs in both branches: drawSegments removes old lines and only builds new ones when
            // the grid is enabled.
            drawSegments();

            stopListening = false;
        }

        public void OnUnitsUpdated()
        {
            if (stopListening) { return; }

            // Nothing is converted unless the unit actually changed since the last call.
            if (m_gridDefinition.intervalUnitGrid != m_oldUnit)
            {
                stopListening = true;

                // Leaving pixels converts extents and intervals from image to geo units; the
                // interval is measured as the distance from the min corner to the min corner plus
                // one interval, e.g. xMin 0 and interval 10 mapping to geo x 100 and 120 give 20.
                if (m_oldUnit == UnitConversion.Unit.Pixels)
                {

                    // Current view in image units
                    LTIGeomDblPoint imageA = new LTIGeomDblPoint(m_gridDefinition.xMinGrid, m_gridDefinition.yMinGrid);
                    LTIGeomDblPoint imageB = new LTIGeomDblPoint(m_gridDefinition.xMaxGrid, m_gridDefinition.yMaxGrid);
                    LTIGeomDblPoint imageC = new LTIGeomDblPoint(m_gridDefinition.xMinGrid +  m_gridDefinition.xIntervalGrid, m_gridDefinition.yMinGrid + m_gridDefinition.yIntervalGrid);

                    // Current view in geo units
                    LTIGeomDblPoint geoA = m_localDispatch.imageToGeoPos(imageA);
                    LTIGeomDblPoint geoB = m_localDispatch.imageToGeoPos(imageB);
                    LTIGeomDblPoint geoC = m_localDispatch.imageToGeoPos(imageC);

                    m_gridDefinition.xMinGrid = Math.Min(geoA.x, geoB.x);
                    m_gridDefinition.xMaxGrid = Math.Max(geoA.x, geoB.x);
                    m_gridDefinition.xIntervalGrid = Math.Abs(geoC.x - geoA.x);

                    m_gridDefinition.yMinGrid = Math.Min(geoA.y, geoB.y);
                    m_gridDefinition.yMaxGrid = Math.Max(geoA.y, geoB.y);
                    m_gridDefinition.yIntervalGrid = Math.Abs(geoC.y - geoA.y);
                }

                // Unlikely to occur case.
                else if (m_gridDefinition.intervalUnitGrid == UnitConversion.Unit.Pixels)
                {
                    // Current view in geo units
                    LTIGeomDblPoint geoA = new LTIGeomDblPoint(m_gridDefinition.xMinGrid, m_gridDefinition.yMinGrid);
                    // Entering pixels mirrors the branch above with geoToImagePos; a change
                    // between two non-pixel units matches neither branch and keeps the values as
                    // they are.
                    LTIGeomDblPoint geoB = new LTIGeomDblPoint(m_gridDefinition.xMaxGrid, m_gridDefinition.yMaxGrid);
                    LTIGeomDblPoint geoC = new LTIGeomDblPoint(m_gridDefinition.xMinGrid + m_gridDefinition.xIntervalGrid, m_gridDefinition.yMinGrid + m_gridDefinition.yIntervalGrid);

                    // Current view in image units
                    LTIGeomDblPoint imageA = m_localDispatch.geoToImagePos(geoA);
                    LTIGeomDblPoint imageB = m_localDispatch.geoToImagePos(geoB);
                    LTIGeomDblPoint imageC = m_localDispatch.geoToImagePos(geoC);

                    m_gridDefinition.xMinGrid = Math.Min(imageA.x, imageB.x);
                    m_gridDefinition.xMaxGrid = Math.Max(imageA.x, imageB.x);
                    m_gridDefinition.xIntervalGrid = Math.Abs(imageC.x - imageA.x);

                    m_gridDefinition.yMinGrid = Math.Min(imageA.y, imageB.y);
                    m_gridDefinition.yMaxGrid = Math.Max(imageA.y, imageB.y);
                    m_gridDefinition.yIntervalGrid = Math.Abs(imageC.y - imageA.y);
                }

                // The guard is cleared first, otherwise the two interval handlers would return at
                // once; they recompute tile counts from the converted values.
                stopListening = false;

                OnXIntervalUpdated();
                OnYIntervalUpdated();

                // m_oldUnit is updated only after the conversion, so the next unit change converts
                // from this unit.
                m_oldUnit = m_gridDefinition.intervalUnitGrid;
                drawSegments();
            }
        }

        public void OnXNumTilesUpdated()
        {
            if (stopListening) { return; }

            stopListening = true;

            // Clamping before dividing makes the interval match the capped count, e.g. extent 0 to
            // 1000 with 4 tiles gives 250; a count of 0 produces infinity or NaN in double
            // division rather than an exception.
            clampNumTilesX();
            double newXDim = (m_gridDefinition.xMaxGrid - m_gridDefinition.xMinGrid) / m_gridDefinition.xNumTilesGrid;
            if (Math.Abs(newXDim - m_gridDefinition.xIntervalGrid) > clipDelta)
            {
                m_gridDefinition.xIntervalGrid = newXDim;
            }

            drawSegments();
            stopListening = false;
        }

        public void OnXIntervalUpdated()
        {
            if (stopListening) { return; }

            stopListening = true;

            // Ceiling counts a partial last tile: extent 1000 and interval 300 give 3.33, so 4
            // tiles.
            uint newNumTilesX = (uint)Math.Ceiling((m_gridDefinition.xMaxGrid - m_gridDefinition.xMinGrid) / m_gridDefinition.xIntervalGrid);

            if (newNumTilesX != m_gridDefinition.xNumTilesGrid)
            {
                m_gridDefinition.xNumTilesGrid = newNumTilesX;
            }

            // Clamping after the recomputation caps the count but leaves the interval as entered.
            clampNumTilesX();

            drawSegments();
            stopListening = false;
        }

        private void clampNumTilesX()
        {
            if (m_gridDefinition.xNumTilesGrid > maximumDivisions)
            {
                m_gridDefinition.xNumTilesGrid = maximumDivisions;
            }
        }

        public void OnYNumTilesUpdated()
        {
            if (stopListening) { return; }

            stopListening = true;

            clampNumTilesY();
            // Same derivation as OnXNumTilesUpdated, applied along y.
            double newYDim = (m_gridDefinition.yMaxGrid - m_gridDefinition.yMinGrid) / m_gridDefinition.yNumTilesGrid;
            if (Math.Abs(newYDim - m_gridDefinition.yIntervalGrid) > clipDelta)
            {
                m_gridDefinition.yIntervalGrid = newYDim;
            }

            drawSegments();
            stopListening = false;
        }

        public void OnYIntervalUpdated()
        {
            if (stopListening) { return; }

            stopListening = true;

            // Same ceiling rule as OnXIntervalUpdated, applied along y.
            uint newNumTilesY = (uint)Math.Ceiling((m_gridDefinition.yMaxGrid - m_gridDefinition.yMinGrid) / m_gridDefinition.yIntervalGrid);
            if (newNumTilesY != m_gridDefinition.yNumTilesGrid)
            {
                m_gridDefinition.yNumTilesGrid = newNumTilesY;
            }

            clampNumTilesY();

            drawSegments();
            stopListening = false;
        }


        private void clampNumTilesY()
        {
            if (m_gridDefinition.yNumTilesGrid > maximumDivisions)
            {
                m_gridDefinition.yNumTilesGrid = maximumDivisions;
            }
        }


        /// <summary>
        /// A changed extent keeps the interval and recomputes the tile count, through the same
        /// guard.
        /// </summary>
        public void OnXMinUpdated()
        {
            OnXIntervalUpdated();
        }

        public void OnXMaxUpdated()
        {
            OnXIntervalUpdated();
        }

        public void OnYMinUpdated()
        {
            OnYIntervalUpdated();
        }

        public void OnYMaxUpdated()
        {
            OnYIntervalUpdated();
        }

        #endregion -------------------------------------------

        /// <summary>
        /// Viewer draw callback; the rectangle is not used, the grid is rebuilt from the
        /// definition.
        /// </summary>
        public override void onDraw(LTIGeomIntRect viewerRect)
        {
            drawSegments();
        }

        public void Refresh()
        {
            drawSegments();
        }

        private void drawSegments()
        {
            // Releasing each segment before Clear keeps the list and the drawn lines in step.
            foreach (GridSegment segment in segments) {
                segment.Release();
            }
            segments.Clear();

            if (m_gridDefinition.isEnabledGrid) {
                buildGrid();
            }
        }
        
        private void buildGrid()
        {
            // Lines come from the view context the dispatch returns for the current definition,
            // not from the raw definition, and every coordinate is truncated to int.
            GridDefinitionInterface gridDef = m_localDispatch.getGridViewContext(m_gridDefinition);

            GridSegment seg;
            //top to bottom lines
            if (doubleValidDimension(gridDef.xIntervalGrid)) {
                // The loop runs count + 1 times; the last line is pinned to xMaxGrid, so with xMin
                // 0, interval 300 and count 4 lines fall at 0, 300, 600, 900 and then 1000 instead
                // of 1200.
                for (uint i = 0; i <= gridDef.xNumTilesGrid; i++) {
                    if (i == gridDef.xNumTilesGrid) {
                        seg = new GridSegment(m_localDispatch, new TelveLix.GeoViewer.Types.LTIGeomIntPoint((int) gridDef.xMaxGrid, (int) gridDef.yMinGrid), new LTIGeomIntPoint((int) gridDef.xMaxGrid, (int) gridDef.yMaxGrid));
                        segments.Add(seg);
                    }
                    else {
                        seg = new GridSegment(m_localDispatch, new TelveLix.GeoViewer.Types.LTIGeomIntPoint((int) (gridDef.xMinGrid + i * gridDef.xIntervalGrid), (int) gridDef.yMinGrid), new LTIGeomIntPoint((int) (gridDef.xMinGrid + i * gridDef.xIntervalGrid), (int) gridDef.yMaxGrid));
                        segments.Add(seg);
                    }
                }
            }
            // Horizontal lines follow the same scheme along y, with the last pinned to yMaxGrid.
            if (doubleValidDimension(gridDef.yIntervalGrid)) {
                for (uint i = 0; i <= gridDef.yNumTilesGrid; i++) {
                    //left to right lines
                    if (i == gridDef.yNumTilesGrid) {
                        seg = new GridSegment(m_localDispatch, new TelveLix.GeoViewer.Types.LTIGeomIntPoint((int) gridDef.xMinGrid, (int) gridDef.yMaxGrid), new LTIGeomIntPoint((int) gridDef.xMaxGrid, (int) gridDef.yMaxGrid));
                        segments.Add(seg);
                    }
                    else {
                        seg = new GridSegment(m_localDispatch, new TelveLix.GeoViewer.Types.LTIGeomIntPoint((int) gridDef.xMinGrid, (int) (gridDef.yMinGrid + i * gridDef.yIntervalGrid)), new LTIGeomIntPoint((int) gridDef.xMaxGrid, (int) (gridDef.yMinGrid + i * gridDef.yIntervalGrid)));
                        segments.Add(seg);
                    }
                }
            }
        }

        /// <summary>
        /// Zero, negative, infinite and NaN intervals are rejected, so that axis gets no lines at
        /// all.
        /// </summary>
        private bool doubleValidDimension(double d) => d > 0 && !double.IsInfinity(d) && !double.IsNaN(d);
    }
}
