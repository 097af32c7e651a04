using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// The place of the range slider in DynamicRangeControls. The range is edited through its
    /// text boxes and drop-down; nothing drives this control.
    /// </summary>
    public class DynamicRangeSlider : Control
    {
    }
}
