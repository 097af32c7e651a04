using System;
using System.Linq;

namespace TelveLix.GeoViewer.Library
{
  #region Public Interfaces

  public enum ScriptCompatibility
  {
    /// <summary>
    /// Indicates the desired scriptCompat value was not understood.
    /// </summary>
    None,

    NeedNewerClient,
    Translated,
    Compatible
  }

  /// <summary>
  /// Bits can be shared: AutoInitializeWKT combines the AutoInitializeMap (bit 3) and
  /// AutoInitializeNative (bit 4) bits.
  /// </summary>
  [Flags]
  public enum CoercionFlags : int
  {
    /// <summary>
    /// No coercions permitted.
    /// </summary>
    None = 0,

    AutoReproject = 1 << 0,

    AutoReinterpretToNone = 1 << 1,

    AutoReinterpretFromNone = 1 << 5,

    /// When in operation on a <see cref="IPISnRaster"/>,
    /// this flag causes the CRS specified within the associated
    /// <see cref="ParsedXml"/> object to remain as None (if it
    /// specifies None). This option has no effect on the new CRS
    /// of a coerced raster (i.e., a raster read with this flag cannot
    /// specify None as its CRS).
    AutoAllowCRSToBeNone = 1 << 2,

    /// <summary>
    /// This flag causes a <see cref="IPISnRaster"/> to
    /// initialize its map information from ungeoreferenced 
    /// metadata.
    /// </summary>
    AutoInitializeMap = 1 << 3,

    AutoInitializeNative = 1 << 4,

    /// <summary>
    /// Bits 3 and 4 together, the same value as AutoInitializeMask.
    /// </summary>
    AutoInitializeWKT = 1 << 3 | 1 << 4,

    AutoInitializeMask = 1 << 3 | 1 << 4,

    /// <summary>
    /// Combination of bits 0, 1, 2 and 5: AutoReproject, AutoReinterpretToNone,
    /// AutoAllowCRSToBeNone and AutoReinterpretFromNone.
    /// </summary>
    AutoForceLoad = 1 << 0 | 1 << 1 | 1 << 2 | 1 << 5,

    /// <summary>
    /// Sits at bit 16, well clear of the low option bits.
    /// </summary>
    ReprojectionNotPossible = 1 << 16,

    /// <summary>
    /// An image without a CRS takes the project's default CRS (ProjectSettings.Reconciliation).
    /// </summary>
    MissingCRS = 1 << 17,

    /// <summary>
    /// An image without a CRS may stay without one in a map without one; raised to ask for the
    /// layer's AutoCRS.
    /// </summary>
    MissingWKT = 1 << 18,

    /// <summary>
    /// A lidar layer whose CRS differs from the map's (lidar is not reprojected) takes the map's.
    /// </summary>
    OverrideWrongCRS = 1 << 19,

    /// <summary>
    /// Raised when a layer with a CRS comes into a map without one and may not lose its CRS.
    /// </summary>
    CannotReproject = 1 << 20
  }

  public enum NavigationTarget
  {
    Home = 0,
    Extent2D = 1,
    Previous = 2
  }

  public enum PrintExportTarget
  {
    Map = 0,
    View = 1,
    Layers = 2,
    Extent = 3
  }

  #endregion
}
