/** \file    MainWindow.xaml.cs
*   
*   \brief   This is the container class for the LTIControl. 
*/
namespace TelveLix.GeoViewer.UI {
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Media.Media3D;
    using System.Net;
    using System.Runtime.Serialization.Json;

    using TelveLix.GeoViewer.Base;
    using TelveLix.GeoViewer.Library;
    using TelveLix.GeoViewer.Types;
    using TelveLix.GeoViewer.UI.Properties;

    using TelveLix.LidarViewerLib;
    using TelveLix.SlimDXControlLib;
    using System.Globalization;

    ///////////////////////////////////////////////////////////////////////////
    /// <Class>
    /// <summary>
    /// This is the entry point code behind the UI.
    /// </summary>
    /// </Class>
    ///////////////////////////////////////////////////////////////////////////
    public partial class MainWindow : Window, IDisposable {
        TelveLix.GeoViewer.Library.DataModel m_dataModel;           // main app settings
        TelveLix.GeoViewer.Library.CommandDispatch m_commandDispatch;
        CommandHandlers m_commandHandlers;

        TelveLix.GeoViewer.Base.LTIControl m_viewControl;
        TelveLix.GeoViewer.Base.LTIControl m_overviewControl;
        TelveLix.GeoViewer.Library.ViewerNexus m_viewerNexus;
        TelveLix.GeoViewer.Library.LTIMultiImageStageViewer m_viewer;
        TelveLix.GeoViewer.Library.LTIOverviewViewer m_overview;
        TelveLix.GeoViewer.Library.LTILayerTreeImageStageManager m_ism;
        StatusOverlay m_statusOverlay;
        SelectionOverlay m_selectionOverlay;
        LayerOverlay m_layerOverlay;

        public MeasurementOverlay MeasurementOverlay { get; private set; }

        public GridOverlay GridOverlay { get; private set; }

        MruList m_recentProjectMrus;
        public MruList RecentProjectMrus {
            get { return m_recentProjectMrus; }
            set { m_recentProjectMrus = value; }
        }

        MruList m_recentImageMrus;
        public MruList RecentImageMrus {
            get { return m_recentImageMrus; }
            set { m_recentImageMrus = value; }
        }

        public Image3DSupport Image3DSupport { get; set; }

        public TreeViewSupport TreeControlSupport { get; set; }

        /// <summary>
        /// In addition every other "upgrade" we do things like add missing preferences that have default
        /// values.
        /// </summary>
        KVPDictionary UpgradeUserPreferences(KVPDictionary oldPreferences) {
            Object ret;

            // Only keys missing from stored preferences get a default. Values the user already
            // saved are never overwritten. The literal suffixes matter: 524288u and 0u are stored
            // as uint, 1.0 as double, so readers that cast to those types find them.
            if (false == oldPreferences.TryGetValue("DefaultMaxNumberOfPointsToRender", out ret)) {
                oldPreferences.Add("DefaultMaxNumberOfPointsToRender", 524288u);
            }
            if (false == oldPreferences.TryGetValue("DefaultExaggerateZ", out ret)) {
                oldPreferences.Add("DefaultExaggerateZ", 1.0);
            }
            if (false == oldPreferences.TryGetValue("DefaultColorGradientIndex", out ret)) {
                oldPreferences.Add("DefaultColorGradientIndex", 0u);
            }
            if (false == oldPreferences.TryGetValue("DefaultShowAxes", out ret)) {
                oldPreferences.Add("DefaultShowAxes", true);
            }
            if (false == oldPreferences.TryGetValue("DefaultShowBBox", out ret)) {
                oldPreferences.Add("DefaultShowBBox", true);
            }

            return oldPreferences;
        }

        public MainWindow() {
            InitializeComponent();

            // Construction depends on the host environment being ready. Failing here stops the
            // window before any model, viewer or overlay exists, so Dispose never runs on
            // half-built fields.
            if (false == HostEnvironment.IsFullyInitialized) {
                throw new ApplicationException("HostEnvironment.IsFullyInitialized == false");
            }
            try {
                TelveLix.GeoViewer.Base.Utils.InitStatusString();

                /////////////////////////////////////////////////////////////
                // Create DataModel
                /////////////////////////////////////////////////////////////
                m_dataModel = new TelveLix.GeoViewer.Library.DataModel(this.Dispatcher,
                                                                         this.UpgradeUserPreferences(KVPDictionary.CreateKVPList(UserPreferences.Default.TypedKvpCollection)));
                // Both handlers are attached before Initialize, so property changes raised during
                // initialization reach the toolbar and the tab logic.
                m_dataModel.PropertyChanged += new PropertyChangedEventHandler(this.OnDataModelPropertyChanged);
                m_dataModel.LayerManager.PropertyChanged += LayerManager_PropertyChanged;

                // The DataModel is the first thing that is "new" so Initialize it here
                m_dataModel.Initialize();
                ApplyProjectColors();
                m_dataModel.ProjectSettings.PropertyChanged += (s, eArg) => ApplyProjectColors();

                // Now that data model exists, set the LayerManager's Layers property to the layer tree.
                m_dataModel.LayerManager.Layers = treeView2.NodeManager;

                // The LTIMultiImageStageViewer needs a manager to fetch images for it.
                m_ism = new LTILayerTreeImageStageManager(m_dataModel);
                // Get the download timeout duration from app.config file.
                m_ism.DownloaderTimeout = appConfig.Default.DownloaderTimeout;

                // For the display that will show the image.
                m_viewControl = this.Image2D;
                m_viewControl.HandleMouseWheel = true;

                //  For the viewer that manages what is visible in the display.
                m_viewer = new LTIMultiImageStageViewer(m_dataModel);

                // The 2D viewer gets linear resampling and mosaicking, and it fetches imagery
                // through m_ism. m_ism is not yet linked to any viewer; that happens in m_ism.init
                // below.
                m_viewer.initialize(10, LTIResampleMethod.CLTILinear, // resample method
                                    true,       // enable mosaic
                                    m_ism,      // a LTIViewerImageStageManager
                                    m_viewControl);

                // For the overview display that will show the navigation image.
                m_overviewControl = this.MyNavImage;

                // False, because this window wants to handle mouse wheel itself.
                m_overviewControl.HandleMouseWheel = false;

                // When the overview is manipulated, it modifies it's Selection property which is
                // shows as a red Rectangle. Set the Selection Property to the Red Rectangle
                // in the XAML.
                m_overviewControl.Selection = this.NavRect;

                // No manager is needed for the overview.
                m_overview = new LTIOverviewViewer(m_dataModel);
                // The overview uses fast resampling and follows m_viewer, so it must be created
                // after m_viewer.
                m_overview.initialize(LTIResampleMethod.CLTIFast,
                    m_viewer, // The viewer for 2D image display area. Set the Overview Viewer's pointer to the *viewer.
                    m_overviewControl);

                // When DirectX did not start, none of the 3D hooks are attached and Image3DSupport
                // stays null. That null is passed on to ViewerNexus and StatusOverlay, and the
                // listener hookup further down is skipped.
                if (m_lidarViewer.DirectXStatus == DirectXStatus.Success) {
                    this.Closed += new EventHandler(this.Window_LidarClosed);
                    m_lidarViewer.PropertyChanged += LidarViewer_PropertyChanged;
                    this.Image3DSupport = new Image3DSupport(this, m_dataModel, m_lidarViewer, m_ism);
                }

                // ViewerNexus encapsulates the 2D and LiDAR viewers.  Both viewers are passed to the ViewerNexus.
                // They don't know about each other.  The ViewerNexus is a facade which will route viewer commands
                // to the current focused viewer (2D or 3D)
                m_viewerNexus = new ViewerNexus(m_viewer,                        // 2D IViewer
                    this.Image3DSupport,          // 3D IViewer
                    m_overview,
                    m_dataModel);

                // The ism needs to know about the viewer. So first create the viewer and then
                // set the viewer pointer within the ImageStackManager.
                m_ism.init(m_viewerNexus);

                // The main Window "owns" the status overlay which has the position readout
                this.m_statusOverlay = new StatusOverlay(m_dataModel,
                                                         this.Image3DSupport,
                                                         m_viewer,
                                                         this,
                                                         this.PixelPosition,
                                                         this.NativePosition,
                                                         this.MGRSPosition,
                                                         this.LatLongPosition,
                                                         this.RasterCanvas);

                // The selection overlay draws the rubber band.
                this.m_selectionOverlay = new SelectionOverlay(m_viewer, // get to the viewer (and display) instance
                    m_dataModel,
                    this.RasterCanvas);// Show it on the canvas

                // Since the Image3DSupport controls what to display automatically based on project settings and
                // available layers we hook up the listeners here.
                if (this.Image3DSupport != null) {
                    // Image3DSupport listens to both the data model and the project settings,
                    // because either one can change what the 3D view shows.
                    m_dataModel.PropertyChanged += this.Image3DSupport.On3DPropertyChanged;
                    m_dataModel.ProjectSettings.PropertyChanged += this.Image3DSupport.On3DPropertyChanged;
                }

                // The CommandDispatch is all the commands the application knows
                m_commandDispatch = new CommandDispatch(m_dataModel, // the model
                                                        m_viewerNexus); // the viewer stack

                // For the command handlers
                m_commandHandlers = new CommandHandlers(this,
                                                        m_commandDispatch,
                                                        m_dataModel);
                this.UpdateMyExtentsMenuChildren();

                // Per the markup, Image2D's parent is RasterCanvas. This cast throws if Image2D is
                // ever placed inside a non-Canvas element. The same holds for the measurement and
                // grid overlays below.
                this.m_layerOverlay = new LayerOverlay(m_viewer,                                // get to the viewer (and display) instance
                                                       (Canvas)Image2D.Parent,                  // Show it on the canvas
                                                       m_dataModel);

                this.MeasurementOverlay = new MeasurementOverlay(m_viewer,
                                                                 (Canvas)Image2D.Parent,
                                                                 m_commandDispatch,
                                                                 m_dataModel,
                                                                 this);

                this.GridOverlay = new GridOverlay(m_viewer,
                                                   (Canvas)Image2D.Parent,
                                                   m_dataModel,
                                                   this);

                // Now that the main window exists (under the hood from InitializeComponent)
                // and the command handlers and dispatch exist, we can reference the commands.
                this.DataContext = DataModel;
                // This runs after DataContext is set and after the command handlers exist, because
                // the tree support binds commands and refers to the layer overlay.
                this.TreeControlSupport = new TreeViewSupport(m_dataModel,
                                                              treeView2,
                                                              m_commandHandlers,
                                                              m_commandDispatch,
                                                              this.Viewer2D,
                                                              m_layerOverlay);

                // Load all of the Most Recently Used images and projects
                m_recentProjectMrus = new MruList(appConfig.Default.RecentProjectMRUs,
                                                        appConfig.Default.MaxMruCount);
                // The menu is rebuilt from the MRU list loaded from app settings. MaxMruCount caps
                // how many entries it holds.
                UpdateRecentProjectsMenuChildren(this.MenuRecentProjects, m_recentProjectMrus);

                m_recentImageMrus = new MruList(appConfig.Default.RecentImageMRUs,
                                                      appConfig.Default.MaxMruCount);
                UpdateRecentImagesMenuChildren(this.MenuRecentImages, m_recentImageMrus);

                // Bootstrap the drawing
                m_viewer.Redraw();

                // Manually get the hand cursor and assign it for the overview
                string strAssemblyName = System.Windows.Application.ResourceAssembly.GetName().Name;
                // This is a pack URI into this assembly's Resources folder. If hand.cur is not
                // embedded as a resource, GetResourceStream fails and construction aborts through
                // the catch below.
                string assemblyPrefix = "pack://application:,,,/" + strAssemblyName + ";component/Resources/";
                this.OverviewPaneCanvas.Cursor = new Cursor(System.Windows.Application.GetResourceStream(new Uri(assemblyPrefix + "hand.cur")).Stream);

                // Setup and the Loaded and KeyDown hooks come last, so they only run once every
                // field above is assigned.
                this.TreeControlSupport.Setup();
                this.Loaded += new RoutedEventHandler(this.MainWindow_Loaded);
                this.KeyDown += new KeyEventHandler(Window_KeyDown);
            } catch (Exception ex) {
                // The error is logged and then rethrown with "throw;", which keeps the original
                // stack. The window is not usable after this.
                Trace.TraceError("Main window failed in ctor", ex);
                throw;
            }
        }

        /// <summary>
        /// The overlays draw with these window brushes, so they follow the project's colours.
        /// </summary>
        private void ApplyProjectColors() {
            ProjectSettings ps = m_dataModel.ProjectSettings;
            ((System.Windows.Media.SolidColorBrush)Resources["gridColor"]).Color = ps.GridColor;
            ((System.Windows.Media.SolidColorBrush)Resources["outlineColor"]).Color = ps.LayerOutline;
            ((System.Windows.Media.SolidColorBrush)Resources["measurementOutlineColor"]).Color = ps.MeasurementLine;
            ((System.Windows.Media.SolidColorBrush)Resources["measurementPointColor"]).Color = ps.MeasurementPoint;
            NavRect.Stroke = new System.Windows.Media.SolidColorBrush(ps.OverviewOutline);
            NavRect.StrokeThickness = ps.OverviewLineWidth;
        }

        /// <summary>
        /// Failure, expiry and the result of saving a licence code show a message. Every other
        /// status, including unknown ones, passes silently.
        /// </summary>
        private void LicenseNotification(LicenseStatus status, string detail) {
            switch (status) {
                case LicenseStatus.OK:
                case LicenseStatus.TRIAL:
                    break;
                case LicenseStatus.WRITE_SUCCESS:
                    Messenger.Message("License Saved", detail);
                    return;
                case LicenseStatus.WRITE_ERROR:
                    Messenger.Message("License Not Saved", detail);
                    return;
                case LicenseStatus.INVALID_LICENSE:
                    Messenger.Message("Licensing Failed", detail);
                    return;
                case LicenseStatus.EXPIRED_TRIAL:
                    Messenger.Message("Invalid License", detail);
                    return;
                default:
                    break;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // Ctrl+Z removes the last measurement point only while at least one point exists. With
            // no points, the key is ignored here.
            if (MeasurementOverlay.Points.Count > 0) {
                if (e.Key == Key.Z) {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                        MeasurementOverlay.RemoveLast();
                    }
                }
            }
        }

        void Window_LidarClosed(object sender, EventArgs e) {
            // Shutdown runs only for a lidar viewer whose DirectX started. Otherwise there is
            // nothing to shut down.
            if (m_lidarViewer.DirectXStatus != DirectXStatus.Success) {
                return;
            }
            m_lidarViewer.Shutdown();
        }

        void ShowUnavailabilityMessage(DirectXStatus status) {
            RichTextBox textBox = m_lidarViewer.CreateUnavailabilityTextBox(status);
            MessageDialog dlg = new MessageDialog(MessageDialog.Level.Warning, null, "DirectX Initialization Problem", textBox);
            dlg.ShowDialog();
            // The 3D canvas is emptied after the dialog, so the failed lidar viewer no longer sits
            // in the visual tree.
            this.LidarCanvas.Children.Clear();
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            // A zero timespan closes the splash screen immediately, with no fade.
            App.AppSplashScreen.Close(TimeSpan.FromTicks(0));

            // The handler is attached before SLMUtils.Initialize, so a mode change raised during
            // initialization still sets IsLicensed. Only the licensed mode counts as
            // licensed; every other mode leaves it false.
            SLMUtils.Instance.PropertyChanged += delegate(object s, PropertyChangedEventArgs eArg) {
                if (eArg.PropertyName.Equals("Mode")) {
                    m_dataModel.IsLicensed = (((SLMUtils)s).Mode == SLMUtils.RunMode.Licensed
                    );
                }
            };


            // LicenseNotification receives status callbacks from the licensing component.
            SLMUtils.Instance.Initialize("GeoViewer_No_License",
                                          "00",
                                          "geoviewerpro",
                                          "100",
                                          LicenseNotification,
                                          true);
            bool bEnvOK = HostEnvironment.Instance.CheckEnvVars();

            // if environment is not OK, inform user
            if (!bEnvOK) {
                Messenger.Error("Environment Variable Settings", "The GDAL_DATA and PROJSO environment "
                              + "variables must be set for some features "
                              + "of GeoViewer to work properly.");
            }

            // Tips and tricks are always passed false here.
            bool showTipsAndTricks = false;

            m_commandHandlers.ShowTipsAndTricks(showTipsAndTricks);

            // see if the load command contains file names and if so, load them
            if (null != Application.Current.Properties["CmdLineArg"]) {
                // Only one command-line file is handled. It is dispatched by extension.
                string fileName = Application.Current.Properties["CmdLineArg"].ToString();
                string fileExtension = Path.GetExtension(fileName);

                // if the file is a project file, load it
                if (fileExtension.Equals(".gvp")) {
                    m_commandHandlers.LoadProjectFromFileName(fileName);
                } // end of if (project filename)
                else if (fileExtension.Equals(".sid") ||
                         fileExtension.Equals(".jp2")) { // or an image, load it
                    // OpenLocalImageHandler2 takes an array, so the single file is wrapped in a
                    // one-element array.
                    string[] filenames = new string[1];
                    filenames[0] = fileName;
                    m_commandHandlers.OpenLocalImageHandler2(filenames);
                } // end of elseif (image filename)
                else {
                    Messenger.Error("Unknown File Type",
                                    "File type (" + fileExtension + ") not registered for GeoViewer -- ignoring");
                } // end of else (unknown file)
            } // end of if (there's a command line arg)
        }

        public void Dispose() {
            // Viewer, control and stage-manager links are cleared before disposal. That way
            // neither side calls into an object that has already been disposed.
            m_viewControl.Viewer = null;
            m_viewer.Control = null;
            m_viewer.ImageStageManager = null;
            m_viewControl.Dispose();

            m_overviewControl.Viewer = null;
            ((LTIViewer)m_overview).Control = null;
            m_overview.Viewer = null;
            m_overviewControl.Dispose();

            // The overview is disposed before m_viewer, which it follows, and m_ism is disposed
            // last.
            m_overview.Dispose();
            m_statusOverlay.Dispose();
            m_selectionOverlay.Dispose();
            m_layerOverlay.Dispose();
            m_viewer.Dispose();
            m_ism.Dispose();
        }

        public TelveLix.GeoViewer.Library.DataModel DataModel {
            get { return m_dataModel; }
        }
        public StatusOverlay StatusOverlay {
            get { return m_statusOverlay; }
        }

        public SelectionOverlay SelectionOverlay {
            get { return m_selectionOverlay; }
        }

        public TelveLix.GeoViewer.Library.LTILayerTreeImageStageManager LayerTreeImageStageManager {
            get { return m_ism; }
        }

        public TelveLix.GeoViewer.Library.LTIMultiImageStageViewer Viewer2D {
            get { return m_viewer; }
        }

        public void UpdateRecentProjectsMenuChildren(ItemsControl target, MruList children) {
            target.Items.Clear();
            foreach (string mruString in children.MruStrings) {
                var menuItem = new MenuItem();
                var textBlock = new TextBlock();
                textBlock.Text = mruString;
                menuItem.Header = textBlock;
                menuItem.Command = TelveLix.GeoViewer.UI.RoutedCommands.LoadMruProject;
                menuItem.CommandParameter = mruString;
                // ItemCollection.Add returns -1 when the item could not be added. That case is
                // traced and the loop continues.
                int index = target.Items.Add(menuItem);
                if (-1 == index) Trace.TraceError("Couldn't add {0} to {1}", mruString, target.Name);
            }
        }

        public void UpdateRecentImagesMenuChildren(ItemsControl target, MruList children) {
            target.Items.Clear();
            foreach (string mruString in children.MruStrings) {
                var menuItem = new MenuItem();
                var textBlock = new TextBlock();
                textBlock.Text = mruString;
                menuItem.Header = textBlock;
                menuItem.Command = TelveLix.GeoViewer.UI.RoutedCommands.OpenMruImage;
                menuItem.CommandParameter = mruString;
                int index = target.Items.Add(menuItem);
                if (-1 == index) Trace.TraceError("Couldn't add {0} to {1}", mruString, target.Name);
            }
        }

        public void UpdateMyExtentsMenuChildren() {
            UpdateMyExtentsMenuChildren(this.MenuMyExtents, m_commandHandlers.Bookmarks);
        }

        private void UpdateMyExtentsMenuChildren(ItemsControl target, MyExtents extents) {
            target.Items.Clear();
            foreach (Extent extent in extents) {
                var menuItem = new MenuItem();
                var title = new TextBlock();
                title.Text = extent.Title;
                var desc = new TextBlock();
                desc.Text = extent.Description;
                menuItem.Header = title;
                menuItem.ToolTip = desc;
                menuItem.Command = RoutedCommands.ZoomToExtent;
                // The extent itself is the command parameter; ZoomToExtent reads it as an Extent.
                menuItem.CommandParameter = extent;
                target.Items.Add(menuItem);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // Only a modified project prompts. Any result other than Yes or No, including an
            // unexpected one, cancels the close.
            if (m_dataModel.ProjectSettings.ProjectModified) {
                ConfirmationDialog.Result ret = CommandHandlers.SaveModifiedProject(m_dataModel);
                switch (ret) {
                    case ConfirmationDialog.Result.No:

                        break;
                    case ConfirmationDialog.Result.Cancel:
                        e.Cancel = true;
                        break;
                    case ConfirmationDialog.Result.Yes:
                        m_commandHandlers.SaveProject();
                        break;
                    default:
                        e.Cancel = true;
                        break;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e) {
            TelveLix.GeoViewer.Base.Utils.TermStatusString();
            // Status-string teardown and Dispose run before CMD_Exit, which ends the application.
            this.Dispose();
            m_commandDispatch.CMD_Exit(0);
        }

        /// <summary>
        /// Keeps the toolbar's mode buttons in step with the current UI mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "CurrentUIMode":
                    switch (m_dataModel.CurrentUIMode) {
                        case LTIViewerAction.CLTIPan:
                            this.radioButtonPan.IsChecked = true;
                            break;
                        case LTIViewerAction.CLTIZIn:
                            this.radioButtonZoomIn.IsChecked = true;
                            break;
                        case LTIViewerAction.CLTIZOut:
                            this.radioButtonZoomOut.IsChecked = true;
                            break;
                        case LTIViewerAction.CLTIWinZoom:
                            this.radioButtonSmoothZoom.IsChecked = true;
                            break;
                        // No toolbar button exists for window zoom-out, so the current radio
                        // selection is left unchanged.
                        case LTIViewerAction.CLTIWinZoomOut:
                            break;
                        case LTIViewerAction.CLTIRotate:
                            this.radioButtonRotate.IsChecked = true;
                            break;
                        case LTIViewerAction.CLTI3DMeasurement:
                        case LTIViewerAction.CLTIMeasurement:
                            this.radioButtonMeasurement.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        private void LidarCanvas_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (e.HeightChanged || e.WidthChanged) {
                // Resizing is forwarded only when DirectX started. The canvas can still raise size
                // events when it did not.
                if (m_lidarViewer.DirectXStatus != DirectXStatus.Success) {
                    return;
                }
                m_lidarViewer.DoResize(e.NewSize.Width, e.NewSize.Height);
            }
        }

        /// <summary>
        /// When the tab selection changes...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // This fixes a combobox focus issue where the user had a contrast combo selected.  
            // They would click a tab then mouse wheel over the image (without actually 
            // clicking on it first) and the combobox would intercept the mouse wheel.
            ((UIElement)this.Tab2DViewer.Parent).Focus();

            // Set the viewer in the CommandDispatch to the current viewer.
            //   A mode the new viewer can't use falls back to pan.
            if (Tab2DViewer.IsSelected) {
                // Rotate has no meaning in 2D, so it drops back to pan before the active viewer
                // switches.
                if (m_commandDispatch.CMD_GetUIMode() == LTIViewerAction.CLTIRotate) m_commandDispatch.CMD_SetUIMode(LTIViewerAction.CLTIPan);
                m_commandDispatch.CMD_SetActiveViewer(LTIViewerType.LTIViewerType2D);
            }
            else if (m_lidarViewer.DirectXStatus != DirectXStatus.Success) {
                // Selecting the 3D tab without DirectX shows the reason once, then disables the
                // tab and returns to 2D.
                ShowUnavailabilityMessage(m_lidarViewer.DirectXStatus);
                disableLidarTab();
            }
            else {
                // The 3D viewer cannot use 3D measurement, so that mode drops back to pan before
                // the switch.
                if (m_commandDispatch.CMD_GetUIMode() == LTIViewerAction.CLTI3DMeasurement) m_commandDispatch.CMD_SetUIMode(LTIViewerAction.CLTIPan);
                m_commandDispatch.CMD_SetActiveViewer(LTIViewerType.LTIViewerType3D);
            }

        }


        private void LayerManager_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            // When no displayable 3D layer remains, the 2D tab is forced and the point source is
            // cleared. An empty 3D view is never shown.
            if (e.PropertyName == "HasDisplayable3DLayer" && !this.m_dataModel.LayerManager.HasDisplayable3DLayer) {
                ((TabControl)Tab2DViewer.Parent).SelectedItem = Tab2DViewer;
                // Unload the pointsource from the LidarViewer so that if the 3D tab is clicked it doesn't open.
                m_lidarViewer.PointSource = null;
            }
        }

        private void LidarViewer_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "DirectXStatus" && m_lidarViewer.DirectXStatus != DirectXStatus.Success) {
                // The handler removes itself, so a DirectX failure disables the tab only once.
                m_lidarViewer.PropertyChanged -= this.LidarViewer_PropertyChanged;
                disableLidarTab();
            }
        }

        private void disableLidarTab() {
            ((TabControl)Tab2DViewer.Parent).SelectedItem = Tab2DViewer;
            // The binding on IsEnabled is removed first. Otherwise a later binding update could
            // turn the tab back on.
            BindingOperations.ClearBinding(Tab3DViewer, TabItem.IsEnabledProperty);
            Tab3DViewer.IsEnabled = false;
        }

        #region search by address code
        public bool GetMapLatLongMinMax(out double mapLatMin, out double mapLongMin, out double mapLatMax, out double mapLongMax) {
            try {
                // Only the min and max corners are reprojected. The result is the
                // latitude/longitude of those two corners, not the exact extent of a rotated or
                // curved boundary.
                LTIGeomDblBBox imageBounds = m_viewer.getImageGeoBounds();
                string datum;

                m_viewer.MGRSReprojector.reproject(imageBounds.xMin,
                                                   imageBounds.yMin,
                                                   out mapLatMin,
                                                   out mapLongMin,
                                                   out datum);

                m_viewer.MGRSReprojector.reproject(imageBounds.xMax,
                                                   imageBounds.yMax,
                                                   out mapLatMax,
                                                   out mapLongMax,
                                                   out datum);

                return true;
            } catch (Exception) {
                // Out parameters must be assigned on every path. On any failure they are zero, and
                // the false return tells callers not to use them.
                mapLatMin = mapLatMax = mapLongMin = mapLongMax = 0;
                return false;
            }
        }

        private void GeoSearch_Search(object sender, RoutedEventArgs e) {
            string strMsg;
            // Without a reprojector, neither the latitude/longitude bounds nor the search results
            // can be converted, so the search stops before parsing.
            if (null == m_viewer || null == m_viewer.MGRSReprojector) {
                strMsg = "Unable to Reproject.  Is there a known Coordinate Reference System set?";
                Messenger.Message(this, "Unable to GeoSearch", strMsg);
                this.GeoCodeText.Focus();
                this.GeoCodeText.SelectAll();
                return;
            }

            // get the min and max geobounds of the imageScale (used below)
            double imageMapLatMin, imageMapLongMin, imageMapLatMax, imageMapLongMax;
            if (false == this.GetMapLatLongMinMax(out imageMapLatMin,
                                                   out imageMapLongMin,
                                                   out imageMapLatMax,
                                                   out imageMapLongMax)) {
                Messenger.Message(this, "Unable to GeoSearch", "Error getting map bounds");
                this.GeoCodeText.Focus();
                this.GeoCodeText.SelectAll();
                return;
            }

            string searchString = this.GeoCodeText.Text;

            CoordinateParser parser = new CoordinateParser(searchString);
            CoordinateParser.latLonParseRes latLonRes = null;
            CoordinateParser.nativeParseRes nativeRes = null;

            //Try Lat/Lon and MGRS first
            double lat, lon;
            // Latitude/longitude is tried first, then MGRS. Both yield latitude and longitude in
            // degrees. Native coordinates are tried only if both fail.
            if ((latLonRes = parser.parseLatLon()) != null ||
                (latLonRes = parser.parseMGRS()) != null) {
                lon = latLonRes.longitude;
                lat = latLonRes.latitude;

                // The bounds test is inclusive and done in degrees, before reprojecting, because
                // the map bounds above are in latitude/longitude.
                if (!(imageMapLongMin <= lon && imageMapLongMax >= lon && imageMapLatMin <= lat && imageMapLatMax >= lat)) {
                    resultsOutOfBounds(searchString);
                    return;
                }

                // reprojectBack takes longitude first, then latitude, and converts them in place
                // to native map coordinates for setGeoScene.
                m_viewer.MGRSReprojector.reprojectBack(ref lon, ref lat);
                // Coordinate hits always zoom to a fixed magnification of 1/64.
                m_viewer.setGeoScene(new LTIGeomDblPoint(lon, lat), 1.0 / 64.0);
            }
            else {
                //Try Native Coordinates
                if ((nativeRes = parser.parseNative()) != null) {
                    LTIGeomDblBBox geoBounds = this.Viewer2D.getMapGeoBounds();
                    // Native coordinates are compared directly with the map's native bounds, with
                    // no reprojection. Points on an edge count as inside.
                    if (geoBounds.xMin > nativeRes.X ||
                        geoBounds.xMax < nativeRes.X ||
                        geoBounds.yMin > nativeRes.Y ||
                        geoBounds.yMax < nativeRes.Y) {

                        resultsOutOfBounds(searchString);
                        return;
                    }

                    m_viewer.setGeoScene(new LTIGeomDblPoint(nativeRes.X, nativeRes.Y), 1.0 / 64.0);
                    return;
                }

                //Try Open Street Maps for a geocode:

                //Only available in GVPro, so show message if we aren't running GVPro
                if (false == this.m_dataModel.IsLicensed) {
                    Messenger.Message(this, "GeoViewer Pro Required", "Searching by address is available in GeoViewer Pro");
                    return;
                }

                LTIGeomDblBBox currentGeoBounds = m_viewer.GeoView;

                //Create the bounded search
                double geoBottom, geoTop, geoLeft, geoRight;
                // The invariant culture keeps "." as the decimal separator whatever the user's
                // locale. The viewbox is written as left longitude, top latitude, right longitude,
                // bottom latitude. With bounded=0, results outside the box are not excluded, which
                // is why bounds are checked again below.
                string searchBoundaries = string.Format(CultureInfo.InvariantCulture, "&bounded=0&format=json&viewbox={0},{1},{2},{3}", imageMapLongMin, imageMapLatMax, imageMapLongMax, imageMapLatMin);

                //Use osm service to get geolocation
                var wc = new WebClient();
                // Escaping the query keeps spaces, "&" and "#" in an address from breaking the URL
                // parameters.
                string requestURL = "https://nominatim.openstreetmap.org/search?q=" + Uri.EscapeDataString(searchString) + searchBoundaries;
                wc.Headers.Add("user-agent", "Quavavan GeoViewer");

                Byte[] downloadedData = null;
                try {
                    // DownloadData is synchronous, so the UI thread waits until the reply arrives
                    // or a WebException is thrown.
                    downloadedData = wc.DownloadData(requestURL);
                }
                catch (WebException) {
                    string message = "Failed to download geocode data:  " + requestURL;
                    Messenger.Message(this, "Geocode Failed", message);
                    this.GeoCodeText.Focus();
                    this.GeoCodeText.SelectAll();
                    return;
                }

                //Parse into place info object
                var jsonSerializer = new DataContractJsonSerializer(typeof(PlaceInfo[]));
                PlaceInfo[] downloadedInfo = null;
                try {
                    // If the reply deserializes to something other than a PlaceInfo array, "as"
                    // yields null. That null is reported below as no results.
                    downloadedInfo = jsonSerializer.ReadObject(new MemoryStream(downloadedData)) as PlaceInfo[];
                }
                catch (System.Runtime.Serialization.SerializationException) {
                    string message = "Failed to download geocode data:  " + requestURL;
                    Messenger.Message(this, "Geocode service is unavailable", message);
                    return;
                }

                // Only the first result is used, even when several are returned.
                if (null == downloadedInfo || downloadedInfo.Length < 1) {
                    string message = "Could not find a location that matches '" + searchString + "'";
                    Messenger.Message(this, "No Results Found", message);
                    this.GeoCodeText.Focus();
                    this.GeoCodeText.SelectAll();
                    return;
                }

                //Pull center and boudning box information out of info object
                double lat_center, lon_center;
                double magScale = m_viewer.Mag;
                // The extent is used only when exactly four bounding-box strings are present.
                // Anything else falls back to the result's point position.
                if (null != downloadedInfo[0].boundingbox && 4 == downloadedInfo[0].boundingbox.Count) {
                    geoBottom = double.Parse(downloadedInfo[0].boundingbox[0], CultureInfo.InvariantCulture);
                    geoTop = double.Parse(downloadedInfo[0].boundingbox[1], CultureInfo.InvariantCulture);
                    geoLeft = double.Parse(downloadedInfo[0].boundingbox[2], CultureInfo.InvariantCulture);
                    geoRight = double.Parse(downloadedInfo[0].boundingbox[3], CultureInfo.InvariantCulture);

                    // Per this check, entries 0 and 1 are treated as the lower and upper latitude,
                    // and entries 2 and 3 as the left and right longitude. The whole box must lie
                    // inside the map. A partial overlap counts as out of bounds.
                    if (!(imageMapLongMin <= geoLeft && geoRight <= imageMapLongMax && imageMapLatMin <= geoBottom && geoTop <= imageMapLatMax)) {
                        resultsOutOfBounds(searchString);
                        return;
                    }

                    // Each call converts one corner in place, longitude and latitude together, so
                    // the two pairs must match corner for corner.
                    m_viewer.MGRSReprojector.reprojectBack(ref geoLeft, ref geoBottom);
                    m_viewer.MGRSReprojector.reprojectBack(ref geoRight, ref geoTop);

                    lon_center = (geoRight + geoLeft) / 2;
                    lat_center = (geoBottom + geoTop) / 2;

                    //Determine the magnification such that the returned bounds fit into the clip region
                    double clipWidth = currentGeoBounds.xMax - currentGeoBounds.xMin;
                    double clipHeight = currentGeoBounds.yMax - currentGeoBounds.yMin;
                    double boundsWidth = geoRight - geoLeft;
                    double boundsHeight = geoTop - geoBottom;
                    // The magnification grows by the ratio of the view's larger side to the
                    // result's larger side. For example, a view 1000 wide, a result 250 wide and a
                    // magnification of 2 give 2 * 1000 / 250 = 8.
                    magScale = magScale * Math.Max(clipWidth, clipHeight) / Math.Max(boundsWidth, boundsHeight);
                }
                else {
                    geoBottom = double.Parse(downloadedInfo[0].lat, CultureInfo.InvariantCulture);
                    geoRight = double.Parse(downloadedInfo[0].lon, CultureInfo.InvariantCulture);

                    // A point result gets the same inclusive bounds test, in degrees, before
                    // reprojecting, and keeps the current magnification.
                    if (!(imageMapLongMin <= geoRight && geoRight <= imageMapLongMax && imageMapLatMin <= geoBottom && geoBottom <= imageMapLatMax)) {
                        resultsOutOfBounds(searchString);
                        return;
                    }

                    lat_center = geoBottom;
                    lon_center = geoRight;

                    m_viewer.MGRSReprojector.reprojectBack(ref lon_center, ref lat_center);
                }

                //Center and zoom to the new location
                m_viewer.setGeoScene(new LTIGeomDblPoint(lon_center, lat_center), magScale);
            }
        }

        private void resultsOutOfBounds(string searchString) {
            string message = "Could not find a location that matches '" + searchString + "' in the map bounds. Add a layer that contains this location.";
            Messenger.Message(this, "Results Out Of Bounds", message);
            this.GeoCodeText.Focus();
            this.GeoCodeText.SelectAll();
        }

        #endregion

        private void DebugHook(object sender, RoutedEventArgs e) {
        }

        private void RasterCanvas_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // Need to know where the mouse right down happened so when the menu is opened, we know if the mouse
            // is inside or outside the image.

            System.Windows.Point wherePoint = e.MouseDevice.GetPosition(sender as IInputElement);
            // This stores where the right-click landed, in RasterCanvas coordinates, so that when
            // the context menu opens it can tell whether the click was inside the image.
            m_dataModel.LastRightMousePosition = wherePoint;
        } // end of RasterCanvas_PreviewMouseRightButtonDown
    } // end of partial class MainWindow
} // end of namespace TelveLix.GeoViewer.UI
