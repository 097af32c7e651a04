/*
 * Gets the cursor position from the Win32 GetCursorPos call in screen pixels, then maps it into
 * the coordinate space of a given WPF visual with PointFromScreen.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace TelveLix.TreeControl
{
    public class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse;
            mouse = new Win32Point();
            GetCursorPos(ref mouse);

            // PointFromScreen throws when the visual is not connected to a PresentationSource, so
            // the visual must be displayed.
            return relativeTo.PointFromScreen(new Point((double)mouse.X, (double)mouse.Y));
        }
    }
}
