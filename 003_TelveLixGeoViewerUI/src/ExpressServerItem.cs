/*
 * Item kinds: None, then catalog, directory, image and document.
 */
namespace TelveLix.GeoViewer.UI
{
    public enum ExpressServerItem
    {
        None,
        Catalog,
        Directory,
        Image,
        Document
    }
}
