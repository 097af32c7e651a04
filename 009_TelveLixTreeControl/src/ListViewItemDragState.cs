using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelveLix.TreeControl
{
    public static class ListViewItemDragState
    {
        // Provice the controller with the kind of info we need
        public static readonly DependencyProperty IsBeingDraggedProperty =
            DependencyProperty.RegisterAttached("IsBeingDragged", typeof(bool),
            typeof(ListViewItemDragState), new UIPropertyMetadata(false));

        // 0 = not under the drag cursor, 1 = top half, 2 = bottom half
        public static readonly DependencyProperty IsUnderDragCursorProperty =
            DependencyProperty.RegisterAttached("IsUnderDragCursor", typeof(int), 
            typeof(ListViewItemDragState), new UIPropertyMetadata(0));

        public static bool GetIsBeingDragged(TreeViewItem item)
        {
            return (bool)item.GetValue(IsBeingDraggedProperty);
        }

        internal static void SetIsBeingDragged(TreeViewItem item, bool value)
        {
            item.SetValue(IsBeingDraggedProperty, value);
        }

        // The reason we don't have a boolean for IsUnderDragCursor 
        // is that due to a lack of virtual methods we can't receive DragLeave events 
        // from all the TreeViewItems. That means we couldn't tell if the DragCursor left for 
        // the whole  LtiTreeView or if it just moved from one TreeViewItem to another.

        public static int GetIsUnderDragCursor(TreeViewItem item)
        {
            return (int)item.GetValue(IsUnderDragCursorProperty);
        }

        internal static void SetIsUnderDragCursor(TreeViewItem item, int value)
        {
            item.SetValue(IsUnderDragCursorProperty, value);
        }
    }
}
