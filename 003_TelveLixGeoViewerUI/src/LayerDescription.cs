using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Xml.Schema;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
  #region Descriptors

  [Serializable]
  public class LayerDescription
  {
    public string ResourcePath
    {
      set;
      get;
    }

    public string DisplayName
    {
      set;
      get;
    }

    public string Description
    {
      set;
      get;
    }

    public string Copyright
    {
      get;
      set;
    }

    public bool UseImagePixelValues
    {
      set;
      get;
    }

    public LTISampleParams[] noDataPixelOverride
    {
      get;
      set;
    }

    /// <summary>
    /// Entries are nullable, so individual bounding-box values may be absent.
    /// </summary>
    public double?[] bbNums
    {
      get;
      set;
    }

    public string bbEpsg
    {
      get;
      set;
    }

    /// <summary>
    /// Returns DisplayName so list controls that hold these objects, such as the basemap combo box,
    /// show it as the item text.
    /// </summary>
    public override string ToString()
    {
      return DisplayName;
    }
    public string WKT
    {
      get;
      set;
    }
  }

  [Serializable]
  public class WMSLayerDescription : LayerDescription
  {
    public string combinedLayers
    {
      get;
      set;
    }

    public string Format
    {
      get;
      set;
    }

    public string UserParams
    {
      get;
      set;
    }

  }

  [Serializable]
  public class OSMLayerDescription : LayerDescription
  {
    public int Log2TileSize {
      get;
      set;
    }

    public int MaxLevel
    {
      get;
      set;
    }
  }

  [Serializable]
  public class FileLayerDescription : LayerDescription
  {
    public bool ReadWorldFiles
    {
      get;
      set;
    }

    public Color VectorColor { get; set; }
    public VectorPenStyle PenStyle { get; set; }
  }

  [Serializable]
  public class ExpressServerLayerDescription : LayerDescription
  {
    public string Catalog { get; set; }
    public string ImageName { get; set; }
    public bool IsSpatialIndex { get; set; }
  }

  /// <summary>
  /// Each subclass stored in this list must be named here for XmlSerializer to handle it.
  /// </summary>
  [Serializable]
  [XmlInclude(typeof(OSMLayerDescription))]
  [XmlInclude(typeof(WMSLayerDescription))]
  [XmlInclude(typeof(FileLayerDescription))]
  [XmlInclude(typeof(ExpressServerLayerDescription))]
  public class LayerDescriptions : List<LayerDescription>
  {
  }

  #endregion
}
