/*
 * WPF image that serves as the drawing surface of an LTIViewer. It sizes itself to its visual
 * parent and reports every size to the viewer. It forwards pointer, wheel and key input with
 * viewer flags. A viewer can be attached at any time: setting it pushes the current size at once,
 * and every input handler skips forwarding while none is set. Dispose detaches the parent size
 * handler and drops the viewer and the image source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Base
{
    /// <summary>
    /// Shows what its viewer draws. It takes the size of the panel it is placed in and hands the
    /// mouse, wheel, keys and its size to the viewer, which passes them on to its overlays.
    /// </summary>
    public class LTIControl : Image, IDisposable
    {
        LTIViewer m_viewer;
        /// <summary>
        /// Kept so the SizeChanged handler can be removed when the parent changes or on Dispose.
        /// </summary>
        FrameworkElement m_parent;
        /// <summary>
        /// Internal and write-only through Selection, so only code in this assembly reads it.
        /// </summary>
        internal Rectangle m_selection;

        public LTIControl()
        {
            // Stretch.None shows the image at its pixel size; Focusable lets the control take the
            // focus that key events need.
            Stretch = Stretch.None;
            Focusable = true;
        }

        /// <summary>When set, the wheel zooms the viewer about the pointer.</summary>
        public bool HandleMouseWheel { private get; set; }

        /// <summary>The rectangle an overview viewer keeps over the view it follows.</summary>
        public Rectangle Selection
        {
            set { m_selection = value; }
        }

        public LTIViewer Viewer
        {
            set
            {
                m_viewer = value;
                // Assigning null stops input forwarding and sends no size.
                if (value != null)
                    value.setSize(getSize());
            }
        }

        public LTIGeomIntDim getSize()
        {
            // Width and Height are NaN until set, which becomes 0; other values are truncated, so
            // 640.7 gives 640.
            return new LTIGeomIntDim(double.IsNaN(Width) ? 0 : (int)Width, double.IsNaN(Height) ? 0 : (int)Height);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // Unsubscribes from the old parent first, so a reparented control follows only its
            // current parent.
            if (m_parent != null)
                m_parent.SizeChanged -= parentSizeChanged;
            // A parent that is not a FrameworkElement leaves m_parent null, and the size then
            // follows nothing.
            m_parent = VisualParent as FrameworkElement;
            if (m_parent != null)
                m_parent.SizeChanged += parentSizeChanged;
        }

        void parentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Copies the parent's new size, so the control fills its parent whatever its content
            // measures.
            Width = e.NewSize.Width;
            Height = e.NewSize.Height;
            if (m_viewer != null)
                m_viewer.setSize(getSize());
        }

        LTIGeomIntPoint position(MouseEventArgs e)
        {
            return new LTIGeomIntPoint(e.GetPosition(this));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Focus sends later key events here, and capture keeps moves and the release coming
            // here when a drag leaves the control.
            Focus();
            CaptureMouse();
            // The flags combine the event's modifier and button state with the button that
            // changed.
            if (m_viewer != null)
                m_viewer.mouseDown(position(e), Utils.SystemToViewerMouseFlags(e) | Utils.SystemToViewerMouseFlags(e.ChangedButton));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_viewer != null)
                m_viewer.mouseUp(position(e), Utils.SystemToViewerMouseFlags(e) | Utils.SystemToViewerMouseFlags(e.ChangedButton));
            // Capture is released only when no button is still down, so letting go of one of two
            // pressed buttons keeps the drag.
            if (Mouse.LeftButton == MouseButtonState.Released && Mouse.RightButton == MouseButtonState.Released && Mouse.MiddleButton == MouseButtonState.Released)
                ReleaseMouseCapture();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_viewer != null)
                m_viewer.mouseMove(position(e), Utils.SystemToViewerMouseFlags(e));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // A notch back (-120) gives 2^-0.25, about 0.84, zooming out; unless handled here, the
            // event bubbles on to the parents.
            if (HandleMouseWheel && m_viewer != null)
            {
                // One notch (120) zooms by the fourth root of 2.
                m_viewer.zoomAt(position(e), Math.Pow(2, e.Delta / 480.0));
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Passes the current pointer position, the modifier keys as a number and the Win32
            // virtual-key code.
            if (m_viewer != null)
                m_viewer.key(true, new LTIGeomIntPoint(Mouse.GetPosition(this)), (uint)Keyboard.Modifiers, KeyInterop.VirtualKeyFromKey(e.Key));
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (m_viewer != null)
                m_viewer.key(false, new LTIGeomIntPoint(Mouse.GetPosition(this)), (uint)Keyboard.Modifiers, KeyInterop.VirtualKeyFromKey(e.Key));
        }

        public void Dispose()
        {
            // Removing the handler stops the parent from resizing this control; clearing Source
            // drops the drawn image.
            if (m_parent != null)
                m_parent.SizeChanged -= parentSizeChanged;
            m_parent = null;
            m_viewer = null;
            Source = null;
        }
    }
}
