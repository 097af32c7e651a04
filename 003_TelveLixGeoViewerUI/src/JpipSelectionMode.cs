/*
 * Two selection modes: Direct, or browsing an express server.
 */
namespace TelveLix.GeoViewer.UI
{
    public enum JpipSelectionMode
    {
        Direct,
        BrowseExpressServer
    }
}
