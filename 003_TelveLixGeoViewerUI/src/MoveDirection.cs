/*
 * Internal up/down direction with fixed values Up = 0 and Down = 1.
 */
namespace TelveLix.GeoViewer.UI
{
    internal enum MoveDirection
    {
        Up = 0,
        Down = 1
    }
}
