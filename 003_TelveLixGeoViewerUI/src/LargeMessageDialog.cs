using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// A MessageDialog for long texts: the text scrolls in a box of fixed size instead of growing
    /// the window past the screen.
    /// </summary>
    public class LargeMessageDialog : MessageDialog
    {
        public LargeMessageDialog(Level level, Window parent, string title, string text)
            : base(level, parent, title, text)
        {
            textBox.Width = 600;
            textBox.Height = 400;
            textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
