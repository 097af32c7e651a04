using System;
using System.Collections.Generic;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Dispatch interface to allow loose coupling for SetNoData command
    /// </summary>
    public interface NoDataDispatchInterface
    {
        /// <summary>
        /// Set callback to be executed when layers change
        /// </summary>
        /// <param name="callback"></param>
        void setLayerChangedHandler(Action<List<LayerRecord>> callback);

        /// <summary>
        /// Takes in a list of LayerRecord objects and updates their noData ui properties
        /// </summary>
        /// <param name="noDataLayers"></param>
        void updateNoData(List<LayerRecord> noDataLayers);
    }
}
