/*
 * Pairs a display name with a layer record. Both are set in the constructor and stay publicly
 * settable.
 */
namespace TelveLix.GeoViewer.Library
{
    public class IncompatibleLayer
    {
        public IncompatibleLayer(string layerName, LayerRecord layer)
        {
            LayerName = layerName;
            Layer = layer;
        }
        public string LayerName { get; set; }

        public LayerRecord Layer { get; set; }
    }
}
