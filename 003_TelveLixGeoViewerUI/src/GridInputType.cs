/*
 * Three ways to give a grid's size: rows and columns, units or pixels.
 */
namespace TelveLix.GeoViewer.UI
{
    public enum GridInputType
    {
        RowsColumns,
        Units,
        Pixels
    }
}
