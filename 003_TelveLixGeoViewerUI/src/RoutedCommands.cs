/*
 * Declares the application's menu and tool commands as shared WPF RoutedUICommand instances,
 * grouped as file, export and print, preferences, help, view control, layer settings, extents,
 * measurement and status bar. Each field pairs the display text that a bound menu item or button
 * can show, a command name, and this class as owner type. The commands hold no behaviour
 * themselves. Executing one raises routed events that travel up the element tree from the command
 * target until a CommandBinding for that same instance handles them. So menu items, key gestures
 * and handlers must all reference these fields rather than build new commands with matching names.
 */
using System.Windows.Input;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Because the fields are static, each command is created once when the class is first used.
    /// Every window that refers to RoutedCommands.X gets the same object, which lets one
    /// CommandBinding serve several menu items, buttons and gestures at once.
    /// </summary>
    public static class RoutedCommands
    {
        // File

        public static RoutedUICommand OpenLocalImage = new RoutedUICommand(
            "Local Image", "OpenLocalImage", typeof(RoutedCommands));

        /// <summary>
        /// Like the other open commands, this one only signals intent. Whatever it does comes from
        /// the handler bound to it, found by walking up from the focused element or the explicit
        /// command target.
        /// </summary>
        public static RoutedUICommand OpenExpressServerImage = new RoutedUICommand(
            "Express Server Image", "OpenExpressServerImage", typeof(RoutedCommands));

        public static RoutedUICommand OpenWMSImage = new RoutedUICommand(
            "WMS Image", "OpenWMSImage", typeof(RoutedCommands));

        /// <summary>
        /// The command name uses a capital M ("ToggleOpenStreetMap") while the field uses a
        /// lower-case m. Code that looks commands up by Name must use the string, not the field
        /// name.
        /// </summary>
        public static RoutedUICommand ToggleOpenStreetmap = new RoutedUICommand(
            "Toggle Open Street Map", "ToggleOpenStreetMap", typeof(RoutedCommands));

        /// <summary>
        /// A WPF MenuItem bound to a RoutedUICommand shows the command's Text as its header when no
        /// Header is set, so this first argument is what users can see.
        /// </summary>
        public static RoutedUICommand OpenJPIPImage = new RoutedUICommand(
            "JPIP Image", "OpenJPIPImage", typeof(RoutedCommands));

        /// <summary>
        /// Opens a file from the list of Most Recently Used. Associate
        /// this with a <see cref="MenuItem"/> and set the CommandParam
        /// to the file to open.
        /// </summary>
        public static RoutedUICommand OpenMruImage = new RoutedUICommand(
            "Image from the MRU list", "OpenMruImage", typeof(RoutedCommands));

        /// <summary>
        /// The field name and the command name differ here: the field is AddVirtualLayer, but
        /// RoutedCommand.Name is "AddLayer".
        /// </summary>
        public static RoutedUICommand AddVirtualLayer = new RoutedUICommand(
            "Add Layer", "AddLayer", typeof(RoutedCommands));

        /// <summary>
        /// Commands that act on a selection can be greyed out by their CanExecute handler. WPF
        /// re-queries CanExecute whenever the CommandManager requery runs, so enabled states follow
        /// selection changes without extra wiring here.
        /// </summary>
        public static RoutedUICommand RemoveSelectedLayer = new RoutedUICommand(
            "Remove Selected", "RemoveSelectedLayer", typeof(RoutedCommands));

        /// <summary>
        /// Plural, unlike RemoveSelectedLayer above. The two are independent instances, so binding
        /// one does not enable the other.
        /// </summary>
        public static RoutedUICommand HideSelectedLayers = new RoutedUICommand(
            "Hide Selected", "HideSelectedLayers", typeof(RoutedCommands));

        // Rename layer
        public static RoutedUICommand RenameLayer = new RoutedUICommand(
           "Rename", "RenameLayer", typeof(RoutedCommands));

        /// <summary>
        /// The project commands below follow the same pattern. Only the handler bound in the window
        /// decides what loading, creating or saving involves.
        /// </summary>
        public static RoutedUICommand LoadProject = new RoutedUICommand(
            "Load Project", "LoadProject", typeof(RoutedCommands));

        public static RoutedUICommand LoadMruProject = new RoutedUICommand(
            "Load Project from MRU list", 
            "LoadMruProject", typeof(RoutedCommands));

        public static RoutedUICommand NewProject = new RoutedUICommand(
            "New Project", "NewProject", typeof(RoutedCommands));

        /// <summary>
        /// SaveProject and SaveProjectAs are separate instances, so a window can bind them to
        /// different handlers or to the same one.
        /// </summary>
        public static RoutedUICommand SaveProject = new RoutedUICommand(
            "Save Project", "SaveProject", typeof(RoutedCommands));

        public static RoutedUICommand SaveProjectAs = new RoutedUICommand(
            "Save Project As", "SaveProjectAS", typeof(RoutedCommands));

        /// <summary>
        /// Exit is routed like every other command here. It does nothing unless some element on the
        /// route has a CommandBinding for it.
        /// </summary>
        public static RoutedUICommand Exit = new RoutedUICommand(
            "Exit", "Exit", typeof(RoutedCommands));

        // Export & Print

        public static RoutedUICommand ExportView = new RoutedUICommand(
            "Export View", "ExportView", typeof(RoutedCommands));

        /// <summary>
        /// The export commands mirror the print commands below one for one: view, layers, map, area
        /// and bookmark.
        /// </summary>
        public static RoutedUICommand ExportLayers = new RoutedUICommand(
            "Export Layers", "ExportLayers", typeof(RoutedCommands));
        
        public static RoutedUICommand ExportMap = new RoutedUICommand(
            "Export Map", "ExportMap", typeof(RoutedCommands));

        public static RoutedUICommand ExportArea = new RoutedUICommand(
            "Export Area", "ExportArea", typeof(RoutedCommands));

        /// <summary>
        /// The field says MyExtent but the command name says Bookmark. PrintMyExtent follows the
        /// same split.
        /// </summary>
        public static RoutedUICommand ExportMyExtent = new RoutedUICommand(
            "Export Bookmark", "ExportBookmark", typeof(RoutedCommands));

        public static RoutedUICommand PrintView = new RoutedUICommand(
            "Print View", "PrintView", typeof(RoutedCommands));

        public static RoutedUICommand PrintLayers = new RoutedUICommand(
            "Print Layers", "PrintLayers", typeof(RoutedCommands));

        public static RoutedUICommand PrintMap = new RoutedUICommand(
            "Print Map", "PrintMap", typeof(RoutedCommands));

        public static RoutedUICommand PrintArea = new RoutedUICommand(
            "Print Area", "PrintArea", typeof(RoutedCommands));

        public static RoutedUICommand PrintMyExtent = new RoutedUICommand(
            "Print Bookmark", "PrintBookmark", typeof(RoutedCommands));

        // Preferences

        public static RoutedUICommand ProjectPreferences = new RoutedUICommand(
            "Project Preferences", "ProjectPreferences", typeof(RoutedCommands));


        /// <summary>
        /// The preference commands, NewMapCRS among them, are plain routed commands with no input
        /// gestures attached here. Any keyboard shortcut has to be added through an InputBinding or
        /// the command's InputGestures collection.
        /// </summary>
        public static RoutedUICommand UIPreferences = new RoutedUICommand(
            "UI Preferences", "UIPreferences", typeof(RoutedCommands));

        public static RoutedUICommand NewMapCRS = new RoutedUICommand(
            "New Map CRS", "NewMapCRS", typeof(RoutedCommands));

        // Help

        public static RoutedUICommand Help = new RoutedUICommand(
            "Help", "Help", typeof(RoutedCommands));

        public static RoutedUICommand TipsAndTricks = new RoutedUICommand(
            "TipsAndTricks", "Tips and Tricks", typeof(RoutedCommands));

        public static RoutedUICommand GeoViewerSupport = new RoutedUICommand(
            "GeoViewerSupport", "GeoViewer Support", typeof(RoutedCommands));

        public static RoutedUICommand LizardLogo = new RoutedUICommand(
            "LizardLogo", "Lizard Logo", typeof(RoutedCommands));

        /// <summary>
        /// Same pattern as the other help commands. Text and Name are both "About".
        /// </summary>
        public static RoutedUICommand About = new RoutedUICommand(
            "About", "About", typeof(RoutedCommands));

        public static RoutedUICommand SystemInfo = new RoutedUICommand(
            "SystemInfo", "System Info", typeof(RoutedCommands));

        public static RoutedUICommand Licensing = new RoutedUICommand(
            "Licensing", "Licensing", typeof(RoutedCommands));

        // View Controller

        public static RoutedUICommand UIModePan = new RoutedUICommand(
            "UI Mode Pan", "UIModePan", typeof(RoutedCommands));

        /// <summary>
        /// The UIMode commands share one pattern, and each handler decides how the viewer's
        /// interaction mode changes. None of them carries a parameter requirement in this
        /// declaration.
        /// </summary>
        public static RoutedUICommand UIModeZoomIn = new RoutedUICommand(
            "UI Mode Zoom In", "UIModeZoomIn", typeof(RoutedCommands));

        public static RoutedUICommand UIModeZoomOut = new RoutedUICommand(
            "UI Mode Zoom Out", "UIModeZoomOut", typeof(RoutedCommands));

        public static RoutedUICommand UIModeSmoothZoom = new RoutedUICommand(
            "UI Mode Smooth Zoom", "UIModeSmoothZoom", typeof(RoutedCommands));

        public static RoutedUICommand UIModeOrbit = new RoutedUICommand(
            "UI Mode Orbit", "UIModeOrbit", typeof(RoutedCommands));

        /// <summary>
        /// These mouse commands are declared like the menu commands. Their display text only
        /// matters if a menu item or button binds them without a header of its own.
        /// </summary>
        public static RoutedUICommand MouseDown = new RoutedUICommand(
            "Mouse Down", "MouseDown", typeof(RoutedCommands));

        public static RoutedUICommand MouseUp = new RoutedUICommand(
            "Mouse Up", "MouseUp", typeof(RoutedCommands));

        public static RoutedUICommand MouseMove = new RoutedUICommand(
            "Mouse Move", "MouseMove", typeof(RoutedCommands));

        public static RoutedUICommand MouseDrag = new RoutedUICommand(
            "Mouse Drag", "MouseDrag", typeof(RoutedCommands));

        // Layer Settings

        public static RoutedUICommand LayerControls = new RoutedUICommand(
            "Layer controls...", "LayerControls", typeof(RoutedCommands));

        /// <summary>
        /// ZoomToMap and ZoomToCustom are separate instances from ZoomToLayers and ZoomToExtent
        /// further down, each needing its own binding.
        /// </summary>
        public static RoutedUICommand ZoomToMap = new RoutedUICommand(
            "Zoom to Map", "ZoomToMap", typeof(RoutedCommands));

        public static RoutedUICommand ZoomToCustom = new RoutedUICommand(
            "Zoom to Custom", "ZoomToCustom", typeof(RoutedCommands));

        public static RoutedUICommand UIModeSelection = new RoutedUICommand(
            "UI Mode Selection", "UIModeSelection", typeof(RoutedCommands));

        public static RoutedUICommand UIModeMeasurement = new RoutedUICommand(
            "UI Mode Measurement", "UIModeMeasurement", typeof(RoutedCommands));

        public static RoutedUICommand UIModeInspect = new RoutedUICommand(
            "UI Mode Inspect", "UIModeInspect", typeof(RoutedCommands));

        /// <summary>
        /// Here the first argument, "Refresh3D", becomes the display text and the longer phrase
        /// becomes the Name.
        /// </summary>
        public static RoutedUICommand Refresh3D = new RoutedUICommand(
            "Refresh3D", "Refresh 3D Image", typeof(RoutedCommands));

        public static RoutedUICommand RemoveAllLayers = new RoutedUICommand(
            "Remove All", "RemoveAllLayers", typeof(RoutedCommands));

        public static RoutedUICommand VectorLayerSettings = new RoutedUICommand(
            "Vector Layer Settings", "VectorLayerSettings", typeof(RoutedCommands));

        public static RoutedUICommand SelectLayer = new RoutedUICommand(
            "[Re] Select Layer", "SelectLayer", typeof(RoutedCommands));

        /// <summary>
        /// SingleLayerMetadata and LayerMetadata share the display text "Image Metadata" but are
        /// distinct instances with distinct names. A binding for one never answers the other, and a
        /// menu showing both would show identical labels.
        /// </summary>
        public static RoutedUICommand SingleLayerMetadata = new RoutedUICommand(
            "Image Metadata", "SingleLayerMetadata", typeof(RoutedCommands));
            
        public static RoutedUICommand LayerMetadata = new RoutedUICommand(
            "Image Metadata", "LayerMetadata", typeof(RoutedCommands));
        
        /// <summary>
        /// The field is plural but the command name is "ZoomToLayer".
        /// ZoomToLayerUnderLastRightMouse likewise has the shorter name "ZoomToLayerUnderMouse".
        /// </summary>
        public static RoutedUICommand ZoomToLayers = new RoutedUICommand(
            "Zoom to Layer", "ZoomToLayer", typeof(RoutedCommands));

        public static RoutedUICommand ZoomToLayerUnderLastRightMouse = new RoutedUICommand(
            "Zoom to Layer Under Mouse", "ZoomToLayerUnderMouse", typeof(RoutedCommands));

        //My Extents

        public static RoutedUICommand MyExtents = new RoutedUICommand(
            "My Extents", "MyExtents", typeof(RoutedCommands));

        public static RoutedUICommand AddExtent = new RoutedUICommand(
            "My Extents", "MyExtents", typeof(RoutedCommands));

        /// <summary>
        /// Like the other commands, this one declares no parameter type. Any extent to zoom to has
        /// to reach the handler through CommandParameter or through state the handler reads itself.
        /// </summary>
        public static RoutedUICommand ZoomToExtent = new RoutedUICommand(
            "Zoom To Extent", "ZoomToExtent", typeof(RoutedCommands));

        // Measurement group

        /// <summary>
        /// Clears Measurement Layer if exists
        /// </summary>
        public static RoutedUICommand ClearMeasurement = new RoutedUICommand(
            "Clear Measurement", "ClearMeasurement", typeof(RoutedCommands));

        // StatusBar

        public static RoutedUICommand ToggleStatusCRS = new RoutedUICommand(
            "Toggle Status CRS", "ToggleStatusCRS", typeof(RoutedCommands));

        /// <summary>
        /// The five ToggleStatus commands are independent instances, one per coordinate readout:
        /// CRS, lat/long, MGRS, native and pixels. Each needs its own binding.
        /// </summary>
        public static RoutedUICommand ToggleStatusLatLong = new RoutedUICommand(
            "Toggle Status LatLong", "ToggleStatusLatLong", typeof(RoutedCommands));

        public static RoutedUICommand ToggleStatusMGRS = new RoutedUICommand(
            "Toggle Status MGRS", "ToggleStatusMGRS", typeof(RoutedCommands));

        public static RoutedUICommand ToggleStatusNative = new RoutedUICommand(
            "Toggle Status Native", "ToggleStatusNative", typeof(RoutedCommands));

        public static RoutedUICommand ToggleStatusPixels = new RoutedUICommand(
            "Toggle Status Pixels", "ToggleStatusPixels", typeof(RoutedCommands));

        /// <summary>
        /// ShowLayerBoundaries and ShowLayerNames close the status-bar group. They are declared
        /// exactly like the toggles above.
        /// </summary>
        public static RoutedUICommand ShowLayerBoundaries = new RoutedUICommand(
            "Show Layer Boundaries", "ShowLayerBoundaries", typeof(RoutedCommands));

        public static RoutedUICommand ShowLayerNames = new RoutedUICommand(
            "Show Layer Names", "ShowLayerNames", typeof(RoutedCommands));
    }
}
