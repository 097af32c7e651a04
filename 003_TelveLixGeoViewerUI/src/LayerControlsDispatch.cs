/*
 * Turns requests from the layer controls into commands, viewer calls and data model reads. A
 * selection change reaches the controls through LayersChanged, which runs when the layer manager
 * raises SelectionIsRaster. LayerControls also calls it once after registering its handlers, to
 * fill the controls at the start. Handlers are combined, not replaced, so every control registered
 * before a change receives the same expanded list. Band changes go through SelectBands, which
 * issues the command before telling the band map subscribers.
 */
using System;
using System.Collections.Generic;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Serves the no-data, band selection and dynamic range controls of the layer controls window
    /// from the command dispatch, the data model and the 2D viewer. Each control's layer handler
    /// gets every new selection, with groups expanded to their layers.
    /// </summary>
    public class LayerControlsDispatch : NoDataDispatchInterface, BandSelectDispatchInterface, DynamicRangeDispatchInterface
    {
        private CommandDispatch m_commandDispatch;
        private DataModel m_dataModel;
        private LTIMultiImageStageViewer m_viewer;
        /// <summary>
        /// Combined delegate of every registered layer handler; it stays null until the first
        /// handler is added.
        /// </summary>
        private Action<List<LayerRecord>> m_layerChanged;
        /// <summary>
        /// Combined delegate of the band map handlers; it is null while none is registered.
        /// </summary>
        private Action<ushort[]> m_bandMapChanged;

        public LayerControlsDispatch(CommandDispatch commandDispatch, DataModel dataModel, LTIMultiImageStageViewer viewer)
        {
            m_commandDispatch = commandDispatch;
            m_dataModel = dataModel;
            m_viewer = viewer;

            // The tree support sets SelectionIsRaster right after it stores each new selection.
            m_dataModel.LayerManager.PropertyChanged += (s, e) =>
            {
                // Only this property name triggers a refresh; every other layer manager
                // notification is ignored.
                if (e.PropertyName == "SelectionIsRaster")
                {
                    LayersChanged();
                }
            };
        }

        public void LayersChanged()
        {
            // With no handler registered, the group expansion is skipped entirely.
            if (m_layerChanged != null)
            {
                // A new list is built on each call and passed by ref to be filled, so handlers
                // never receive the layer manager's own selected list.
                List<LayerRecord> layers = new List<LayerRecord>();
                CommandDispatch.expandVirtualLayers(m_dataModel.LayerManager.SelectedLayerList, ref layers);
                m_layerChanged(layers);
            }
        }

        public void setLayerChangedHandler(Action<List<LayerRecord>> callback)
        {
            // Uses += so repeated calls add handlers; a callback registered twice runs twice per
            // change.
            m_layerChanged += callback;
        }

        public void setBandMapChangedHandler(Action<ushort[]> callback)
        {
            m_bandMapChanged += callback;
        }

        /// <summary>
        /// Sets each layer's range, redraws once after the loop and marks the project modified,
        /// even when the list is empty.
        /// </summary>
        public void updateDynamicRange(List<LayerRecord> layersToUpdate, double min, double max)
        {
            foreach (LayerRecord layer in layersToUpdate)
            {
                m_viewer.UpdateDynamicRange(layer.LayerId, min, max);
            }
            m_viewer.Redraw();
            m_commandDispatch.CMD_SetProjectModified(true);
        }

        public double settingsStdDeviations()
        {
            return m_dataModel.ProjectSettings.DynamicRangeNumStdDev;
        }

        public DataModel.DynamicRangeMode settingsDynamicRangeMode()
        {
            return m_dataModel.ProjectSettings.DynamicRangeMode;
        }

        /// <summary>
        /// Issues one no-data command per layer, then marks the project modified, even for an empty
        /// list.
        /// </summary>
        public void updateNoData(List<LayerRecord> noDataLayers)
        {
            foreach (LayerRecord layer in noDataLayers)
            {
                m_commandDispatch.CMD_SetNoDataPixel(layer);
            }
            m_commandDispatch.CMD_SetProjectModified(true);
        }

        public ushort[] GetLayerBandMap(LayerRecord layer)
        {
            return m_commandDispatch.CMD_GetLayerBandMap(layer);
        }

        /// <summary>
        /// The dynamic range control recomputes its range from the new bands.
        /// </summary>
        public void SelectBands(uint LayerId, ushort[] bandMap)
        {
            // The bands are selected before the subscribers are told, so they react to a change
            // that has already been issued.
            m_commandDispatch.CMD_SelectBands(LayerId, bandMap);
            if (m_bandMapChanged != null)
            {
                m_bandMapChanged(bandMap);
            }
        }

        public bool AllLayerBandMapsSame(List<LayerRecord> layers)
        {
            return m_commandDispatch.CMD_AllLayerBandMapsSame(layers);
        }

        public LTIViewerType GetActiveViewerType()
        {
            // Read from the data model, not from the viewer this object holds.
            return m_dataModel.ActiveViewer;
        }
    }
}
