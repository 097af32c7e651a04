/*
 * Handler signature that IBookmarksDispatch.AddSelectedAreaChangedHandler takes for selected-area
 * change notifications.
 */
using System;

namespace TelveLix.GeoViewer.UI
{
    public delegate void SelectedAreaChangedEventHandler( Object sender, SelectedAreaChangedEventArgs e );
}
