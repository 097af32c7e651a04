/*
 * Typed wrapper over .NET application settings. Each property reads, or writes, the indexer entry
 * of the same name and casts it to the declared type. Application-scoped values have no setter and
 * fall back to their DefaultSettingValue when configuration supplies none. The user-scoped
 * recent-item lists have setters but no default. Writing their values to disk needs a Save call on
 * the instance.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Application settings: timeouts in milliseconds, the recent-item lists and the basemap list
  /// (XML of LayerDescriptions).
  /// </summary>
  internal sealed class appConfig : ApplicationSettingsBase
  {
    /// <summary>
    /// Synchronized wraps the single instance so its indexer can be used from more than one thread;
    /// every caller shares it through Default.
    /// </summary>
    private static appConfig defaultInstance = (appConfig)SettingsBase.Synchronized(new appConfig());

    public static appConfig Default
    {
      get
      {
        return defaultInstance;
      }
    }

    /// <summary>
    /// 30000 ms is 30 seconds.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("30000")]
    public int DownloaderTimeout
    {
      get { return (int)this["DownloaderTimeout"]; }
    }

    /// <summary>
    /// 10000 ms, or 10 seconds.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("10000")]
    public int ExpressServerCapabilitiesTimeout
    {
      get { return (int)this["ExpressServerCapabilitiesTimeout"]; }
    }

    /// <summary>
    /// 100000 ms, or 100 seconds, ten times the express server timeout.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("100000")]
    public int WmsCapabilitiesTimeout
    {
      get { return (int)this["WmsCapabilitiesTimeout"]; }
    }

    /// <summary>
    /// The cast is to uint, so a configured value must be a non-negative whole number.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("10")]
    public uint MaxMruCount
    {
      get { return (uint)this["MaxMruCount"]; }
    }

    /// <summary>
    /// Parsed from the text False, so project settings are not persisted unless configuration says
    /// otherwise.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("False")]
    public bool PersistProjectSettings
    {
      get { return (bool)this["PersistProjectSettings"]; }
    }

    /// <summary>
    /// Returned as raw XML text; turning it into layer descriptions is left to the reader of this
    /// property.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("<ArrayOfLayerDescription xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><LayerDescription xsi:type=\"OSMLayerDescription\"><ResourcePath>http://tile.openstreetmap.org</ResourcePath><DisplayName>Open Street Map</DisplayName><Copyright>© OpenStreetMap contributors</Copyright><WKT>PROJCS[\"WGS 84 / Pseudo-Mercator\", GEOGCS[\"WGS 84\", DATUM[\"World Geodetic System 1984\", SPHEROID[\"WGS 84\", 6378137, 298.257223563, AUTHORITY[\"EPSG\", \"7030\"]], AUTHORITY[\"EPSG\", \"6326\"]], PRIMEM[\"Greenwich\", 0, AUTHORITY[\"EPSG\", \"8901\"]], UNIT[\"degree\", 0.0174532925199433, AUTHORITY[\"EPSG\", \"9102\"]], AUTHORITY[\"EPSG\", \"4326\"]], UNIT[\"metre\", 1, AUTHORITY[\"EPSG\", \"9001\"]], PROJECTION[\"Popular Visualisation Pseudo-Mercator\", AUTHORITY[\"EPSG\", \"3856\"]], PARAMETER[\"latitude_of_origin\", 0], PARAMETER[\"central_meridian\", 0], PARAMETER[\"false_easting\", 0], PARAMETER[\"false_northing\", 0], AUTHORITY[\"EPSG\", \"3857\"], AXIS[\"East\", EAST], AXIS[\"North\", NORTH]]</WKT><Log2TileSize>8</Log2TileSize><MaxLevel>19</MaxLevel></LayerDescription></ArrayOfLayerDescription>")]
    public string Basemaps
    {
      get { return (string)this["Basemaps"]; }
    }

    [UserScopedSetting]
    public StringCollection RecentProjectMRUs
    {
      // With no default value, this can be null until a collection has been assigned or saved, so
      // readers need to check before adding to it.
      get { return (StringCollection)this["RecentProjectMRUs"]; }
      set { this["RecentProjectMRUs"] = value; }
    }

    [UserScopedSetting]
    public StringCollection RecentImageMRUs
    {
      get { return (StringCollection)this["RecentImageMRUs"]; }
      // Assigning replaces the whole collection; changing items in the returned collection edits
      // the stored value itself.
      set { this["RecentImageMRUs"] = value; }
    }

    [UserScopedSetting]
    public StringCollection RecentJpipMRUs
    {
      get { return (StringCollection)this["RecentJpipMRUs"]; }
      // Follows the same pattern as RecentProjectMRUs, including a possible null before the first
      // assignment.
      set { this["RecentJpipMRUs"] = value; }
    }

    [UserScopedSetting]
    public StringCollection OpenExpressServerDialogMRUs
    {
      get { return (StringCollection)this["OpenExpressServerDialogMRUs"]; }
      // Follows the same pattern as the other recent-item lists.
      set { this["OpenExpressServerDialogMRUs"] = value; }
    }

    [UserScopedSetting]
    public StringCollection OpenWMSDialogMRUs
    {
      get { return (StringCollection)this["OpenWMSDialogMRUs"]; }
      // Follows the same pattern as the other recent-item lists.
      set { this["OpenWMSDialogMRUs"] = value; }
    }
  }
}
