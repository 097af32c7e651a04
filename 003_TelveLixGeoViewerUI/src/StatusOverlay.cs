/*
 * Connects a viewer to the status bar. The constructor creates a scale observer, a Ctrl+click
 * layer-selection overlay, a magnification observer and an inspector overlay, then registers them
 * on the viewer. It hands the shared references to ConversionUtils and rebinds four TextBlocks so
 * that their existing binding path on the DataModel is turned into text by ConversionUtils
 * helpers. Dispose takes the two overlays and the magnification observer off the viewer and then
 * disposes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using TelveLix.TreeControl;
using System.Windows.Input;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Feeds viewer position data to the status bar.
    /// </summary>
    public class StatusOverlay : System.IDisposable
    {
        /// <summary>
        /// An overlay that selects the layer under the pointer on Ctrl+click.
        /// </summary>
        private class MyOverLay : LTIViewer.Overlay
        {
            protected LTIMultiImageStageViewer m_viewer;

            private DataModel m_dataModel;

            public MyOverLay(LTIMultiImageStageViewer viewer, DataModel dataModel)
                : base(LTIOverlayMask.LTI_OVERLAY_ON_TOP)
            {
                m_viewer = viewer;
                m_dataModel = dataModel;
            }

            public override bool onMouseDown(LTIGeomIntPoint viewerPos, uint flags)
            {
                // Only a click with either Ctrl key held starts a layer search. The method returns
                // false in every case.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    LTIGeomDblPoint geo_pos = m_viewer.viewerToGeoPos(viewerPos);
                    m_viewer.findTilesUnderPoint(
                        MouseDownLayerPtSearchCb, geo_pos);
                }
                return false;
            }

            private uint MouseDownLayerPtSearchCb(uint dataId, LTIGeomDblBBox bbox, LTIGeomDblPoint pt)
            {
                 // Runs once per tile found under the point, so the selection is set once for each
                 // matching layer. Ids with no layer are ignored.
                 LayerRecord layer = m_dataModel.LayerManager.FindLayerById(dataId);
                    if (layer != null) {
                           m_dataModel.LayerManager.Layers.SetSelection(layer);
                    }
return 0;
            }
        }


        /// <summary>
        /// An observer to update the magnification when the scene or content changes.
        /// </summary>
        private class MyObserver : LTIViewer.Observer
        {
            protected LTIViewer m_viewer;
            protected DataModel m_dataModel;

            public MyObserver(
              LTIViewer viewer,
              DataModel dataModel)
                : base(LTIObserverMask.LTI_OBSERVER_SCENE_CHANGED
                     | LTIObserverMask.LTI_OBSERVER_CONTENT_CHANGED)
            {
                m_viewer = viewer;
                m_dataModel = dataModel;
            }

            /// <summary>
            /// Check if content changed.
            /// </summary>
            /// <param name="content"></param>
            public override void onContentChanged(System.IntPtr content)
            {
                // A content change has no magnification argument, so the value is read from the
                // viewer.
                m_dataModel.Magnification = m_viewer.Mag;
            }

            /// <summary>
            /// Check if scene changed.
            /// </summary>
            /// <param name="center"></param>
            /// <param name="mag"></param>
            public override void onSceneChanged(LTIGeomDblPoint center, double mag)
            {
                m_dataModel.Magnification = mag;
            }
        }

        /// <summary>
        /// Data model.
        /// </summary>
        private DataModel m_dataModel;

        private IViewer3DActions m_act3d;
        /// <summary>
        /// Viewer.
        /// </summary>
        private LTIMultiImageStageViewer m_viewer;

        /// <summary>
        /// Scale observer.
        /// </summary>
        private ScaleObserver m_scaleObserver;

        /// <summary>
        /// Layer selection overlay.
        /// </summary>
        private MyOverLay m_overlay;

        /// <summary>
        /// Observer to update the magnification.
        /// </summary>
        private MyObserver m_observer;
        private InspectorOverlay m_inspectorOverlay;

        private Canvas m_canvas;

        public StatusOverlay(
            DataModel model,
            IViewer3DActions act3d,
            LTIMultiImageStageViewer v,
            MainWindow main,
            TextBlock pixelstat,
            TextBlock nativestat,
            TextBlock mgrsstat,
            TextBlock geostat,
            Canvas canvas)
        {
            m_dataModel = model;
            m_act3d = act3d;
            m_viewer = v;
            m_canvas = canvas;

            // The inspector overlay has to exist before ConversionUtils.Init, which stores it for
            // imgCoordToViewerPoint. Init must come before the rebinding, since those converters
            // call straight into ConversionUtils.
            m_scaleObserver = new ScaleObserver(m_canvas, m_viewer, m_dataModel.ProjectSettings);
            m_overlay = new MyOverLay(
                      m_viewer,
                      m_dataModel);
            m_observer = new MyObserver(
                      m_viewer,
                      m_dataModel);
            m_inspectorOverlay = new InspectorOverlay(m_canvas, m_viewer, m_dataModel, main);

            ConversionUtils.Init(m_dataModel, m_act3d, m_viewer, m_inspectorOverlay);

            // Register!
            m_viewer.addObserver(m_scaleObserver);
            m_viewer.addOverlay(m_overlay);
            m_viewer.addObserver(m_observer);
            m_viewer.addOverlay(m_inspectorOverlay);

            // Rebind status labels with converter.
            rebindWithConverter(pixelstat, TextBlock.TextProperty, ConversionUtils.pointToPixelStatus);
            rebindWithConverter(nativestat, TextBlock.TextProperty, ConversionUtils.pointToNativeStatus);
            rebindWithConverter(mgrsstat, TextBlock.TextProperty, ConversionUtils.pointToMGRSStatus);
            rebindWithConverter(geostat, TextBlock.TextProperty, ConversionUtils.pointToLatLonStatus);


        }

        /// <summary>
        /// Overlays and observer are taken off the viewer before they are disposed, so the viewer
        /// never calls into a disposed object.
        /// </summary>
        public void Dispose()
        {
            m_viewer.removeOverlay(m_overlay);
            m_viewer.removeObserver(m_observer);
            m_viewer.removeOverlay(m_inspectorOverlay);
            m_overlay.Dispose();
            m_observer.Dispose();
            m_inspectorOverlay.Dispose();
        }

        /// <summary>
        /// Each element must already carry a Binding on p, because only its path is kept. Source
        /// and converter are replaced, so the path is resolved against the data model and the value
        /// passes through p2s.
        /// </summary>
        private void rebindWithConverter(FrameworkElement e, DependencyProperty p, PixelPositionToStringConverter.pointToString p2s)
        {
            Binding oldBinding = BindingOperations.GetBinding(e, p);
            Binding b = new Binding(oldBinding.Path.Path);
            b.Source = m_dataModel;
            b.Converter = new PixelPositionToStringConverter(p2s);
            e.SetBinding(p, b);
        }
    }
}
