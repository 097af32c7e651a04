/*
 * Puts the 2D viewer, an optional 3D viewer, the overview viewer and the data model behind one
 * IViewer, and routes commands by the model's ActiveViewer. It listens to model property changes:
 * a UI mode change becomes SetAction, and an active-viewer change re-runs PauseRendering, which
 * keeps only the active main viewer rendering. Every member that uses Viewer3D checks it for null.
 * Viewer2D, the overview and the model are used without checks.
 */
namespace TelveLix.GeoViewer.Library
{
    using System;
    using System.ComponentModel;



    using TelveLix.GeoViewer.Base;
    using TelveLix.GeoViewer.Types;

    public class ViewerNexus : IViewer
    {
        public IViewer2D Viewer2D
        {
            get;
            private set;
        }

        public LTIOverviewViewer OverViewer
        {
            get;
            private set;
        }

        public IViewer3DActions Viewer3D
        {
            get;
            private set;
        }

        public DataModel Model { get; private set; }

        /// <summary>
        /// The first PauseRendering(false) pauses whichever main viewer is inactive. The overview
        /// is unpaused separately because PauseRendering never touches it.
        /// </summary>
        public ViewerNexus(LTIMultiImageStageViewer viewer2D,
              IViewer3DActions viewer3D,
              LTIOverviewViewer overview,
              DataModel dataModel)
        {
            this.Viewer2D = viewer2D;
            this.Viewer3D = viewer3D;
            this.OverViewer = overview;
            this.Model = dataModel;

            Model.PropertyChanged += Model_PropertyChanged;

            PauseRendering(false);
            OverViewer.RenderingPaused = false; // Always tickle the overview
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentUIMode")
            {
                SetAction(Model.CurrentUIMode);
            }
            if (e.PropertyName == "ActiveViewer")
            {
                PauseRendering(false); // Wake both viewers...
            }
        }

        /// <summary>
        /// In 3D mode with no 3D viewer this does nothing, but it still returns Success.
        /// </summary>
        public uint GoHome()
        {
            if (Model.ActiveViewer == LTIViewerType.Viewer2D)
            {
                Viewer2D.goToHomeView();
            }
            else
            {
                if (Viewer3D != null)
                    Viewer3D.Action_Load(NavigationTarget.Home);
            }
            return TelveLix.GeoViewer.Types.LT_STATUS.Success;
        }

        /// <summary>
        /// Applies the map only to selected raster layers (not folders, lidar or vector) and only
        /// while the 2D viewer is active. The image stage manager must be an
        /// LTILayerTreeImageStageManager, or the cast throws.
        /// </summary>
        public void SelectBands(ushort[] bands)
        {
            if (Model.ActiveViewer == LTIViewerType.Viewer2D)
            {
                foreach (LayerRecord lr in ((LTILayerTreeImageStageManager)Viewer2D.ImageStageManager).DataModel.LayerManager.SelectedLayerList)
                {
                    if (lr.IsFolder == false && lr.IsLidar == false && lr.IsVector == false)
                    {
                        SelectBands(bands, lr);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, this checks neither the active viewer nor the layer kind. It
        /// remaps the viewer, records the map in the layer's BandSelect, and redraws the 2D view
        /// and the overview.
        /// </summary>
        public void SelectBands(ushort[] bands, LayerRecord layer)
        {
            Viewer2D.RemapBands(layer.LayerId, bands);

            layer.BandSelect.Enabled = true;
            layer.BandSelect.BandMap = bands;

            Viewer2D.Redraw();
            this.OverViewer.Redraw();
        }

        public void SetDynamicRange(LayerRecord layer)
        {
            if (Model.ActiveViewer == LTIViewerType.Viewer2D && layer.DynamicRange.initialized == true)
            {
                if (layer.IsFolder == false && layer.IsLidar == false && layer.IsVector == false)
                {
                    // Dispatcher.Invoke runs the update and redraw call synchronously on the 2D
                    // control's UI thread, so callers on other threads wait until it finishes.
                    Viewer2D.Control.Dispatcher.Invoke((Action)(() =>
                    {
                        Viewer2D.UpdateDynamicRange(layer.LayerId, layer.DynamicRange.currentMin, layer.DynamicRange.currentMax);
                        Viewer2D.Redraw();
                    }));
                }
            }
        }

        public uint setColorRamp(LayerRecord layer)
        {
            if (Model.ActiveViewer == LTIViewerType.Viewer2D && layer.ColorRamp.enabled == true)
            {
                if (layer.IsFolder == false && layer.IsLidar == false && layer.IsVector == false)
                {
                    Viewer2D.rebuildPipeline(layer.LayerId);
                    Viewer2D.Redraw();
                }
            }
            return TelveLix.GeoViewer.Types.LT_STATUS.Success;
        }

        /// <summary>
        /// Uses the viewer's map for a 2D non-vector, non-folder layer. Otherwise, or when the
        /// viewer returns null, it builds an identity map, so an image with 3 bands yields {0, 1,
        /// 2}.
        /// </summary>
        public ushort[] GetLayerBandMap(LayerRecord layer)
        {
            ushort[] bandmap = null;

            if (Model.ActiveViewer == LTIViewerType.Viewer2D && layer.IsVector == false && layer.IsFolder == false)
            {
                bandmap = this.Viewer2D.GetBandMap(layer.LayerId);
            }

            if (bandmap == null)
            {
                bandmap = new ushort[layer.Image.NumBands];
                for (var i = 0; i < layer.Image.NumBands; ++i)
                {
                    bandmap[i] = (ushort)i;
                }
            }
            return bandmap;
        }

        /// <summary>
        /// Centers on the extent's midpoint and multiplies the current Mag by how many times the
        /// extent fits into the scene along its tighter axis. For a 1000 × 800 scene and a 250 ×
        /// 400 extent, magX is 4 and magY is 2, so the camera gets twice the current Mag. A
        /// zero-width extent makes magX infinite, so Math.Min picks magY.
        /// </summary>
        public uint GoToGeoExtent(LTIGeomDblBBox extent)
        {
            LTIGeomDblPoint center = new LTIGeomDblPoint(((extent.xMax + extent.xMin) / 2), ((extent.yMax + extent.yMin) / 2));
            double extentWidth = Math.Abs((extent.xMax - extent.xMin));
            double extentHeight = Math.Abs((extent.yMax - extent.yMin));
            LTIGeomDblBBox sceneExtent = Viewer2D.getSceneGeoBounds();
            double sceneWidth = Math.Abs((sceneExtent.xMax - sceneExtent.xMin));
            double sceneHeight = Math.Abs((sceneExtent.yMax - sceneExtent.yMin));
            double magX = sceneWidth / extentWidth;
            double magY = sceneHeight / extentHeight;
            double mag = Math.Min(magX, magY);
            double camMag = mag * Viewer2D.Mag;

            // The result is applied only while the 2D viewer is active.
            if (Model.ActiveViewer == LTIViewerType.Viewer2D)
            {
                Viewer2D.setGeoScene(center, camMag);
            }
            return TelveLix.GeoViewer.Types.LT_STATUS.Success;
        }

        /// <summary>
        /// Each main viewer pauses when asked to or when the other viewer is active. For example,
        /// pause = false with the 2D viewer active unpauses 2D and pauses 3D.
        /// </summary>
        public uint PauseRendering(bool pause)
        {
            Viewer2D.RenderingPaused = pause || (Model.ActiveViewer == LTIViewerType.Viewer3D);
            if (Viewer3D != null)
            {
                Viewer3D.ActionPaused = pause || (Model.ActiveViewer == LTIViewerType.Viewer2D);
            }
            return TelveLix.GeoViewer.Types.LT_STATUS.Success;
        }

        /// <summary>
        /// Controller2D sets the 2D viewer to Pan but passes Controller2D unchanged to the 3D
        /// viewer. The Pause action pauses both main viewers and the overview. Any other action
        /// resumes the active main viewer and the overview.
        /// </summary>
        public uint SetAction(LTIViewerAction action)
        {
            if (action == LTIViewerAction.Controller2D)
            {
                Viewer2D.Action = LTIViewerAction.Pan;
                if (Viewer3D != null)
                {
                    Viewer3D.setAction(action);
                }
            }
            else
            {
                Viewer2D.Action = action;
                if (Viewer3D != null)
                {
                    Viewer3D.setAction(action);
                }
            }
            PauseRendering(action == LTIViewerAction.Pause);
            OverViewer.RenderingPaused = (action == LTIViewerAction.Pause);
            return TelveLix.GeoViewer.Types.LT_STATUS.Success;
        }

        public uint Redraw()
        {
            Viewer2D.Redraw();
            if (Viewer3D != null)
            {
                Viewer3D.Redraw();
            }
            return TelveLix.GeoViewer.Types.LT_STATUS.Success;
        }

        /// <summary>
        /// Mouse input is not handled through this aggregate, and these four members always throw
        /// InvalidOperationException.
        /// </summary>
        public bool MouseDown(LTIGeomIntPoint pos, uint flags)
        {
            throw new System.InvalidOperationException();
        }

        public bool MouseUp(LTIGeomIntPoint pos, uint flags)
        {
            throw new System.InvalidOperationException();
        }

        public bool MouseMove(LTIGeomIntPoint pos, uint flags)
        {
            throw new System.InvalidOperationException();
        }

        public bool MouseDragged(LTIGeomIntPoint pos, uint flags)
        {
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// The Redraw afterwards repaints the 2D viewer and, if present, the 3D viewer once the
        /// caches are emptied.
        /// </summary>
        public void FlushLidarLayerCaches()
        {
            Viewer2D.FlushLidarLayerCaches();
            Redraw();
        }
    }
}
