using System;
using System.Windows;
using TelveLix.GeoViewer.Library;
using TelveLix.WpfUtils;

namespace TelveLix.GeoViewer.UI
{
  using System.Windows.Media;

  [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
  internal sealed class UserPreferences : System.Configuration.ApplicationSettingsBase
  {
    private static UserPreferences defaultInstance = (UserPreferences)System.Configuration.SettingsBase.Synchronized(new UserPreferences());

    public UserPreferences()
    {
    }

    public static UserPreferences Default
    {
      get
      {
        return defaultInstance;
      }
    }

    [System.Configuration.UserScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>ShowStatusBar|System.Boolean|true</string>\r\n  <string>ShowCRS|System.Boolean|true</string>\r\n  <string>ShowLatLong|System.Boolean|true</string>\r\n  <string>FormatLatLongAsDecimal|System.Boolean|true</string>\r\n  <string>ShowMGRS|System.Boolean|false</string>\r\n  <string>ShowNative|System.Boolean|true</string>\r\n  <string>ShowPixels|System.Boolean|false</string>\r\n  <string>CustomImageBackground|System.Boolean|false</string>\r\n  <string>ImageBackground|System.Windows.Media.Color|1,0,0,0</string>\r\n  <string>FuzzyNoData|TelveLix.GeoViewer.Types.LTIPixelFillMethod|LTI_PIXELFILL_FUZZY</string>\r\n  <string>ScaleUnits|TelveLix.GeoViewer.Library.UnitConversion+PrintUnit|Meters</string>\r\n  <string>OverviewLineWidth|System.UInt32|3</string>\r\n  <string>OverviewOutline|System.Windows.Media.Color|1,1,0,0</string>\r\n  <string>LayerShowName|System.Boolean|false</string>\r\n  <string>LayerShowBoundaries|System.Boolean|false</string>\r\n  <string>LayerShowAll|System.Boolean|false</string>\r\n  <string>LayerShowHidden|System.Boolean|false</string>\r\n  <string>LayerLineWidth|System.UInt32|2</string>\r\n  <string>LayerOutline|System.Windows.Media.Color|1,0,1,1</string>\r\n  <string>MeasurementLineWidth|System.UInt32|1</string>\r\n  <string>MeasurementLine|System.Windows.Media.Color|1,1,0,0</string>\r\n  <string>MeasurementPointSize|System.UInt32|6</string>\r\n  <string>MeasurementPoint|System.Windows.Media.Color|1,0.1651322,0.01599629,0.007499032</string>\r\n  <string>MeasurementHighlight|System.Windows.Media.Color|1,0.01161224,0.4851499,0.005181517</string>\r\n  <string>ReadWorldFiles|System.Boolean|false</string>\r\n  <string>Reconciliation|TelveLix.GeoViewer.Library.ProjectSettings+CRSReconciliation|QueryUser</string>\r\n  <string>ShowTipsAndTricks|System.Boolean|true</string>\r\n  <string>ShowNewExtentPrompt|System.Boolean|true</string>\r\n  <string>WarnCoerceCRS|System.Boolean|true</string>\r\n  <string>WarnReprojectNotPossible|System.Boolean|true</string>\r\n  <string>WarnNoImageCRS|System.Boolean|true</string>\r\n  <string>DefaultVectorColor|System.Windows.Media.Color|1,1.0,1.0,0.0</string>\r\n  <string>DefaultVectorStyle|TelveLix.GeoViewer.Types.VectorPenStyle|Solid2</string>\r\n  <string>DoAutoUpdates|System.Boolean|true</string>\r\n  <string>AutoUpdateFrequency|System.Int32|7</string>\r\n  <string>DefaultMaxNumberOfPointsToRender|System.UInt32|500000</string>\r\n  <string>DefaultExaggerateZ|System.Double|1.0</string>\r\n  <string>DefaultColorGradientIndex|System.UInt32|0</string>\r\n  <string>DefaultShowAxes|System.Boolean|true</string>\r\n  <string>DefaultShowBBox|System.Boolean|true</string>\r\n  <string>GridColor|System.Windows.Media.Color|1,1,0,0</string>\r\n  <string>DynamicRangeMode|TelveLix.GeoViewer.Library.DataModel+DynamicRangeMode|StdDev</string>\r\n  <string>DynamicRangeNumStdDev|System.Double|3.0</string>\r\n  <string>SkipSavePrompt|System.Boolean|false</string>\r\n  <string>ReconnectLayersInt|System.Int32|0</string>\r\n</ArrayOfString>")]
    public System.Collections.Specialized.StringCollection TypedKvpCollection
    {
      get
      {
        return (System.Collections.Specialized.StringCollection)this["TypedKvpCollection"];
      }
      set
      {
        this["TypedKvpCollection"] = value;
      }
    }

    private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
    {
    }

    private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
    {
    }
  }
}
