/*
 * Bookmark data for XML serialization. Extent stores four corner points plus a title, description,
 * id and initialized flag. It can be deep-copied, turned into a bounding box from two of its
 * corners, and compared field by field. MyExtents is an observable list of extents.
 * VersionedExtents pairs that list with a version string.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI {

  /// <summary>
  /// Extent object used by bookmarks
  /// </summary>
  [Serializable]
  public class Extent
  {
    /// <summary>
    /// The four corners are stored separately, although BBox reads only RegionUL and RegionLR.
    /// </summary>
    private LTIGeomDblPoint m_regionUL;
    private LTIGeomDblPoint m_regionUR;
    private LTIGeomDblPoint m_regionLL;
    private LTIGeomDblPoint m_regionLR;

    public string Title { get; set; }
    public string Description { get; set; }
    public int ExtentId { get; set; }
    public bool Initialized { get; set; }

    public LTIGeomDblPoint RegionUL
    {
      get { return m_regionUL; }
      set { m_regionUL = value; }
    }

    public LTIGeomDblPoint RegionUR
    {
      get { return m_regionUR; }
      set { m_regionUR = value; }
    }

    public LTIGeomDblPoint RegionLL
    {
      get { return m_regionLL; }
      set { m_regionLL = value; }
    }

    public LTIGeomDblPoint RegionLR
    {
      get { return m_regionLR; }
      set { m_regionLR = value; }
    }

    /// <summary>
    /// Starts with empty text, id 0, not initialized, and all corners at the origin.
    /// </summary>
    public Extent()
    {
      Title = string.Empty;
      Description = string.Empty;
      Initialized = false;
      ExtentId = 0;
      RegionUL = new LTIGeomDblPoint(0.0, 0.0);
      RegionUR = new LTIGeomDblPoint(0.0, 0.0);
      RegionLL = new LTIGeomDblPoint(0.0, 0.0);
      RegionLR = new LTIGeomDblPoint(0.0, 0.0);
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="toCopy">
    /// Extent to copy.
    /// </param>
    public Extent(Extent toCopy)
    {
      // New point objects are built and their coordinates copied, so the copy keeps no point
      // instances from toCopy.
      LTIGeomDblPoint newUL = new LTIGeomDblPoint();
      LTIGeomDblPoint newUR = new LTIGeomDblPoint();
      LTIGeomDblPoint newLL = new LTIGeomDblPoint();
      LTIGeomDblPoint newLR = new LTIGeomDblPoint();

      newUL.x = toCopy.RegionUL.x;
      newUL.y = toCopy.RegionUL.y;
      newUR.x = toCopy.RegionUR.x;
      newUR.y = toCopy.RegionUR.y;
      newLL.x = toCopy.RegionLL.x;
      newLL.y = toCopy.RegionLL.y;
      newLR.x = toCopy.RegionLR.x;
      newLR.y = toCopy.RegionLR.y;

      RegionUL = newUL;
      RegionUR = newUR;
      RegionLL = newLL;
      RegionLR = newLR;

      Title = toCopy.Title;
      Description = toCopy.Description;
      ExtentId = toCopy.ExtentId;
      Initialized = toCopy.Initialized;
    }

    public LTIGeomDblBBox BBox()
    {
      // UL supplies the minimum and LR the maximum, with no reordering. For example, UL (10, 50)
      // and LR (30, 20) give yMin 50 and yMax 20.
      return new LTIGeomDblBBox()
      {
          xMin = RegionUL.x,
          yMin = RegionUL.y,
          xMax = RegionLR.x,
          yMax = RegionLR.y,
      };
    }

    /// <summary>
    /// Compares coordinates with exact floating-point equality. This method does not override
    /// object.Equals, so lookups such as Contains on MyExtents still compare references. A null
    /// argument throws NullReferenceException.
    /// </summary>
    public bool Equals(Extent backup)
    {
      return (RegionUL.x == backup.RegionUL.x) && (RegionUL.y == backup.RegionUL.y)
        && (RegionUR.x == backup.RegionUR.x) && (RegionUR.y == backup.RegionUR.y)
        && (RegionLL.x == backup.RegionLL.x) && (RegionLL.y == backup.RegionLL.y)
        && (RegionLR.x == backup.RegionLR.x) && (RegionLR.y == backup.RegionLR.y)
        && (Title == backup.Title) && (Description == backup.Description)
        && (ExtentId == backup.ExtentId) && (Initialized == backup.Initialized);
    }
  }

  /// <summary>
  /// Collection of Extent (bookmarks) objects
  /// </summary>
  [Serializable]
  [XmlType("ExtentCollection")]
  public class MyExtents : ObservableCollection<Extent>
  {
  }

  /// <summary>
  /// Versioned bookmarks object
  /// </summary>
  [Serializable]
  [XmlType("VersionedExtentCollection")]
  public class VersionedExtents
  {
    /// <summary>
    /// Serialized next to the extents; nothing in this class sets or checks it.
    /// </summary>
    public string Version { get; set; }

    public MyExtents Extents { get; set; }
  }
}
