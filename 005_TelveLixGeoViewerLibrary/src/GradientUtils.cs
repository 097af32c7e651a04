/*
 * Fills a WPF ComboBox with one item for each table in the shared ColorGradientTableManager,
 * optionally preceded by a "---" entry on a white fill. Each item is a horizontal StackPanel
 * holding a 20-wide index label and a 23-high rectangle, whose width is bound to the ActualWidth
 * of the nearest ComboBox ancestor. The return value counts only gradient tables, so with the
 * empty entry the item indices are one ahead of the table indices.
 */
using TelveLix.LidarViewerLib;

using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace TelveLix.GeoViewer.Library
{
    /// <summary>
    /// Utility items around setting up and using gradients
    /// </summary>
    public class GradientUtils
    {
        /// <summary>
        /// Populates a Combo box with the graphics required for gradients to be rendered via a WPF combo box
        /// </summary>
        /// <param name="cb">The combo box to add gradient options to</param>
        /// <param name="includeEmpty">if show no gradient is an option</param>
        /// <returns>The number of gradients added to the combo box</returns>
        public static int SetComboBoxGradients(ref ComboBox cb, bool includeEmpty = false)
        {
            // Existing items are cleared first, so calling this again does not duplicate entries.
            cb.Items.Clear();

            ColorGradientTableManager manager = ColorGradientTableManager.Manager;
            int numGradients = manager.NumberOfTables;

            if (includeEmpty)
            {
                TextBlock tb = new TextBlock();
                tb.TextAlignment = System.Windows.TextAlignment.Right;
                tb.Width = 20;
                tb.Padding = new Thickness(3.0, 0, 3.0, 0);

                tb.Text = @"---";
                Rectangle r = new Rectangle();
                r.Fill = new SolidColorBrush(Colors.White);
                r.Height = (double)23;
                Binding b = new Binding("ActualWidth");
                // FindAncestor at level 1 binds to the nearest ComboBox above the rectangle, so
                // the swatch resizes as the combo box does.
                b.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ComboBox), 1);
                r.SetBinding(FrameworkElement.WidthProperty, b);

                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                sp.Children.Add(tb);
                sp.Children.Add(r);

                ComboBoxItem noGradientCBItem = new ComboBoxItem();
                noGradientCBItem.Content = sp;

                cb.Items.Add(noGradientCBItem);
            }

            for (int i = 0; i < numGradients; i++)
            {
                TextBlock tb = new TextBlock();
                tb.TextAlignment = System.Windows.TextAlignment.Right;
                tb.Width = 20;
                tb.Padding = new Thickness(3.0, 0, 3.0, 0);
                // The label shows the same zero-based index that is passed to GetGradientBrush, so
                // item text and table number agree.
                tb.Text = i.ToString();
                LinearGradientBrush b = manager.GetGradientBrush(i);
                Rectangle r = new Rectangle();
                r.Fill = b;
                r.Height = (double)23;
                Binding bind = new Binding("ActualWidth");
                bind.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ComboBox), 1);
                r.SetBinding(FrameworkElement.WidthProperty, bind);

                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                sp.Children.Add(tb);
                sp.Children.Add(r);

                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = sp;

                cb.Items.Add(cbi);
            }

            // With five tables and includeEmpty true, the box holds six items but 5 is returned,
            // and item 1 shows table 0.
            return numGradients;
        }
    }
}
