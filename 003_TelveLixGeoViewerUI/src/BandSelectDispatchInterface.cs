using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using System.Collections.Generic;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Dispatch interface to allow loose coupling for BandSelect command
    /// </summary>
    public interface BandSelectDispatchInterface
    {
        /// <summary>
        /// Sets the callback to be executed when layer changes
        /// </summary>
        /// <param name="callback"></param>
        void setLayerChangedHandler(System.Action<List<LayerRecord>> callback);

        /// <summary>
        /// Returns the given layer's bandmap
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        ushort[] GetLayerBandMap(LayerRecord layer);

        /// <summary>
        /// Selects bands specified by given bandmap
        /// </summary>
        /// <param name="LayerId"></param>
        /// <param name="bandMap"></param>
        void SelectBands(uint LayerId, ushort[] bandMap);

        /// <summary>
        /// Checks to see if all layers bandMaps are the same
        /// </summary>
        /// <param name="layers"></param>
        /// <returns></returns>
        bool AllLayerBandMapsSame(List<LayerRecord> layers);

        /// <summary>
        /// Returns the viewer type of the active layer of all selected layers
        /// </summary>
        /// <returns></returns>
        LTIViewerType GetActiveViewerType();
    }
}
