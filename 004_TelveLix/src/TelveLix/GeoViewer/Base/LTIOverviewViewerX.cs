/*
 * Mirrors another viewer as a scaled-down overview and lets the user steer it. Setting Viewer
 * attaches an observer and a draw overlay to the followed viewer. Before each redraw, prepare
 * copies that viewer's map and fits it into this control, and render then borrows the followed
 * viewer's own render. Scene and size changes move the Selection rectangle, and after each redraw
 * of the followed viewer this overview redraws too. A left-button drag or click here recentres the
 * followed viewer.
 */
using System;
using System.Windows.Controls;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Base
{
    using LTIScene = TelveLix.GeoViewer.Types.LTIScene;

    /// <summary>
    /// Shows the whole map of the viewer it follows, with that viewer's view as the control's
    /// Selection rectangle; a click or drag centres the followed viewer there.
    /// </summary>
    public class LTIOverviewViewerX : LTIViewer
    {
        /// <summary>
        /// Listens only to scene and size changes, because those are all that move the Selection
        /// rectangle.
        /// </summary>
        class Follower : Observer
        {
            readonly LTIOverviewViewerX m_overview;

            internal Follower(LTIOverviewViewerX overview)
                : base(LTIObserverMask.OMASK_SCENE | LTIObserverMask.OMASK_SIZE)
            {
                m_overview = overview;
            }

            public override void onSceneChanged(LTIGeomDblPoint center, double mag)
            {
                m_overview.placeSelection();
            }

            public override void onSizeChanged(LTIGeomIntPoint pos, LTIGeomIntDim size)
            {
                m_overview.placeSelection();
            }
        }

        /// <summary>Redraws the overview after each redraw of the followed viewer: content changes
        /// and a layer checked or unchecked.</summary>
        class RedrawFollower : Overlay
        {
            readonly LTIOverviewViewerX m_overview;

            internal RedrawFollower(LTIOverviewViewerX overview)
                : base(LTIOverlayMask.ON_DRAW)
            {
                m_overview = overview;
            }

            /// <summary>
            /// The overview's own Redraw calls the followed viewer's render, not its Redraw, so
            /// this overlay never triggers itself again.
            /// </summary>
            public override void onDraw(LTIGeomIntRect viewerRect)
            {
                m_overview.Redraw();
            }
        }

        readonly Follower m_follower;
        readonly RedrawFollower m_redrawFollower;
        LTIViewer m_viewer;

        public LTIOverviewViewerX()
        {
            m_follower = new Follower(this);
            m_redrawFollower = new RedrawFollower(this);
        }

        /// <summary>Draws at once, nearest neighbour, so the method is not kept.</summary>
        public uint init(LTIResampleMethod rm)
        {
            return LT_STATUS.Success;
        }

        public LTIViewer Viewer
        {
            set
            {
                // Detaches from the previous viewer first, so that viewer stops moving the
                // selection and redrawing this overview.
                if (m_viewer != null)
                {
                    m_viewer.removeObserver(m_follower);
                    m_viewer.removeOverlay(m_redrawFollower);
                }
                m_viewer = value;
                if (value != null)
                {
                    value.addObserver(m_follower);
                    value.addOverlay(m_redrawFollower);
                }
                Redraw();
            }
        }

        /// <summary>Takes the followed viewer's map, fitted into this viewer.</summary>
        internal override void prepare()
        {
            if (m_viewer == null)
                return;
            m_map = m_viewer.m_map;
            m_mapWidth = m_viewer.m_mapWidth;
            m_mapHeight = m_viewer.m_mapHeight;
            // Fits the whole map into the control, e.g. a 2000x1000 map in a 200x200 control gives
            // min(0.1, 0.2) = 0.1.
            m_mag = m_mapWidth > 0 && m_mapHeight > 0 ? Math.Min(m_width / m_mapWidth, m_height / m_mapHeight) : 1;
            m_center = imageToGeo(m_mapWidth / 2, m_mapHeight / 2, 1);
            placeSelection();
        }

        internal override byte[] render(LTIScene scene, int w, int h, uint background)
        {
            // With no followed viewer there is only the background.
            return m_viewer != null ? m_viewer.render(scene, w, h, background) : base.render(scene, w, h, background);
        }

        /// <summary>Puts the Selection rectangle over the followed viewer's view.</summary>
        void placeSelection()
        {
            System.Windows.Shapes.Rectangle selection = Control != null ? Control.m_selection : null;
            if (selection == null || m_viewer == null)
                return;
            // Scene notifications come on the followed viewer's thread, which may differ from this
            // control's, so the update is posted to the rectangle's own dispatcher.
            if (!selection.Dispatcher.CheckAccess())
            {
                selection.Dispatcher.BeginInvoke(new Action(placeSelection));
                return;
            }
            LTIScene view = m_viewer.getScene(), scene = getScene();
            // Rescales the followed view to this magnification, e.g. 0.1 / 1 = 0.1, so a view at
            // ulX 400 sits 40 image pixels from the map's left edge.
            double f = m_mag / view.magnification;
            Canvas.SetLeft(selection, view.ulX * f - scene.ulX);
            Canvas.SetTop(selection, view.ulY * f - scene.ulY);
            selection.Width = view.width * f;
            selection.Height = view.height * f;
        }

        /// <summary>
        /// Recentres continuously while dragging, in place of the base pan and zoom actions.
        /// </summary>
        internal override void drag(LTIGeomIntPoint start, LTIGeomIntPoint viewerPos)
        {
            release(viewerPos);
        }

        internal override void release(LTIGeomIntPoint viewerPos)
        {
            // Centres the followed viewer on the geo position under the pointer and leaves its
            // magnification as it was.
            if (m_viewer != null)
                m_viewer.moveScene(viewerToGeoPos(viewerPos), m_viewer.m_mag);
        }

        public override void Dispose()
        {
            // Detaches from the followed viewer before the base class drops the control.
            Viewer = null;
            base.Dispose();
        }
    }
}
