/*
 * Export size choices, from Full down to a Custom size.
 */
namespace TelveLix.GeoViewer.UI
{
    public enum ExportDimensionType
    {
        Full,
        Print,
        Medium,
        Web,
        Custom
    }
}
