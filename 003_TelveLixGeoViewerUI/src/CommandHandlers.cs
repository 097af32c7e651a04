/*
 * Binds the main window's routed commands and shortcuts to handlers for opening layers, projects,
 * export, printing, bookmarks, CRS changes and view modes, with CanExecute checks on the selection
 * and the active viewer. Long operations share one path: a modal dialog gathers input, an
 * LtiBackgroundWorker runs the work behind a modal progress dialog, and a string left in the
 * worker's Result is shown as the error. Opening image layers goes through OpenLayer, which
 * retries the conditional add and asks CRS questions on the UI thread. Bookmarks persist to an XML
 * file on each change, recent lists persist to appConfig, and preferences merge into
 * UserPreferences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;

using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.UI.Properties;
using TelveLix.GeoViewer.Types;
using TelveLix.TreeControl;
using TelveLix.WpfUtils;
using Microsoft.Win32;
using System.Security.Policy;


namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Holds the command wiring for one MainWindow. All bindings are added to m_main in the
    /// constructor, so each instance built for the same window adds another full set of command and
    /// key bindings. Handlers reach the model through m_dataModel and act on it through
    /// m_commandDispatch.
    /// </summary>
    public class CommandHandlers
    {
        /// <summary>
        /// Written into every saved bookmarks file and compared on load. A file whose tag differs
        /// is ignored, so the app starts with an empty list and the next change overwrites that
        /// file with this version.
        /// </summary>
        private const string BOOKMARKS_VERSION = "1.0";
        private MainWindow m_main;
        private CommandDispatch m_commandDispatch;
        private DataModel m_dataModel;
        private LayerControls m_layerControls;
        /// <summary>
        /// Never null once the constructor finishes: it is either the list read from disk or a new
        /// empty MyExtents. The same instance is handed to BookmarksDispatch, so edits made in the
        /// bookmarks window trigger the save handler wired in the constructor.
        /// </summary>
        private MyExtents m_bookmarks;
        public MyExtents Bookmarks { get { return m_bookmarks; } }
        /// <summary>
        /// This instance initializer reads the static appDataFolder, which the runtime has set
        /// before any static field is read, so the combined path is complete by the time the
        /// constructor checks for the file.
        /// </summary>
        private readonly String bookmarksFile = Path.Combine(appDataFolder, "Bookmarks.xml");
        /// <summary>
        /// Created on first use by MyExtentsHandler and then kept, so the bookmarks window is
        /// reused rather than rebuilt each time.
        /// </summary>
        private BookmarksDialog m_bookmarksdialog;
        /// <summary>
        /// One view model is passed to every OpenJPIPDialog, so whatever it holds, including both
        /// MRU lists, carries over from one JPIP open to the next.
        /// </summary>
        private JPIPViewModel m_jpipVm;

        public CommandHandlers(MainWindow main, CommandDispatch commandDispatch, DataModel dataModel)
        {
            m_main = main;
            m_commandDispatch = commandDispatch;
            m_dataModel = dataModel;
            m_layerControls = null;

            // Loads saved bookmarks in three gates: the file must exist, must deserialize as
            // VersionedExtents, and must carry BOOKMARKS_VERSION. Failing any gate leaves
            // m_bookmarks null for the fallback below. An exception from Deserialize is not caught
            // here and leaves the constructor.
            XmlSerializer bookmarksSerializer = new XmlSerializer(typeof(VersionedExtents));
            if (File.Exists(bookmarksFile))
            {
                using (StreamReader bookmarksFileReader = new StreamReader(bookmarksFile))
                {
                    Object deserializedBookmarks = bookmarksSerializer.Deserialize(bookmarksFileReader);
                    // The is-test already rejects null, so the as-cast on the next line cannot
                    // yield null.
                    if (deserializedBookmarks != null && deserializedBookmarks is VersionedExtents)
                    {
                        VersionedExtents versionedExtents = deserializedBookmarks as VersionedExtents;
                        if (versionedExtents.Version.Equals(BOOKMARKS_VERSION))
                        {
                            m_bookmarks = versionedExtents.Extents;
                        }
                    }
                }
            }
            // Covers a missing file, an unreadable type and a version mismatch alike, so later
            // code can use m_bookmarks without null checks.
            if (m_bookmarks == null)
            {
                m_bookmarks = new MyExtents();
            }
            // Each change the collection reports rewrites the whole bookmarks file with the
            // current version tag and then rebuilds the bookmarks menu. Because the write is
            // synchronous in the event, a change made while the file cannot be written surfaces as
            // an exception at the point of the change.
            m_bookmarks.CollectionChanged += delegate(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (!Directory.Exists(bookmarksFile))
                    Directory.CreateDirectory(appDataFolder);
                XmlSerializer serializer = new XmlSerializer(typeof(VersionedExtents));
                // The live collection is wrapped, not copied, so the file reflects the list
                // exactly as it stands after the change that fired the event.
                var versionedExtents = new VersionedExtents { Version = BOOKMARKS_VERSION, Extents = m_bookmarks };
                using (StreamWriter bookmarksFileWriter = new StreamWriter(bookmarksFile))
                {
                    serializer.Serialize(bookmarksFileWriter, versionedExtents);
                }
                // Runs after the write so the menu and the file agree on the bookmark list.
                m_main.UpdateMyExtentsMenuChildren();
            };
            // The JPIP dialog shares these two MRU lists. They are seeded from saved settings and
            // capped at MaxMruCount, and they are written back only after a successful JPIP open.
            m_jpipVm = new JPIPViewModel();
            m_jpipVm.JpipMRUs = new MruList(appConfig.Default.RecentJpipMRUs, appConfig.Default.MaxMruCount);
            m_jpipVm.ExpressServerMRUs = new MruList(appConfig.Default.OpenExpressServerDialogMRUs, appConfig.Default.MaxMruCount);
            //Main image open, add, remove and close handlers
            AddCommandBinding(RoutedCommands.OpenLocalImage, OpenLocalImageHandler);
            // Bindings without a third argument have no CanExecute handler. Bindings with one are
            // enabled or disabled by the predicates in the region at the end of the class, which
            // WPF calls as the selection and model change.
            AddCommandBinding(RoutedCommands.OpenMruImage, OpenMruImageHandler);
            AddCommandBinding(RoutedCommands.OpenExpressServerImage, OpenExpressServerImageHandler);
            AddCommandBinding(RoutedCommands.OpenWMSImage, OpenWMSImageHandler);
            AddCommandBinding(RoutedCommands.ToggleOpenStreetmap, ToggleOpenStreetMapHandler);
            AddCommandBinding(RoutedCommands.OpenJPIPImage, OpenJPIPImageHandler);
            // IsSelectionSetNoGroups also enables the command on an empty selection, since only a
            // selected folder disables it.
            AddCommandBinding(RoutedCommands.AddVirtualLayer, AddVirtualLayerHandler, IsSelectionSetNoGroups);
            AddCommandBinding(RoutedCommands.RemoveSelectedLayer, RemoveSelectedLayerHandler, IsSelectionSetNonempty);
            AddCommandBinding(RoutedCommands.HideSelectedLayers, HideSelectedLayersHandler, IsSelectionSetNonempty);
            AddCommandBinding(RoutedCommands.RenameLayer, RenameLayerHandler, IsSelectionSetSingle);

            //Project image open and save handlers
            AddCommandBinding(RoutedCommands.LoadProject, LoadProjectHandler);
            AddCommandBinding(RoutedCommands.LoadMruProject, LoadMruProjectHandler);
            AddCommandBinding(RoutedCommands.NewProject, NewProjectHandler);
            AddCommandBinding(RoutedCommands.SaveProject, SaveProjectHandler);
            AddCommandBinding(RoutedCommands.SaveProjectAs, SaveProjectAsHandler);

            //export handlers
            AddCommandBinding(RoutedCommands.ExportView, ExportViewHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.ExportMap, ExportMapHandler, HasDisplayableLayerAndActiveViewerIs2D);
            // The Area entries for export and print open the bookmarks window and start adding an
            // extent by selection, and the MyExtent entries show the bookmarks window. Export and
            // print of a bookmark then run through the delegates handed to BookmarksDialog.
            AddCommandBinding(RoutedCommands.ExportArea, AddExtentHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.ExportMyExtent, MyExtentsHandler, HasDisplayableLayerAndActiveViewerIs2D);

            //print handlers
            AddCommandBinding(RoutedCommands.PrintView, PrintViewHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.PrintMap, PrintMapHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.PrintArea, AddExtentHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.PrintMyExtent, MyExtentsHandler, HasDisplayableLayerAndActiveViewerIs2D);

            //edit menu handlers
            AddCommandBinding(RoutedCommands.Exit, ExitHandler);
            AddCommandBinding(RoutedCommands.ProjectPreferences, ProjectPreferencesHandler);
            AddCommandBinding(RoutedCommands.UIPreferences, UIPreferencesHandler);
            AddCommandBinding(RoutedCommands.NewMapCRS, NewMapCRSHandler, HasDisplayableLayerAndActiveViewerIs2D);

            //help handlers
            AddCommandBinding(RoutedCommands.Help, HelpHandler);
            AddCommandBinding(RoutedCommands.TipsAndTricks, TipsAndTricksHandler);
            AddCommandBinding(RoutedCommands.LizardLogo, LizardLogoHandler);
            AddCommandBinding(RoutedCommands.GeoViewerSupport, GeoViewerSupportHandler);
            AddCommandBinding(RoutedCommands.About, AboutHandler);
            AddCommandBinding(RoutedCommands.SystemInfo, SystemInfoHandler);
            AddCommandBinding(RoutedCommands.Licensing, LicensingHandler);

            //map mode handlers
            AddCommandBinding(RoutedCommands.UIModePan, UIModePanHandler, HasDisplayableLayer);
            AddCommandBinding(RoutedCommands.UIModeZoomIn, UIModeZoomInHandler, HasDisplayableLayer);
            AddCommandBinding(RoutedCommands.UIModeZoomOut, UIModeZoomOutHandler, HasDisplayableLayer);
            AddCommandBinding(RoutedCommands.UIModeSmoothZoom, UIModeSmoothZoomHandler, HasDisplayableLayer);
            
            AddCommandBinding(RoutedCommands.UIModeOrbit, UIModeOrbitHandler, HasDisplayableLayerAndActiveViewerIs3D);

            //selection/measurement/inspector handlers
            AddCommandBinding(RoutedCommands.UIModeSelection, UIModeSelectionHandler, HasDisplayableLayer);
            AddCommandBinding(RoutedCommands.UIModeMeasurement, UIModeMeasurementHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.UIModeInspect, UIModeInspectHandler, HasDisplayableLayerAndActiveViewerIs2D);

            //zoom/layer controls/layer operations handlers
            AddCommandBinding(RoutedCommands.ZoomToMap, ZoomToMapHandler, HasDisplayableLayer);
            AddCommandBinding(RoutedCommands.ZoomToCustom, ZoomToCustomHandler, HasDisplayableLayer);
            AddCommandBinding(RoutedCommands.LayerControls, ShowLayerControlsHandler, IsSelectionSetNonempty);
            AddCommandBinding(RoutedCommands.Refresh3D, Refresh3DHandler, HasDisplayableLayerAndActiveViewerIs3D);
            AddCommandBinding(RoutedCommands.RemoveAllLayers, RemoveAllLayersHandler, HasAtLeastOneItem);
            AddCommandBinding(RoutedCommands.VectorLayerSettings, VectorLayerSettingsHandler, IsSelectionSetSingleVectorLayer);

            //layer selection handlers
            AddCommandBinding(RoutedCommands.SelectLayer, SelectLayerHandler);
            AddCommandBinding(RoutedCommands.SingleLayerMetadata, SingleLayerMetadataHandler);

            AddCommandBinding(RoutedCommands.LayerMetadata, LayerMetadataHandler, IsSelectionSetNonempty);
            AddCommandBinding(RoutedCommands.ZoomToLayers, ZoomToLayersHandler, IsSelectionSetNonempty);
            AddCommandBinding(RoutedCommands.ZoomToLayerUnderLastRightMouse, ZoomToLayerUnderLastRightMouseHandler);
            
            //extent handlers
            AddCommandBinding(RoutedCommands.MyExtents, MyExtentsHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.AddExtent, AddExtentHandler, HasDisplayableLayerAndActiveViewerIs2D);
            AddCommandBinding(RoutedCommands.ZoomToExtent, ZoomToExtentHandler, HasDisplayableLayerAndActiveViewerIs2D);

            // measurement handlers
            AddCommandBinding(RoutedCommands.ClearMeasurement, ClearMeasurementHandler, HasMeasurementData);

            // status bar handlers
            AddCommandBinding(RoutedCommands.ToggleStatusCRS, ToggleStatusCRSHandler);
            AddCommandBinding(RoutedCommands.ToggleStatusLatLong, ToggleStatusLatLongHandler);
            AddCommandBinding(RoutedCommands.ToggleStatusMGRS, ToggleStatusMGRSHandler);
            AddCommandBinding(RoutedCommands.ToggleStatusNative, ToggleStatusNativeHandler);
            AddCommandBinding(RoutedCommands.ToggleStatusPixels, ToggleStatusPixelsHandler);

            // keyboard shortcuts
            AddKeyBinding(RoutedCommands.OpenLocalImage, Key.O, ModifierKeys.Control);
            AddKeyBinding(RoutedCommands.SaveProject, Key.S, ModifierKeys.Control);
            // Ctrl+O and Ctrl+Shift+O are separate gestures because their modifier sets differ, so
            // local image open and project load do not clash.
            AddKeyBinding(RoutedCommands.LoadProject, Key.O, ModifierKeys.Control | ModifierKeys.Shift);
            AddKeyBinding(RoutedCommands.ZoomToCustom, Key.Z, ModifierKeys.Control | ModifierKeys.Shift);
            AddKeyBinding(RoutedCommands.Help, Key.F1, ModifierKeys.None);
            AddKeyBinding(RoutedCommands.ZoomToMap, Key.H, ModifierKeys.Control);
        }
        
        /// <summary>
        /// Wraps a handler pair in a CommandBinding on the main window, so the command runs when it
        /// is routed within that window. A null canExecuteHandler leaves the binding with only an
        /// Executed handler, which WPF treats as always enabled.
        /// </summary>
        private void AddCommandBinding(ICommand command, ExecutedRoutedEventHandler handler, CanExecuteRoutedEventHandler canExecuteHandler = null)
        {
            CommandBinding commandBinding = new CommandBinding(command);
            commandBinding.Executed += new ExecutedRoutedEventHandler(handler);
            if (canExecuteHandler != null)
            {
                commandBinding.CanExecute += new CanExecuteRoutedEventHandler(canExecuteHandler);
            }
            m_main.CommandBindings.Add(commandBinding);
        }

        /// <summary>
        /// Registers a key gesture on the main window that raises the given command; the command
        /// still needs its CommandBinding to do anything.
        /// </summary>
        private void AddKeyBinding(ICommand command, Key key, ModifierKeys modifierKeys)
        {
            m_main.InputBindings.Add(new KeyBinding(command, key, modifierKeys));
        }

        /// <summary>
        /// MRU entries are split on this character when read, and the string form below is inserted
        /// between fields when they are written. Both must stay the same character, and no stored
        /// field may contain it or its fields shift position.
        /// </summary>
        private static readonly char[] mruStringDelimiterCharArray = new char[] { '|' };
        private static readonly string mruStringDelimiterString = String.Format("{0}", mruStringDelimiterCharArray[0]);
        /// <summary>
        /// Ends with a separator, so Path.Combine and Directory.CreateDirectory in the bookmarks
        /// code both work from this folder under the user's roaming application data.
        /// </summary>
        private static string appDataFolder = String.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "\\TelveLix\\GeoViewer\\");

        /// <summary>
        /// Builds an OpenFileDialog filter from description and pattern pairs joined by '|', with
        /// patterns within a pair separated by ';'. The first pair is the one selected when the
        /// dialog opens. The CADRG and All entries both use *.*, so either one shows every file.
        /// </summary>
        private string buildLocalFileFilter()
        {
            string filterString = "";

            filterString = String.Format("{0}{1}", filterString, "MrSID files (*.sid)|*.sid; *.mg2; *.mg3");
            filterString = String.Format("{0}{1}", filterString, "|JPEG 2000 files (*.jp2)|*.jp2; *.j2k; *.jpx; *.jpc");
            filterString = String.Format("{0}{1}", filterString, "|TIFF files (*.tif)|*.tif; *.tiff");
            filterString = String.Format("{0}{1}", filterString, "|BBB (raw) files (*.bbb; *.bip; *.bil; *.bsq)|*.bbb; *.bip; *.bil; *.bsq");
            filterString = String.Format("{0}{1}", filterString, "|BMP files (*.bmp)|*.bmp");
            filterString = String.Format("{0}{1}", filterString, "|ECW files (*.ecw)|*.ecw");
            filterString = String.Format("{0}{1}", filterString, "|CADRG files (*.*)|*.*");
            filterString = String.Format("{0}{1}", filterString, "|ERDAS Imagine files (*.img)|*.img");
            filterString = String.Format("{0}{1}", filterString, "|PNG files (*.png)|*.png");
            filterString = String.Format("{0}{1}", filterString, "|JPEG files (*.jpg, *jpeg)|*.jpg; *.jpeg");
            filterString = String.Format("{0}{1}", filterString, "|LAN files (*.lan)|*.lan");
            filterString = String.Format("{0}{1}", filterString, "|NITF files (*.ntf)|*.ntf");
            filterString = String.Format("{0}{1}", filterString, "|Sun Raster files (*.ras)|*.ras");
            filterString = String.Format("{0}{1}", filterString, "|USGS DOQ files (*.doq, *.nes, *.ses, *.sws, *.nws)|*.doq; *.nes; *.ses; *.sws; *.nws");
            filterString = String.Format("{0}{1}", filterString, "|Shape files (*.shp)|*.shp");
            filterString = String.Format("{0}{1}", filterString, "|LAS files (*.las, *.laz)|*.las; *.laz");
            filterString = String.Format("{0}{1}", filterString, "|All files (*.*)|*.*");

            return filterString;
        }

        /// <summary>
        /// Adds a sequence of layer records in order on the calling thread, which for the open
        /// handlers is a background worker. The first layer added to an empty map triggers a zoom
        /// to the whole map afterwards. Any exception from OpenLayer leaves this method, after the
        /// UI mode is restored, and reaches the calling worker job.
        /// </summary>
        public void OpenMultipleLayers(System.Collections.IEnumerable layers)
        {
            // Read before any layer is added; once the first layer lands, HasDisplayableLayer
            // would already be true.
            bool setZoomTo = !m_commandDispatch.Model.LayerManager.HasDisplayableLayer;
            System.Collections.IEnumerator enumerator = layers.GetEnumerator();
            // True only when the sequence yields at least two items; && skips the second MoveNext
            // when the first fails, so an empty sequence gives false. This uses its own
            // enumerator, and foreach below enumerates again, so the argument must be enumerable
            // more than once.
            bool multiple = enumerator.MoveNext() && enumerator.MoveNext();

            // The current UI mode is parked at NONE while layers are added and restored at the
            // end, also when an open throws.
            LTIViewerAction currentAction = m_commandDispatch.CMD_GetUIMode();
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_NONE);
            
            // Starts from the project's pre-answered coercion flags. Each OpenLayer call returns
            // the answers the user chose to apply to all, which are ORed in so later layers in the
            // batch are added with them; neverAgainFlags collects refused questions across the
            // batch through the ref parameter.
            CoercionFlags cancelFlags = GetUserCoercionFlags();
            CoercionFlags neverAgainFlags = CoercionFlags.None;
            
            try
            {
                foreach (LayerRecord layer in layers)
                    cancelFlags |= OpenLayer(layer, multiple, cancelFlags, ref neverAgainFlags);

                if (setZoomTo)
                    m_commandDispatch.CMD_ZoomToMap();
            }
            finally
            {
                m_commandDispatch.CMD_SetUIMode(currentAction);
            }
        }

        /// <summary>
        /// Translates project settings into coercion flags handed to CommandDispatch as already
        /// answered. Example: WarnCoerceCRS false, the other two warnings on, and Reconciliation
        /// NativeCRS gives AutoReproject | MissingWKT. With every warning on and a reconciliation
        /// mode not listed in the switch, the result is None and every question can reach the user.
        /// </summary>
        private CoercionFlags GetUserCoercionFlags()
        {
            CoercionFlags cancelFlags = CoercionFlags.None;
            ProjectSettings.CRSReconciliation reconciliationState;

            // automatically cancel if coercion is not enabled
            if (!m_dataModel.ProjectSettings.WarnCoerceCRS)
                cancelFlags |= CoercionFlags.AutoReproject;

            // automatically cancel if image has no discernible CRS
            if (!m_dataModel.ProjectSettings.WarnNoImageCRS)
                cancelFlags |= CoercionFlags.AutoReinterpretFromNone;

            // if image is un-reprojectable, cancel all options except AlwaysAssignMapCRS
            if (!m_dataModel.ProjectSettings.WarnReprojectNotPossible)
                cancelFlags |= CoercionFlags.ReprojectionNotPossible | CoercionFlags.OverrideWrongCRS;

            // disable re-projection dialogue according to least-effort preference
            reconciliationState = m_dataModel.ProjectSettings.Reconciliation;

            // In WGS84, WebMercator or Custom mode the missing-CRS and missing-WKT questions are
            // both pre-answered. In NativeCRS mode only MissingWKT is. Other modes add nothing.
            switch (reconciliationState)
            {
                case ProjectSettings.CRSReconciliation.AssignWGS84:
                case ProjectSettings.CRSReconciliation.AssignWebMercator:
                case ProjectSettings.CRSReconciliation.AssignWKT:
                    cancelFlags |= CoercionFlags.MissingCRS | CoercionFlags.MissingWKT;
                    break;
                case ProjectSettings.CRSReconciliation.NativeCRS:
                    cancelFlags |= CoercionFlags.MissingWKT;
                    break;
            }

            // Each setting only adds bits, so the order of the checks above does not change the
            // result.
            return cancelFlags;
        }

        /// <summary>
        /// Checks dialog-returned names before opening anything and shows one error on the first
        /// missing name. An empty array passes. Example: three names where the first two exist and
        /// the last is missing shows the too-many-files message; a missing first name shows the
        /// bad-name message whatever the count.
        /// </summary>
        private bool FileNamesAllExist(string[] files)
        {
            bool valid = false;
            for (int index = 0; index < files.Length; ++index)
            {
                String fileName = files[index];
                if (File.Exists(fileName))
                {
                    valid = true;
                }
                else
                {
                    if (files.Length == 1)
                    {
                        OpenFileDialogBadFileName();
                        return false;
                    }
                    else if (valid && index == (files.Length - 1))
                    {
                        // A missing last name after at least one existing name is treated as the
                        // dialog's name buffer having cut the final entry short, so the user is
                        // pointed to drag and drop instead.
                        OpenFileDialogBufferOverflow();
                        return false;
                    }
                    else
                    {
                        OpenFileDialogBadFileName();
                        return false;
                    }
                }
            }
            return true;
        }

        private static void OpenFileDialogBufferOverflow()
        {
            Messenger.Error("Too Many Files", "Too many files selected for the Windows Open dialog. Select the files in Windows Explorer and drag them into GeoViewer's Project pane.");
        }

        private static void OpenFileDialogBadFileName()
        {
            Messenger.Error("Bad File Name", "One or more file names entered do not exist.");
        }
        
        /// <summary>
        /// Runs on the UI thread when the open command fires and hands the chosen names to
        /// OpenLocalImageHandler2. Because the dialog's existence checks are off, names are checked
        /// afterwards by FileNamesAllExist.
        /// </summary>
        private void OpenLocalImageHandler(object sender, ExecutedRoutedEventArgs e)
        {
            //Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            //allow multiselect - enabling multiselect also enables the
            //"same folder only" behavior -- that prevents traversal 
            //outside of the first folder, which does not play well with 
            //the "check for files existence" behavior. We disable the 
            //latter two checkboxes.
            dlg.Multiselect = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = false;

            //Set filter for file extension and default file extension 
            dlg.Filter = buildLocalFileFilter();

            //Display OpenFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();
            // ShowDialog gives true only when the user confirms; Cancel and closing the dialog
            // both leave without opening anything.
            if (result == true)
            {
                OpenLocalImageHandler2(dlg.FileNames);
            }
        }

        /* add the array of strings as layers. */
        public void OpenLocalImageHandler2(string[] fileNames)
        {
            // Nothing is opened unless every name exists; the user has already seen the error by
            // the time this returns false.
            if (!FileNamesAllExist(fileNames))
            {
                return;
            }
            // Each file becomes a record carrying the project's world-file, vector color and
            // vector style defaults, so changing those settings affects only files opened
            // afterwards.
            FileLayerRecordCollection files = new FileLayerRecordCollection(fileNames, m_dataModel.ProjectSettings.ReadWorldFiles, m_dataModel.ProjectSettings.DefaultVectorColor, m_dataModel.ProjectSettings.DefaultVectorStyle);

            LtiBackgroundWorker bw = new LtiBackgroundWorker();
            bw.DoWork += backgroundWorkerJob_OpenLocalImage;
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = false;
            bw.Argument = files;

            String text = "Opening File";
            // Example: one name gives "Opening File" and three give "Opening Files".
            if (fileNames.Count() > 1)
            {
                text += "s";
            }

            // ShowDialog blocks this handler until the worker finishes, so the checks below see
            // the final state of the job.
            LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, text);
            progress.ShowDialog();
            // On a worker fault or cancel the method returns before the recent-images list is
            // saved.
            if (bw.Error != null)
            {
                return;
            }
            if (bw.Cancelled)
            {
                return;
            }
            // The job sets Result only when an open failed, so null here means every file was
            // added.
            String errmsg = bw.Result as String;
            if (errmsg != null)
            {
                Trace.TraceError(errmsg);
                Messenger.Error(m_main, "Error Opening Layer", errmsg);
            }
            // Layers added successfully queued themselves for the recent list during OpenLayer;
            // this saves the list only if it changed.
            SaveRecentImagesMRUs();
        }

        /// <summary>
        /// Builds a short name list for error text and reports how many names it holds. Examples:
        /// a, b, c, d gives "a, b, ..." with count 2; a alone gives "a" with count 1; an empty list
        /// gives "" with count 0. The loop stops at the third item, so long lists cost no more than
        /// three steps.
        /// </summary>
        private static String LayersToStrings(FileLayerRecordCollection list, out int count)
        {
            string s = "";
            count = 0;
            foreach (LayerRecord layer in list)
            {
                if (count == 0)
                {
                    s += layer.Name;
                    ++count;
                }
                else if (count == 1)
                {
                    s += ", ";
                    s += layer.Name;
                    ++count;
                }
                else
                {
                    s += ", ";
                    s += "...";
                    break;
                }
            }
            return s;
        }

        /// <summary>
        /// Runs on the worker thread. Any exception from OpenMultipleLayers ends the whole batch
        /// and is turned into a message in e.Result, which the UI-thread caller shows; layers added
        /// before the failure remain.
        /// </summary>
        private void backgroundWorkerJob_OpenLocalImage(Object sender, DoWorkEventArgs e)
        {
            FileLayerRecordCollection files = e.Argument as FileLayerRecordCollection;
            try
            {
                OpenMultipleLayers(files);
            }
            catch (Exception exception)
            {
                string lf = Environment.NewLine;
                string text = "";
                int count;
                string fileNameText = LayersToStrings(files,out count);

                // Only a count of exactly 1 uses the singular wording; 0 and 2 take the plural.
                // Example result: "Couldn't open local layer:", a newline, the indented name, a
                // blank line and then the exception message.
                if (count == 1)
                    text = "Couldn't open local layer: " + lf + "    " + fileNameText + lf;
                else
                    text = "Couldn't open one or more local layers: " + lf + "    " + fileNameText + lf;

                text = text + lf + exception.Message;
                e.Result = text;
            }
        }

        
        /// <summary>
        /// Reopens one recent image from the menu, whose command parameter is the serialized MRU
        /// entry; a non-string parameter does nothing. The parsing and opening run in the worker
        /// job below.
        /// </summary>
        private void OpenMruImageHandler(object sender, ExecutedRoutedEventArgs e)
        {
            String mruString = e.Parameter as String;
            if (mruString != null)
            {
                LtiBackgroundWorker bw = new LtiBackgroundWorker();
                bw.DoWork += backgroundWorkerJob_OpenMruImage;
                bw.WorkerReportsProgress = false;
                bw.WorkerSupportsCancellation = false;
                bw.Argument = mruString;

                LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Opening File");
                progress.ShowDialog();
                if (bw.Error == null && !bw.Cancelled)
                {
                    String errmsg = bw.Result as String;
                    if (errmsg != null)
                    {
                        Trace.TraceError(errmsg);
                        Messenger.Error(m_main, "Error Opening Layer", errmsg);
                    }
                }

                // Runs whether or not the reopen succeeded, since a successful add queued itself
                // for the list; nothing is written if the list is unchanged.
                SaveRecentImagesMRUs();
            }
        }

        /// <summary>
        /// Rebuilds one layer record from a pipe-separated MRU entry and opens it with the
        /// project's coercion flags. The first field selects the record type and the remaining
        /// fields are read by position, matching the layout written by AddSeralizedImageToMru.
        /// </summary>
        private void backgroundWorkerJob_OpenMruImage(Object sender, DoWorkEventArgs e)
        {
            String mruString = e.Argument as String;
            bool setZoomTo = !m_commandDispatch.Model.LayerManager.HasDisplayableLayer;

            CoercionFlags neverAgainFlags = CoercionFlags.None;
            CoercionFlags cancelFlags = GetUserCoercionFlags();

            // Example: "File | C:\maps\a.tif" splits into "File " and " C:\maps\a.tif"; every
            // field is trimmed before use because the writer pads the delimiter with spaces.
            string[] details = mruString.Split(mruStringDelimiterCharArray);
            try
            {
                if (details[0].Trim() == "File")
                {
                    FileLayerRecord layer = new FileLayerRecord(details[1].Trim(), m_dataModel.ProjectSettings.ReadWorldFiles, m_dataModel.ProjectSettings.DefaultVectorColor, m_dataModel.ProjectSettings.DefaultVectorStyle);
                    OpenLayer(layer, false, cancelFlags, ref neverAgainFlags);
                }
                else if (details[0].Trim() == "ExpressServer")
                {
                    // Field layout is ExpressServer, catalog, image name, server, spatial-index
                    // flag, while the constructor takes server first, so positions 3, 1, 2 and 4
                    // are read in that order. The flag must be text Boolean.Parse accepts, which
                    // the writer's bool.ToString output is.
                    ExpressServerLayerRecord layer = new ExpressServerLayerRecord(details[3].Trim(), details[1].Trim(), details[2].Trim(), Boolean.Parse(details[4].Trim()));
                    OpenLayer(layer, false, cancelFlags, ref neverAgainFlags);
                }
                else if (details[0].Trim() == "JPIP")
                {
                    // Field layout is JPIP, layer name, server, port; the port field must parse as
                    // an int or the entry fails with a message.
                    JPIPLayerRecord layer = new JPIPLayerRecord(details[2].Trim(), int.Parse(details[3].Trim()), details[1].Trim(), m_commandDispatch.layerConnectionFailure);
                    OpenLayer(layer, false, cancelFlags, ref neverAgainFlags);
                }
                else if (details[0].Trim() == "WMS")
                {
                    // A WMS entry has twelve fields: type, layer name, server, SRS, format, four
                    // bounding-box values at positions 5 to 8, two resolutions, and user
                    // parameters. Any value that fails double.Parse ends this entry through the
                    // catch below.
                    double minx = double.Parse(details[7].Trim());
                    double miny = double.Parse(details[8].Trim());
                    double maxx = double.Parse(details[5].Trim());
                    double maxy = double.Parse(details[6].Trim());
                    double? resx,resy;
                    // The writer stores a missing resolution as the literal text "null", which
                    // maps back to a null resolution.
                    if(details[9].Trim() != "null")
                    {
                        resx = double.Parse(details[9].Trim());
                    }
                    else resx = null;
                    if(details[10].Trim() != "null")
                    {
                        resy = double.Parse(details[10].Trim());
                    }
                    else resy = null;
                    TelveLix.GeoViewer.Library.BoundingBox bb = new TelveLix.GeoViewer.Library.BoundingBox(minx,miny,maxx,maxy,resx,resy,details[3].Trim());
                    // An empty last field means the layer had no user parameters, and null is
                    // passed rather than an empty string.
                    WMSLayerRecord layer = new WMSLayerRecord(details[2].Trim(),
                            (String.IsNullOrEmpty(details[11]) ? null : details[11].Trim()), 
                            details[1].Trim(), 
                            details[4].Trim(),
                            bb,
                            m_commandDispatch.CMD_GetViewerImageBackground());
                    
                    OpenLayer(layer, false, cancelFlags, ref neverAgainFlags);
                }
                else
                {
                    // An unknown type is only traced; e.Result stays null, so the user sees no
                    // error.
                    Trace.TraceError("Unsupported image MRU type {0}", details[0].Trim());
                }
            }
            catch (Exception exception)
            {
                // Catches parse failures and entries with too few fields as well as open failures,
                // so a damaged MRU entry produces a message instead of a worker fault.
                String text = String.Format("Couldn't open MRU Layer: {0}", exception.Message);
                e.Result = text;
            }
            // Runs after the catch, so the zoom still happens when the map was empty before the
            // attempt, even if the open failed.
            if (setZoomTo)
            {
                m_commandDispatch.CMD_ZoomToMap();
            }
            
        }

        /// <summary>
        /// Turns a successfully added layer into the pipe-separated text that
        /// backgroundWorkerJob_OpenMruImage parses back. Format index 0 is the delimiter and index
        /// 1 the type name, so fields come out padded, for example "JPIP | layer | host | 8080".
        /// OSM records produce no entry and nothing is added.
        /// </summary>
        private void AddSeralizedImageToMru(LayerRecord image)
        {
            string mru = string.Empty;
                    
            if (image is FileLayerRecord)
            {
                FileLayerRecord fl = (FileLayerRecord)image;
                // Example: a file record gives "File | C:\maps\a.tif".
                mru = string.Format("{1} {0} {2}",mruStringDelimiterString,"File", fl.FullName);
            }
            else if (image is ExpressServerLayerRecord)
            {
                ExpressServerLayerRecord esl = (ExpressServerLayerRecord)image;
                mru = string.Format("{1} {0} {2} {0} {3} {0} {4} {0} {5}", mruStringDelimiterString, "ExpressServer", esl.Catalog, esl.ImageName, esl.Server, esl.IsSpatialIndex.ToString());
            }
            else if (image is JPIPLayerRecord)
            {
                JPIPLayerRecord jl = (JPIPLayerRecord)image;
                mru = string.Format("{1} {0} {2} {0} {3} {0} {4}", mruStringDelimiterString, "JPIP", jl.LayerName, jl.Server, jl.Port);
            }
            else if (image is WMSLayerRecord)
            {
                WMSLayerRecord wmsl = (WMSLayerRecord)image;
                // Nullable resolutions become the text "null" when absent, and missing user
                // parameters become an empty last field, which the reader treats as none.
                mru = string.Format("{1} {0} {2} {0} {3} {0} {4} {0} {5} {0} {6} {0} {7} {0} {8} {0} {9} {0} {10} {0} {11} {0} {12}", mruStringDelimiterString, "WMS", wmsl.LayerName, wmsl.Server, wmsl.SRS, wmsl.Format,wmsl.BoundingBox.minx,wmsl.BoundingBox.miny,wmsl.BoundingBox.maxx,wmsl.BoundingBox.maxy,(wmsl.BoundingBox.resx.HasValue == true ? String.Format("{0}",wmsl.BoundingBox.resx) : "null"),(wmsl.BoundingBox.resy.HasValue == true ? String.Format("{0}",wmsl.BoundingBox.resy) : "null"), ((wmsl.UserParams == null) ? String.Empty : wmsl.UserParams.ToString() ));
            }
            else if (!(image is OSMLayerRecord))
            {
                // Other record types are traced and left out of the list.
                Trace.TraceError("Can't seralize unsupported type: {0}", image.GetType().ToString());
            }
            // Empty text means the type was skipped, so nothing is added to the recent list.
            if (!String.IsNullOrEmpty(mru))
            {
                m_main.RecentImageMrus.Add(mru);              
            }
        }

        /// <summary>
        /// Adds one layer, answering coercion questions until the add succeeds or a question is
        /// refused. autoFlags holds the pre-answered questions for this layer and grows as the user
        /// accepts; cancelflags holds questions refused for the whole batch. The return value
        /// carries the answers the user wanted applied to all, for OpenMultipleLayers to OR into
        /// later calls. Runs on a worker thread; every dialog is shown through the main window's
        /// Dispatcher.
        /// </summary>
        public CoercionFlags OpenLayer(LayerRecord layer, bool multiple, CoercionFlags autoFlags, ref CoercionFlags cancelflags)
        {
            CoercionFlags cflags = CoercionFlags.None;
            bool tryagain = true;

            // Except to reconcile mismatched pixel sizes and bands, each iteration of the
            // following loop corrects one CoercionException.  When any mismatch is
            // accepted, the cflags mask is set to suppress similar questions later.
            // When a mismatch is rejected, the error is collected in the supplied cancelflags.
            //  
            // This control paradigm of one pass of considerations per exception makes it
            // easy to add any number of additional criteria, and insures that the number
            // of iterations is bounded by the number of unique errors per image.
            // The only criteria that may be accepted are those being explicit user preferences.
            while (tryagain)
            {
                try
                {
                    tryagain = false; // if the add succeeds, we're done
                    // If this throws a CoercionException, the deferred MRU call below is never
                    // queued. It is queued with BeginInvoke rather than run here, because this
                    // code runs on a worker thread and the recent list belongs to the UI.
                    m_commandDispatch.CMD_AddLayerConditional(layer, autoFlags);
                    // deferred addition of the layer to the recent images list
                    m_main.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            AddSeralizedImageToMru(layer);
                        }));
                }

                // try again in a new MapRecord CRS
                catch(CoercionException e)
                {
                    // Stops without retrying when every bit of this question was already refused
                    // for the batch, so the user is not asked the same thing again; the layer is
                    // then not added.
                    if ((cancelflags & e.Flags) == e.Flags)
                    {
                        break;
                    }

                    switch (e.Flags) {

                        // offer to reconcile MapRecord with image CRS
                        case CoercionFlags.AutoReproject:
                        case CoercionFlags.ReprojectionNotPossible:
                        case CoercionFlags.AutoReinterpretFromNone:
                        case CoercionFlags.OverrideWrongCRS:
                                // A lambda cannot capture a ref parameter, so the batch refusals
                                // go through a local copy that is written back after the dialog
                                // closes.
                                CoercionFlags cancelflagsCopy = cancelflags;
                                // Invoke blocks the worker until the dialog closes on the UI
                                // thread, so tryagain, autoFlags and cflags hold the user's answer
                                // when the loop re-tests.
                                m_main.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => CoercionCase1(ref autoFlags, ref cancelflagsCopy, ref cflags, ref tryagain, e, layer)));
                                cancelflags = cancelflagsCopy;
                            break;

                        // offer to reconcile image with MapRecord CRS
                        case CoercionFlags.MissingWKT:
                                // The missing-WKT question goes to a CRS picker; accepting it sets
                                // the layer's AutoCRS and asks for a retry.
                                m_main.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => CoercionCase2(multiple, ref autoFlags, ref cflags, ref tryagain, layer)));
                            break;
                        
                        // Only informs the user; tryagain stays false, so the loop ends and the
                        // layer is not added.
                        case CoercionFlags.CannotReproject:
                                    m_main.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Messenger.Message(m_main, "Cannot Reproject", String.Format("This file, {0}, cannot be reprojected into the map's CRS.", layer.FullName))));
                            break;
                        // Any other flag combination ends the loop with the layer not added and no
                        // message.
                        default:
                            break;
                    }
                }
            }
            return cflags;
        }

        /// <summary>
        /// Asks the user to pick a CRS for a layer whose image lacks WKT, offering the image's WKT
        /// when an image object exists. Cancelling leaves tryagain false, so OpenLayer gives up on
        /// the layer. Any accepted choice also goes through SaveProjectionSettings, which persists
        /// it only when NeverAgain is checked.
        /// </summary>
        private void CoercionCase2(bool multiple, ref CoercionFlags autoFlags, ref CoercionFlags cflags, ref bool tryagain, LayerRecord layer)
        {
            ChooseCRSDialog pickdialog = new ChooseCRSDialog((layer.Image==null)? null: layer.Image.WKT, m_dataModel, true);
            pickdialog.Owner = m_main;
            pickdialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? dialogresult = pickdialog.ShowDialog();
            if (dialogresult.HasValue && dialogresult.Value)
            {
                layer.AutoCRS = pickdialog.WKT;
                // Choosing Native retries in the image's own coordinates: only this layer's
                // missing-WKT question is answered.
                if (pickdialog.CurrentProjectionChoice != ChooseCRSDialog.ProjectionChoice.Native)
                {
                    // A map CRS choice answers reprojection and both missing-CRS questions for
                    // this layer; with UseResultForAll or NeverAgain the same bits also go into
                    // cflags so later layers in the batch are added with them.
                    autoFlags |= CoercionFlags.AutoReproject | CoercionFlags.MissingWKT | CoercionFlags.MissingCRS;
                    if (pickdialog.UseResultForAll || pickdialog.NeverAgain)
                        cflags |= CoercionFlags.AutoReproject | CoercionFlags.MissingWKT | CoercionFlags.MissingCRS;
                }
                else
                    autoFlags |= CoercionFlags.MissingWKT;
                SaveProjectionSettings(pickdialog);
                // Set last so the retry happens only after AutoCRS and the flags are in place.
                tryagain = true;
            }
        }

        /// <summary>
        /// Persists the picker's choice only when NeverAgain is checked. The WKT becomes the shared
        /// default CRS, and the choice maps to a Reconciliation mode that GetUserCoercionFlags
        /// reads on later opens.
        /// </summary>
        private void SaveProjectionSettings(ChooseCRSDialog pickdialog)
        {
            if (pickdialog.NeverAgain)
            {
                ProjectSettings.SingletonInstance.DefaultCRS = pickdialog.WKT;
                KVPDictionary tempSettingList = new KVPDictionary();
                // If the choice matches none of the four branches, the enum's default value is
                // what gets stored.
                ProjectSettings.CRSReconciliation reconciliation = default(ProjectSettings.CRSReconciliation);
                if (pickdialog.CurrentProjectionChoice == ChooseCRSDialog.ProjectionChoice.Native)
                {
                    reconciliation = ProjectSettings.CRSReconciliation.NativeCRS;
                }
                else if (pickdialog.CurrentProjectionChoice == ChooseCRSDialog.ProjectionChoice.WGS84)
                {
                    reconciliation = ProjectSettings.CRSReconciliation.AssignWGS84;
                }
                else if (pickdialog.CurrentProjectionChoice == ChooseCRSDialog.ProjectionChoice.WebMercator)
                {
                    reconciliation = ProjectSettings.CRSReconciliation.AssignWebMercator;
                }
                else if (pickdialog.CurrentProjectionChoice == ChooseCRSDialog.ProjectionChoice.Custom)
                {
                    reconciliation = ProjectSettings.CRSReconciliation.AssignWKT;
                    // Only a custom choice also stores the WKT among the saved settings; the other
                    // modes keep just the mode.
                    tempSettingList.AddOrReplace("DefaultCRS", pickdialog.WKT);
                }
                tempSettingList.AddOrReplace("Reconciliation", reconciliation);
                // Applies the settings to the current project and to the saved user preferences in
                // one call.
                SaveUpdatedUserSettings(tempSettingList);
            }
        }

        /// <summary>
        /// Shows the reconcile warning for one coercion question. Accepting adds the question to
        /// this layer's answers and asks for a retry; accepting with UseResultForAll or NeverAgain
        /// also returns it for later layers; NeverAgain additionally saves the dialog's settings.
        /// Refusing with UseResultForAll marks the question refused for the rest of the batch,
        /// which makes OpenLayer stop at once when it comes up again.
        /// </summary>
        private void CoercionCase1(ref CoercionFlags autoFlags, ref CoercionFlags cancelFlags, ref CoercionFlags cflags, ref bool tryagain, CoercionException e, LayerRecord layer)
        {
            WarnReconcileCRS dialog = new WarnReconcileCRS(e.Flags, layer);
            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            bool? result = dialog.ShowDialog();

            // if accepted, set flag to skip exchanges of this type on subsequent opens
            if(result == true) {
                autoFlags |= e.Flags;
                if(dialog.UseResultForAll || dialog.NeverAgain) {
                    cflags |= e.Flags;
                }
                if (dialog.NeverAgain)
                {
                    SaveUpdatedUserSettings(dialog.KvpList);
                }

                tryagain = true;
            }
            // if denied, set cancelFlags so user is never again prompted on
            // subsequent opens during this batch
            else if(dialog.UseResultForAll) {
                    // A plain refusal leaves both masks alone, so a later layer in the same batch
                    // asks again.
                    cancelFlags |= e.Flags;
            }
        }

        /// <summary>
        /// Opens one or more Express Server layers picked in a dialog. The dialog's own MRU list is
        /// saved as soon as the user confirms, before any layer is opened, so servers typed in are
        /// remembered even if the open then fails.
        /// </summary>
        private void OpenExpressServerImageHandler(object sender, ExecutedRoutedEventArgs e)
        {
            OpenExpressServer dialog = new OpenExpressServer(appConfig.Default.ExpressServerCapabilitiesTimeout, false);

            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.MRUs = new MruList(appConfig.Default.OpenExpressServerDialogMRUs, appConfig.Default.MaxMruCount);
            bool? result = dialog.ShowDialog();

            if (result == true) {
                if (dialog.MRUs.Changed) {
                    appConfig.Default.OpenExpressServerDialogMRUs = dialog.MRUs.MruStrings;
                    appConfig.Default.Save();
                }

                LtiBackgroundWorker bw = new LtiBackgroundWorker();
                bw.DoWork += backgroundWorkerJob_OpenExpressServerImage;
                bw.WorkerReportsProgress = false;
                bw.WorkerSupportsCancellation = false;
                // The dialog's Layers list is passed whole, so all selected images open as one
                // batch sharing coercion answers.
                bw.Argument = dialog.Layers;

                LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Opening Express Server Layer");
                progress.ShowDialog();
                if (bw.Error == null && !bw.Cancelled)
                {
                    String errmsg = bw.Result as String;
                    if (errmsg != null)
                    {
                        Trace.TraceError(errmsg);
                        Messenger.Error(m_main, "Error Opening Layer", errmsg);
                    }
                }
            }
        }

        /// <summary>
        /// Worker side of the Express Server open; the first exception stops the batch and becomes
        /// the message shown by the handler.
        /// </summary>
        private void backgroundWorkerJob_OpenExpressServerImage(Object sender, DoWorkEventArgs e)
        {
            List<ExpressServerLayerRecord> esrList = e.Argument as List<ExpressServerLayerRecord>;
            try
            {
                OpenMultipleLayers(esrList);
            }
            catch (Exception exception)
            {
                string text = String.Format("Couldn't open Express Server layer: {0}", exception.Message);
                e.Result = text;
            }
        }

        /// <summary>
        /// Builds one WMS layer from the layers chosen in the dialog, combining their names and
        /// resolutions into a single request, then opens it on a worker. The dialog receives the
        /// map's WKT so it can offer a matching SRS.
        /// </summary>
        private void OpenWMSImageHandler(object sender, ExecutedRoutedEventArgs e)
        {	
            // Current results of open WMS dialog
			StringBuilder layerName = new StringBuilder();
			double minX = Double.MinValue;
			double minY = Double.MinValue;
			double maxX = Double.MaxValue;
			double maxY = Double.MaxValue;
            double? resx = null, resy = null;
            bool gotRes=false;

            // Reads the current map's WKT when the dialog is built, so the dialog sees the CRS at
            // that moment.
            OpenWMSDialog openDialog = new OpenWMSDialog(appConfig.Default.WmsCapabilitiesTimeout, m_main.DataModel.MapRecord.WKT);
            openDialog.Owner = m_main;
            openDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            openDialog.MRUs = new MruList(appConfig.Default.OpenWMSDialogMRUs, appConfig.Default.MaxMruCount);
            
            bool? result = openDialog.ShowDialog();
            
            if (result == true) {
                if (openDialog.MRUs.Changed) {
                    appConfig.Default.OpenWMSDialogMRUs = openDialog.MRUs.MruStrings;
                    appConfig.Default.Save();
                }

                BoundingBox newBB = null;
                // Each chosen layer contributes its name and a bounding box in the chosen SRS; a
                // layer with no usable box aborts the whole open before anything is added.
                foreach (LayerTagCollection tags in openDialog.Layers) 
                {
                    // Build up the combined layer name
                    if (layerName.Length != 0)
                    {
                        // Example: choosing roads then rivers gives the layer name "roads,rivers".
                        layerName.Append(',');
                    }
                    layerName.Append(tags.LayerName);
                    try {
                        List<TelveLix.GeoViewer.Library.BoundingBox> bb = tags.BoundingBoxes;
                        // First throws when no box has the chosen SRS, which sends control to the
                        // catch for the EPSG:4326 fallback.
                        newBB = bb.Where(n => n.SRS == openDialog.SRS).Select(n => n).First();                        
                    } 
                    catch(Exception ex) 
                    {
                        String epsg_4326 = "EPSG:4326";
                        // Only EPSG:4326 can fall back to the layer's lat/lon box; any other SRS
                        // without a box ends the handler with an error and opens nothing.
                        if(openDialog.SRS == epsg_4326) {
                                newBB =  new TelveLix.GeoViewer.Library.BoundingBox(tags.LatLonBoundingBox.maxx,tags.LatLonBoundingBox.maxy,tags.LatLonBoundingBox.minx,tags.LatLonBoundingBox.miny,null,null,epsg_4326);
                        } else {
                            string msg = String.Format("No BoundingBox found for layer {0}, SRS {1}{2}{3}",tags.LayerName,openDialog.SRS,Environment.NewLine,ex.Message);
                            Trace.TraceError(msg);
                            Messenger.Error(m_main, "Error Adding WMS Layer", msg);
                            return;
                        }
                    }     

                    // Compute the larger region given the existing results of the dialog
                    // and the next set of tags
                    minX = Math.Max(minX, newBB.maxx);
                    minY = Math.Max(minY, newBB.maxy);
                    maxX = Math.Min(maxX, newBB.minx);
                    maxY = Math.Min(maxY, newBB.miny);
                    // gotRes becomes true as soon as any layer lacks either resolution, and from
                    // then on resolution is ignored and sent as null.
                    if (!gotRes) // else we reached an agreement already!
                    {
                        if (newBB.resx == null || newBB.resy == null)
                            gotRes = true; // no decision, give-up now
                        else {
                            if (resx == null || resy == null)
                            {
                                resx = newBB.resx;
                                resy = newBB.resy;
                            }
                            else
                            {
                                // Keeps the smallest x resolution and the largest y resolution
                                // seen so far. Example: x values 0.5 then 0.3 give 0.3, and y
                                // values -0.5 then -0.3 give -0.3.
                                resx = Math.Min((double)resx, (double)newBB.resx);
                                resy = Math.Max((double)resy, (double)newBB.resy);
                            }
                        }
                    }
                }

                string serverAuthorityPath = openDialog.ServerAuthorityPath;
                string userParams = openDialog.UserParams;
                string layerNameStr = layerName.ToString();
                string format = openDialog.GetMapFormat;

                // The combined record uses the viewer's current background for areas the server
                // leaves empty.
                WMSLayerRecord layer = new WMSLayerRecord(
                    serverAuthorityPath, 
                    userParams, 
                    layerNameStr, 
                    format,
                    new TelveLix.GeoViewer.Library.BoundingBox(
                        minX,
                        minY,
                        maxX,
                        maxY,
                        (gotRes? null: resx),
                        (gotRes? null: resy),
                        openDialog.SRS),
                    m_commandDispatch.CMD_GetViewerImageBackground());

                LtiBackgroundWorker bw = new LtiBackgroundWorker();
                bw.DoWork += backgroundWorkerJob_OpenWMSImage;
                bw.WorkerReportsProgress = false;
                bw.WorkerSupportsCancellation = false;
                bw.Argument = layer;

                LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Opening WMS Layer");
                progress.ShowDialog();
                if (bw.Error == null && !bw.Cancelled)
                {
                    String errmsg = bw.Result as String;
                    if (errmsg != null)
                    {
                        Trace.TraceError(errmsg);
                        Messenger.Error(m_main, "Error Opening Layer", errmsg);
                    }
                }
                // The layer queued itself for the recent list if the add succeeded; this saves the
                // list only when it changed.
                SaveRecentImagesMRUs();

            }
        }

        /// <summary>
        /// Adds an OSM base layer on the worker thread. MissingWKT is pre-answered on top of the
        /// project flags, so the CRS picker never appears for this layer, and a fresh refusal mask
        /// is used since this is a single-layer open.
        /// </summary>
        private void backgroundWorkerJob_OpenOSMImage(Object sender, DoWorkEventArgs e)
        {
            TelveLix.GeoViewer.Library.OSMLayerRecord layer = e.Argument as TelveLix.GeoViewer.Library.OSMLayerRecord;
            try
            {
                CoercionFlags cancelflags = CoercionFlags.None;
                CoercionFlags userFlags = GetUserCoercionFlags() | CoercionFlags.MissingWKT;
                bool setZoomTo = !m_commandDispatch.Model.LayerManager.HasDisplayableLayer;

                // The return value is dropped because no later layer shares this batch.
                OpenLayer(layer, false, userFlags, ref cancelflags);
                if (setZoomTo) {
                   m_commandDispatch.CMD_ZoomToMap();
                }
            }
            catch (Exception exception)
            {
                String text = String.Format("Couldn't open OSM layer: {0}", exception.Message);
                e.Result = text;
            }
        }

        /// <summary>
        /// Worker side of a single WMS open: project coercion flags, a fresh refusal mask, and a
        /// zoom to the whole map when the map was empty beforehand.
        /// </summary>
        private void backgroundWorkerJob_OpenWMSImage(Object sender, DoWorkEventArgs e)
        {
            TelveLix.GeoViewer.Library.WMSLayerRecord layer = e.Argument as TelveLix.GeoViewer.Library.WMSLayerRecord;
            try {
                CoercionFlags cancelflags = CoercionFlags.None;
                CoercionFlags userFlags = GetUserCoercionFlags();
                bool setZoomTo = !m_commandDispatch.Model.LayerManager.HasDisplayableLayer;
                OpenLayer(layer, false, userFlags, ref cancelflags);
                if (setZoomTo) {
                    m_commandDispatch.CMD_ZoomToMap();
                }

            }
            catch (Exception exception)
            {
                String text = String.Format("Couldn't open WMS layer: {0}", exception.Message);
                e.Result = text;
            } 
        }

        /// <summary>
        /// Does nothing without a base layer, so callers can call it unconditionally before
        /// clearing or resetting the map.
        /// </summary>
        private void RemoveBasemap()
        {
            if(this.m_dataModel.LayerManager.BaseLayer == null)
                return;
    
            m_commandDispatch.CMD_RemoveBasemap();
                    
        }
    
        private void OpenBasemapImageHandler(object sender,ExecutedRoutedEventArgs e)
        {
            String links=appConfig.Default.Basemaps;
            XmlSerializer serializer = new XmlSerializer(typeof(LayerDescriptions));

            LayerDescriptions basemaps = (LayerDescriptions)serializer.Deserialize( new StringReader( links )); 
            // for the Basemap None layer
            LayerDescription basemapNone = new LayerDescription();
            basemapNone.DisplayName = "None";
            basemapNone.Description = "No basemap layer (remove existing basemap).";
            basemapNone.ResourcePath = string.Empty;
            basemaps.Insert(00,basemapNone);

            AddBasemapDialog dialog = new AddBasemapDialog(basemaps);
            dialog.Owner = sender as MainWindow;
            bool? result = dialog.ShowDialog();
            LtiBackgroundWorker bw = new LtiBackgroundWorker();
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = false;
            bw.Argument = null;
            if (result == true)
            {
                if(dialog.Layer.GetType().Equals(typeof(LayerDescription)) && dialog.Layer.DisplayName.Equals(basemapNone.DisplayName)) {
                    RemoveBasemap();
                    m_main.Viewer2D.Redraw();
                }
                else {
                    if(dialog.Layer.GetType().Equals(typeof(WMSLayerDescription)))
                    {
                        WMSLayerDescription wmsconfig=(WMSLayerDescription)dialog.Layer;
                        WMSLayerRecord wmslr = new WMSLayerRecord(wmsconfig.ResourcePath,
                                null, 
                                wmsconfig.combinedLayers, 
                                wmsconfig.Format,
                                new TelveLix.GeoViewer.Library.BoundingBox(
                                    (double)wmsconfig.bbNums[0],
                                    (double)wmsconfig.bbNums[1],
                                    (double)wmsconfig.bbNums[2],
                                    (double)wmsconfig.bbNums[3],
                                    wmsconfig.bbNums[4],
                                    wmsconfig.bbNums[5],
                                    wmsconfig.bbEpsg),
                                m_commandDispatch.CMD_GetViewerImageBackground());
                                wmslr.IsBaseLayer = true;
                                wmslr.Copyright = wmsconfig.Copyright;
                        bw.DoWork += backgroundWorkerJob_OpenWMSImage;
                        bw.Argument = wmslr;
                    } 
                    else if(dialog.Layer.GetType().Equals(typeof(OSMLayerDescription)))
                    {
                        OSMLayerDescription osmconfig=(OSMLayerDescription)dialog.Layer;
                        TelveLix.GeoViewer.Library.OSMLayerRecord osmlr = new TelveLix.GeoViewer.Library.OSMLayerRecord(
                            osmconfig.ResourcePath,
                            osmconfig.DisplayName,
                            osmconfig.Log2TileSize,
                            osmconfig.MaxLevel,
                            osmconfig.WKT);
                        osmlr.IsBaseLayer = true;
                        osmlr.Copyright = osmconfig.Copyright;
                        osmlr.ErrorCallback = new TelveLix.GeoViewer.Base.ErrorDelegate(m_commandDispatch.basemapConnectionFailure);
                        bw.Argument = osmlr;
                        bw.DoWork += backgroundWorkerJob_OpenOSMImage;
                    }
                    else if(dialog.Layer.GetType().Equals(typeof(FileLayerDescription)))
                    {
                        FileLayerDescription fileconfig=(FileLayerDescription)dialog.Layer;
                        string [] files = new string[] {fileconfig.ResourcePath};
                        FileLayerRecordCollection frlrc = new FileLayerRecordCollection(files, fileconfig.ReadWorldFiles, System.Windows.Media.Color.FromArgb(255,255,255,0), Types.VectorPenStyle.LTI_VECTORPENSTYLE_JOIN_ROUND);
                        frlrc.First().IsBaseLayer = true; 
                        frlrc.First().Copyright = fileconfig.Copyright; 
                        bw.Argument = frlrc;
                        bw.DoWork += backgroundWorkerJob_OpenLocalImage;
                    }
                    else if(dialog.Layer.GetType().Equals(typeof(ExpressServerLayerDescription)))
                    {
                        ExpressServerLayerDescription expserverconfig=(ExpressServerLayerDescription)dialog.Layer;
                        List<ExpressServerLayerRecord> esrList = new List<ExpressServerLayerRecord>();
                        ExpressServerLayerRecord expre = new ExpressServerLayerRecord(expserverconfig.ResourcePath, expserverconfig.Catalog,expserverconfig.ImageName,expserverconfig.IsSpatialIndex);
                        expre.IsBaseLayer = true;
                        expre.Copyright = expserverconfig.Copyright;
                        esrList.Add(expre);
                        bw.DoWork += backgroundWorkerJob_OpenExpressServerImage;
                        bw.Argument = esrList;
                    }

                    if(bw.Argument != null)
                    {
                        LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Opening WMS Layer");
                        progress.ShowDialog();
                        if (bw.Error == null && !bw.Cancelled)
                        {
                            String errmsg = bw.Result as String;
                            if (errmsg != null)
                            {
                                Trace.TraceError(errmsg);
                                Messenger.Error(m_main, "Error Opening Layer", errmsg);
                            }
                        }
                        SaveRecentImagesMRUs();
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the base layer: with none present it adds the first OSM description found in the
        /// Basemaps setting; otherwise it removes the current base layer, whatever kind it is. The
        /// Basemaps setting is parsed as XML each time, so edits to it apply on the next toggle.
        /// </summary>
        private void ToggleOpenStreetMapHandler(object sender,ExecutedRoutedEventArgs e)
        {
            if(this.m_dataModel.LayerManager.BaseLayer == null)
            {
                string links=appConfig.Default.Basemaps;
                 XmlSerializer serializer = new XmlSerializer(typeof(LayerDescriptions));
                LayerDescriptions basemaps = (LayerDescriptions)serializer.Deserialize( new StringReader( links )); 
                // Picks the first description that is an OSMLayerDescription; First throws if the
                // setting lists none.
                OSMLayerDescription osmconfig = (OSMLayerDescription)System.Linq.Enumerable.First<LayerDescription>(basemaps, (LayerDescription ld) =>
                {
                    return ((ld as OSMLayerDescription) != null);
                } );
                TelveLix.GeoViewer.Library.OSMLayerRecord osmlr = new TelveLix.GeoViewer.Library.OSMLayerRecord(osmconfig.ResourcePath, osmconfig.DisplayName ,osmconfig.Log2TileSize,osmconfig.MaxLevel,osmconfig.WKT);
                osmlr.IsBaseLayer = true;
                osmlr.Copyright = osmconfig.Copyright;
                // Connection failures of the tile source are reported through the dispatcher's
                // basemap failure callback rather than through this handler.
                osmlr.ErrorCallback = new TelveLix.GeoViewer.Base.ErrorDelegate(m_commandDispatch.basemapConnectionFailure);


                LtiBackgroundWorker bw = new LtiBackgroundWorker();
                bw.WorkerReportsProgress = false;
                bw.WorkerSupportsCancellation = false;
                bw.Argument = null;   
                bw.Argument = osmlr;
                bw.DoWork += backgroundWorkerJob_OpenOSMImage;

                LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Adding OpenStreetMap");
                progress.ShowDialog();
                // Worker faults and cancels return silently; only a message string in Result is
                // shown.
                if (bw.Error != null)
                {
                    return;
                }
                else if (bw.Cancelled)
                {
                    return;
                }
                String errmsg = bw.Result as String;
                if (errmsg != null)
                {
                    Trace.TraceError(errmsg);
                    Messenger.Error(m_main, "Error Opening Layer", errmsg);
                    return;
                }
            }
            else
            {
                // Redraw is called explicitly so the 2D view drops the removed base layer at once.
                RemoveBasemap();
                m_main.Viewer2D.Redraw();
            }
        }

        /// <summary>
        /// Opens one JPIP layer per source chosen in the dialog, all on one server and port, and
        /// records each as a URL in the JPIP MRU list. Both MRU lists of the shared view model are
        /// saved to settings only when the batch opens without error.
        /// </summary>
        private void OpenJPIPImageHandler(object sender, ExecutedRoutedEventArgs e)
        {
            OpenJPIPDialog openDialog = new OpenJPIPDialog(m_jpipVm);
            openDialog.Owner = m_main;
            openDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? result = openDialog.ShowDialog();

            if (result == true)
            {
                bool success = true;

                List<JPIPLayerRecord> jpipLayers = new List<JPIPLayerRecord>();
                foreach (string param in m_jpipVm.Sources)
                {
                    JPIPLayerRecord layer = new JPIPLayerRecord(m_jpipVm.Url,
                                m_jpipVm.Port, param, m_commandDispatch.layerConnectionFailure);
                    jpipLayers.Add(layer);

                    UriBuilder builder = new UriBuilder("http", m_jpipVm.Url, m_jpipVm.Port, param);
                    m_jpipVm.JpipMRUs.Add(builder.ToString());
                }
                LtiBackgroundWorker bw = new LtiBackgroundWorker();
                bw.DoWork += backgroundWorkerJob_OpenJPIPImage;
                bw.WorkerReportsProgress = false;
                bw.WorkerSupportsCancellation = false;
                bw.Argument = jpipLayers;

                LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Opening JPIP Layer");
                progress.ShowDialog();
                if (bw.Error != null)
                {
                    success = false;
                }
                else if (bw.Cancelled)
                {
                    success = false;
                }
                else
                {
                    String errmsg = bw.Result as String;
                    if (errmsg != null)
                    {
                        success = false;
                        Trace.TraceError(errmsg);
                        Messenger.Error(m_main, "Error Opening Layer", errmsg);
                    }
                }

                if (success)
                {
                    // Saving the Express Server MRU list here keeps settings in step with any
                    // change the JPIP dialog made through the shared view model.
                    appConfig.Default.RecentJpipMRUs = m_jpipVm.JpipMRUs.MruStrings;
                    appConfig.Default.OpenExpressServerDialogMRUs = m_jpipVm.ExpressServerMRUs.MruStrings;
                    appConfig.Default.Save();
                    SaveRecentImagesMRUs();
                }
            }
        }

        /// <summary>
        /// Refreshes the recent-images menu and writes the list to settings only when the list
        /// reports a change, so repeated calls after an unchanged open cost nothing.
        /// </summary>
        private void SaveRecentImagesMRUs()
        {
            if (m_main.RecentImageMrus.Changed) {
                m_main.UpdateRecentImagesMenuChildren(m_main.MenuRecentImages, m_main.RecentImageMrus);
                appConfig.Default.RecentImageMRUs = m_main.RecentImageMrus.MruStrings;
                appConfig.Default.Save();
            }
        }
        
        /// <summary>
        /// Worker side of the JPIP open; the first exception stops the batch and becomes the
        /// message shown by the handler.
        /// </summary>
        private void backgroundWorkerJob_OpenJPIPImage(Object sender, DoWorkEventArgs e)
        {
            List<JPIPLayerRecord> jpipList = e.Argument as List<JPIPLayerRecord>;
            try
            {
                OpenMultipleLayers(jpipList);
            }
            catch (Exception exception)
            {
                String text = String.Format("Couldn't open JPIP layer: {0}", exception.Message);
                e.Result = text;
            }
        }

        /// <summary>
        /// A virtual layer is added straight through CMD_AddLayer with the name from the dialog,
        /// bypassing OpenLayer and its CRS questions.
        /// </summary>
        private void AddVirtualLayerHandler(object sender, ExecutedRoutedEventArgs e)
        {
            AddGroupDialog dialog = new AddGroupDialog(m_dataModel);
            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                m_commandDispatch.CMD_AddLayer(new VirtualLayerRecord(dialog.LayerName));
            }
        }

        private void RemoveSelectedLayerHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing null leaves the choice of layers to the dispatcher; a false result shows one
            // generic error however many layers failed.
            bool result = m_commandDispatch.CMD_RemoveSelectedLayer(null);
            if (!result)
            {
                Messenger.Error(m_main, "Layer Management", "Error removing selected layers.");
            }
        }

        private void HideSelectedLayersHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.m_commandDispatch.CMD_HideSelectedLayers(null);
        }

        /// <summary>
        /// Re-checks the single-selection rule itself, because the command can be executed without
        /// its CanExecute being consulted.
        /// </summary>
        private void RenameLayerHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.m_dataModel.LayerManager.SelectedLayerList == null || this.m_dataModel.LayerManager.SelectedLayerList.Count != 1)
            {
                return;
            }
            LayerRecord layer = this.m_dataModel.LayerManager.SelectedLayerList[0];

            RenameLayerDialog dialog = new RenameLayerDialog(m_main, layer.Name, layer.IsFolder);

            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? result = dialog.ShowDialog();

            if (result.HasValue && result.Value)
            {
                m_commandDispatch.CMD_RenameLayer(layer, dialog.NewName);
            }
        }

        // load only from a .gvp
        private void LoadProjectHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // A modified project is offered for saving first: Cancel stops the load, OK saves, and
            // Don't Save goes on and discards the changes.
            if (this.m_dataModel.ProjectSettings.ProjectModified)
            {
                ConfirmationDialog.Result result = SaveModifiedProject(this.m_dataModel);
                if (result == ConfirmationDialog.Result.Cancel)
                {
                    return;
                }
                if (result == ConfirmationDialog.Result.OK)
                {
                    SaveProject();
                }
            }

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = "GeoViewer project (*.gvp)|*.gvp";

            if (dlg.ShowDialog().Value)
            {
                // The extension check is exact and case-sensitive, so a file named project.GVP is
                // rejected.
                if (Path.GetExtension(dlg.FileName) != ".gvp")
                {
                    Messenger.Error(m_main, "Incorrect File Name", "Project files must have the \".gvp\" extension.");
                    return;
                }
                LoadProjectFromFileName(dlg.FileName);
            }
        }

        /// <summary>
        /// Same save-before-replace sequence as LoadProjectHandler, then loads the path carried by
        /// the menu item's parameter.
        /// </summary>
        private void LoadMruProjectHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.m_dataModel.ProjectSettings.ProjectModified)
            {
                ConfirmationDialog.Result result = SaveModifiedProject(this.m_dataModel);
                if (result == ConfirmationDialog.Result.Cancel)
                {
                    return;
                }
                if (result == ConfirmationDialog.Result.OK)
                {
                    SaveProject();
                }
            }
            String mruString = e.Parameter as String;
            if (mruString != null)
            {
                LoadProjectFromFileName(mruString);
            }

        }
        /// <summary>
        /// Loads a project only when the dispatcher reports the file compatible or translatable. A
        /// file needing a newer client only warns and is not loaded; unreadable files show an error
        /// and are not loaded.
        /// </summary>
        public void LoadProjectFromFileName(string fileName)
        {
            // switch for version here
            bool isLegacy=false;

            switch(m_commandDispatch.CMD_ScriptVersionIsCompatible(fileName))
            {
                case ScriptCompatibility.NeedNewerClient:
                    Messenger.Warning("Incompatible Project Version", "The project file you are loading was created with a newer version of GeoViewer. Consider upgrading your version.");
                    break;
                case ScriptCompatibility.None:
                default:
                    Messenger.Error("Error Loading Project", "An error occurred reading the project file so it will not be loaded. We are sorry for the inconvenience.");
                    break;
                // A legacy file is announced, then loaded through the Compatible branch by the
                // goto, with isLegacy set so the loaded project can be marked modified.
                case ScriptCompatibility.Translated:
                    isLegacy=true;
                    Messenger.Message("Translating Legacy Project", "The project file you are loading was created with GeoViewer 5.5.0 or earlier and will be translated into memory but not saved." + Environment.NewLine + Environment.NewLine + "Use \"Save\" to replace the older version, or \"Save as\" to save a new version and retain the original.");
                    goto case ScriptCompatibility.Compatible;
                case ScriptCompatibility.Compatible:
                    {
                        bool loadSuccess = LoadProjectFromFileNameInBackground(fileName);
                        // Marking a translated project modified makes the next close, new or load
                        // prompt to save it in the current format.
                        if(loadSuccess)
                            if(isLegacy)
                                m_dataModel.ProjectSettings.ProjectModified=true;
                    }
                    break;                
            }
        }

        /// <summary>
        /// Clears the current project, then loads the file on a worker behind a progress dialog. On
        /// a reported load error the project is cleared again, so a half-loaded project never
        /// remains; on success the file goes to the recent projects list. Returns false only when
        /// the job reported an error string.
        /// </summary>
        public bool LoadProjectFromFileNameInBackground(string fileName)
        {
            bool retVal=true;
            // start clean
            m_commandDispatch.CMD_NewProject();
            
            LtiBackgroundWorker bw = new LtiBackgroundWorker();
            bw.DoWork += backgroundWorkerJob_LoadProject;
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = false;
            bw.Argument = fileName;
                
            LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Opening Project");
            progress.ShowDialog();
            // A worker fault or cancel skips both the error message and the MRU update and leaves
            // retVal true.
            if (bw.Error == null && !bw.Cancelled)
            {
                String errmsg = bw.Result as String;
                if (errmsg != null)
                {
                    retVal = false;
                    Trace.TraceError(errmsg);
                    Messenger.LargeError(m_main, "Error Loading Project", errmsg);

                    // reset to clean environment
                    m_commandDispatch.CMD_NewProject();
                }
                else
                {
                    AddFileToRecentProjectMrus(fileName);
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// CMD_LoadProject reports failure through its return value and out parameter; only that
        /// error text is passed back, so exceptions it throws reach the worker as a fault.
        /// </summary>
        private void backgroundWorkerJob_LoadProject(Object sender, DoWorkEventArgs e)
        {
            String fileName = e.Argument as String;
            String error;
            if (!m_commandDispatch.CMD_LoadProject(fileName, out error))
            {
                e.Result = error;
            }
        }

        /// <summary>
        /// The menu is rebuilt after every add, while settings are written only when the list
        /// reports a change.
        /// </summary>
        private void AddFileToRecentProjectMrus(string fileName)
        {
            m_main.RecentProjectMrus.Add(fileName);
            m_main.UpdateRecentProjectsMenuChildren(m_main.MenuRecentProjects, m_main.RecentProjectMrus);
            if (m_main.RecentProjectMrus.Changed) {
                appConfig.Default.RecentProjectMRUs = m_main.RecentProjectMrus.MruStrings;
                appConfig.Default.Save();
            }
        }

        /// <summary>
        /// Prompts to save a modified project, then clears in this order: base layer, geocode text,
        /// project contents, tree highlight.
        /// </summary>
        private void NewProjectHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.m_dataModel.ProjectSettings.ProjectModified)
            {
                ConfirmationDialog.Result result = SaveModifiedProject(this.m_dataModel);
                if (result == ConfirmationDialog.Result.Cancel)
                {
                    return;
                }
                if (result == ConfirmationDialog.Result.OK)
                {
                    SaveProject();
                }
            }

            RemoveBasemap();
            m_main.GeoCodeText.Text = "";
            m_commandDispatch.CMD_NewProject();
            m_main.TreeControlSupport.ClearLayerHighlight();
        }

        private void backgroundWorkerJob_NewProject(Object sender, DoWorkEventArgs e)
        {
            this.m_commandDispatch.CMD_NewProject();
        }

        /// <summary>
        /// Asks whether to save a modified project and returns Save, Don't Save or Cancel for the
        /// caller to act on. The do-not-ask checkbox is passed by ref, copied into the project
        /// settings and written to the saved user preferences on every call, whatever the answer.
        /// The method is static so callers holding only a DataModel can use it.
        /// </summary>
        public static TelveLix.GeoViewer.UI.ConfirmationDialog.Result SaveModifiedProject(DataModel dm)
        {
            MessageBoxShowAgain hideWarning = new MessageBoxShowAgain();
            bool doNotAsk = dm.ProjectSettings.SkipSavePrompt;
            ConfirmationDialog.Result response = Messenger.Confirmation("Modified Project", "Project is modified.  Save it?", "Save", "Don't Save", "Cancel", ref doNotAsk);
            dm.ProjectSettings.SkipSavePrompt = doNotAsk;
            // Starts from the full saved preference set so only SkipSavePrompt changes when the
            // set is written back.
            KVPDictionary tempSettingList = new KVPDictionary(UserPreferences.Default.TypedKvpCollection);
            tempSettingList["SkipSavePrompt"] = dm.ProjectSettings.SkipSavePrompt;
            UserPreferences.Default.TypedKvpCollection = tempSettingList.SeralizeToStringCollection();
            UserPreferences.Default.Save();
            return response;
        }

        private void SaveProjectHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SaveProject();
        }

        /// <summary>
        /// Saves to the project's current file, asking for a name first when the project has none.
        /// Cancelling that dialog saves nothing. A non-null string from CMD_SaveProject is an
        /// error; on success the file goes to the recent projects list.
        /// </summary>
        public void SaveProject()
        {
            String fileName = this.m_dataModel.ProjectSettings.ProjectFile;
            if (fileName == null)
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "GeoViewer project (*.gvp)|*.gvp|All files (*.*)|*.*";
                bool? result = dlg.ShowDialog();

                if (result.HasValue == false || result.Value == false)
                {
                    return;
                }

                fileName = dlg.FileName;
            }

            // PersistProjectSettings decides whether project settings are written into the file
            // along with the layers.
            String error = m_commandDispatch.CMD_SaveProject(fileName, appConfig.Default.PersistProjectSettings);

            if (error != null)
            {
                Messenger.Error("Save Project", error);
                return;
            }

            AddFileToRecentProjectMrus(fileName);

        }

        /// <summary>
        /// Always asks for a file name, even when the project already has one, and then follows the
        /// same save and MRU steps as SaveProject.
        /// </summary>
        private void SaveProjectAsHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Filter = "GeoViewer project (*.gvp)|*.gvp|All files (*.*)|*.*";

            bool? result = dlg.ShowDialog();

            if (result.HasValue == false || result.Value == false)
            {
                return;
            }

            String fileName = dlg.FileName;

            String error = m_commandDispatch.CMD_SaveProject(fileName, appConfig.Default.PersistProjectSettings);

            if (error != null)
            {
                Messenger.Error("Save Project", error);
                return;
            }

            AddFileToRecentProjectMrus(fileName);
        }


        private void ExitHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_main.Close();
        }

        /// <summary>
        /// Exports the current view: the dialog is seeded with the view's pixel size, and the
        /// chosen options go to a cancellable export job.
        /// </summary>
        private void ExportViewHandler(object sender, ExecutedRoutedEventArgs e)
        {
            LTIGeomIntDim dimensions = m_commandDispatch.CMD_GetViewDimensions();
            ExportDialog dlg = GetExportDialog(dimensions, PrintExportTarget.View, "View");

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                ExportControl control = dlg.GetControl();
                doExport(backgroundWorkerJob_ExportView, control.Options, "View", null);
            }
        }

        /// <summary>
        /// Worker side of a view export; any exception becomes the message that doExport shows as
        /// an error.
        /// </summary>
        private void backgroundWorkerJob_ExportView(Object sender, DoWorkEventArgs e)
        {
            ExportOptions options = e.Argument as ExportOptions;
            try
            {
                m_commandDispatch.CMD_ExportView(options);
            }
            catch (Exception exception)
            {
                e.Result = exception.Message;
            }
        }

        /// <summary>
        /// Same as the view export but seeded with the full map size, and the job exports the whole
        /// map.
        /// </summary>
        private void ExportMapHandler(object sender, ExecutedRoutedEventArgs e)
        {
            LTIGeomIntDim dimensions = m_commandDispatch.CMD_GetMapDimensions();
            ExportDialog dlg = GetExportDialog(dimensions, PrintExportTarget.Map, "Map");

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                ExportControl control = dlg.GetControl();
                doExport(backgroundWorkerJob_ExportMap, control.Options, "Map", null);
            }
        }

        private void backgroundWorkerJob_ExportMap(Object sender, DoWorkEventArgs e)
        {
            ExportOptions options = e.Argument as ExportOptions;
            try
            {
                m_commandDispatch.CMD_ExportMap(options);
            }
            catch (Exception exception)
            {
                e.Result = exception.Message;
            }
        }

        /// <summary>
        /// Given to BookmarksDialog as its export callback. The control is fetched before the
        /// dialog opens so a bookmark passed in appears already selected; without dimensions the
        /// dialog gets no preset size.
        /// </summary>
        private void ExportMyExtentHandler(Extent selectedExtent = null)
        {
            ExportDialog dlg = GetExportDialog(null, PrintExportTarget.Extent, "Bookmark");
            ExportControl control = dlg.GetControl();
            if (selectedExtent != null)
            {
                control.SelectedExtent = selectedExtent;
            }

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                doExport(backgroundWorkerJob_ExportMyExtent, control.Options, "Bookmark", null);
            }
        }

        /// <summary>
        /// Exports a bookmarked area through CMD_ExportArea; any exception becomes the error
        /// message.
        /// </summary>
        private void backgroundWorkerJob_ExportMyExtent(Object sender, DoWorkEventArgs e)
        {
            ExportOptions options = e.Argument as ExportOptions;
            try
            {
                m_commandDispatch.CMD_ExportArea(options);
            }
            catch (Exception exception)
            {
                e.Result = exception.Message;
            }
        }

        /// <summary>
        /// Builds an export dialog owned by the main window. The multispectral flag is read once
        /// here from the current layers, and width and height are preset only when dimensions are
        /// given.
        /// </summary>
        private ExportDialog GetExportDialog(LTIGeomIntDim? dimensions, PrintExportTarget target, String exportType)
        {
            bool multispectral = this.m_dataModel.LayerManager.IsMultispectral;
            ExportDialog dialog = new ExportDialog(multispectral, m_dataModel, m_main, target, m_commandDispatch);
            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Title = "Export " + exportType;
            if (dimensions.HasValue)
            {
                ExportControl control = dialog.GetControl();
                control.ImageWidth = dimensions.Value.width;
                control.ImageHeight = dimensions.Value.height;
            }
            return dialog;
        }

        /// <summary>
        /// Runs an export job behind a progress dialog with progress and cancellation.
        /// CMD_CancelExport is handed to the worker for cancellation, and the dispatcher's progress
        /// callback points at the worker only while the dialog is open. The outcome is shown in
        /// priority order: cancelled, then an error string in Result, then completed.
        /// </summary>
        private void doExport(Action<Object, DoWorkEventArgs> workCb,
            ExportOptions options, String exportType, Action<Object, RunWorkerCompletedEventArgs> doneCb = null)
        {
            LtiBackgroundWorker bw = new LtiBackgroundWorker(m_commandDispatch.CMD_CancelExport);
            // The job arrives as an Action, so it is wrapped in a delegate matching the DoWork
            // event type; the same is done for the optional completion callback.
            bw.DoWork += delegate(Object s, DoWorkEventArgs e) { workCb(s, e); };
            if (doneCb != null)
            {
                bw.RunWorkerCompleted += delegate(Object s, RunWorkerCompletedEventArgs e) { doneCb(s, e); };
            }
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.Argument = options;

            m_commandDispatch.setProgressReport(bw.ReportProgress);
            LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Exporting " + exportType);
            progress.ShowDialog();

            // Clearing the callback after the dialog closes keeps later dispatcher work from
            // reporting into a finished worker.
            m_commandDispatch.setProgressReport(null);
            // Reset after every export, whatever the outcome.
            m_dataModel.isEnabledGrid = false;
            if (bw.Cancelled)
            {
                Messenger.Message(m_main, "Export " + exportType, "Export cancelled");
            }
            else if (bw.Result != null)
            {
                Messenger.Error(m_main, "Error Exporting " + exportType, bw.Result.ToString());
            }
            else
            {
                Messenger.Message(m_main, "Export " + exportType, "Export completed");
            }
        }

        private void ExportResults(uint status)
        {

        }

        /// <summary>
        /// Prints the current view: the print dialog is seeded with the view's pixel size and the
        /// job runs through DoPrint.
        /// </summary>
        private void PrintViewHandler(object sender, ExecutedRoutedEventArgs e)
        {
            LTIGeomIntDim dim = m_commandDispatch.CMD_GetViewDimensions();
            PrintDialog dlg = GetPrintDialog(dim, PrintExportTarget.View, "Current View");

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                PrintOptions options = dlg.Options;
                DoPrint(backgroundWorkerJob_PrintView, options, "Current View");
            }
        }

        /// <summary>
        /// Worker side of printing the view; StatusException is turned into the error message for
        /// DoPrint.
        /// </summary>
        private void backgroundWorkerJob_PrintView(Object sender, DoWorkEventArgs e)
        {
            PrintOptions options = e.Argument as PrintOptions;
            try
            {
                m_commandDispatch.CMD_PrintView(options);
            }
            catch (StatusException exception)
            {
                e.Result = exception.Message;
            }
        }

        /// <summary>
        /// Same as printing the view, but seeded with the full map size and printing the whole map.
        /// </summary>
        private void PrintMapHandler(object sender, ExecutedRoutedEventArgs e)
        {
            LTIGeomIntDim dim = m_commandDispatch.CMD_GetMapDimensions();
            PrintDialog dlg = GetPrintDialog(dim, PrintExportTarget.Map, "Map");

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                PrintOptions options = dlg.Options;
                DoPrint(backgroundWorkerJob_PrintMap, options, "Map");
            }
        }

        private void backgroundWorkerJob_PrintMap(Object sender, DoWorkEventArgs e)
        {
            PrintOptions options = e.Argument as PrintOptions;
            try
            {
                m_commandDispatch.CMD_PrintMap(options);
            }
            catch (StatusException exception)
            {
                e.Result = exception.Message;
            }
        }

        /// <summary>
        /// Given to BookmarksDialog as its print callback; a bookmark passed in is preselected in
        /// the print dialog before it opens.
        /// </summary>
        private void PrintMyExtentHandler(Extent selectedExtent = null)
        {
            PrintDialog dlg = GetPrintDialog(null, PrintExportTarget.Extent, "Bookmark");
            if (selectedExtent != null)
            {
                dlg.SelectedExtent = selectedExtent;
            }

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                PrintOptions options = dlg.Options;
                DoPrint(backgroundWorkerJob_PrintExtent, options, "Bookmark");
            }
        }

        /// <summary>
        /// Prints a bookmarked area; any exception becomes the error message for DoPrint.
        /// </summary>
        private void backgroundWorkerJob_PrintExtent(Object sender, DoWorkEventArgs e)
        {
            PrintOptions options = e.Argument as PrintOptions;
            try
            {
                m_commandDispatch.CMD_PrintArea(options);
            }
            catch (Exception exception)
            {
                e.Result = exception.Message;
            }
        }

        /// <summary>
        /// Each call builds a fresh PrintDispatch over the 2D viewer and a new
        /// PrinterCommunication, so no printer state carries over between print dialogs.
        /// </summary>
        private PrintDialog GetPrintDialog(LTIGeomIntDim? dimensions, PrintExportTarget target, String title)
        {
            bool multispectral = this.m_dataModel.LayerManager.IsMultispectral;
            PrintDispatch dispatch = new PrintDispatch(m_commandDispatch, m_main.Viewer2D);
            PrinterCommunication communication = new PrinterCommunication();
            return new PrintDialog(multispectral, dispatch, communication, target, dimensions)
            {
                Owner = m_main, 
                WindowStartupLocation=WindowStartupLocation.CenterOwner, 
                Title="Print "+title,

            };


        }

        /// <summary>
        /// Runs a print job behind a progress dialog that can cancel it through CMD_CancelExport. A
        /// cancel takes priority over any error text and clears the dispatcher's interrupt state so
        /// the next export or print starts clean.
        /// </summary>
        private void DoPrint(Action<Object, DoWorkEventArgs> workCb, PrintOptions options, String title)
        {
            LtiBackgroundWorker bw = new LtiBackgroundWorker(m_commandDispatch.CMD_CancelExport);
            bw.DoWork += delegate(Object s, DoWorkEventArgs e) { workCb(s, e); };
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = true;
            bw.Argument = options;

            LtiBackgroundWorkerDialog dialog = new LtiBackgroundWorkerDialog(m_main, bw, "Printing " + title);
            dialog.ShowDialog();

            if (bw.Result != null && !bw.Cancelled)
            {
                Messenger.Error(m_main, "Error Printing " + title, bw.Result.ToString());
            }
            else if (bw.Cancelled)
            {
                Messenger.Message(m_main, "Print " + title, "Print cancelled.");
                m_commandDispatch.resetInterruptExport();
            }
            else
            {
                Messenger.Message(m_main, "Print " + title, "Print completed.");
            }
        }

        /// <summary>
        /// Saves the georeferencing preferences and, when the read-world-files setting changed or
        /// no longer holds a bool, runs the map CRS update on a worker, because that setting can
        /// change how already open layers are placed. The worker is started without a WKT argument,
        /// so CMD_ChangeMapCRS receives null.
        /// </summary>
        private void ProjectPreferencesHandler(object sender, ExecutedRoutedEventArgs e)
        {
            bool oldReadSetting = m_dataModel.ProjectSettings.ReadWorldFiles;

            GeoreferencingPreferencesDialog dialog = new GeoreferencingPreferencesDialog(m_dataModel);
            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Initialize();
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                SaveUpdatedUserSettings(dialog.KvpList);
                bool? newReadSetting = dialog.KvpList["ReadWorldFiles"] as bool?;
                // The lifted comparison already treats a missing value as a change; example: old
                // true and new false starts the update, old true and new true does not.
                if (newReadSetting != oldReadSetting || !newReadSetting.HasValue)
                {
                    LtiBackgroundWorker bw = new LtiBackgroundWorker();
                    bw.DoWork += backgroundWorkerJob_ChangeMapCRS;
                    bw.WorkerReportsProgress = false;
                    bw.WorkerSupportsCancellation = false;
                    if (newReadSetting.HasValue && newReadSetting.Value)
                    {
                        bw.Argument = null;
                    }
                    LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Updating Map Projection");
                    progress.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Saves the UI preferences, and marks the project modified only when the gradient min and
        /// max stored in the project changed, so a save prompt follows.
        /// </summary>
        private void UIPreferencesHandler(object sender, ExecutedRoutedEventArgs e)
        {
            UIPreferences dialog = new UIPreferences();
            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Initialize(m_dataModel);
            
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                SaveUpdatedUserSettings(dialog.KvpList);
                if (dialog.ProjectGradientMinMaxChanged)
                {
                    m_commandDispatch.CMD_SetProjectModified(true);
                }
            }
        }

        /// <summary>
        /// Worker side of a map CRS change. The argument is cast with as, so a missing or non-WKT
        /// argument reaches CMD_ChangeMapCRS as null; any exception becomes the error message.
        /// </summary>
        private void backgroundWorkerJob_ChangeMapCRS(Object sender, DoWorkEventArgs e)
        {
            WKT wkt = e.Argument as WKT;
            try
            {
                m_commandDispatch.CMD_ChangeMapCRS(wkt);
            }
            catch (Exception exception)
            {
                e.Result = exception.Message;
            }
        }

        /// <summary>
        /// Lets the user pick a new map CRS, starting from the map's current WKT or else the
        /// default CRS. The base layer is removed and the choice is persisted before compatibility
        /// is checked, so both stay in effect even if the change is then abandoned below.
        /// </summary>
        private void NewMapCRSHandler(object sender, ExecutedRoutedEventArgs e)
        {
            WKT wkt = m_dataModel.MapRecord.WKT;
            if (wkt == null) {
                wkt = ProjectSettings.SingletonInstance.DefaultCRS;
            }
            ChooseCRSDialog dialog = new ChooseCRSDialog(wkt, m_dataModel, false);
            dialog.Owner = m_main;
            dialog.WindowStartupLocation=WindowStartupLocation.CenterOwner;
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                if(m_dataModel.LayerManager.BaseLayer != null)
                    m_commandDispatch.CMD_RemoveBasemap();
                
                SaveProjectionSettings(dialog);
                WKT newWKT = dialog.WKT;
                // Layers that cannot be shown in the new CRS must be removed before the change:
                // declining keeps the old CRS, and a failed removal stops with an error.
                List<IncompatibleLayer> incompatibleLayers = m_commandDispatch.CMD_FindIncompatibleLayers(newWKT);
                if(incompatibleLayers.Count > 0)
                {
                    NewMapCRS newCrsDialog = new NewMapCRS(m_main,incompatibleLayers);
                    
                    bool? answer = newCrsDialog.ShowDialog();

                    if(answer == true)
                    {
                        List<LayerRecord> removeLayers = new List<LayerRecord>();
                        foreach( IncompatibleLayer inCompatLayer in incompatibleLayers) {
                            removeLayers.Add(inCompatLayer.Layer);
                        }
                        if(! m_commandDispatch.CMD_RemoveLayers(removeLayers))
                        {
                            Messenger.Error("Can Not Change Map CRS", "Could not remove one or more incompatible layers.");
                            return;
                        }
                    }
                    else //do not change map CRS.
                    {
                        return;
                    }
                }
                // The change itself runs on a worker; its Result is read whatever the worker's
                // state, and a message string there is shown as the error.
                LtiBackgroundWorker bw = new LtiBackgroundWorker();
                bw.DoWork += backgroundWorkerJob_ChangeMapCRS;
                bw.WorkerReportsProgress = false;
                bw.WorkerSupportsCancellation = false;
                bw.Argument = dialog.WKT;

                LtiBackgroundWorkerDialog progress = new LtiBackgroundWorkerDialog(m_main, bw, "Updating Map Projection");
                progress.ShowDialog();
                String errmsg = bw.Result as String;
                if (errmsg != null)
                {
                    Trace.TraceError(errmsg);
                    Messenger.Error(m_main, "Error Updating Map Projection", errmsg);
                }
            }
        }

        private void Refresh3DHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads the 3D view at its home position.
            this.m_main.Image3DSupport.Action_Load(NavigationTarget.Home);
        }

        /// <summary>
        /// Applies changed settings in two places: the current project's settings and the saved
        /// user preferences. The saved set is loaded whole and only the given keys are added or
        /// replaced, so other stored preferences survive. Example: saving only ShowTipsAndTricks
        /// leaves SkipSavePrompt as it was on disk.
        /// </summary>
        private void SaveUpdatedUserSettings(KVPDictionary settings)
        {
            m_dataModel.ProjectSettings.SetProjectSettings(settings);
            KVPDictionary tempSettingList = new KVPDictionary( UserPreferences.Default.TypedKvpCollection );
            Object val;
            foreach (String key in settings.Keys)
            {
                if(settings.TryGetValue(key, out val)) {
                    tempSettingList.AddOrReplace(key, val);
                } else {
                    Trace.TraceError("Did not find '{0}' in project settings", key);
                }
            }
            UserPreferences.Default.TypedKvpCollection = tempSettingList.SeralizeToStringCollection();
            UserPreferences.Default.Save();
        }

        private void HelpHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // A null help path means no help file was found at startup of the host, and the user
            // gets an error instead of a launch.
            string helpFile=HostEnvironment.HelpFile;
            if (helpFile != null)
            {
                System.Diagnostics.Process.Start(helpFile);
            }
            else
            {
                Messenger.Error(m_main, "Help Not Available", "Help system not available -- possible installation error.");
            }
        }

        /// <summary>
        /// With overrideUserPreferences false the dialog appears only when the preference says so;
        /// with true it always appears. The preference is saved only when the user changed the
        /// show-at-startup checkbox.
        /// </summary>
        public void ShowTipsAndTricks(bool overrideUserPreferences)
        {
            if (overrideUserPreferences || m_dataModel.ProjectSettings.ShowTipsAndTricks)
            {
                TipsAndTricksDialog dialog = new TipsAndTricksDialog();
                dialog.Owner = m_main;
                dialog.ShowAtStartup = m_dataModel.ProjectSettings.ShowTipsAndTricks;

                dialog.ShowDialog();

                if (dialog.ShowAtStartup != m_dataModel.ProjectSettings.ShowTipsAndTricks)
                {
                    KVPDictionary optionList = new KVPDictionary();
                    optionList.Add("ShowTipsAndTricks", dialog.ShowAtStartup);
                    SaveUpdatedUserSettings(optionList);
                }
            }
        }

        private void TipsAndTricksHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ShowTipsAndTricks(true);
        }

        private void GeoViewerSupportHandler(object sender, ExecutedRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/support/geoviewer-pro");
        }

        private void LizardLogoHandler(object sender, ExecutedRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }

        private void AboutHandler(object sender, ExecutedRoutedEventArgs e)
        {
            About dialog = new About();
            dialog.Owner = m_main;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            dialog.ShowDialog();
        }

        private void SystemInfoHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SystemInfoDialog dlg = new SystemInfoDialog(m_main);
            dlg.ShowDialog();
        }

        private void LicensingHandler(object sender, ExecutedRoutedEventArgs e)
        {
            LicensingDialog dlg = new LicensingDialog(m_main);
            dlg.ShowDialog();
        }

        private void UIModePanHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_PAN);
        }

        private void UIModeZoomInHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_ZOOMIN);
        }

        private void UIModeZoomOutHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_ZOOMOUT);
        }

        /// <summary>
        /// Smooth zoom uses the ZOOMIN100 viewer action rather than a separate mode.
        /// </summary>
        private void UIModeSmoothZoomHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_ZOOMIN100);
        }

        private void UIModeOrbitHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_ORBIT);
        }

        private void ZoomToMapHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_ZoomToMap();
        }

        /// <summary>
        /// Zooms to a single point typed as northing then easting, separated by spaces, commas or
        /// tabs.
        /// </summary>
        private void ZoomToCustomHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomToCustom dlg = new ZoomToCustom();
            dlg.Owner = m_main;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.Title = "Zoom to Coordinates";
            dlg.DataContext = m_dataModel;

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                char[] delimiters = new char[] {' ', ',', '\t'};
                string[] parts = dlg.CoordinatesTextBox.Text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                LTIGeomDblBBox bbox = new LTIGeomDblBBox();
                // Example: "4500000, 350000" gives northing 4500000 as both yMin and yMax and
                // easting 350000 as both xMin and xMax, a zero-size box at that point. Extra
                // numbers are ignored; fewer than two, or any that fail to parse, show the error.
                if (parts.Length >= 2 && (Double.TryParse(parts[1], out bbox.xMin) && Double.TryParse(parts[1], out bbox.xMax) &&
                    Double.TryParse(parts[0], out bbox.yMin) && Double.TryParse(parts[0], out bbox.yMax)))
                {
                    m_commandDispatch.CMD_ZoomToCustom(bbox);
                }
                else
                {
                    String text = String.Format("Could not parse '{0}'.  Specify the 'Zoom To' coordinates as two decimal numbers:  Northing and Easting.", dlg.CoordinatesTextBox.Text);
                    Messenger.Error("Invalid 'Zoom To' Coordinates", text);
                }
            }
        }

        /// <summary>
        /// Keeps one layer controls window: it is created and shown the first time, made visible
        /// again when hidden, and focused otherwise.
        /// </summary>
        private void ShowLayerControlsHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_layerControls == null) {
                m_layerControls = new LayerControls(m_main, m_dataModel, m_commandDispatch);
                m_layerControls.Show();
            }
            else if (m_layerControls.Visibility == Visibility.Hidden) {
                m_layerControls.Visibility = Visibility.Visible;
            }
            else {
                m_layerControls.Focus();
            }
        }

        private void UIModeMeasurementHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_MEASURE);
            // When the current measurement is sealed, the mode moves on to editing its control
            // points instead of starting a new measurement.
            if (m_main.MeasurementOverlay.Sealed)
            {
                m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_MEAOBJ_MOVE_CONTROLPOINT);
            }
        }

        private void UIModeInspectHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_INSPECT);
        }
        private void UIModeSelectionHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Selection starts an area selection on the overlay rather than setting a viewer mode.
            m_main.SelectionOverlay.startSelectArea();
        }

        private void RemoveAllLayersHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The base layer is removed first, so the clear leaves the map fully empty.
            RemoveBasemap();
            m_commandDispatch.CMD_RemoveAllLayers();
        }

        /// <summary>
        /// Selects the topmost layer under the last right-click. The stored point is in viewer
        /// pixels, truncated to whole pixels and converted to map coordinates before the hit test;
        /// nothing changes when no layer lies there or there is no 2D viewer.
        /// </summary>
        private void SelectLayerHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_main.Viewer2D != null)
            {
                Point p = m_dataModel.LastRightMousePosition;
                LayerRecord layerRecord = m_main.Viewer2D.FindTopmostLayerUnderPoint(m_main.Viewer2D.viewerToGeoPos((new LTIGeomIntPoint((int)p.X ,(int)p.Y))));
                if (layerRecord != null)
                {
                    m_dataModel.LayerManager.Layers.SetSelection(layerRecord);
                }
            }
        }

        /// <summary>
        /// Uses the same right-click hit test as SelectLayerHandler and shows metadata for that one
        /// layer only, without changing the selection.
        /// </summary>
        private void SingleLayerMetadataHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_main.Viewer2D != null)
            {
                Point p = m_dataModel.LastRightMousePosition;
                LayerRecord layerRecord = m_main.Viewer2D.FindTopmostLayerUnderPoint(m_main.Viewer2D.viewerToGeoPos((new LTIGeomIntPoint((int)p.X,(int)p.Y))));
                if (layerRecord != null)
                {
                    List<LayerRecord> layers = new List<LayerRecord>();
                    layers.Add(layerRecord);
                    OpenLayerMetadataDialog(layers);
                }
            }
        }

        private void LayerMetadataHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_dataModel.LayerManager.SelectedLayerList.Count == 0)
            {
                return;
            }
            List<LayerRecord> concreteLayers = new List<LayerRecord>();
            // Virtual layers in the selection are expanded into the concrete layers they hold, so
            // the dialog lists real images only.
            CommandDispatch.expandVirtualLayers(m_dataModel.LayerManager.SelectedLayerList, ref concreteLayers);
            OpenLayerMetadataDialog(concreteLayers);
        }

        private void OpenLayerMetadataDialog(List<LayerRecord> concreteLayers)
        {
            LayerMetadataDialog dlg = new LayerMetadataDialog(m_main, concreteLayers);
            dlg.Owner = m_main;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Edits vector style on the active layer, starting from its current color and style;
        /// nothing is applied unless the dialog returns true.
        /// </summary>
        private void VectorLayerSettingsHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_dataModel.LayerManager.ActiveLayer == null)
            {
                return;
            }

            VectorLayerSettingsDialog dlg = new VectorLayerSettingsDialog();
            dlg.Owner = m_main;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.VectorColor = m_dataModel.LayerManager.ActiveLayer.VectorColor;
            dlg.VectorStyle = m_dataModel.LayerManager.ActiveLayer.VectorStyle;

            bool? result = dlg.ShowDialog();

            if (result.HasValue && result.Value)
            {
                m_commandDispatch.CMD_SetVectorStyle(m_dataModel.LayerManager.ActiveLayer, dlg.VectorColor, dlg.VectorStyle);
            }
        }

        private void ZoomToLayersHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_ZoomToLayers(m_dataModel.LayerManager.SelectedLayerList);
        }

        private void ZoomToLayerUnderLastRightMouseHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_commandDispatch.CMD_ZoomToLayerUnderLastRightMouse();
        }


        /// <summary>
        /// Creates the bookmarks window on first use, handing it the shared bookmark list and the
        /// export and print callbacks. A null e creates the window without showing it, which
        /// AddExtentHandler relies on.
        /// </summary>
        private void MyExtentsHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_bookmarksdialog == null)
            {
                BookmarksDispatch dispatch = new BookmarksDispatch(m_main, m_commandDispatch, m_dataModel, m_bookmarks);
                m_bookmarksdialog = new BookmarksDialog(dispatch, ExportMyExtentHandler, PrintMyExtentHandler);
                m_bookmarksdialog.Owner = m_main;
            }

            if (!m_bookmarksdialog.IsVisible && e != null)
            {
                m_bookmarksdialog.Show();
            }
        }

        /// <summary>
        /// Ensures the bookmarks window exists, without showing it, then starts adding an extent by
        /// area selection through its control.
        /// </summary>
        private void AddExtentHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_bookmarksdialog == null)
            {
                MyExtentsHandler(sender, null);
            }
            m_bookmarksdialog.BookmarksControl.AddExtentBySelection(); 
        }

        private void ZoomToExtentHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be an Extent in latitude and longitude; its box is
            // converted to the map's region before zooming.
            Extent extent = e.Parameter as Extent;
            LTIGeomDblBBox bbox = m_commandDispatch.CMD_LatLonToGeoRegion(extent.BBox());
            m_commandDispatch.CMD_ZoomToCustom(bbox);
        }


        private void ClearMeasurementHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_main.MeasurementOverlay.Clear();
        }

        /// <summary>
        /// Each status bar toggle flips one project setting, so repeated execution alternates the
        /// field on and off.
        /// </summary>
        private void ToggleStatusCRSHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_dataModel.ProjectSettings.ShowCRS = !m_dataModel.ProjectSettings.ShowCRS;
        }

        private void ToggleStatusLatLongHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_dataModel.ProjectSettings.ShowLatLong = !m_dataModel.ProjectSettings.ShowLatLong;
        }

        private void ToggleStatusMGRSHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_dataModel.ProjectSettings.ShowMGRS = !m_dataModel.ProjectSettings.ShowMGRS;
        }

        private void ToggleStatusNativeHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_dataModel.ProjectSettings.ShowNative = !m_dataModel.ProjectSettings.ShowNative;
        }

        private void ToggleStatusPixelsHandler(object sender, ExecutedRoutedEventArgs e)
        {
            m_dataModel.ProjectSettings.ShowPixels = !m_dataModel.ProjectSettings.ShowPixels;
        }

        #region Command Can Execute Handlers

        private void IsSelectionSetNonempty(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables the command when at least one layer or folder is selected.
            e.CanExecute = (this.m_dataModel.LayerManager.SelectedLayerList.Count > 0);
        }

        private void IsSelectionSetSingle(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.m_dataModel.LayerManager.SelectedLayerList.Count == 1);
        }

        private void IsSelectionSetNonemptyAndLayersOnly(object sender, CanExecuteRoutedEventArgs e)
        {
            // precondition checks
            e.CanExecute = false;
            bool hasLayers = false;
            bool hasFolders = false;

            // set can-execute if setting is nonempty and none of its members is a folder
            if (this.m_dataModel.LayerManager.SelectedLayerList.Count > 0)
            {
                foreach (LayerRecord lr in this.m_dataModel.LayerManager.SelectedLayerList)
                {
                    if (lr.IsFolder)
                    {
                        hasFolders = true;
                    }
                    else
                    {
                        hasLayers = true;
                    }
                }
            }

            e.CanExecute = hasLayers && !hasFolders;
        }

        /// <summary>
        /// Despite the loop's guard, the result is true when nothing is selected, because only a
        /// selected folder sets it false.
        /// </summary>
        private void IsSelectionSetNoGroups(object sender, CanExecuteRoutedEventArgs e)
        {
            // precondition checks
            e.CanExecute = false;
            bool hasFolders = false;

            // set can-execute if setting is nonempty and none of its members is a folder
            if (this.m_dataModel.LayerManager.SelectedLayerList.Count > 0)
            {
                foreach (LayerRecord lr in this.m_dataModel.LayerManager.SelectedLayerList)
                {
                    if (lr.IsFolder)
                    {
                        hasFolders = true;
                    }
                }
            }

            e.CanExecute = !hasFolders;
        }

        /// <summary>
        /// Enabled only for exactly one selected layer whose source format the format table classes
        /// as vector.
        /// </summary>
        private void IsSelectionSetSingleVectorLayer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.m_dataModel.LayerManager.SelectedLayerList.Count == 1 && FormatSupport.IsVector(this.m_dataModel.LayerManager.SelectedLayerList[0].SourceFormat))
            {
                e.CanExecute = true;
            }
        }

        private void IsSelectionSetSingleNonVectorOrLidarLayer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.m_dataModel.LayerManager.SelectedLayerList.Count == 1 && FormatSupport.IsVector(this.m_dataModel.LayerManager.SelectedLayerList[0].SourceFormat) == false && this.m_dataModel.LayerManager.SelectedLayerList[0].IsFolder == false && this.m_dataModel.LayerManager.SelectedLayerList[0].IsLidar == false)
            {
                e.CanExecute = true;
            }
        }

        private void HasAtLeastOneItem(object sender, CanExecuteRoutedEventArgs e)
        {
            // Counts all layers in the manager, so the command is enabled even when none of them
            // is displayable.
            e.CanExecute = this.m_main.DataModel.LayerManager.NumLayers > 0;
        }

        private void HasDisplayableLayer(object sender, CanExecuteRoutedEventArgs e)
        {
            // A base layer alone is enough to enable the command.
            e.CanExecute = this.m_main.DataModel.LayerManager.HasDisplayableLayer || this.m_main.DataModel.LayerManager.BaseLayer != null;
        }

        private void HasMeasurementData(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.m_main.MeasurementOverlay.Points.Count > 0;
        }

        private void HasDisplayableLayerAndActiveViewerIs2D(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same content test as HasDisplayableLayer, and the active viewer must also be the 2D
            // one.
            e.CanExecute = (this.m_main.DataModel.LayerManager.HasDisplayableLayer || this.m_main.DataModel.LayerManager.BaseLayer != null) && this.m_main.DataModel.ActiveViewer == LTIViewerType.LTI_VIEWERTYPE_2D;
        }
        
        private void HasDisplayableLayerAndActiveViewerIs3D(object sender, CanExecuteRoutedEventArgs e)
        {
            // A base layer alone does not count here; the 3D viewer needs a displayable layer of
            // its own.
            e.CanExecute = this.m_main.DataModel.LayerManager.HasDisplayableLayer && this.m_main.DataModel.ActiveViewer == LTIViewerType.LTI_VIEWERTYPE_3D;
        }
        private void CanDoBandOperations(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.m_main.DataModel.ActiveViewer == LTIViewerType.LTI_VIEWERTYPE_3D || this.m_dataModel.LayerManager.SelectedLayerList.Count == 0) {
                e.CanExecute = false;
                return;
            }


            int numBands = 0;
            bool hasAlpha = false;
            foreach (LayerRecord lr in this.m_dataModel.LayerManager.SelectedLayerList.ToArray()) {
                if (lr.IsFolder || lr.IsLidar || lr.IsVector) {
                    e.CanExecute = false;
                    return;
                } else if (numBands == 0) {
                    numBands = lr.Image.NumBands;
                    hasAlpha = lr.Image.HasAlphaBand;
                } else if (lr.Image.NumBands != numBands || lr.Image.HasAlphaBand != hasAlpha) {
                    e.CanExecute = false;
                    return;
                }
                switch(lr.Image.ColorSpace) {
                    case LTIColorSpace.LTI_COLORSPACE_MAP:
                    case LTIColorSpace.LTI_COLORSPACE_BINARY:
                    case LTIColorSpace.LTI_COLORSPACE_BINARY_ALPHA:
                        e.CanExecute = false;
                        return;
                }
            }
            e.CanExecute = true;
            return;
        }
        #endregion
    }
}
