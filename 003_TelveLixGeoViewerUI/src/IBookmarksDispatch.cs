using System;
using System.Linq;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    public interface IBookmarksDispatch
    {
        /// <summary>
        /// Registers a handler for selection changes; other implementations of this interface may
        /// offer no way to remove it.
        /// </summary>
        void AddSelectedAreaChangedHandler( SelectedAreaChangedEventHandler handler );

        /// <summary>
        /// Take the current selection region and create a new map bookmark from
        /// it. The new bookmark becomes the active one.
        /// </summary>
        /// <returns></returns>
        void CreateBookmark();

        /// <summary>
        /// Start dragging active selection
        /// </summary>        
        void StartSelectionDrag();

        /// <summary>
        /// Make selected area editable
        /// </summary>        
        void StartEditSelection();

        /// <summary>
        /// Commit changes made during edit mode
        /// </summary>
        void EndEditSelection();

        /// <summary>
        /// Takes all the non-active map bookmarks and turns them into a list of
        /// extents that can be serialized together with new active map extent to form
        /// MapSkin extents xml.
        /// </summary>
        /// <returns></returns>
        MyExtents ListBookmarks();

        /// <summary>
        /// Remove the given bookmark from the collection of mapBookmarks and viewBookmarks.
        /// If the bookmark was the active one, then everything reverts to what it
        /// would be if we weren't in bookmark mode.
        /// </summary>
        /// <param name="ext"></param>
        void RemoveBookmark( Extent ext );

        /// <summary>
        /// Add the given bookmark to the collections of mapBookmarks and viewBookmarks.
        /// The new bookmark becomes the active one.
        /// </summary>
        /// <param name="ext"></param>
        void AddBookmark( Extent ext );

        /// <summary>
        /// If the given bookmark is the active one, then copy all the parameters of the
        /// selection to the bookmark, zoom to the bookmark (keeping in mind pan lag), create
        /// new copies of selection structures, and update all the views.
        /// </summary>
        /// <param name="ext"></param>
        void SaveBookmark( Extent ext );

        /// <summary>
        /// If the given bookmark is the active one, then copy the extent from
        /// the bookmark to the selection, while keeping extent constraints in mind.
        /// If the bookmark was the active one, then everything reverts to what it
        /// would be if we weren't in bookmark mode.
        /// </summary>
        /// <param name="ext"></param>
        void DiscardChanges( Extent ext );

        /// <summary>
        /// Convert from pixels to geo units.
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        LTIGeomDblBBox GetGeoBoundingBox( Extent ext );

        /// <summary>
        /// Convert from pixels to geo rect.
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        LTIGeomDblRect GetGeoRect( Extent ext );

        /// <summary>
        /// Convert from geo units to pixels.
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        bool SetGeoRect( Extent ext, LTIGeomDblRect rect );

        /// <summary>
        /// Set extent as the active selection and zoom to it.
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        bool ZoomToExtent( Extent ext );

        /// <summary>
        /// Update the active selection but don't zoom to it.
        /// </summary>
        /// <param name="ext"></param>
        void UpdateSelectedExtent( Extent ext );

        /// <summary>
        /// Takes the extent of a bookmark for synchronisation; what it changes depends on the
        /// implementation.
        /// </summary>
        void SyncExtent( Extent ext );

        /// <summary>
        /// Convert from viewer units to lat/lon.
        /// </summary>
        /// <param name="geoPos"></param>
        /// <returns></returns>
        LTIGeomDblPoint NativeToLatLon( LTIGeomDblPoint geoPos );

        /// <summary>
        /// Returns the main window, for example to own dialogs opened for bookmarks.
        /// </summary>
        MainWindow GetOwner();

        /// <summary>
        /// Tells whether the extent may be used, for example before it is zoomed to or saved.
        /// </summary>
        bool ValidateExtent( Extent ext );

        /// <summary>
        /// Tells whether the extent lies outside the visible view area.
        /// </summary>
        bool IsExtentOffScreen( Extent ext );
    }
}
