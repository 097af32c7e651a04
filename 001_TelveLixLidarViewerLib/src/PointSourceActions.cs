/*
 * Each method turns one input event on the 3D view into a call on the camera of the owning point
 * source. Down, move and up share m_dragging and m_lastMouse: DoMouseDown with the left button
 * starts a drag, DoMouseMove acts only during it, and DoMouseUp ends it and releases capture. In
 * Select mode the same calls also keep DrawSelection, DownPoint and CurrentPoint for the rectangle
 * the view draws.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SlimDX;

namespace TelveLix.LidarViewerLib
{
    /// <summary>
    /// Turns input on the 3D view into camera moves for one point source. Points are in pixels of
    /// the view. The bool methods return true when the view changed and must be drawn again.
    /// </summary>
    internal class PointSourceActions
    {
        /// <summary>
        /// The owner: every move goes to its Camera, and it receives the viewport box and the
        /// property notifications.
        /// </summary>
        private readonly ViewablePointSource m_pointSource;
        /// <summary>
        /// DoMouseMove does not update this, so it only moves through DoMouseDown and
        /// DoUpdateMouseCoordinates.
        /// </summary>
        private Point m_lastMouse;
        /// <summary>
        /// Set only by a left-button press and cleared only by the release; without it, move and up
        /// return false.
        /// </summary>
        private bool m_dragging;

        public PointSourceActions(ViewablePointSource pointSource)
        {
            m_pointSource = pointSource;
        }

        private Camera Camera
        {
            get { return m_pointSource.Camera; }
        }

        /// <summary>True while a selection rectangle is dragged from DownPoint to CurrentPoint.</summary>
        public bool DrawSelection { get; private set; }
        public Vector3 DownPoint { get; private set; }
        public Vector3 CurrentPoint { get; private set; }

        public void DoResize(double width, double height)
        {
            Camera.SetViewportDims(width, height);
        }

        public void DoUpdateCameraCoordinates()
        {
            // Raised so that bindings on CameraTarget read Camera.Center again after a move.
            m_pointSource.Notify("CameraTarget");
        }

        /// <summary>Records where the pointer is; the next drag step is measured from here.</summary>
        public void DoUpdateMouseCoordinates(Point point)
        {
            m_lastMouse = point;
        }

        /// <summary>Later reads keep only the points the camera can see.</summary>
        public void DoUpdateVisibleDataBounds()
        {
            Vector3 min, max;
            Camera.GetVisibleDataBounds(out min, out max);
            // Floats widen to doubles here; ViewportBoundingBox is read when a read starts, so the
            // new bounds affect the next read, not one already running.
            m_pointSource.ViewportBoundingBox = new BoundingBox3(new Point3(min.X, min.Y, min.Z), new Point3(max.X, max.Y, max.Z));
        }

        public bool DoMouseWheel(int delta)
        {
            // Only the sign counts: any positive delta zooms in, and zero or negative zooms out.
            Camera.Zoom(delta > 0);
            return true;
        }

        public bool DoMouseDown(NavigationMode mode, MouseButtonState leftButton, Point point, Func<bool> captureMouse)
        {
            if (leftButton != MouseButtonState.Pressed) return false;
            // Capture and drag start before the mode is checked, so every mode gets move and up
            // events.
            captureMouse();
            m_dragging = true;
            m_lastMouse = point;

            // Outside Select nothing has changed yet, so no redraw is asked for.
            if (mode != NavigationMode.Select) return false;
            DownPoint = CurrentPoint = ToVector3(point);
            DrawSelection = true;
            return true;
        }

        public bool DoMouseMove(NavigationMode mode, Point point)
        {
            if (!m_dragging) return false;
            // Screen-space step: for example, last (100,50) and now (110,45) give (10,-5,0).
            Vector3 delta = ToVector3(point) - ToVector3(m_lastMouse);

            switch (mode)
            {
                case NavigationMode.Pan:
                    Camera.PanBy(delta);
                    return true;
                case NavigationMode.Rotate:
                    Camera.RotateBy(delta);
                    return true;
                case NavigationMode.SmoothZoom:
                    Camera.ZoomBy(delta);
                    return true;
                case NavigationMode.Select:
                    // After DoCancelSelect the drag goes on, but the rectangle stays hidden.
                    if (!DrawSelection) return false;
                    CurrentPoint = ToVector3(point);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ends a drag. A click zooms in or out by 2; a selection zooms to the rectangle.
        /// </summary>
        public bool DoMouseUp(NavigationMode mode, MouseButtonState leftButton, Point point, Action releaseMouse)
        {
            if (!m_dragging || leftButton != MouseButtonState.Released) return false;
            m_dragging = false;
            releaseMouse();

            switch (mode)
            {
                case NavigationMode.ZoomIn:
                    Camera.ZoomIn();
                    return true;
                case NavigationMode.ZoomOut:
                    Camera.ZoomOut();
                    return true;
                case NavigationMode.Select:
                    if (!DrawSelection) return false;
                    DrawSelection = false;
                    Vector3 p1 = Vector3.Zero, p2 = Vector3.Zero;
                    // The rectangle runs from the press point to the release point; CurrentPoint
                    // is not used here.
                    Camera.UnprojectToSelectionPlane(DownPoint, ref p1);
                    Camera.UnprojectToSelectionPlane(ToVector3(point), ref p2);
                    Camera.ZoomTo(p1, p2);
                    return true;
                default:
                    return false;
            }
        }

        public bool DoCancelSelect()
        {
            if (!DrawSelection) return false;
            DrawSelection = false;
            return true;
        }

        public bool DoHome()
        {
            Camera.SetHomeView();
            return true;
        }

        public bool DoGoto(Vector3 p1, Vector3 p2)
        {
            Camera.ZoomTo(p1, p2);
            return true;
        }

        private static Vector3 ToVector3(Point point)
        {
            // Z is 0 so that pixel points can be subtracted as vectors.
            return new Vector3((float)point.X, (float)point.Y, 0);
        }
    }
}
