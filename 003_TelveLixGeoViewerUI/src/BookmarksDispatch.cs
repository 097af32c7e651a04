using System;
using System.Collections.Generic;
using System.Linq;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Base;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Provides access to necessary resources and operations for 
  /// the Extents Bookmark UI
  /// </summary>
  public class BookmarksDispatch : IBookmarksDispatch
  {
    private MainWindow m_main;
    private CommandDispatch m_cd;
    private DataModel m_dm;
    private Dictionary<int, LTIGeomDblRect> m_geoRects;
    private MyExtents m_bookmarkStore;


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="main">Main window</param>
    /// <param name="cd">Command dispatcher</param>
    /// <param name="dm">Application data</param>
    /// <param name="bookmarkStore">Data store for extents</param>
    public BookmarksDispatch(MainWindow main, CommandDispatch cd, DataModel dm, MyExtents bookmarkStore)
    {
      m_main = main;
      m_cd = cd;
      m_dm = dm;
      m_bookmarkStore = bookmarkStore;
      recalculateGeoRectCache();
      m_main.Viewer2D.PropertyChanged += Viewer2D_PropertyChanged;
    }


    /// <summary>
    /// Replaces the whole cache; an extent whose rect cannot yet be computed gets no entry until
    /// GetGeoRect or DiscardChanges fills it.
    /// </summary>
    private void recalculateGeoRectCache()
    {
      m_geoRects = new Dictionary<int, LTIGeomDblRect>();
      foreach (var ext in m_bookmarkStore)
      {
        var rect = calculateGeoRect(ext);
        if (rect != null)
        {
          // Add throws on a duplicate ExtentId, so the store must hold unique ids.
          m_geoRects.Add(ext.ExtentId, rect.Value);
        }
      }
    }


    /// <summary>
    /// A new reprojector changes how lat/long maps to image coordinates, so every cached rect is
    /// rebuilt instead of patched.
    /// </summary>
    void Viewer2D_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "MGRSReprojector")
      {
        recalculateGeoRectCache();
      }
    }


    /// <summary>
    /// Get owner window
    /// </summary>
    /// <returns></returns>
    public MainWindow GetOwner()
    {
      return m_main;
    }


    /// <summary>
    /// Subscribe to the selection area changed event
    /// </summary>
    /// <param name="handler"></param>
    public void AddSelectedAreaChangedHandler(SelectedAreaChangedEventHandler handler)
    {
      m_main.SelectionOverlay.SelectionChanged += handler;
    }


    /// <summary>
    /// Start drag
    /// </summary>
    public void StartSelectionDrag()
    {
      m_main.SelectionOverlay.startSelectArea();
    }


    /// <summary>
    /// Start creating new bounding box
    /// </summary>
    public void CreateBookmark()
    {
      m_main.SelectionOverlay.createNewArea();
    }


    /// <summary>
    /// Start editing selection (show handles and allow moving, resizing, and 
    /// clamping to full image)
    /// </summary>
    public void StartEditSelection()
    {
      m_main.SelectionOverlay.startEditArea();
    }


    /// <summary>
    /// Stop editing selection
    /// </summary>
    public void EndEditSelection()
    {
      m_main.SelectionOverlay.endEditArea();
    }


    /// <summary>
    /// Return the LTIGeomDblRect that holds the image bounds as coordinates of
    /// the geo image. If not cached, this will reproject and create the rect. Accessing a rect that hasn't been
    /// created perviously could take up to ~50ms.
    /// </summary>
    /// <param name="ext"></param>
    /// <returns></returns>
    public LTIGeomDblRect GetGeoRect(Extent ext)
    {
      LTIGeomDblRect rect;
      LTIGeomDblRect? nulledRect;
      // On a cache miss with no reprojector, rect stays default(LTIGeomDblRect) and is returned
      // without being cached, so a later call tries again.
      if (!m_geoRects.TryGetValue(ext.ExtentId, out rect))
      {
        nulledRect = calculateGeoRect(ext);
        if (nulledRect != null)
        {
          rect = (LTIGeomDblRect)nulledRect;
          m_geoRects[ext.ExtentId] = rect;
        }
      }

      return rect;
    }


    private LTIGeomDblRect? calculateGeoRect(Extent ext)
    {
      // With no reprojector the corners cannot be converted, so null is returned and the caller
      // leaves the cache without an entry for this extent.
      if (m_main.Viewer2D.MGRSReprojector == null)
      {
        //Viewer is not ready yet, or an MGRS/UTM overlay is not yet applied
        return null;
      }

      var nativeUL = m_cd.CMD_LatLongToGeoPoint(ext.RegionUL);
      var nativeUR = m_cd.CMD_LatLongToGeoPoint(ext.RegionUR);
      var nativeLL = m_cd.CMD_LatLongToGeoPoint(ext.RegionLL);
      var nativeLR = m_cd.CMD_LatLongToGeoPoint(ext.RegionLR);

      var resultRect = new LTIGeomDblRect();

      //Reproject the selection coordinates (if not long and lat, then might not be transformed to desired CS correctly)
      double xCenter = (nativeUL.x + nativeUR.x + nativeLL.x + nativeLR.x) / (4.0F);
      double yCenter = (nativeUL.y + nativeUR.y + nativeLL.y + nativeLR.y) / (4.0F);

      // For each rect edge, keep whichever of the two candidate corners lies farther from the
      // centroid, so a reprojected quad that is skewed or rotated gives the outer bound. With
      // UL.x=10, LL.x=8 and centre x=20, LL is kept because |8-20|=12 exceeds |10-20|=10.
      if (Math.Abs(nativeUL.x - xCenter) > Math.Abs(nativeLL.x - xCenter))
        resultRect.uLeft.x = nativeUL.x;
      else
        resultRect.uLeft.x = nativeLL.x;

      if (Math.Abs(nativeUR.x - xCenter) > Math.Abs(nativeLR.x - xCenter))
        resultRect.lRight.x = nativeUR.x;
      else
        resultRect.lRight.x = nativeLR.x;

      if (Math.Abs(nativeUL.y - yCenter) > Math.Abs(nativeUR.y - yCenter))
        resultRect.uLeft.y = nativeUL.y;
      else
        resultRect.uLeft.y = nativeUR.y;

      if (Math.Abs(nativeLL.y - yCenter) > Math.Abs(nativeLR.y - yCenter))
        resultRect.lRight.y = nativeLL.y;
      else
        resultRect.lRight.y = nativeLR.y;

      return resultRect;
    }


    /// <summary>
    /// Return the LTIGeomDblBBox that holds the image bounds as coordinates of
    /// the geo image
    /// </summary>
    /// <param name="ext"></param>
    /// <returns></returns>
    public LTIGeomDblBBox GetGeoBoundingBox(Extent ext)
    {
      LTIGeomDblRect rect = GetGeoRect(ext);
      LTIGeomDblPoint upper = rect.uLeft;
      LTIGeomDblPoint lowerUpper = new LTIGeomDblPoint(rect.lRight.x, rect.uLeft.y);
      LTIGeomDblPoint upperLower = new LTIGeomDblPoint(rect.uLeft.x, rect.lRight.y);
      LTIGeomDblPoint lower = rect.lRight;

      LTIGeomDblBBox bbox = new LTIGeomDblBBox();

      // The rect's corners are not guaranteed ordered, so min and max are taken twice to get xMin
      // <= xMax and yMin <= yMax whatever the orientation.
      var yMin = Math.Min(upper.y, lowerUpper.y);
      var yMax = Math.Max(upperLower.y, lower.y);
      var xMin = Math.Min(upper.x, upperLower.x);
      var xMax = Math.Max(lowerUpper.x, lower.x);
      bbox.xMin = Math.Min(xMin, xMax);
      bbox.xMax = Math.Max(xMin, xMax);
      bbox.yMin = Math.Min(yMin, yMax);
      bbox.yMax = Math.Max(yMin, yMax);
      return bbox;
    }
    

    /// <summary>
    /// Take the coordinates passed in a LTIGeomDblRect and set the
    /// LTI viewer to use those coordinates
    /// </summary>
    /// <param name="ext"></param>
    /// <param name="rect"></param>
    /// <returns>Done setting bounds</returns>
    public bool SetGeoRect(Extent ext, LTIGeomDblRect rect)
    {
      // The edit is checked on a copy so the stored extent keeps its lat/long until SaveBookmark
      // writes the cached rect back.
      var extClone = new Extent(ext);
      SetExtentFromRect(extClone, rect);

      var valid = ValidateExtent(extClone);
      if (valid)
      {
        // An invalid rect leaves the earlier cached rect in place, but the stored extent is still
        // marked initialized below.
        m_geoRects[ext.ExtentId] = rect;
      }

      //mark as initialized, when the user chose to edit it after creating
      var modifiedExt = m_bookmarkStore.FirstOrDefault(e => e.ExtentId == ext.ExtentId);
      if (modifiedExt != null) 
      {
        modifiedExt.Initialized = true;
      }

      return valid;
    }


    /// <summary>
    /// Set the LTI viewer to view the selected extent
    /// </summary>
    /// <param name="ext"></param>
    /// <returns>Done resizing</returns>
    public bool ZoomToExtent(Extent ext)
    {
      if (!ValidateExtent(ext))
      {
        return false;
      }

      var bbox = GetGeoBoundingBox(ext);
      // Padding is half the width and height on every side, so the view is twice the extent in
      // each direction. A 100x40 box becomes 200x80 with the same centre.
      var padding = new LTIGeomDblPoint(bbox.xMax - bbox.xMin, bbox.yMax - bbox.yMin);
      padding.x *= 0.5;
      padding.y *= 0.5;
      bbox.xMin -= padding.x;
      bbox.xMax += padding.x;
      bbox.yMin -= padding.y;
      bbox.yMax += padding.y;
      m_cd.CMD_ZoomToCustom(bbox);
      return true;
    }


    /// <summary>
    /// Sync the selection area to the given extent
    /// </summary>
    /// <param name="ext"></param>
    public void UpdateSelectedExtent(Extent ext)
    {
      if (ext != null)
      {
        var bbox = GetGeoBoundingBox(ext);
        var viewRect = new LTIGeomDblRect();
        // The overlay gets min corner as uLeft and max as lRight, which is the normalized box, not
        // the cached rect's own corner order.
        viewRect.uLeft = new LTIGeomDblPoint(bbox.xMin, bbox.yMin);
        viewRect.lRight = new LTIGeomDblPoint(bbox.xMax, bbox.yMax);

        m_main.SelectionOverlay.Selection = viewRect;
        // Visibility is set only when it changes, to avoid raising an update when it is already
        // shown.
        if (m_main.SelectionOverlay.IsSelectionVisible == false)
        {
          m_main.SelectionOverlay.IsSelectionVisible = true;
        }
      }
      else
      {
        m_main.SelectionOverlay.IsSelectionVisible = false;
      }
    }


    //This function will reproject the geopt coordinates into Lat/Long
    /// <summary>
    /// Calculates the lat/lon position from geo coordinates
    /// </summary>
    /// <param name="geoPos"></param>
    /// <returns></returns>
    public LTIGeomDblPoint NativeToLatLon(LTIGeomDblPoint geoPos)
    {
      return m_cd.CMD_GeoToLatLon(geoPos);
    }


    /// <summary>
    /// Validate whether or not the extent is completely within the current
    /// map image. This will return true if extent is empty.
    /// </summary>
    /// <param name="ext"></param>
    /// <returns></returns>
    public bool ValidateExtent(Extent ext)
    {
      //return true if extent is empty
      if (ext.RegionUL.x == 0
          && ext.RegionLR.x == 0
          && ext.RegionUL.y == 0
          && ext.RegionLR.y == 0)
      {
        return true;
      }

      //Reproject long / lat into native coordinate system
      LTIGeomDblPoint nativeUL = m_cd.CMD_LatLongToGeoPoint(ext.RegionUL);
      LTIGeomDblPoint nativeUR = m_cd.CMD_LatLongToGeoPoint(ext.RegionUR);
      LTIGeomDblPoint nativeLL = m_cd.CMD_LatLongToGeoPoint(ext.RegionLL);
      LTIGeomDblPoint nativeLR = m_cd.CMD_LatLongToGeoPoint(ext.RegionLR);

      //Calculate Extent as rectangle
      return ValidateGeoPoints(nativeUL, nativeUR, nativeLL, nativeLR);
    }


    /// <summary>
    /// Returns true when the selection and image bounds overlap by a corner of either lying
    /// strictly inside the other. A selection that crosses the image as a band, with no corner of
    /// either inside the other, returns false, and corners exactly on an edge do not count.
    /// </summary>
    private bool ValidateGeoPoints(LTIGeomDblPoint nativeUL,
                                   LTIGeomDblPoint nativeUR,
                                   LTIGeomDblPoint nativeLL,
                                   LTIGeomDblPoint nativeLR)
    {
      // The image bounds are read on every call, so the result follows the currently loaded image.
      LTIGeomDblBBox imageGeoBounds = m_main.Viewer2D.getImageGeoBounds();

      var selYMin = Math.Min(Math.Min(nativeUL.y, nativeUR.y),
                        Math.Min(nativeLL.y, nativeLR.y));
      var selYMax = Math.Max(Math.Max(nativeUL.y, nativeUR.y),
                             Math.Max(nativeLL.y, nativeLR.y));
      var selXMin = Math.Min(Math.Min(nativeUL.x, nativeUR.x),
                             Math.Min(nativeLL.x, nativeLR.x));
      var selXMax = Math.Max(Math.Max(nativeUL.x, nativeUR.x),
                             Math.Max(nativeLL.x, nativeLR.x));
      
      //If any of the corners are inside the current image bounds, then the bookmark is valid
      if (nativeUL.x < imageGeoBounds.xMax && nativeUL.x > imageGeoBounds.xMin
          && nativeUL.y < imageGeoBounds.yMax && nativeUL.y > imageGeoBounds.yMin)
      {
        return true;
      }
      else if (nativeUR.x < imageGeoBounds.xMax && nativeUR.x > imageGeoBounds.xMin
               && nativeUR.y < imageGeoBounds.yMax && nativeUR.y > imageGeoBounds.yMin)
      {
        return true;
      }
      else if (nativeLL.x < imageGeoBounds.xMax && nativeLL.x > imageGeoBounds.xMin
               && nativeLL.y < imageGeoBounds.yMax && nativeLL.y > imageGeoBounds.yMin)
      {
        return true;
      }
      else if (nativeLR.x < imageGeoBounds.xMax && nativeLR.x > imageGeoBounds.xMin
               && nativeLR.y < imageGeoBounds.yMax && nativeLR.y > imageGeoBounds.yMin)
      {
        return true;
      }
      else if (imageGeoBounds.xMin > selXMin && imageGeoBounds.xMin < selXMax
          && imageGeoBounds.yMin > selYMin && imageGeoBounds.yMin < selYMax)
      {
        return true;
      }
      else if (imageGeoBounds.xMin > selXMin && imageGeoBounds.xMin < selXMax
          && imageGeoBounds.yMax > selYMin && imageGeoBounds.yMax < selYMax)
      {
        return true;
      }
      else if (imageGeoBounds.xMax > selXMin && imageGeoBounds.xMax < selXMax
          && imageGeoBounds.yMin > selYMin && imageGeoBounds.yMin < selYMax)
      {
        return true;
      }
      else if (imageGeoBounds.xMax > selXMin && imageGeoBounds.xMax < selXMax
          && imageGeoBounds.yMax > selYMin && imageGeoBounds.yMax < selYMax)
      {
        return true;
      }

      return false;
    }


    /// <summary>
    /// Returns if true if any part of the extent is outside of the currently visible 
    /// extent
    /// </summary>
    /// <param name="ext"></param>
    public bool IsExtentOffScreen(Extent ext)
    {
      //Calculate Extent as rectangle
      LTIGeomDblBBox extBounds = GetGeoBoundingBox(ext);
      LTIGeomDblBBox viewBounds = m_main.Viewer2D.GeoView;

      // Strict comparisons mean an extent touching a view edge counts as off screen.
      return !(extBounds.xMin > viewBounds.xMin
             && extBounds.xMax < viewBounds.xMax
             && extBounds.yMin > viewBounds.yMin
             && extBounds.yMax < viewBounds.yMax);
    }


    /// <summary>
    /// List all the bookmark extents.
    /// This funtion creates a safe copy of the list, so manipulation of the list 
    /// is done by calling Dispatch methods.
    /// </summary>
    /// <returns></returns>
    public MyExtents ListBookmarks()
    {
      // Each Extent is copied so callers can edit the list or its items without touching the
      // store; changes go back through SaveBookmark or RemoveBookmark.
      MyExtents result = new MyExtents();
      foreach (Extent ext in m_bookmarkStore)
      {
        result.Add(new Extent(ext));
      }
      return result;
    }


    /// <summary>
    /// Remove a bookmark from the bookmarks list
    /// </summary>
    /// <param name="ext"></param>
    public void RemoveBookmark(Extent ext)
    {
      var stored = m_bookmarkStore.FirstOrDefault(e => e.ExtentId == ext.ExtentId);
      if (stored != null)
      {
        m_bookmarkStore.Remove(stored);
        // The cached rect is dropped with the bookmark so a reused id will not pick up stale
        // geometry.
        m_geoRects.Remove(stored.ExtentId);
      }
    }


    /// <summary>
    /// Add a bookmark to the bookmark list
    /// </summary>
    /// <param name="ext"></param>
    public void AddBookmark(Extent ext)
    {
      // The extent is added first so SaveBookmark can find it by id and write the cached rect
      // back.
      m_bookmarkStore.Add(ext);
      LTIGeomDblRect nativeRect;
      if (!m_geoRects.TryGetValue(ext.ExtentId, out nativeRect))
      {
        var rect = calculateGeoRect(ext);
        if (rect != null)
        {
          m_geoRects[ext.ExtentId] = (LTIGeomDblRect)rect;
        }
      }
      // When no rect could be computed, SaveBookmark keeps the extent's stored corners.
      SaveBookmark(ext);
    }


    /// <summary>
    /// UR and LL are rebuilt from the rect's x of one corner and y of the other, so the stored quad
    /// is always axis-aligned in image coordinates.
    /// </summary>
    private void SetExtentFromRect(Extent ext, LTIGeomDblRect rect)
    {
      ext.RegionUL = m_cd.CMD_GeoToLatLon(rect.uLeft);
      ext.RegionUR = m_cd.CMD_GeoToLatLon(new LTIGeomDblPoint(rect.lRight.x, rect.uLeft.y));
      ext.RegionLL = m_cd.CMD_GeoToLatLon(new LTIGeomDblPoint(rect.uLeft.x, rect.lRight.y));
      ext.RegionLR = m_cd.CMD_GeoToLatLon(rect.lRight);
    }


    /// <summary>
    /// Save the current state of the extent into bookmark model.
    /// Use this to save any geometry changes, title, or colors.
    /// </summary>
    /// <param name="ext"></param>
    public void SaveBookmark(Extent ext)
    {
      var dstExt = m_bookmarkStore.FirstOrDefault(e => e.ExtentId == ext.ExtentId);
      if (dstExt != null)
      {
        //Read from the cached geo rect
        LTIGeomDblRect rect;
        if (m_geoRects.TryGetValue(ext.ExtentId, out rect))
          SetExtentFromRect(dstExt, rect);
        dstExt.Title = ext.Title;
        dstExt.Description = ext.Description;

        //Notify the bookmark store of the change by re-adding the item with the same id
        var index = m_bookmarkStore.IndexOf(dstExt);
        dstExt.Initialized = true;
        m_bookmarkStore[index] = dstExt;
      }
    }


    /// <summary>
    /// Discard any changes made to the extent
    /// </summary>
    /// <param name="ext"></param>
    public void SyncExtent(Extent ext)
    {
      // Resets ext's corners to the cached rect, undoing unsaved geometry on that instance; throws
      // if the id has no cache entry.
      SetExtentFromRect(ext, m_geoRects[ext.ExtentId]);
    }


    /// <summary>
    /// Discard any changes made to the extent
    /// </summary>
    /// <param name="ext"></param>
    public void DiscardChanges(Extent ext)
    {
      var dstExt = m_bookmarkStore.FirstOrDefault(e => e.ExtentId == ext.ExtentId);
      if (dstExt != null)
      {
        // Rebuilds the cache from the stored lat/long, discarding any rect set by SetGeoRect but
        // not saved.
        var rect = calculateGeoRect(dstExt);
        if (rect != null)
          m_geoRects[dstExt.ExtentId] = (LTIGeomDblRect)rect;
      }
    }
  }
}
