/*
 * Runs an interactive distance or area measurement over an image viewer, driven by viewer mouse
 * and key callbacks and by per-point callbacks from each MeasurementPoint. Points holds the shape
 * in order, and while unsealed its last entry is a hover point that follows the cursor; a click
 * fixes it and appends a fresh hover point at the same spot. A non-null PrecedingSegment on the
 * first point marks a closed polygon, which Area mode keeps by linking the first point to the
 * last. After each edit SyncLengthAndAreaStrings recomputes segment lengths, total length and area
 * and sends them to the dialog through the dispatch object, while MeasurementArea gets the fixed
 * points. The dispatch's UI mode (distance, edit point, delete, close) decides which events are
 * acted on, and Sealed freezes the shape by dropping the hover point.
 */
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using static TelveLix.GeoViewer.Library.UnitConversion;
using TelveLix.GeoViewer.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TelveLix.GeoViewer.UI {
    /// <summary>
    /// The mask passed by the constructors asks the viewer for mouse move, drag, left button down
    /// and up, redraw and key events, which arrive through the on* overrides; the public Point*
    /// methods take events for a single point.
    /// </summary>
    public class MeasurementOverlay : LTIViewer.Overlay {
        public enum MeasurementMode {
            Distance,
            Area
        };

        private const double EARTH_RADIUS_M = 6371000;
        public Brush LineStroke { get; private set; }
        public Brush GripStroke { get; private set; }
        /// <summary>
        /// Times a pair of left-button releases in close mode: the first release starts it and the
        /// second stops, reads and resets it, so releases under 300 ms apart toggle Sealed.
        /// </summary>
        private Stopwatch m_lastSealedDoubleClickInterval = new Stopwatch();
        /// <summary>
        /// Set by PointMouseEntered and cleared when the point is left or removed; the key handlers
        /// use it so Ctrl or Shift only changes the mode while the cursor is on a point.
        /// </summary>
        private bool isOverPoint = false;
        /// <summary>
        /// Ordered shape points; while unsealed the last node is normally the hover point, except
        /// while a point is hovered or dragged, when the hover point is removed.
        /// </summary>
        public LinkedList<MeasurementPoint> Points;
        private MeasurementOverlayDispatch m_localDispatch;
        public MeasurementOverlayDispatch LocalDispatch { get { return m_localDispatch; } }
        private MeasurementMode m_uiMode;
        /// <summary>
        /// Points must already exist when this setter runs, since it reads Points.Count; entering
        /// Area mode with three or more points closes the polygon at once.
        /// </summary>
        public MeasurementMode UiMode {
            get { return m_uiMode; }
            set {
                m_uiMode = value;
                if (MeasurementArea != null) {
                    MeasurementArea.Hide(m_uiMode != MeasurementMode.Area);
                }

                if (m_uiMode == MeasurementMode.Area) {
                    if (Points.Count > 2)
                        ClosePolygon();
                }

            }
        }

        private bool m_sealed = false;

        public bool Sealed {
            get { return m_sealed; }
            set {
                m_sealed = value;
                // Sealing removes the trailing hover point, and the closing segment that joined it,
                // so only fixed points remain; unsealing adds a new hover point at the last point's
                // position.
                if(m_sealed) {
                    if(m_hoverPoint != null) {
                        HoverPoint.IsHover = false;
                        Points.First.Value.UnLink();
                        HoverPoint.Dispose();
                        Points.Remove(HoverPoint);
                        // The HoverPoint setter does nothing while m_sealed is true, so the field
                        // is cleared directly here.
                        m_hoverPoint = null;
                    }
                    m_localDispatch.SetUiMode(LTIViewerAction.OverlayClose);
                } else {
                    MeasurementPoint last = Points.LastOrDefault();
                    // m_sealed is already false at this point, so AddPoint's sealed guard lets the
                    // new hover point through; an empty list gives a hover point at the origin.
                    AddPoint(last == null ? (Point?)null : last.ViewerPoint);
                    m_localDispatch.SetUiMode(LTIViewerAction.MeasurementDistance);
                }
            }
        }

        private string packUri;
        private MeasurementPoint m_dragPoint;
        private MeasurementPoint m_hoverPoint;
        /// <summary>
        /// Keeps the IsDrag flag true only on the current drag point, clearing it on the one it
        /// replaces.
        /// </summary>
        public MeasurementPoint DragPoint {
            get { return m_dragPoint; }
            set {
                if(m_dragPoint != null) m_dragPoint.IsDrag = false;
                m_dragPoint = value;
                if(m_dragPoint != null) m_dragPoint.IsDrag = true;
            }
        }

        public MeasurementPoint HoverPoint {
            get { return m_hoverPoint; }
            set {
                // Changes are ignored while sealed, which is why sealing and Clear write
                // m_hoverPoint or m_sealed directly.
                if(m_sealed) return;
                //allows switching between two different measurement points closer than point's radius
                if(m_hoverPoint != null) m_hoverPoint.IsHover = false;
                m_hoverPoint = value;
                if(m_hoverPoint != null) m_hoverPoint.IsHover = true;
            }
        }
        private MeasurementArea m_measurementArea;

        public MeasurementArea MeasurementArea {
            get { return m_measurementArea; }
            set { m_measurementArea = value; }
        }

        /// <summary>
        /// Builds a dispatch that knows only this overlay; Points is created before UiMode is
        /// assigned because the UiMode setter reads Points.Count.
        /// </summary>
        public MeasurementOverlay() : base(LTIOverlayMask.LTI_OVERLAY_HANDLES_MOUSEMOVE | LTIOverlayMask.LTI_OVERLAY_HANDLES_MOUSEDRAG | LTIOverlayMask.LTI_OVERLAY_HANDLES_LEFTMOUSEBUTTONDOWN | LTIOverlayMask.LTI_OVERLAY_HANDLES_LEFTMOUSEBUTTONUP | LTIOverlayMask.LTI_OVERLAY_WANTS_REDRAW_NOTIFICATION | LTIOverlayMask.LTI_OVERLAY_WANTS_KEYS) {
            m_localDispatch = new MeasurementOverlayDispatch(this);

            LineStroke = m_localDispatch.GetCanvasBrush("measurementOutlineColor");
            GripStroke = m_localDispatch.GetCanvasBrush("measurementPointColor");

            Points = new LinkedList<MeasurementPoint>();

            m_measurementArea = new MeasurementArea(m_localDispatch);

            UiMode = MeasurementMode.Distance;
            // Assigned to the field, not to Sealed, so no UI mode change and no hover point are
            // triggered during construction.
            m_sealed = false;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then swaps in a dispatch bound to the viewer,
        /// canvas, command dispatch, data model and window, and rebuilds the brushes and
        /// MeasurementArea against it.
        /// </summary>
        public MeasurementOverlay(LTIMultiImageStageViewer v, System.Windows.Controls.Canvas c, CommandDispatch cd, DataModel dm, Window w) : this() {
            m_localDispatch = new MeasurementOverlayDispatch(v, c, cd, dm, w, this);
            // Unit changes made in the dialog come back through OnUnitsChanged so the shown
            // lengths and area are recomputed.
            m_localDispatch.SetDialogPropertyChangedCb(OnUnitsChanged);

            LineStroke = m_localDispatch.GetCanvasBrush("measurementOutlineColor");
            GripStroke = m_localDispatch.GetCanvasBrush("measurementPointColor");

            //Need to reinitialize Hit Areas since the localDispatch doesn't
            //exist yet when constructing the MeasurementArea in the above constructor.
            if(m_measurementArea != null)
                m_measurementArea.Dispose();

            MeasurementOverlay.MeasurementMode mode = UiMode;
            m_measurementArea = new MeasurementArea(m_localDispatch);

            // Reassigning the saved mode applies its show or hide state to the new MeasurementArea
            // and closes the polygon again if needed.
            UiMode = mode;
            packUri = string.Format("pack://application:,,,/{0};component/Resources/", Application.ResourceAssembly.GetName().Name);
        }

        /// <summary>
        /// The view may have panned or zoomed since the last draw, so each point's viewer position
        /// is recomputed from its geo position; the hover point is left out of the area.
        /// </summary>
        public override void onDraw(LTIGeomIntRect viewerRect) {
            foreach(MeasurementPoint p in Points)
                p.SyncGeoToViewerPoint();

            MeasurementArea.ResetPoints(Points.Where(p => !p.IsHover));
        }

        public override bool onMouseDown(LTIGeomIntPoint viewerPos, uint flags) {
            switch(m_localDispatch.GetUiMode()) {
                case LTIViewerAction.MeasurementDistance:
                case LTIViewerAction.MeasurementEditPoint:
                    // Consumes the press only when the low bit of flags is set and a distance or
                    // edit-point mode is active.
                    return (flags & 1u) == 0 ? false : true;
                default:
                    return false;
            }
        }

        public override bool onMouseUp(LTIGeomIntPoint viewerPos, uint flags) {
            switch(m_localDispatch.GetUiMode()) {
                case LTIViewerAction.MeasurementDistance:
                case LTIViewerAction.MeasurementEditPoint:
                case LTIViewerAction.OverlayClose:
                    break;
                default:
                    return false;
            }

            if((flags & 1u) == 0)
                return false;

            // Example: releases 200 ms apart toggle Sealed; releases 400 ms apart toggle nothing,
            // and the stopwatch is left reset, so the next release starts a new timing.
            if(m_localDispatch.GetUiMode() == LTIViewerAction.OverlayClose) {
                if(!m_lastSealedDoubleClickInterval.IsRunning)
                    m_lastSealedDoubleClickInterval.Start();
                else {
                    m_lastSealedDoubleClickInterval.Stop();
                    double msElapsed = m_lastSealedDoubleClickInterval.ElapsedMilliseconds;
                    m_lastSealedDoubleClickInterval.Reset();

                    if(msElapsed < 300) {
                        Sealed = !Sealed;
                        return true;
                    }
                }
            }

            // Fixes the hover point where the button was released and appends a new one; while
            // sealed there is no hover point, so nothing is added.
            if(HoverPoint != null) {
                HoverPoint.ViewerPoint = new Point(viewerPos.x, viewerPos.y);
                AddPoint();
            }
            if(DragPoint != null)
                DropDrag(DragPoint);
            return true;
        }

        public override bool onMouseDragged(LTIGeomIntPoint viewerPos, uint flags) {
            switch(m_localDispatch.GetUiMode()) {
                case LTIViewerAction.MeasurementDistance:
                case LTIViewerAction.MeasurementEditPoint:
                case LTIViewerAction.OverlayClose:
                    break;
                default:
                    return false;
            }

            // The viewer position is set first and then turned into a geo position, so the point
            // keeps its place when the view next moves.
            if(DragPoint != null) {
                DragPoint.ViewerPoint = new Point(viewerPos.x, viewerPos.y);
                DragPoint.SyncViewerToGeoPoint();
                SyncLengthAndAreaStrings();
                // PickUpDrag removed the hover point, so Points holds only fixed points here.
                MeasurementArea.ResetPoints(Points);
            }

            return true;
        }

        /// <summary>
        /// Always returns false, so the move is never consumed and other handlers still see it.
        /// </summary>
        public override bool onMouseMoved(LTIGeomIntPoint viewerPos, uint flags) {
            switch(m_localDispatch.GetUiMode()) {
                case LTIViewerAction.MeasurementDistance:
                case LTIViewerAction.MeasurementEditPoint:
                case LTIViewerAction.OverlayClose:
                    break;
                default:
                    return false;
            }
            if(HoverPoint != null) {
                HoverPoint.ViewerPoint = new Point(viewerPos.x, viewerPos.y);
                HoverPoint.SyncViewerToGeoPoint();

                //  Force the segment to update for polygons
                MeasurementPoint p = Points.FirstOrDefault();
                if(p != null && p.PrecedingSegment != null)
                    p.SyncViewerToGeoPoint();
                SyncLengthAndAreaStrings();
            }
            return false;
        }

        public override bool onKeyDown(LTIGeomIntPoint viewerPos, uint flags, int key) {
            // Pressing Ctrl or Shift while over a fixed point switches to delete mode; onKeyUp
            // returns to edit mode once no such key is still held.
            if (isOverPoint && inDeleteMode()) {
                m_localDispatch.SetUiMode(LTIViewerAction.MeasurementDelete);
            }
            return base.onKeyDown(viewerPos, flags, key);
        }

        public override bool onKeyUp(LTIGeomIntPoint viewerPos, uint flags, int key) {
            if (isOverPoint && !inDeleteMode()) { // Ctrl or Shift has been unpressed
                m_localDispatch.SetUiMode(LTIViewerAction.MeasurementEditPoint);
            }
            return base.onKeyUp(viewerPos, flags, key);
        }

        public void PointDoubleClick(MeasurementPoint target) {
            // Toggles sealing; sealing first drops the hover point, so in licensed Area mode the
            // polygon is closed onto the last fixed point.
            Sealed = !m_sealed;
            if(m_uiMode == MeasurementMode.Area && m_localDispatch.IsLicensed())
                ClosePolygon();
        }

        public void PointRemoveClick(MeasurementPoint target) {
            // Entering the point removed the hover point, so a new one is created at the removed
            // point's position unless the shape is sealed.
            RemovePoint(target);
            isOverPoint = false;
            if(HoverPoint == null)
                AddPoint(target.ViewerPoint);
        }

        public void PointMouseDown(MeasurementPoint target) {
            // Only fixed points can be dragged; a press on the hover point is ignored.
            if(target.IsHover)
                return;

            PickUpDrag(target);
        }

        public void PointMouseUp(MeasurementPoint target) {
            // Releasing over the hover point fixes it like a click; releasing over another point
            // ends any drag in progress.
            if(target.IsHover)
                AddPoint();
            else if(DragPoint != null)
                DropDrag(target);
        }

        public void PointMouseEntered(MeasurementPoint target) {
            // Nothing changes while a drag is active, so passing over other points during a drag
            // does not change the mode.
            if(target.IsHover || DragPoint != null)
                return;

            // The hover point is removed so the fixed point under the cursor can be edited or
            // deleted without a trailing segment to the cursor.
            HideHover();
            isOverPoint = true;

            if(inDeleteMode()) {
                m_localDispatch.SetUiMode(LTIViewerAction.MeasurementDelete);
            } else {
                m_localDispatch.SetUiMode(LTIViewerAction.MeasurementEditPoint);
            }
        }

        private bool inDeleteMode() {
            // Either Ctrl or either Shift key counts.
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        public void PointMouseLeft(MeasurementPoint target) {
            // Leaving a point in delete mode drops any drag and returns to close mode if sealed,
            // otherwise to distance mode.
            if(m_localDispatch.GetUiMode() == LTIViewerAction.MeasurementDelete) {
                DragPoint = null;
                if(Sealed)
                    m_localDispatch.SetUiMode(LTIViewerAction.OverlayClose);
                else
                    m_localDispatch.SetUiMode(LTIViewerAction.MeasurementDistance);
            }

            // Restores the hover point that PointMouseEntered removed, placed at the point just
            // left, unless one already exists or a drag is running.
            if(target.IsHover || HoverPoint != null || DragPoint != null)
                return;
            AddPoint(target.ViewerPoint);
            if(Sealed)
                m_localDispatch.SetUiMode(LTIViewerAction.OverlayClose);
            else
                m_localDispatch.SetUiMode(LTIViewerAction.MeasurementDistance);
            isOverPoint = false;
        }

        /// <summary>
        /// Fixes the current hover point (handing it to MeasurementArea) and appends a new hover
        /// point at its position; center is used only when there is no hover point, falling back to
        /// the drag point and then to the origin. Example: closed [A, B, H] in Area mode: A is
        /// unlinked, H becomes fixed, H2 is appended at H's position, and with four points
        /// ClosePolygon links A to H2.
        /// </summary>
        private void AddPoint(Point? center = null) {
            if(Sealed)
                return;

            // A closed shape is detected by the first point holding a segment; that closing link
            // is removed before appending and restored afterwards.
            bool inPolygonMode = Points.Count > 0 && Points.First.Value.PrecedingSegment != null;
            bool hadNoHoverPoint = HoverPoint == null;

            if(inPolygonMode)
                Points.First.Value.UnLink();

            Point tempCenter = center ?? new Point(0, 0);
            if(!hadNoHoverPoint) {
                HoverPoint.IsHover = false;
                tempCenter = HoverPoint.ViewerPoint;
                m_measurementArea.AddPoint(HoverPoint);
            } else if(center == null && DragPoint != null) {
                tempCenter = DragPoint.ViewerPoint;
            }

            HoverPoint = new MeasurementPoint(m_localDispatch, tempCenter) { IsHover = true };

            Points.AddLast(HoverPoint);

            if(inPolygonMode) {
                // With no previous hover point nothing else relinks the new last point, so the
                // first point is linked to it here.
                if(hadNoHoverPoint)
                    Points.First().Link(HoverPoint);
            }

            if(m_uiMode == MeasurementMode.Area)
                if(Points.Count > 2)
                    ClosePolygon();

            SyncLengthAndAreaStrings();
        }

        /// <summary>
        /// Removing the hover point keeps Points to fixed points during the drag, which
        /// onMouseDragged passes whole to MeasurementArea.
        /// </summary>
        private void PickUpDrag(MeasurementPoint target) {
            target.IsDrag = true;
            DragPoint = target;
            HideHover();
        }

        private void HideHover() {
            if(HoverPoint != null) {
                RemovePoint(HoverPoint);
                HoverPoint = null;
            }
        }

        private void DropDrag(MeasurementPoint target) {
            // Dropping onto the hover point fixes it first, as a click would.
            if(target.IsHover)
                AddPoint();

            DragPoint.IsDrag = false;
            DragPoint = null;
        }

        private void OnUnitsChanged(object sender, PropertyChangedEventArgs e) {
            // Only the source, display length and display area unit properties affect the shown
            // values.
            if(e.PropertyName == "SourceUnits" || e.PropertyName == "DisplayUnits" || e.PropertyName == "DisplayAreaUnits")
                SyncLengthAndAreaStrings();
        }

        public void Clear() {
            foreach(MeasurementPoint p in Points)
                p.Dispose();
            Points.Clear();

            SyncLengthAndAreaStrings();

            // m_sealed is cleared before HoverPoint is set, since the setter ignores changes while
            // sealed.
            m_sealed = false;
            MeasurementArea.ResetPoints(Points);
            HoverPoint = null;

            // The mode is read before close mode is switched to distance, and that earlier value
            // decides whether a fresh hover point is added.
            var uiMode = m_localDispatch.GetUiMode();

            if(uiMode == LTIViewerAction.OverlayClose)
                m_localDispatch.SetUiMode(LTIViewerAction.MeasurementDistance);

            // A fresh hover point is added in distance, delete or sealed mode, not while a point
            // is being edited.
            if(isMeasurementUiMode(uiMode) && uiMode != LTIViewerAction.MeasurementEditPoint)
                AddPoint();

            DragPoint = null;
        }

        /// <summary>
        /// Shared with MeasurementWindow to tell whether the application is in any measurement
        /// mode.
        /// </summary>
        public static bool isMeasurementUiMode(LTIViewerAction uiMode) {
            switch(uiMode) {
                case LTIViewerAction.MeasurementDistance:
                case LTIViewerAction.MeasurementEditPoint:
                case LTIViewerAction.MeasurementDelete:
                case LTIViewerAction.OverlayClose:
                return true;
            }
            return false;
        }

        /// <summary>
        /// Segments provide geometric and textual information about a sequence of points.
        /// This function loops through the Points LinkedList, updating the measurement of
        /// segments between grip points.  It then updates the text string of segments
        /// which is displayed in the measurement dialog.
        /// </summary>
        internal void SyncLengthAndAreaStrings() {
            string distString = string.Empty;
            int segmentCount = 0;
            double totalLengthDbl = 0;
            // isSimplePolygon is false for any shape whose first point has no segment, so an open
            // line shows an empty area.
            bool isSimple = isSimplePolygon();

            foreach(MeasurementPoint point in Points) {
                if(point.PrecedingSegment != null) {
                    double len = 0;

                    // Pixel units measure the segment on screen; any other unit uses the geo
                    // length.
                    if(m_localDispatch.GetDialogUnit() == Unit.Pixels)
                        len = m_localDispatch.GetPixelLength(point.PrecedingSegment);
                    else
                        len = m_localDispatch.GetGeoLength(point.PrecedingSegment, true);

                    totalLengthDbl += len;

                    // Zero-length segments still add to the total but get no line or number.
                    // Example: lengths 3, 0, 4 give "1: 3" and "2: 4" with a total of 7; values
                    // show up to five decimals.
                    if(len > 0)
                        distString += string.Format("{0}: {1:0.#####}{2}", ++segmentCount, len, Environment.NewLine);
                }
            }

            m_localDispatch.SetDialogSegmentsText(distString);

            // With no non-zero segment only the bare "Length:" label is shown.
            if(segmentCount > 0)
                m_localDispatch.SetDialogTotalLengthText(string.Format("Length: {0:0.#####}", totalLengthDbl));
            else
                m_localDispatch.SetDialogTotalLengthText(string.Format("Length:"));

            //area calculation
            if(isSimple) {
                // The area is shown only for a closed shape whose segments do not cross; otherwise
                // its text is emptied.
                var totalArea = getPolygonArea(Points);
                m_localDispatch.SetDialogPolygonArea(string.Format("Area: {0:0.#####}", totalArea));
            } else {
                m_localDispatch.SetDialogPolygonArea(string.Empty);
            }
            m_localDispatch.SetDialogNumPoints(Points.Count);

        }

        /// <summary>
        /// predecessor is the node of p itself. The next point's segment is removed and relinked to
        /// the point before p, bridging the gap; if p is last in a closed shape, the first point
        /// takes the role of next point, and if p is first in Area mode the next point is linked to
        /// the last point. Example: closed [A, B, C] minus C: A is unlinked and relinked to B.
        /// </summary>
        internal void RemovePoint(MeasurementPoint p) {
            LinkedListNode<MeasurementPoint> predecessor = Points.Find(p);
            if(predecessor != null) {
                LinkedListNode<MeasurementPoint> successor = predecessor.Next;
                if(successor == null && predecessor == Points.Last && Points.First.Value.PrecedingSegment != null)
                    successor = Points.First;

                if(successor != null) {
                    successor.Value.UnLink();
                    if(predecessor.Previous != null)
                        successor.Value.Link(predecessor.Previous.Value);
                    else if(predecessor == Points.First && UiMode == MeasurementMode.Area)
                        successor.Value.Link(Points.Last.Value);
                }

                predecessor.Value.Dispose();
                Points.Remove(predecessor);

                // Only fixed points were handed to MeasurementArea, so only they are removed from
                // it.
                if(!p.IsHover)
                    m_measurementArea.RemovePoint(p);

                DragPoint = null;
                SyncLengthAndAreaStrings();
                if(Sealed)
                    m_localDispatch.SetUiMode(LTIViewerAction.OverlayClose);
                else
                    m_localDispatch.SetUiMode(LTIViewerAction.MeasurementDistance);
            }
        }

        /// <summary>
        /// Removes the last fixed point, keeping the hover point under the cursor.
        /// </summary>
        public void RemoveLast() {
            if(Points.Count > 0) {

                MeasurementPoint newLast = null;
                // With a hover point the last fixed point is the one just before it; the hover
                // point is removed and recreated at the same position.
                if(HoverPoint == null)
                    newLast = Points.Last.Value;
                else {
                    if(Points != null && Points.Last != null && Points.Last.Previous != null)
                        newLast = Points.Last.Previous.Value;
                    Point ptToKeep = HoverPoint.ViewerPoint;
                    RemovePoint(HoverPoint);
                    HoverPoint = null;
                    AddPoint(ptToKeep);
                }

                // When UnLink on the first point returns true in Area mode, the point is removed
                // and the polygon is closed again if three or more points remain.
                if(Points.First.Value.UnLink()) {
                    if(UiMode == MeasurementMode.Area) {
                        RemovePoint(newLast);
                        if(Points.Count > 2)
                            ClosePolygon();
                    }
                } else
                    RemovePoint(newLast);

                SyncLengthAndAreaStrings();
            }

            // An emptied shape is unsealed, which through the Sealed setter adds a new hover
            // point.
            if(Points.Count == 0)
                Sealed = false;
        }

        public void ClosePolygon() {
            // Links the first point to the last one, which gives the first point the closing
            // segment.
            Points.First.Value.Link(Points.Last.Value);
            SyncLengthAndAreaStrings();
        }

        /// <summary>
        /// Each point's segment is tested against the segments of every point at least two nodes
        /// later, so neighbouring segments sharing an endpoint are skipped.
        /// </summary>
        private bool isSimplePolygon() {
            if(Points.First != null && Points.First.Value.PrecedingSegment != null) {
                int pointCount = 0;
                LinkedListNode<MeasurementPoint> point = Points.First;
                while(point != null) {
                    if(pointIntersectsFollowingSegments(point))
                        return false;
                    point = point.Next;
                    ++pointCount;
                }
                return true;
            }
            return false;
        }

        private bool pointIntersectsFollowingSegments(LinkedListNode<MeasurementPoint> p) {
            // The first point's closing segment and the last point's segment share an endpoint;
            // that gives a zero cross product in segmentLineIntersection, so they never count as
            // crossing.
            if(p.Next != null && p.Next.Next != null) {
                LinkedListNode<MeasurementPoint> intersector = p.Next.Next;
                while(intersector != null) {
                    if(segmentsIntersect(intersector.Value.PrecedingSegment, p.Value.PrecedingSegment))
                        return true;
                    intersector = intersector.Next;
                }
            }
            return false;
        }

        private bool segmentsIntersect(MeasurementSegment lval, MeasurementSegment rval) {
            // Segments cross only if their boxes overlap and each segment's endpoints lie strictly
            // on opposite sides of the other's line; touching or collinear segments do not count.
            return boundingBoxIntersection(lval, rval) && segmentLineIntersection(lval, rval) && segmentLineIntersection(rval, lval);
        }

        private bool boundingBoxIntersection(MeasurementSegment lval, MeasurementSegment rval) {
            // Boxes are built from viewer positions, so the test works in screen space whatever
            // the units.
            Point tl0 = new Point(Math.Min(lval.Grip1.ViewerPoint.X, lval.Grip2.ViewerPoint.X), Math.Min(lval.Grip1.ViewerPoint.Y, lval.Grip2.ViewerPoint.Y));
            Point br0 = new Point(Math.Max(lval.Grip1.ViewerPoint.X, lval.Grip2.ViewerPoint.X), Math.Max(lval.Grip1.ViewerPoint.Y, lval.Grip2.ViewerPoint.Y));
            Point tl1 = new Point(Math.Min(rval.Grip1.ViewerPoint.X, rval.Grip2.ViewerPoint.X), Math.Min(rval.Grip1.ViewerPoint.Y, rval.Grip2.ViewerPoint.Y));
            Point br1 = new Point(Math.Max(rval.Grip1.ViewerPoint.X, rval.Grip2.ViewerPoint.X), Math.Max(rval.Grip1.ViewerPoint.Y, rval.Grip2.ViewerPoint.Y));
            return (tl0.X <= br1.X && tl0.Y <= br1.Y && br0.X >= tl1.X && br0.Y >= tl1.Y);
        }

        ///   Returns if - for a segment - two grip lines are + and + or - and -
        ///   true means the grips are on different sides of the segment line
        ///   false means the lines are on the same side of the segment line 
        private bool segmentLineIntersection(MeasurementSegment seg, MeasurementSegment lineBase) {
            // The cross product of the base direction with the vector to each endpoint gives that
            // endpoint's side. Example: base (0,0)-(2,0) and segment (1,-1)-(1,1) give crosses -2
            // and 2, product -4, so true.
            Point segVec = new Point(lineBase.Grip2.ViewerPoint.X - lineBase.Grip1.ViewerPoint.X, lineBase.Grip2.ViewerPoint.Y - lineBase.Grip1.ViewerPoint.Y);
            Point gripVec0 = new Point(seg.Grip1.ViewerPoint.X - lineBase.Grip1.ViewerPoint.X, seg.Grip1.ViewerPoint.Y - lineBase.Grip1.ViewerPoint.Y);
            Point gripVec1 = new Point(seg.Grip2.ViewerPoint.X - lineBase.Grip1.ViewerPoint.X, seg.Grip2.ViewerPoint.Y - lineBase.Grip1.ViewerPoint.Y);
            var cross0 = segVec.X * gripVec0.Y - gripVec0.X * segVec.Y;
            var cross1 = segVec.X * gripVec1.Y - gripVec1.X * segVec.Y;
            return (cross0 * cross1 < 0);
        }

        /// <summary>
        /// Signed parallelogram areas around the first point are summed, then halved and made
        /// positive. Example in pixels: square (0,0), (2,0), (2,2), (0,2) gives crosses 4 and 4,
        /// total 8, area 4 before the area unit factor.
        /// </summary>
        private double getPolygonArea(LinkedList<MeasurementPoint> points) {
            if(points.Count < 3)
                return 0;

            // This implementation separates a polygon into a series of triangles, which share
            // the first grip point.  The sum of the area of all triangles forms the polygon.
            // This works provided that the polygon is convex.
            MeasurementPoint startPoint = points.First.Value;
            // calculations start at the second point since a triangle can't exist with the first
            // point in the linked list (that's why I don't do "for(MeasurementPoint point = MeasurementPoints.First.Next;...)"
            LinkedListNode<MeasurementPoint> corner = points.First.Next;
            double total = 0;
            // The loop stops at the second-to-last node so corner.Next always exists.
            while(corner.Next != null) {
                // These segments have no dispatch and only carry the two grips for the area
                // calculation, so they are disposed after each step.
                MeasurementSegment segment0 = new MeasurementSegment(null, startPoint, corner.Value);
                MeasurementSegment segment1 = new MeasurementSegment(null, startPoint, corner.Next.Value);
                total += calculateParallelogramArea(segment0, segment1);
                segment0.Dispose();
                segment1.Dispose();
                corner = corner.Next;
            }
            return Math.Abs(total / 2);
        }

        /// <summary>
        /// Returns the signed cross product of the two sides (twice the triangle's area) in the
        /// dialog's area unit, so the sign lets the fan sum cancel areas outside the shape.
        /// </summary>
        private double calculateParallelogramArea(MeasurementSegment side0, MeasurementSegment side1) {
            // Both sides must start at the same grip, as getPolygonArea's fan ensures.
            if(side0.Grip1 != side1.Grip1)
                throw new ArgumentException("Segments don't form a vector triangle!");

            var area = 0.0;

            if(m_localDispatch.GetDialogUnit() == Unit.Pixels) {
                var side0Vec = m_localDispatch.GetPixelVector(side0);
                var side1Vec = m_localDispatch.GetPixelVector(side1);

                area = side0Vec.x * side1Vec.y - side1Vec.x * side0Vec.y;
            } else {
                if(m_localDispatch.cartesianCoords()) {
                    // Geo coordinates are crossed directly, and since area is length squared the
                    // source unit factor is applied twice.
                    area = (side0.Grip2.GeoPoint.x - side0.Grip1.GeoPoint.x) * (side1.Grip2.GeoPoint.y - side1.Grip1.GeoPoint.y) - (side1.Grip2.GeoPoint.x - side1.Grip1.GeoPoint.x) * (side0.Grip2.GeoPoint.y - side0.Grip1.GeoPoint.y);
                    var unitFactor = m_localDispatch.GetDialogSourceUnitFactor();
                    area *= unitFactor * unitFactor;
                } else { // Geographic Unit Mode
                         // Heron's Formula
                    MeasurementSegment segment = new MeasurementSegment(null, side0.Grip2, side1.Grip2);
                    // Heron's formula gives the triangle area from the three geo lengths, which is
                    // doubled to match the other branches; its sign comes from the planar cross of
                    // geo coordinates. Example: sides 3, 4, 5 give s = 6, area 6, result 12.
                    double lenSide0 = m_localDispatch.GetGeoLength(side0, false);
                    double lenSide1 = m_localDispatch.GetGeoLength(side1, false);
                    double lenSegment = m_localDispatch.GetGeoLength(segment, false);
                    double semiP = (lenSide0 + lenSide1 + lenSegment) / 2;
                    double pArea = Math.Sqrt(semiP * (semiP - lenSide0) * (semiP - lenSide1) * (semiP - lenSegment));
                    area = pArea * 2;
                    double orientation = (side0.Grip2.GeoPoint.x - side0.Grip1.GeoPoint.x)
                                         * (side1.Grip2.GeoPoint.y - side1.Grip1.GeoPoint.y)
                                         - (side1.Grip2.GeoPoint.x - side1.Grip1.GeoPoint.x)
                                         * (side0.Grip2.GeoPoint.y - side0.Grip1.GeoPoint.y);
                    if(orientation < 0) {
                        area *= (-1);
                    }
                }
            }

            var unitFactor2 = m_localDispatch.GetDialogAreaUnitFactor();
            // Every branch ends here, so all results are in the dialog's area unit.
            area /= unitFactor2;

            return area;
        }


        private double posTan(double val) {
            // returns the tan of the angle "val", ensuring it is a 
            // positive value
            double ret = Math.Tan(val);
            if(ret < 0) {
                ret = Math.Tan(val + Math.PI / 2);
            }
            return ret;
        }
    }
}
