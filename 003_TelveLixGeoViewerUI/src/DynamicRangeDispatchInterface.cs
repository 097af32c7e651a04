using TelveLix.GeoViewer.Library;
using static TelveLix.GeoViewer.Library.DataModel;
using System.Collections.Generic;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Dispatch interface to allow loose coupling for DynamicRange command
    /// </summary>
    public interface DynamicRangeDispatchInterface
    {
        /// <summary>
        /// Sets the callback to be executed when layer changes
        /// </summary>
        /// <param name="callback"></param>
        void setLayerChangedHandler(System.Action<List<LayerRecord>> callback);

        /// <summary>
        /// Sets the callback to be executed when a band map changes
        /// </summary>
        /// <param name="callback"></param>
        void setBandMapChangedHandler(System.Action<ushort[]> callback);

        /// <summary>
        /// Accepts a list of layers and a min/max value pair and updates the layers
        /// </summary>
        /// <param name="layersToUpdate"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        void updateDynamicRange(List<LayerRecord> layersToUpdate, double min, double max);

        /// <summary>
        /// Returns the stdDeviation value from settings
        /// </summary>
        /// <returns></returns>
        double settingsStdDeviations();

        /// <summary>
        /// Returns the DynamicRangeMode value from settings
        /// </summary>
        /// <returns></returns>
        DynamicRangeMode settingsDynamicRangeMode();
    }
}
