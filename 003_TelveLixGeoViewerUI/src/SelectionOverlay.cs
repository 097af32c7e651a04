/*
 * Lets the user mark a rectangular area over an image and map viewer, shows it as a yellow
 * rectangle with nine draggable handles, and keeps the area in geographic coordinates. The viewer
 * calls the overlay's mouse and redraw handlers, and the handles receive WPF mouse events, which
 * are converted to canvas pixel positions and passed into the same handlers. m_selectionGeo holds
 * the area: the on-screen rectangle is rebuilt from it on each redraw, and after a drag the
 * rectangle is converted back into it. Changes raise SelectionChanged, with flags that separate
 * new, edited and assigned areas. A converter maps between magnification and a base-2 level.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Snapshot sent with SelectionChanged. IsNewlyDropped is true for createNewArea and for a
    /// finished drag-select. ValuesChanged is false only when the area was assigned through the
    /// Selection property.
    /// </summary>
    public class SelectedAreaChangedEventArgs: EventArgs
    {
        public readonly LTIGeomDblRect Selection;
        public readonly bool IsNewlyDropped;
        public readonly bool ValuesChanged;

        public SelectedAreaChangedEventArgs(LTIGeomDblRect selection, bool isNew, bool valuesChanged)
        {
            Selection = selection;
            IsNewlyDropped = isNew;
            ValuesChanged = valuesChanged;
        }
    }
    /// <summary>
    /// Overlay for one viewer and one canvas. The constructor adds its shapes to the canvas and
    /// registers the overlay with the viewer.
    /// </summary>
    public class SelectionOverlay : LTIViewer.Overlay
    {
        protected LTIMultiImageStageViewer m_viewer;
        DataModel m_dataModel;
        /// <summary>
        /// Dashed rectangle that follows the pointer during a drag-select. It is converted to
        /// geographic coordinates on release.
        /// </summary>
        Rectangle m_dragRect;
        /// <summary>
        /// Solid rectangle showing the current selection. Its position and size are set from
        /// m_selectionGeo, or set directly while a handle is dragged.
        /// </summary>
        Rectangle m_selectionRect;
        Dictionary<GrappleLocation, Path> m_grapples;

        /// <summary>
        /// The selection in geographic units. Every other shape is placed from this value.
        /// </summary>
        LTIGeomDblRect m_selectionGeo;
        /// <summary>
        /// Viewer-pixel anchor of a drag-select, set on mouse down.
        /// </summary>
        LTIGeomIntPoint m_clickPoint;
        /// <summary>
        /// UI mode saved by startSelectArea and createNewArea, and put back by onMouseUp once a
        /// drag-select finishes.
        /// </summary>
        LTIViewerAction m_prevAction;
        /// <summary>
        /// Starts as NoGrapple, the enum's default, so no handle drag is in progress until
        /// GrappleMouseDown sets one.
        /// </summary>
        private GrappleLocation m_whichGrappleDragging;
        /// <summary>
        /// Gates every handle event except MouseLeave. startEditArea sets it and endEditArea clears
        /// it.
        /// </summary>
        private bool m_isEditingSelectedArea;

        #region Grapples
        /// <summary>
        /// NoGrapple is listed first, so it is the default value and the "not a handle" result of
        /// the lookups below.
        /// </summary>
        private enum GrappleLocation
        {
            NoGrapple,
            LeftEdgeGrapple,
            TopEdgeGrapple,
            RightEdgeGrapple,
            BottomEdgeGrapple,
            TopLeftCornerGrapple,
            TopRightCornerGrapple,
            BottomRightCornerGrapple,
            BottomLeftCornerGrapple,
            CenterGrapple,
        }

        /// <summary>
        /// Builds one handle: a filled circle of radius 4 centred at the origin and hidden at
        /// first. setGrappleLocation later moves the centre of its geometry to place it.
        /// </summary>
        private Path createGrappleElement()
        {
            Path path = new Path();
            path.Stroke = Brushes.Yellow;
            path.StrokeThickness = 2.0;
            path.Fill = path.Stroke;
            path.Visibility = Visibility.Hidden;
            path.Data = new EllipseGeometry(new System.Windows.Point(0, 0), 4.0, 4.0);
            path.MouseDown += new MouseButtonEventHandler(GrappleMouseDown);
            path.MouseEnter += new MouseEventHandler(GrappleMouseEnter);
            path.MouseMove += new MouseEventHandler(GrappleMouseMove);
            path.MouseUp += new MouseButtonEventHandler(GrappleMouseUp);
            path.MouseLeave += new MouseEventHandler(GrappleMouseLeave);
            return path;
        }

        #endregion

        /// <summary>
        /// The mask asks the viewer for left-button down and up, drags and redraw notifications,
        /// which arrive in the onMouse* and onDraw overrides below.
        /// </summary>
        public SelectionOverlay(LTIMultiImageStageViewer viewer, DataModel dataModel, Canvas canvas)
            : base(LTIOverlayMask.LTI_OVERLAY_HANDLES_LEFTMOUSEBUTTONDOWN | LTIOverlayMask.LTI_OVERLAY_HANDLES_LEFTMOUSEBUTTONUP | LTIOverlayMask.LTI_OVERLAY_HANDLES_MOUSEDRAG | LTIOverlayMask.LTI_OVERLAY_WANTS_REDRAW_NOTIFICATION)
        {
            m_viewer = viewer;
            m_dataModel = dataModel;

            m_dragRect = new Rectangle();
            m_dragRect.Stroke = Brushes.Yellow;
            m_dragRect.StrokeThickness = 2.0;
            m_dragRect.StrokeDashArray = new DoubleCollection(new double[] { 10, 4 });
            m_dragRect.Visibility = Visibility.Hidden;
            // Neither rectangle takes hit tests, so presses inside them reach the handles or the
            // canvas underneath.
            m_dragRect.IsHitTestVisible = false;

            m_selectionRect = new Rectangle();
            m_selectionRect.Stroke = Brushes.Yellow;
            m_selectionRect.StrokeThickness = 2.0;
            m_selectionRect.Visibility = Visibility.Hidden;
            m_selectionRect.IsHitTestVisible = false;

            m_grapples = new Dictionary<GrappleLocation, Path>();
            m_grapples[GrappleLocation.LeftEdgeGrapple]           = createGrappleElement();
            m_grapples[GrappleLocation.TopEdgeGrapple]            = createGrappleElement();
            m_grapples[GrappleLocation.RightEdgeGrapple]          = createGrappleElement();
            m_grapples[GrappleLocation.BottomEdgeGrapple]         = createGrappleElement();
            m_grapples[GrappleLocation.TopLeftCornerGrapple]      = createGrappleElement();
            m_grapples[GrappleLocation.TopRightCornerGrapple]     = createGrappleElement();
            m_grapples[GrappleLocation.BottomRightCornerGrapple]  = createGrappleElement();
            m_grapples[GrappleLocation.BottomLeftCornerGrapple]   = createGrappleElement();
            m_grapples[GrappleLocation.CenterGrapple]             = createGrappleElement();

            // The rectangles are added before the handles, so at equal z-order the handles are
            // drawn on top and stay clickable.
            canvas.Children.Add(m_dragRect);
            canvas.Children.Add(m_selectionRect);
            foreach (Path grapple in m_grapples.Values)
            {
                canvas.Children.Add(grapple);
            }

            // Registration comes last, after every shape the callbacks touch already exists.
            m_viewer.addOverlay(this);
        }

        #region public Properties
        /// <summary>
        /// Covers only the solid rectangle; handle visibility is set by startEditArea and
        /// endEditArea. The setter requests a redraw, which reaches onDraw and repositions the
        /// rectangle.
        /// </summary>
        public bool IsSelectionVisible
        {
            get
            {
                return m_selectionRect.Visibility != Visibility.Hidden;
            }
            set
            {
                m_selectionRect.Visibility = (value ? Visibility.Visible : Visibility.Hidden);
                m_viewer.Redraw();
            }
        }

        public LTIGeomDblRect Selection
        {
            get
            {
                return m_selectionGeo;
            }
            set
            {
                 // An equal value returns before any event is raised.
                 if (m_selectionGeo.Equals(value))
                    return;
                m_selectionGeo = value;
                setViewSelectionFromGeoSelection();
                // Raised with both flags false, so listeners can tell an assigned area from a user
                // drag or edit.
                OnSelectionChanged(false, false);
            }
        }
        #endregion

        #region public Actions/Modes
        /// <summary>
        /// Saves the current mode before switching, so the drag-select in onMouseUp can put it back
        /// after one rectangle.
        /// </summary>
        public void startSelectArea()
        {
            m_prevAction = m_dataModel.CurrentUIMode;
            m_dataModel.CurrentUIMode = LTIViewerAction.DragSelection;
        }

        /// <summary>
        /// Besides entering drag-select mode, this drops a default area at once and raises
        /// SelectionChanged with isNew true.
        /// </summary>
        public void createNewArea()
        {
            // Set the mouse mode so that a click+drag from the middle will select a new region.
            m_prevAction = m_dataModel.CurrentUIMode;
            // Selection mode, so that a click and drag from the middle selects a new region rather than
            // panning.
            m_dataModel.CurrentUIMode = LTIViewerAction.DragSelection;

            // Set the current page bounds to the imagery.
            LTIGeomDblBBox sceneBounds = m_viewer.getSceneGeoBounds();
            // Restrict to the maps.
            LTIGeomDblBBox mapsBounds = m_viewer.getMapGeoBounds();

            // Intersects the scene bounds with the map bounds, keeping the larger minimum and the
            // smaller maximum on each axis.
            double xMin = Math.Max(sceneBounds.xMin, mapsBounds.xMin);
            double xMax = Math.Min(sceneBounds.xMax, mapsBounds.xMax);
            double yMin = Math.Max(sceneBounds.yMin, mapsBounds.yMin);
            double yMax = Math.Min(sceneBounds.yMax, mapsBounds.yMax);

            m_selectionGeo = new LTIGeomDblRect();
            // The default area spans the middle half of that intersection. For xMin 0 and xMax
            // 100, uLeft.x is 0*0.75+100*0.25 = 25 and lRight.x is 75; y is weighted the same way.
            m_selectionGeo.uLeft = new LTIGeomDblPoint(xMin * 0.75 + xMax * 0.25, yMin * 0.75 + yMax * 0.25);
            m_selectionGeo.lRight = new LTIGeomDblPoint(xMin * 0.25 + xMax * 0.75, yMin * 0.25 + yMax * 0.75);
            // The screen rectangle and handles are placed before listeners are notified.
            setViewSelectionFromGeoSelection();
            OnSelectionChanged(true, true);
        }

        /// <summary>
        /// Shows the rectangle and the handles and turns on handle events. The handles sit where
        /// syncGripsToRect last put them, and the redraw from IsSelectionVisible refreshes them.
        /// </summary>
        public void startEditArea()
        {
            IsSelectionVisible = true;
            m_isEditingSelectedArea = true;
            foreach (Path grapple in m_grapples.Values)
            {
                grapple.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the handles and turns off editing. The selection rectangle itself stays visible.
        /// </summary>
        public void endEditArea()
        {
            m_isEditingSelectedArea = false;
            foreach (Path grapple in m_grapples.Values)
            {
                grapple.Visibility = Visibility.Hidden;
            }
        }
        #endregion
        #region Public Events

        public event SelectedAreaChangedEventHandler SelectionChanged;

        /// <summary>
        /// Builds the event args from the current m_selectionGeo, so callers must store the new
        /// area before calling this.
        /// </summary>
        protected virtual void OnSelectionChanged(bool isNew, bool valuesChanged)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectedAreaChangedEventArgs(m_selectionGeo, isNew, valuesChanged));
        }
        #endregion
        #region private properties About selection mode
        /// <summary>
        /// QuickpanSelection counts here but not in InSelectMode. In that mode a drag shows the
        /// dashed rectangle, but onMouseUp does not commit it and onMouseDown does not claim the
        /// mouse.
        /// </summary>
        private bool InDragToSelectMode
        {
            get
            {
                return m_viewer.Action == LTIViewerAction.DragSelection || m_viewer.Action == LTIViewerAction.QuickpanSelection;
            }
        }

        private bool InSelectMode
        {
            get
            {
                return m_viewer.Action == LTIViewerAction.DragSelection;
            }
        }

        #endregion
        #region Coordinate-space conversions

        /// <summary>
        /// Rounds outward to whole pixels: left and top are floored and the size is ceiled. For
        /// left 10.4 and width 20.2, p1.x is 10 and p2.x is 10+21 = 31. Both corners then go
        /// through the viewer's pixel-to-geographic mapping.
        /// </summary>
        private LTIGeomDblRect convertViewerRectToGeoRect(Rectangle viewRect)
        {
            LTIGeomIntPoint p1 = new LTIGeomIntPoint((int)Math.Floor(Canvas.GetLeft(viewRect)), (int)Math.Floor(Canvas.GetTop(viewRect)));
            LTIGeomIntPoint p2 = new LTIGeomIntPoint(p1.x + (int)Math.Ceiling(viewRect.Width), p1.y + (int)Math.Ceiling(viewRect.Height));

            LTIGeomDblRect result = new LTIGeomDblRect();
            result.uLeft = m_viewer.viewerToGeoPos(p1);
            result.lRight = m_viewer.viewerToGeoPos(p2);

            return result;
        }

        /// <summary>
        /// Takes any two opposite corners and stores the top-left plus a non-negative size, so
        /// dragging up or left works. For corners (50,40) and (20,10), left is 20, top is 10 and
        /// both sizes are 30.
        /// </summary>
        private void setViewerRectPosition(Rectangle rectOnCanvas, LTIGeomIntPoint corner1, LTIGeomIntPoint corner2)
        {
            Canvas.SetLeft(rectOnCanvas, Math.Min(corner2.x, corner1.x));
            Canvas.SetTop(rectOnCanvas, Math.Min(corner2.y, corner1.y));
            rectOnCanvas.Width = Math.Abs(corner2.x - corner1.x);
            rectOnCanvas.Height = Math.Abs(corner2.y - corner1.y);
        }

        /// <summary>
        /// Moves only the edges tied to the dragged handle, working in whole viewer pixels taken
        /// from the rectangle's current bounds.
        /// </summary>
        private void adjustRectToGrapplePoint(Rectangle gRect, LTIGeomIntPoint grapplePoint, GrappleLocation whichGrapple)
        {
            // Get current position for non-dragged point
            LTIGeomIntPoint c1 = new LTIGeomIntPoint((int)Math.Floor(Canvas.GetLeft(gRect)), (int)Math.Floor(Canvas.GetTop(gRect)));
            LTIGeomIntPoint c2 = new LTIGeomIntPoint(c1.x + (int)Math.Ceiling(gRect.Width), c1.y + (int)Math.Ceiling(gRect.Height));
            // The four switches run one after another, so a corner handle matches two of them and
            // moves one vertical and one horizontal edge. Each move is taken only if the edge
            // stays strictly on its own side of the opposite edge, so the rectangle cannot flip.
            // With left 40 and right 100, dragging the left handle to x 120 is ignored and
            // dragging it to x 30 sets left to 30.
            switch (whichGrapple)
            {
                case GrappleLocation.LeftEdgeGrapple:
                case GrappleLocation.TopLeftCornerGrapple:
                case GrappleLocation.BottomLeftCornerGrapple:
                    if (grapplePoint.x < c2.x)
                        c1.x = grapplePoint.x;
                    break;
            }
            switch (whichGrapple)
            {
                case GrappleLocation.TopEdgeGrapple:
                case GrappleLocation.TopLeftCornerGrapple:
                case GrappleLocation.TopRightCornerGrapple:
                    if (grapplePoint.y < c2.y)
                        c1.y = grapplePoint.y;
                    break;
            }
            switch (whichGrapple)
            {
                case GrappleLocation.RightEdgeGrapple:
                case GrappleLocation.TopRightCornerGrapple:
                case GrappleLocation.BottomRightCornerGrapple:
                    if (grapplePoint.x > c1.x)
                        c2.x = grapplePoint.x;
                    break;
            }
            switch (whichGrapple)
            {
                case GrappleLocation.BottomEdgeGrapple:
                case GrappleLocation.BottomRightCornerGrapple:
                case GrappleLocation.BottomLeftCornerGrapple:
                    if (grapplePoint.y > c1.y)
                        c2.y = grapplePoint.y;
                    break;
            }
            // Center moves it bodily, not resize, so we have to treat it specially.
            if (whichGrapple == GrappleLocation.CenterGrapple)
            {
                int halfWidth = (int)(gRect.Width / 2), halfHeight = (int)(gRect.Height / 2);
                if (grapplePoint.x - halfWidth > 0
                    && grapplePoint.y - halfHeight > 0
                    && grapplePoint.x + halfWidth < m_viewer.Control.Width
                    && grapplePoint.y + halfHeight < m_viewer.Control.Height)
                {
                    c1.x = grapplePoint.x - halfWidth;
                    c1.y = grapplePoint.y - halfHeight;
                    c2.x = grapplePoint.x + halfWidth;
                    c2.y = grapplePoint.y + halfHeight;
                }
            }

            setViewerRectPosition(gRect, c1, c2);
        }

        /// <summary>
        /// Reverse lookup over the nine entries by reference equality. It returns NoGrapple for any
        /// element that is not one of this overlay's handles.
        /// </summary>
        GrappleLocation convertGrappleToGrappleLocation(Path grapple)
        {
            foreach (KeyValuePair<GrappleLocation, Path> kvp in m_grapples)
            {
                if (kvp.Value.Equals(grapple))
                    return kvp.Key;
            }
            return GrappleLocation.NoGrapple;
        }

        /// <summary>
        /// Resize cursor matching the handle's direction, and a move cursor for the centre.
        /// NoGrapple gives null, and callers check for that case before calling.
        /// </summary>
        Cursor convertGrappleLocationToCursor(GrappleLocation whichGrapple)
        {
            switch (whichGrapple)
            {
                case GrappleLocation.LeftEdgeGrapple:
                case GrappleLocation.RightEdgeGrapple:
                    return Cursors.SizeWE;
                case GrappleLocation.TopEdgeGrapple:
                case GrappleLocation.BottomEdgeGrapple:
                    return Cursors.SizeNS;
                case GrappleLocation.TopLeftCornerGrapple:
                case GrappleLocation.BottomRightCornerGrapple:
                    return Cursors.SizeNWSE;
                case GrappleLocation.TopRightCornerGrapple:
                case GrappleLocation.BottomLeftCornerGrapple:
                    return Cursors.SizeNESW;
                case GrappleLocation.CenterGrapple:
                    return Cursors.SizeAll;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Places a handle by moving the centre of its ellipse geometry. It does nothing for a
        /// location with no handle, such as NoGrapple.
        /// </summary>
        private void setGrappleLocation(GrappleLocation whichGrapple, Point viewerPos)
        {
            if (m_grapples.ContainsKey(whichGrapple))
            {
                EllipseGeometry geometry;
                if ((geometry = m_grapples[whichGrapple].Data as EllipseGeometry) != null)
                    geometry.Center = viewerPos;
            }
        }
        /// <summary>
        /// Places edge handles at mid-edges, corner handles at corners and the last handle at the
        /// centre.
        /// </summary>
        private void syncGripsToRect(Rectangle rect)
        {
            // Update the 9 grapples to match the selection rect.
            double left = Canvas.GetLeft(rect);
            double top = Canvas.GetTop(rect);
            double right = left + rect.Width;
            double bottom = top + rect.Height;
            // The 1-pixel inset puts handle centres on the middle of the 2-pixel stroke, which WPF
            // draws inside the rectangle's bounds.
            setGrappleLocation(GrappleLocation.LeftEdgeGrapple, new Point(left + 1, (bottom + top) / 2));
            setGrappleLocation(GrappleLocation.TopEdgeGrapple, new Point((right + left) / 2, top + 1));
            setGrappleLocation(GrappleLocation.RightEdgeGrapple, new Point(right - 1, (bottom + top) / 2));
            setGrappleLocation(GrappleLocation.BottomEdgeGrapple, new Point((right + left) / 2, bottom - 1));
            setGrappleLocation(GrappleLocation.TopLeftCornerGrapple, new Point(left + 1, top + 1));
            setGrappleLocation(GrappleLocation.TopRightCornerGrapple, new Point(right - 1, top + 1));
            setGrappleLocation(GrappleLocation.BottomRightCornerGrapple, new Point(right - 1, bottom - 1));
            setGrappleLocation(GrappleLocation.BottomLeftCornerGrapple, new Point(left + 1, bottom - 1));
            setGrappleLocation(GrappleLocation.CenterGrapple, new Point((right + left) / 2, (bottom + top) / 2));
        }

        /// <summary>
        /// Converts both geographic corners to viewer pixels, passing different flag arguments for
        /// each corner, then moves the handles to match. Run on every redraw, it keeps the
        /// rectangle over the same ground when the view pans or zooms.
        /// </summary>
        private void setViewSelectionFromGeoSelection()
        {
            setViewerRectPosition(m_selectionRect, m_viewer.geoToViewerPos(m_selectionGeo.uLeft, true, true), m_viewer.geoToViewerPos(m_selectionGeo.lRight, false, false));
            syncGripsToRect(m_selectionRect);
        }
        #endregion
        #region Conversions between framework events and Viewer events
        /// <summary>
        /// Converts a WPF mouse event on a handle into the viewer's point and flags form. The
        /// position is taken relative to the handle's parent, the canvas, because positions
        /// relative to the small handle would be near zero. It returns false when there is no
        /// FrameworkElement sender or parent.
        /// </summary>
        bool FrameworkMouseEventToViewerMouseEvent(object sender, MouseEventArgs e, ref LTIGeomIntPoint viewerPos, ref uint flags)
        {
            // Get position from correct element.
            FrameworkElement element;
            if ((element = sender as FrameworkElement) == null
                || (element = element.Parent as FrameworkElement) == null)
                return false;
            Point p = e.GetPosition(element);
            viewerPos = new LTIGeomIntPoint((int)p.X, (int)p.Y);

            // Map mouse button and keyboard modifiers to LTIMouseButtons flags.
            flags = Base.Utils.SystemToViewerMouseFlags(e);
            MouseButtonEventArgs bte;
            if ((bte = e as MouseButtonEventArgs) != null)
                flags |= Base.Utils.SystemToViewerMouseFlags(bte.ChangedButton);

            return true;
        }
        #endregion
        #region Viewer Event Handlers

        /// <summary>
        /// The redraw callback re-derives the screen rectangle from m_selectionGeo for the current
        /// view.
        /// </summary>
        public override void onDraw(LTIGeomIntRect viewerRect)
        {
            setViewSelectionFromGeoSelection();
        }

        /// <summary>
        /// In either drag-select mode, starts the dashed rectangle at the click point with zero
        /// size, so nothing from an earlier drag shows. Otherwise the dashed rectangle is hidden.
        /// </summary>
        public override bool onMouseDown(LTIGeomIntPoint viewerPos, uint flags)
        {
            if (InDragToSelectMode)
            {
                // Set the mouse clicked point
                m_clickPoint = viewerPos;

                // Hide the drag rectangle by making it zero-sized and show
                setViewerRectPosition(m_dragRect, m_clickPoint, m_clickPoint);
                m_dragRect.Visibility = Visibility.Visible;
            }
            else
            {
                m_dragRect.Visibility = Visibility.Hidden;
            }
            // Don't lock the Mouse if we don't have to
            return InSelectMode;
        }

        /// <summary>
        /// A handle drag takes priority over drag-select. Each step updates the screen rectangle,
        /// the handles and m_selectionGeo, then raises SelectionChanged with isNew false and
        /// valuesChanged true. The method returns false in every branch.
        /// </summary>
        public override bool onMouseDragged(LTIGeomIntPoint viewerPos, uint flags)
        {
            if (m_whichGrappleDragging != GrappleLocation.NoGrapple)
            {
                adjustRectToGrapplePoint(m_selectionRect, viewerPos, m_whichGrappleDragging);
                syncGripsToRect(m_selectionRect);
                m_selectionGeo = convertViewerRectToGeoRect(m_selectionRect);
                OnSelectionChanged(false, true);
            }
            else if (InDragToSelectMode)
            {
                // Show the area covered by mouse as you drag
                setViewerRectPosition(m_dragRect, m_clickPoint, viewerPos);
            }
            else // not (m_whichGrappleDragging || InDragToSelectMode), but dragged
            {
                m_dragRect.Visibility = Visibility.Hidden;
            }
            return false;
        }

        /// <summary>
        /// On release, a handle drag commits the final rectangle and clears the drag state. A
        /// drag-select commits the dashed rectangle as a new area and restores the saved mode. Any
        /// other release just hides the dashed rectangle.
        /// </summary>
        public override bool onMouseUp(LTIGeomIntPoint viewerPos, uint flags)
        {
            // Clean up the graphics and recalculate the selected area
            if (m_whichGrappleDragging != GrappleLocation.NoGrapple)
            {
                m_selectionGeo = convertViewerRectToGeoRect(m_selectionRect);
                OnSelectionChanged(false, true);
                m_whichGrappleDragging = GrappleLocation.NoGrapple;
                return true;
            }
            else if (InSelectMode)
            {
                // Copy the selection into the Global area
                m_selectionGeo = convertViewerRectToGeoRect(m_dragRect);
                // The solid rectangle is rebuilt from the stored geographic area rather than
                // copied from the dashed rectangle, so it matches what onDraw will draw later.
                setViewSelectionFromGeoSelection();
                OnSelectionChanged(true, true);

                // Hide the drag rectangle
                m_dragRect.Visibility = Visibility.Hidden;

                 // Switch out of selection mode into the previous mode automatically
                m_dataModel.CurrentUIMode = m_prevAction;

                return true;
            }
            // Hide the drag rectangle
            else
            {
                m_dragRect.Visibility = Visibility.Hidden;
                return false;
            }

        }
        #endregion
        #region Grapple Event Handlers

        /// <summary>
        /// Acts only while editing. Marking the press handled keeps it from reaching the canvas and
        /// viewer, where it would start a pan or a new drag-select. The handle pressed becomes the
        /// drag target for onMouseDragged and onMouseUp.
        /// </summary>
        void GrappleMouseDown(object sender, MouseButtonEventArgs e)
        {
            Path grapple;
            if (m_isEditingSelectedArea && (grapple = sender as Path) != null)
            {
                e.Handled = true;
                m_whichGrappleDragging = convertGrappleToGrappleLocation(grapple);
            }
        }


        /// <summary>
        /// Releases over a handle go through onMouseUp with canvas coordinates, which ends a handle
        /// drag. Handled is set from its return value.
        /// </summary>
        void GrappleMouseUp(object sender, MouseButtonEventArgs e)
        {

            LTIGeomIntPoint viewerPos = new LTIGeomIntPoint();
            UInt32 flags = 0;
            if (FrameworkMouseEventToViewerMouseEvent(sender, e, ref viewerPos, ref flags))
            {
                e.Handled = onMouseUp(viewerPos, flags);
            }
        }

        /// <summary>
        /// Shows the handle's resize cursor, but only while editing, for an enabled and visible
        /// handle, and not during a drag. That keeps the cursor fixed while the pointer crosses
        /// other handles mid-drag.
        /// </summary>
        void GrappleMouseEnter(object sender, MouseEventArgs e)
        {
            if (!m_isEditingSelectedArea)
            {
                return;
            }
            FrameworkElement element = sender as FrameworkElement;
            if (element == null || !element.IsEnabled || !element.IsVisible)
            {
                return;
            }
            if (m_whichGrappleDragging != GrappleLocation.NoGrapple)
            {
                return;
            }
            Path grapple = sender as Path;
            GrappleLocation grappleLocation = convertGrappleToGrappleLocation(grapple);
            if (grappleLocation != GrappleLocation.NoGrapple)
            {
                element.Cursor = convertGrappleLocationToCursor(grappleLocation);
            }
        }
        /// <summary>
        /// Refreshes the cursor through the enter logic. With the left button down it forwards the
        /// move to onMouseDragged, whose false result leaves the event unhandled so it keeps
        /// bubbling.
        /// </summary>
        void GrappleMouseMove(object sender, MouseEventArgs e)
        {
            if (!m_isEditingSelectedArea)
            {
                return;
            }
            GrappleMouseEnter(sender, e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                LTIGeomIntPoint viewerPos = new LTIGeomIntPoint();
                UInt32 flags = 0;
                if (FrameworkMouseEventToViewerMouseEvent(sender, e, ref viewerPos, ref flags))
                {
                    e.Handled = onMouseDragged(viewerPos, flags);
                }
            }
        }

        /// <summary>
        /// Puts back the canvas's cursor when the pointer leaves a handle, unless a handle drag is
        /// in progress. Unlike the other handle events, this one is not gated on editing.
        /// </summary>
        void GrappleMouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null || !element.IsEnabled || !element.IsVisible)
            {
                return;
            }
            if (m_whichGrappleDragging != GrappleLocation.NoGrapple)
            {
                return;
            }
            Canvas parent = element.Parent as Canvas;
            if (parent == null || !parent.IsEnabled || !parent.IsVisible)
            {
                return;
            }
            // Set the cursor on the path to that of its parent, whatever it is.
            element.Cursor = parent.Cursor;
        }

        #endregion
    }

    /// <summary>
    /// Converts a magnification to a level as -log2(magnification): 0.25 gives 2 and 4 gives -2. A
    /// magnification of 0 gives infinity, which is returned as 0. ConvertBack computes 2 to the
    /// power of minus the level, so 2 gives 0.25 and 0 gives 1.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class MagToLevelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double result = -Math.Log((double)value, 2.0);
            return double.IsInfinity(result) ? 0.0 : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Math.Pow(2.0, -(double)value);
        }
    }

}
