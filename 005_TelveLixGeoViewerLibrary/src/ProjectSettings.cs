/*
 * Holds the viewer's project and user preference values as change-notifying properties, and
 * publishes one instance through the static SingletonInstance. Construction stores a preference
 * dictionary, clears the project file and modified flag, then uses reflection to copy each
 * dictionary entry whose key matches a public property name into that property. Save works the
 * other way for a fixed subset of properties, writing each as a script-style assignment line
 * through SaveAssignment and its typed helpers. ProjectName is derived from ProjectFile and
 * ProjectModified, which is why both setters also announce it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using TelveLix.GeoViewer.Library.Properties;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Library;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace TelveLix.GeoViewer.Library
{
  /// <summary>
  /// Property changes are announced through the NotifyPropertyChangedHelper base, which receives
  /// the dispatcher given to the constructor.
  /// </summary>
  public class ProjectSettings : NotifyPropertyChangedHelper
  {
    /// <summary>
    /// The value held by Reconciliation, and written by Save as a fully qualified enum member name.
    /// </summary>
    public enum CRSReconciliation 
    {
      /// <summary>
      /// Whenever a file has a CRS that is incompatible with another
      /// file, the user specifies how to proceed
      /// </summary>
      QueryUser,
      /// <summary>
      /// When a file has no georeferencing information, assume the 
      /// files embedded CRS is WGS84
      /// </summary>
      AssignWGS84,
      NativeCRS,
      /// <summary>
      /// EPSG 3857
      /// </summary>
      AssignWebMercator, 
      /// <summary>
      /// Some other WKT that you'll provide.
      /// </summary>
      AssignWKT
    }
    /// <summary>
    /// Null means no file has been chosen yet; ProjectName then shows "untitled".
    /// </summary>
    private string m_projectFile;
    private bool m_projectModified;
    /// <summary>
    /// Replaced by whatever dictionary SetProjectSettings last received, even if applying it failed
    /// partway.
    /// </summary>
    private KVPDictionary m_userPreferences;
    
    /// <summary>
    /// The preferences must be stored before Initialize runs, because Initialize reads
    /// m_userPreferences rather than taking a parameter.
    /// </summary>
    public ProjectSettings(Dispatcher dispatcher, KVPDictionary userPreferences) : base(dispatcher)
    {
      m_userPreferences = userPreferences;
      Initialize();
    } // constructor

    /// <summary>
    /// The order matters: project state is reset first, then preferences are applied, and only then
    /// is this instance published as SingletonInstance. Code that reads SingletonInstance from a
    /// change handler while the first instance is being set up still sees null. Calling Initialize
    /// again re-applies the last dictionary given to SetProjectSettings.
    /// </summary>
    public void Initialize()
    {
      InitializeForNewProject();
      SetProjectSettings(m_userPreferences);
      SingletonInstance = this;
    } // Initialize

    /// <summary>
    /// Leaves ProjectName as "GeoViewer - untitled". The setters raise notifications only when a
    /// value actually changes.
    /// </summary>
    public void InitializeForNewProject()
    {
      ProjectFile = null;
      ProjectModified = false;
    }// InitializeForNewProject

    /// <summary>
    /// Matching is by exact property name, so renaming a public property stops stored preferences
    /// under the old key from loading.
    /// </summary>
    public void SetProjectSettings(KVPDictionary kvpList)
    {
      try
      {
        object setValue;
        // GetProperties() returns the public properties; a dictionary entry whose key matches no
        // property is ignored.
        PropertyInfo[] properties = typeof(ProjectSettings).GetProperties();
        MethodInfo setMethod;
        foreach (var pi in properties)
        {
          // If the stored value's type does not fit the property, the reflective Invoke throws.
          // The catch below then ends the whole loop, so properties not yet visited keep their
          // earlier values.
          if (kvpList.Get(pi.Name, out setValue))
          {
            setMethod = pi.GetSetMethod();
            // Going through the setter, rather than the field, means each applied preference
            // raises its normal change notification.
            setMethod.Invoke(this, new object[]{setValue});
          }
        }
      }
      catch (Exception ex)
      {
        // Failures are only traced and are not rethrown, so construction still completes with
        // partially applied settings.
        Trace.TraceError(ex.Message, ex);
      }
      m_userPreferences = kvpList;
    } // SetProjectSettings

    
    /// <summary>
    /// helper function for CSV that saves the CRSReconciliation string to the writer.
    /// </summary>
    private void SaveCRSReconciliation(TextWriter writer, string indent, string propertyName)
    {
      // Always writes the current Reconciliation value; propertyName only names the target of the
      // assignment.
      SaveAssignment(writer, indent, propertyName,
        string.Format("TelveLix.GeoViewer.Library.ProjectSettings.CRSReconciliation.{0}",
          KVPDictionary.ValueToTkvpString(Reconciliation)));
    }

    /// <summary>
    ///helper function for CSV that saves the Color string to the writer.
    /// </summary>
    private void SaveColor(TextWriter writer, string indent, string propertyName, Color value)
    {
      // ScRgb components are the floating-point channels, given in the alpha, red, green, blue
      // order that Color.FromScRgb expects. InvariantCulture keeps '.' as the decimal mark in any
      // locale. For example, ScA 1, ScR 0.5, ScG 0, ScB 0.25 gives
      // "Color.FromScRgb(1F,0.5F,0F,0.25F);".
      SaveAssignment(writer, indent, propertyName, 
        string.Format(System.Globalization.CultureInfo.InvariantCulture, "Color.FromScRgb({0}F,{1}F,{2}F,{3}F);", 
                      value.ScA, value.ScR, value.ScG, value.ScB));
    }

    /// <summary>
    ///helper function for CSV that saves the GridDefinition string to the writer.
    /// </summary>
    private void SaveGridDefinition(TextWriter writer, string indent, string propertyName, GridDefinition value)
    {
      SaveAssignment(writer, indent, propertyName,
        KVPDictionary.ValueToTkvpString(value));
    }

    /// <summary>
    /// helper function for CSV that saves the VectorPenStyle string to the writer.
    /// </summary>
    private void SaveVectorPenStyle(TextWriter writer, string indent, string propertyName, VectorPenStyle value)
    {
      // The helper's text is prefixed with "VectorPenStyle." so the value reads as a member of
      // that type.
      SaveAssignment(writer, indent, propertyName,
        "VectorPenStyle." + VectorPenStyleHelper.ToString(value));
    }

    /// <summary>
    /// Every saved setting passes through here. For example, an indent of nine spaces, "ShowScale"
    /// and a value text X produce the line "         cd.Model.ProjectSettings.ShowScale = X;".
    /// </summary>
    private static void SaveAssignment(TextWriter writer, string indent, string propertyName, string value)
    {
      // The property name is a literal in each call below, so it must be kept in step with the
      // property it names.
      var line = string.Format("{0}cd.Model.ProjectSettings.{1} = {2};", indent, propertyName, value);
      writer.WriteLine(line);
    }

    /// <summary>
    /// Since it's a CSV NOT a TKVP, we need to save individually
    /// </summary>
    public void Save(TextWriter writer)
    {
      // All output lines share this nine-space indent.
      var indent = new string(' ', 9);
      writer.Write(Environment.NewLine);
      writer.WriteLine(indent + "// Project Preferences");
      // Only the properties written in this method are persisted this way. Others, such as
      // DefaultCRS, the Warn flags, FuzzyNoData, and the auto-update and default display settings,
      // must be added here if they are to be saved.
      SaveAssignment(writer, indent, "ReadWorldFiles",
        KVPDictionary.ValueToTkvpString(ReadWorldFiles));
      SaveCRSReconciliation(writer, indent, "Reconciliation");

      writer.Write(Environment.NewLine);
      writer.WriteLine(indent + "// UI Preferences");

      writer.Write(Environment.NewLine);
      writer.WriteLine(indent + "// Status bar");

      SaveAssignment(writer, indent, "ShowStatusBar",
        KVPDictionary.ValueToTkvpString(ShowStatusBar));
      SaveAssignment(writer, indent, "ShowCRS",
        KVPDictionary.ValueToTkvpString(ShowCRS));
      SaveAssignment(writer, indent, "ShowLatLong",
        KVPDictionary.ValueToTkvpString(ShowLatLong));
      SaveAssignment(writer, indent, "FormatLatLongAsDecimal",
        KVPDictionary.ValueToTkvpString(FormatLatLongAsDecimal));
      SaveAssignment(writer, indent, "ShowMGRS",
        KVPDictionary.ValueToTkvpString(ShowMGRS));
      SaveAssignment(writer, indent, "ShowNative",
        KVPDictionary.ValueToTkvpString(ShowNative));
      SaveAssignment(writer, indent, "ShowPixels",
        KVPDictionary.ValueToTkvpString(ShowPixels));

      writer.WriteLine(indent + "// Viewer background");
      SaveAssignment(writer, indent, "CustomImageBackground",
        KVPDictionary.ValueToTkvpString(CustomImageBackground));
      SaveColor(writer, indent, "ImageBackground", ImageBackground);
      // The enum text is prefixed with its type path so the line assigns an enum member, not a
      // bare name.
      SaveAssignment(writer, indent, "ScaleUnits",
        "UnitConversion.PrintUnit." + KVPDictionary.ValueToTkvpString(ScaleUnits));
      SaveAssignment(writer, indent, "ShowScale",
        KVPDictionary.ValueToTkvpString(ShowScale));

      writer.WriteLine(indent + "// Overview");
      SaveColor(writer, indent, "OverviewOutline", OverviewOutline);
      SaveAssignment(writer, indent, "OverviewLineWidth",
        KVPDictionary.ValueToTkvpString(OverviewLineWidth));

      writer.WriteLine(indent + "// Layer boundaries");
      SaveColor(writer, indent, "LayerOutline", LayerOutline);
      SaveAssignment(writer, indent, "LayerLineWidth",
        KVPDictionary.ValueToTkvpString(LayerLineWidth));
      SaveAssignment(writer, indent, "LayerShowName",
        KVPDictionary.ValueToTkvpString(LayerShowName));
      SaveAssignment(writer, indent, "LayerShowBoundaries",
        KVPDictionary.ValueToTkvpString(LayerShowBoundaries));
      SaveAssignment(writer, indent, "LayerShowAll",
        KVPDictionary.ValueToTkvpString(LayerShowAll));
      SaveAssignment(writer, indent, "LayerShowHidden",
        KVPDictionary.ValueToTkvpString(LayerShowHidden));

      writer.WriteLine(indent + "// Measurement tool");
      SaveColor(writer, indent, "MeasurementLine", MeasurementLine);
      SaveAssignment(writer, indent, "MeasurementLineWidth",
        KVPDictionary.ValueToTkvpString(MeasurementLineWidth));

      SaveColor(writer, indent, "MeasurementPoint", MeasurementPoint);
      SaveAssignment(writer, indent, "MeasurementPointSize",
        KVPDictionary.ValueToTkvpString(MeasurementPointSize));

      SaveColor(writer, indent, "MeasurementHighlight", MeasurementHighlight);

      writer.Write(Environment.NewLine);
      writer.WriteLine(indent + "// Grid Tool");
      SaveColor(writer, indent, "GridColor", GridColor);

      writer.Write(Environment.NewLine);
      writer.WriteLine(indent + "// Tips and Tricks Dialog");
      SaveAssignment(writer, indent, "ShowTipsAndTricks",
        KVPDictionary.ValueToTkvpString(ShowTipsAndTricks));

      writer.Write(Environment.NewLine);
      writer.WriteLine(indent + "// New Extent Prompt");
      SaveAssignment(writer, indent, "ShowNewExtentPrompt",
        KVPDictionary.ValueToTkvpString(ShowNewExtentPrompt));

      writer.Write(Environment.NewLine);
      writer.WriteLine(indent + "// default vector styling");
      SaveColor(writer, indent, "DefaultVectorColor", DefaultVectorColor);
      SaveVectorPenStyle(writer, indent, "DefaultVectorStyle", DefaultVectorStyle);

      writer.WriteLine(indent + "// dynamic range");
      // Uses the same enum prefixing as ScaleUnits.
      SaveAssignment(writer, indent, "DynamicRangeMode",
        "DataModel.DynamicRangeMode." + KVPDictionary.ValueToTkvpString(DynamicRangeMode));
      SaveAssignment(writer, indent, "DynamicRangeNumStdDev",
        KVPDictionary.ValueToTkvpString(DynamicRangeNumStdDev));

      writer.WriteLine(indent + "// skip save prompt");
      SaveAssignment(writer, indent, "SkipSavePrompt",
        KVPDictionary.ValueToTkvpString(SkipSavePrompt));

      writer.WriteLine(indent + "// reconnect layers");
      // The integer form is written rather than the bool? wrapper, so the three states (query,
      // don't reconnect, reconnect) survive as 0, -1 or 1.
      SaveAssignment(writer, indent, "ReconnectLayersInt",
        KVPDictionary.ValueToTkvpString(ReconnectLayersInt));
    } // Save

    public string ProjectFile
    {
      get
      {
        return m_projectFile;
      }
      set
      {
        // Both notifications are needed because ProjectName is computed from this value and has no
        // setter of its own to announce a change.
        if (m_projectFile != value)
        {
          m_projectFile = value;
          Notify("ProjectFile");
          Notify("ProjectName");
        }
      }
    }

    public bool ProjectModified
    {
      get
      {
        return m_projectModified;
      }
      set
      {
        // A change to the modified flag alters the title suffix, so ProjectName is announced here
        // as well.
        if (m_projectModified != value)
        {
          m_projectModified = value;
          Notify("ProjectModified");
          Notify("ProjectName");
        }
      }
    }

    public string ProjectName
    {
      get
      {
        // For example, ProjectFile "site.prj" with ProjectModified true gives "GeoViewer - site
        // *". A null ProjectFile with no changes gives "GeoViewer - untitled".
        return string.Format("GeoViewer - {0}{1}",
                         ProjectFile == null ? "untitled" : Path.GetFileNameWithoutExtension(ProjectFile),
                         ProjectModified ? " *" : "");
      }
    }

    private bool m_readWorldFiles;
    public bool ReadWorldFiles
    {
      get
      {
        return m_readWorldFiles;
      }
      set
      {
        SetComparable(ref m_readWorldFiles, value, "ReadWorldFiles");
      }
    }

    private bool m_warnCoerceCRS;
    public bool WarnCoerceCRS
    {
      get
      {
        return m_warnCoerceCRS;
      }
      set
      {
        SetComparable(ref m_warnCoerceCRS, value, "WarnCoerceCRS");
      }
    }

    private bool m_warnReprojectNotPossible;
    public bool WarnReprojectNotPossible
    {
      get
      {
        return m_warnReprojectNotPossible;
      }
      set
      {
        SetComparable(ref m_warnReprojectNotPossible, value, "WarnReprojectNotPossible");
      }
    }

    private bool m_warnNoImageCRS;
    public bool WarnNoImageCRS
    {
      get
      {
        return m_warnNoImageCRS;
      }
      set
      {
        SetComparable(ref m_warnNoImageCRS, value, "WarnNoImageCRS");
      }
    }
    /// <summary>
    /// Until set, this holds the enum's default value, its first member QueryUser.
    /// </summary>
    CRSReconciliation reconciliation;
    /// <summary>
    /// Reconcile when:
    /// - documents with different CRSes are loaded up
    /// - adding an immutable document
    /// </summary>
    public CRSReconciliation Reconciliation
    {
      get { return reconciliation; }
      set
      {
        // Compared and announced by hand here instead of through SetComparable.
        if (reconciliation != value)
        {
          reconciliation = value;
          Notify("Reconciliation");
        }
      }
    }

    private WKT m_defaultCRS;
    public WKT DefaultCRS
    {
      get
      {
        return m_defaultCRS;

      }
      set
      {
        // Compared with the static WKT.Equals; a new value is stored and announced only when that
        // call reports a difference.
        if (!WKT.Equals(m_defaultCRS, value))
        {
          m_defaultCRS = value;
          Notify("DefaultCRS");
        }
      }
    }

    private bool m_showStatusBar;
    public bool ShowStatusBar
    {
      get
      {
        return m_showStatusBar;

      }
      set
      {
        SetComparable(ref m_showStatusBar, value, "ShowStatusBar");
      }
    }

    private bool m_showCRS;
    public bool ShowCRS
    {
      get
      {
        return m_showCRS;

      }
      set
      {
        SetComparable(ref m_showCRS, value, "ShowCRS");
      }
    }

    private bool m_showLatLong;
    public bool ShowLatLong
    {
      get
      {
        return m_showLatLong;

      }
      set
      {
        SetComparable(ref m_showLatLong, value, "ShowLatLong");
      }
    }

    private bool m_formatLatLongAsDecimal;
    public bool FormatLatLongAsDecimal
    {
      get
      {
        return m_formatLatLongAsDecimal;

      }
      set
      {
        SetComparable(ref m_formatLatLongAsDecimal, value, "FormatLatLongAsDecimal");
      }
    }

    private bool m_showMGRS;
    public bool ShowMGRS
    {
      get
      {
        return m_showMGRS;

      }
      set
      {
        SetComparable(ref m_showMGRS, value, "ShowMGRS");
      }
    }

    private bool m_showNative;
    public bool ShowNative
    {
      get
      {
        return m_showNative;

      }
      set
      {
        SetComparable(ref m_showNative, value, "ShowNative");
      }
    }

    private bool m_showPixels;
    public bool ShowPixels
    {
      get
      {
        return m_showPixels;

      }
      set
      {
        SetComparable(ref m_showPixels, value, "ShowPixels");
      }
    }

    private bool m_customImageBackground;
    public bool CustomImageBackground
    {
      get
      {
        return m_customImageBackground;
      }
      set
      {
        SetComparable(ref m_customImageBackground, value, "CustomImageBackground");
      }
    }

    private Color m_imageBackground;
    public Color ImageBackground
    {
      get
      {
        return m_imageBackground;

      }
      set
      {
        SetEquatable(ref m_imageBackground, value, "ImageBackground");
      }
    }

    private LTIPixelFillMethod m_fuzzyNoData;
    public LTIPixelFillMethod FuzzyNoData
    {
      get
      {
        return m_fuzzyNoData;

      }
      set
      {
        SetComparable(ref m_fuzzyNoData, value, "FuzzyNoData");
      }
    }

    private bool m_showScale;
    public bool ShowScale
    {
      get
      {
        return m_showScale;
      }
      set
      {
        SetComparable(ref m_showScale, value, "ShowScale");
      }
    }


    private UnitConversion.PrintUnit m_scaleUnits;
    public UnitConversion.PrintUnit ScaleUnits
    {
      get
      {
        return m_scaleUnits;

      }
      set
      {
        SetComparable(ref m_scaleUnits, value, "ScaleUnits");

      }
    }

    private Color m_overviewOutline;
    public Color OverviewOutline
    {
      get
      {
        return m_overviewOutline;

      }
      set
      {
        SetEquatable(ref m_overviewOutline, value, "OverviewOutline");
      }
    }

    private uint m_overviewLineWidth;
    public uint OverviewLineWidth
    {
      get
      {
        return m_overviewLineWidth;

      }
      set
      {
        SetComparable(ref m_overviewLineWidth, value, "OverviewLineWidth");
      }
    }

    private Color m_measurementLine;
    public Color MeasurementLine
    {
      get
      {
        return m_measurementLine;

      }
      set
      {
        SetEquatable(ref m_measurementLine, value, "MeasurementLine");
      }
    }

    private uint m_measurementLineWidth;
    public uint MeasurementLineWidth
    {
      get
      {
        return m_measurementLineWidth;

      }
      set
      {
        SetComparable(ref m_measurementLineWidth, value, "MeasurementLineWidth");
      }
    }

    private Color m_measurementPoint;
    public Color MeasurementPoint
    {
      get
      {
        return m_measurementPoint;

      }
      set
      {
        SetEquatable(ref m_measurementPoint, value, "MeasurementPoint");
      }
    }

    private uint m_measurementPointSize;
    public uint MeasurementPointSize
    {
      get
      {
        return m_measurementPointSize;

      }
      set
      {
        SetComparable(ref m_measurementPointSize, value, "MeasurementPointSize");
      }
    }

    private Color m_measurementHighlight;
    public Color MeasurementHighlight
    {
      get
      {
        return m_measurementHighlight;

      }
      set
      {
        SetEquatable(ref m_measurementHighlight, value, "MeasurementHighlight");
      }
    }
    private Color m_gridColor;
    public Color GridColor
    {
      get
      {
        return m_gridColor;

      }
      set
      {
        SetEquatable(ref m_gridColor, value, "GridColor");
      }
    }
    private Color m_layerOutline;
    public Color LayerOutline
    {
      get
      {
        return m_layerOutline;

      }
      set
      {
        SetEquatable(ref m_layerOutline, value, "LayerOutline");

      }
    }

    private uint m_layerLineWidth;
    public uint LayerLineWidth
    {
      get
      {
        return m_layerLineWidth;

      }
      set
      {
        SetComparable(ref m_layerLineWidth, value, "LayerLineWidth");
      }
    }

    private bool m_layerShowName;
    public bool LayerShowName
    {
      get
      {
        return m_layerShowName;

      }
      set
      {
        SetComparable(ref m_layerShowName, value, "LayerShowName");
      }
    }

    private bool m_layerShowBoundaries;
    public bool LayerShowBoundaries
    {
      get
      {
        return m_layerShowBoundaries;

      }
      set
      {
        SetComparable(ref m_layerShowBoundaries, value, "LayerShowBoundaries");
      }
    }

    private bool m_layerShowAll;
    public bool LayerShowAll
    {
      get
      {
        return m_layerShowAll;

      }
      set
      {
        SetComparable(ref m_layerShowAll, value, "LayerShowAll");
      }
    }

    private bool m_layerShowHidden;
    public bool LayerShowHidden
    {
      get
      {
        return m_layerShowHidden;

      }
      set
      {
        SetComparable(ref m_layerShowHidden, value, "LayerShowHidden");
      }
    }

    private bool m_showTipsAndTricks;
    public bool ShowTipsAndTricks
    {
      get
      {
        return m_showTipsAndTricks;

      }
      set
      {
        SetComparable(ref m_showTipsAndTricks, value, "ShowTipsAndTricks");
      }
    }

    private bool m_showNewExtentPrompt;
    public bool ShowNewExtentPrompt
    {
      get
      {
        return m_showNewExtentPrompt;

      }
      set
      {
        SetComparable(ref m_showNewExtentPrompt, value, "ShowNewExtentPrompt");
      }
    }

    /// <summary>
    /// Starts at 0, which ReconnectLayers reports as null (ask the user).
    /// </summary>
    private int m_reconnectLayers;
    /// <summary>
    /// the users preference on whether to reconnect layers.
    /// 0 is query user, -1 is don't reconnect, 1 is reconnect;
    /// </summary>
    public int ReconnectLayersInt
    {
      get
      {
        return m_reconnectLayers;
      }
      set
      {
        SetComparable(ref m_reconnectLayers, value, "ReconnectLayers");
      }
    }

    /// <summary>
    /// Has no field of its own; it reads m_reconnectLayers and writes through ReconnectLayersInt,
    /// so both views stay consistent.
    /// </summary>
    public bool? ReconnectLayers
    {
      get
      {
        // Only the sign is used. For example, 5 reads as true, -3 as false and 0 as null.
        if (0 == m_reconnectLayers)
          return null;
        if (0 < m_reconnectLayers)
          return true;
        return false;
      }
      set
      {
        // A null value maps back to 0, true to 1 and false to -1, so a round trip through this
        // property always stores one of those three.
        if (!value.HasValue)
        {
          ReconnectLayersInt = 0;
          return;
        }

        if (value.Value)
        {
          ReconnectLayersInt = 1;
          return;
        }

        ReconnectLayersInt = -1;
      }
    }


    private bool m_skipSavePrompt;
    public bool SkipSavePrompt
    {
      get
      {
        return m_skipSavePrompt;
      }
      set
      {
        SetComparable(ref m_skipSavePrompt, value, "ConfirmSavePrompt");
      }
    }

    private VectorPenStyle m_defaultVectorStyle;
    public VectorPenStyle DefaultVectorStyle
    {
      get
      {
        return m_defaultVectorStyle;

      }
      set
      {
        SetComparable(ref m_defaultVectorStyle, value, "DefaultVectorStyle");
      }
    }

    private Color m_defaultVectorColor;
    public Color DefaultVectorColor
    {
      get
      {
        return m_defaultVectorColor;

      }
      set
      {
        SetEquatable(ref m_defaultVectorColor, value, "DefaultVectorColor");
      }
    }

    private bool m_doAutoUpdates;
    public bool DoAutoUpdates
    {
      get
      {
        return m_doAutoUpdates;
      }
      set
      {
        SetComparable(ref m_doAutoUpdates, value, "DoAutoUpdates");
      }
    }

    private int m_autoUpdateFrequency;
    public int AutoUpdateFrequency
    {
      get
      {
        return m_autoUpdateFrequency;
      }
      set
      {
        SetComparable(ref m_autoUpdateFrequency, value, "AutoUpdateFrequency");
      }
    }

    private uint m_defaultMaxNumberOfPointsToRender;
    public uint DefaultMaxNumberOfPointsToRender
    {
      get
      {
        return m_defaultMaxNumberOfPointsToRender;
      }
      set
      {
        SetComparable(ref m_defaultMaxNumberOfPointsToRender, value, "DefaultMaxNumberOfPointsToRender");
      }
    }
    private double m_defaultExaggerateZ;
    public double DefaultExaggerateZ
    {
      get
      {
        return m_defaultExaggerateZ;
      }
      set
      {
        SetComparable(ref m_defaultExaggerateZ, value, "DefaultExaggerateZ");
      }
    }

    private uint m_defaultColorGradientIndex;
    public uint DefaultColorGradientIndex
    {
      get
      {
        return m_defaultColorGradientIndex;
      }
      set
      {
        SetComparable(ref m_defaultColorGradientIndex, value, "DefaultColorGradientIndex");
      }
    }

    private bool m_defaultShowAxes;
    public bool DefaultShowAxes
    {
      get
      {
        return m_defaultShowAxes;
      }
      set
      {
        SetComparable(ref m_defaultShowAxes, value, "DefaultShowAxes");
      }
    }

    private bool m_defaultShowBBox;
    public bool DefaultShowBBox
    {
      get
      {
        return m_defaultShowBBox;
      }
      set
      {
        SetComparable(ref m_defaultShowBBox, value, "DefaultShowBBox");
      }
    }
    
    private DataModel.DynamicRangeMode m_dynamicRangeMode;
    public DataModel.DynamicRangeMode DynamicRangeMode
    {
      get
      {
        return m_dynamicRangeMode;
      }
      set
      {
        SetComparable(ref m_dynamicRangeMode, value, "DynamicRangeMode");
      }
    }

    private double m_dynamicRangeNumStdDev;
    public double DynamicRangeNumStdDev
    {
      get
      {
        return m_dynamicRangeNumStdDev;
      }
      set
      {
        SetComparable(ref m_dynamicRangeNumStdDev, value, "DynamicRangeNumStdDev");
      }
    }

    /// <summary>
    /// Set at the end of each Initialize call, so it refers to the most recently initialized
    /// instance and is null before any has been constructed.
    /// </summary>
    public static ProjectSettings SingletonInstance;
  } // ProjectSettings
} // namespace
