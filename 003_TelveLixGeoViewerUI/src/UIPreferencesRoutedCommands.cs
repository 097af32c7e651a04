/*
 * Declares eight routed UI commands for choosing colors: the image background, the overview, layer
 * and measurement outlines, measurement points and highlight, the grid, and the default vector
 * color. Each is created once in a static field with display text and a command name.
 */
namespace TelveLix.GeoViewer.UI
{
  using System.Windows.Input;

  public static class UIPreferencesRoutedCommands
  {
    /// <summary>
    /// The owner type passed is RoutedCommands, not this class.
    /// </summary>
    public static RoutedUICommand SetBackgroundColor = new RoutedUICommand("Set Background Color", "SetBackgroundColor", typeof(RoutedCommands));
    public static RoutedUICommand SetOverviewOutlineColor = new RoutedUICommand("Set Overview Outline Color", "SetOverviewOutlineColor", typeof(RoutedCommands));
    public static RoutedUICommand SetLayerOutlineColor = new RoutedUICommand("Set Layer Outline Color", "SetLayerOutlineColor", typeof(RoutedCommands));
    public static RoutedUICommand SetMeasurementOutlineColor = new RoutedUICommand("Set Measurement Outline Color", "SetMeasurementOutlineColor", typeof(RoutedCommands));
    public static RoutedUICommand SetMeasurementPointColor = new RoutedUICommand("Set Measurement Point Color", "SetMeasurementPointColor", typeof(RoutedCommands));
    public static RoutedUICommand SetMeasurementHighlightColor = new RoutedUICommand("Set Measurement Highlight Color", "SetMeasurementHighlightColor", typeof(RoutedCommands));
    public static RoutedUICommand SetGridColor = new RoutedUICommand("Set Grid Color", "SetGridColor", typeof(RoutedCommands));
    public static RoutedUICommand SetDefaultVectorColor = new RoutedUICommand("Set Default Vector Color", "SetDefaultVectorColor", typeof(RoutedCommands));
  }
}
