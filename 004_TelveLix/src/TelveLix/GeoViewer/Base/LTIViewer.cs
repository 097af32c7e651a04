using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Base
{
    using LTIGeoCoord = TelveLix.GeoViewer.Types.LTIGeoCoord;
    using LTIScene = TelveLix.GeoViewer.Types.LTIScene;

    /// <summary>
    /// Base of the 2D viewers. The scene is a geo centre and a magnification over the map image
    /// (the mosaic of the tiles at magnification 1); image positions are map pixels times the
    /// magnification, viewer positions are pixels of the control. Mouse, key and size events from
    /// the control go to the overlays first; what none of them takes pans or zooms by Action.
    /// </summary>
    public class LTIViewer : IDisposable
    {
        /// <summary>
        /// Draws over the viewer and sees its input. Every enabled overlay gets every event in the
        /// order they were added, until one returns true; the mask only describes the overlay.
        /// </summary>
        public class Overlay : IDisposable
        {
            internal bool m_enabled = true;

            public Overlay(LTIOverlayMask mask)
            {
            }

            public virtual bool onMouseDown(LTIGeomIntPoint viewerPos, uint flags)
            {
                return false;
            }

            public virtual bool onMouseUp(LTIGeomIntPoint viewerPos, uint flags)
            {
                return false;
            }

            public virtual bool onMouseMoved(LTIGeomIntPoint viewerPos, uint flags)
            {
                return false;
            }

            public virtual bool onMouseDragged(LTIGeomIntPoint viewerPos, uint flags)
            {
                return false;
            }

            public virtual bool onKeyDown(LTIGeomIntPoint viewerPos, uint flags, int key)
            {
                return false;
            }

            public virtual bool onKeyUp(LTIGeomIntPoint viewerPos, uint flags, int key)
            {
                return false;
            }

            /// <summary>Called after each redraw with the viewer's whole area.</summary>
            public virtual void onDraw(LTIGeomIntRect viewerRect)
            {
            }

            public void enableOverlay()
            {
                m_enabled = true;
            }

            public void disableOverlay()
            {
                m_enabled = false;
            }

            public virtual void Dispose()
            {
                m_enabled = false;
            }
        }

        /// <summary>
        /// Told of content, scene and size changes, each only when its mask asks for it.
        /// </summary>
        public class Observer : IDisposable
        {
            internal readonly LTIObserverMask m_mask;

            public Observer(LTIObserverMask mask)
            {
                m_mask = mask;
            }

            public virtual void onContentChanged(IntPtr content)
            {
            }

            /// <summary>center is the geo position at the middle of the viewer.</summary>
            public virtual void onSceneChanged(LTIGeomDblPoint center, double mag)
            {
            }

            public virtual void onSizeChanged(LTIGeomIntPoint pos, LTIGeomIntDim size)
            {
            }

            public virtual void Dispose()
            {
            }
        }

        // The map image at magnification 1: upper-left corner and pixel size, and its pixel size.
        internal LTIGeoCoord m_map = new LTIGeoCoord(0, 0, 1, -1, 0, 0, null);
        internal double m_mapWidth, m_mapHeight;
        internal LTIGeomDblPoint m_center;
        internal double m_mag = 1;
        internal int m_width, m_height;
        /// <summary>Premultiplied BGRA; 0 is transparent.</summary>
        uint m_background;
        LTIControl m_control;
        bool m_paused;
        readonly List<Overlay> m_overlays = new List<Overlay>();
        readonly List<Observer> m_observers = new List<Observer>();
        LTIGeomIntPoint? m_press;
        LTIGeomDblPoint m_pressCenter;
        double m_pressMag;

        public LTIControl Control
        {
            get { return m_control; }
            set
            {
                if (m_control != null)
                    m_control.Viewer = null;
                m_control = value;
                if (value != null)
                    value.Viewer = this;
            }
        }

        public double Mag
        {
            get { return m_mag; }
            set { moveScene(m_center, value); }
        }

        /// <summary>While set nothing is drawn; clearing it redraws.</summary>
        public bool RenderingPaused
        {
            get { return m_paused; }
            set
            {
                m_paused = value;
                if (!value)
                    Redraw();
            }
        }

        public LTIViewerAction Action { get; set; }

        /// <summary>Shown where no tile draws; null is transparent.</summary>
        public Color? BackgroundColor
        {
            set
            {
                Color c = value ?? Colors.Transparent;
                m_background = (uint)(c.A << 24 | c.R * c.A / 255 << 16 | c.G * c.A / 255 << 8 | c.B * c.A / 255);
                Redraw();
            }
        }

        public void addOverlay(Overlay overlay)
        {
            m_overlays.Add(overlay);
        }

        public void removeOverlay(Overlay overlay)
        {
            m_overlays.Remove(overlay);
        }

        public void addObserver(Observer observer)
        {
            m_observers.Add(observer);
        }

        public void removeObserver(Observer observer)
        {
            m_observers.Remove(observer);
        }

        /// <summary>
        /// Draws the scene into the control and then lets the overlays draw; on the control's thread
        /// when called from another one.
        /// </summary>
        public void Redraw()
        {
            post(() =>
            {
                LTIControl control = m_control;
                if (control == null || m_paused)
                    return;
                prepare();
                control.Source = m_width > 0 && m_height > 0
                    ? BitmapSource.Create(m_width, m_height, 96, 96, PixelFormats.Pbgra32, null, render(getScene(), m_width, m_height, m_background), m_width * 4)
                    : null;
                LTIGeomIntRect all = new LTIGeomIntRect { lRight = new LTIGeomIntPoint(m_width, m_height) };
                foreach (Overlay overlay in m_overlays.ToArray())
                    if (overlay.m_enabled)
                        overlay.onDraw(all);
            });
        }

        public LTIGeomDblPoint viewerToGeoPos(LTIGeomIntPoint viewerPos)
        {
            LTIScene scene = getScene();
            return imageToGeo(scene.ulX + viewerPos.x, scene.ulY + viewerPos.y, m_mag);
        }

        public virtual void Dispose()
        {
            Control = null;
        }

        /// <summary>The viewer's area in image positions at the current magnification.</summary>
        public LTIScene getScene()
        {
            LTIGeomDblPoint c = geoToImage(m_center, m_mag);
            return new LTIScene(c.x - m_width / 2.0, c.y - m_height / 2.0, m_width, m_height, m_mag);
        }

        internal LTIGeomDblPoint geoToImage(LTIGeomDblPoint geo, double mag)
        {
            return new LTIGeomDblPoint((geo.x - m_map.m_xUL) / m_map.m_xRes * mag, (geo.y - m_map.m_yUL) / m_map.m_yRes * mag);
        }

        internal LTIGeomDblPoint imageToGeo(double x, double y, double mag)
        {
            return new LTIGeomDblPoint(m_map.m_xUL + x / mag * m_map.m_xRes, m_map.m_yUL + y / mag * m_map.m_yRes);
        }

        internal virtual double clampMag(double mag)
        {
            return mag;
        }

        /// <summary>Sets the scene, tells the observers and redraws.</summary>
        internal void moveScene(LTIGeomDblPoint center, double mag)
        {
            m_center = center;
            m_mag = clampMag(mag);
            notify(LTIObserverMask.OMASK_SCENE);
            Redraw();
        }

        /// <summary>Zooms by factor keeping the geo position under viewerPos in place.</summary>
        internal void zoomAt(LTIGeomIntPoint viewerPos, double factor)
        {
            LTIGeomDblPoint geo = viewerToGeoPos(viewerPos);
            double mag = clampMag(m_mag * factor);
            moveScene(new LTIGeomDblPoint(geo.x - (viewerPos.x - m_width / 2.0) / mag * m_map.m_xRes, geo.y - (viewerPos.y - m_height / 2.0) / mag * m_map.m_yRes), mag);
        }

        internal void notify(LTIObserverMask change)
        {
            post(() =>
            {
                foreach (Observer observer in m_observers.ToArray())
                    if ((observer.m_mask & change) != 0)
                    {
                        if (change == LTIObserverMask.OMASK_CONTENT)
                            observer.onContentChanged(IntPtr.Zero);
                        else if (change == LTIObserverMask.OMASK_SCENE)
                            observer.onSceneChanged(m_center, m_mag);
                        else
                            observer.onSizeChanged(new LTIGeomIntPoint(0, 0), new LTIGeomIntDim(m_width, m_height));
                    }
            });
        }

        void post(Action action)
        {
            LTIControl control = m_control;
            if (control != null && !control.Dispatcher.CheckAccess())
                control.Dispatcher.BeginInvoke(action);
            else
                action();
        }

        /// <summary>Brings the scene up to date before drawing.</summary>
        internal virtual void prepare()
        {
        }

        /// <summary>Premultiplied BGRA pixels of the scene, w x h, over the background.</summary>
        internal virtual byte[] render(LTIScene scene, int w, int h, uint background)
        {
            byte[] pixels = new byte[w * h * 4];
            if (background != 0)
                Buffer.BlockCopy(Enumerable.Repeat(background, w * h).ToArray(), 0, pixels, 0, pixels.Length);
            return pixels;
        }

        #region Input from the control

        internal void setSize(LTIGeomIntDim size)
        {
            m_width = size.width;
            m_height = size.height;
            notify(LTIObserverMask.OMASK_SIZE);
            Redraw();
        }

        bool dispatch(Func<Overlay, bool> call)
        {
            return m_overlays.ToArray().Any(overlay => overlay.m_enabled && call(overlay));
        }

        internal void mouseDown(LTIGeomIntPoint viewerPos, uint flags)
        {
            m_press = dispatch(o => o.onMouseDown(viewerPos, flags)) || (flags & 1u) == 0 ? (LTIGeomIntPoint?)null : viewerPos;
            m_pressCenter = m_center;
            m_pressMag = m_mag;
        }

        /// <summary>Dragged while a button is down (flags not 0), else moved.</summary>
        internal void mouseMove(LTIGeomIntPoint viewerPos, uint flags)
        {
            if (flags == 0)
                dispatch(o => o.onMouseMoved(viewerPos, flags));
            else if (!dispatch(o => o.onMouseDragged(viewerPos, flags)) && m_press.HasValue)
                drag(m_press.Value, viewerPos);
        }

        internal void mouseUp(LTIGeomIntPoint viewerPos, uint flags)
        {
            if (!dispatch(o => o.onMouseUp(viewerPos, flags)) && m_press.HasValue)
                release(viewerPos);
            m_press = null;
        }

        internal void key(bool down, LTIGeomIntPoint viewerPos, uint flags, int key)
        {
            dispatch(o => down ? o.onKeyDown(viewerPos, flags, key) : o.onKeyUp(viewerPos, flags, key));
        }

        /// <summary>Pan moves the scene with the pointer; smooth zoom doubles the magnification every 100 pixels up.</summary>
        internal virtual void drag(LTIGeomIntPoint start, LTIGeomIntPoint viewerPos)
        {
            if (Action == LTIViewerAction.PAN)
                moveScene(new LTIGeomDblPoint(m_pressCenter.x - (viewerPos.x - start.x) / m_mag * m_map.m_xRes, m_pressCenter.y - (viewerPos.y - start.y) / m_mag * m_map.m_yRes), m_mag);
            else if (Action == LTIViewerAction.ZoomInOut)
                moveScene(m_center, m_pressMag * Math.Pow(2, (start.y - viewerPos.y) / 100.0));
        }

        /// <summary>Zoom in and zoom out double or halve the magnification about the click.</summary>
        internal virtual void release(LTIGeomIntPoint viewerPos)
        {
            if (Action == LTIViewerAction.ZOOMIN || Action == LTIViewerAction.ZOOMOUT)
                zoomAt(viewerPos, Action == LTIViewerAction.ZOOMIN ? 2 : 0.5);
        }

        #endregion
    }
}
