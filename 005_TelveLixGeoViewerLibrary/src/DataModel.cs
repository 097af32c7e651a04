/*
 * Holds the viewer's UI state: the layer tree, map record, command stack, project settings, mouse
 * position, magnification limits, UI mode, gradient range and a grid definition. Properties write
 * through the base helper's SetComparable or SetPoint, passing the property name for change
 * notification; the WPF Dispatcher given to the constructor goes both to the base and to the child
 * models. The constructor only sets defaults, and Initialize must then be called; it resets the
 * children and overwrites several of those defaults. Grid values are stored rounded to four
 * decimals and can be projected into image or viewer pixel space through a viewer. Save writes the
 * state as a script of commands.
 */
using System.Windows;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Threading;
using TelveLix.LidarViewerLib;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
    /// <summary>
    /// Interface that defines all the side effects over a given state for a method (non const)
    /// </summary>
    public class DataModel : NotifyPropertyChangedHelper, GridDefinitionInterface, IEquatable<GridDefinitionInterface>, IDataModel, INotifyPropertyChanged
    {
        #region Members
            /// <summary>
            /// The four child models are created in the constructor and exposed through read-only
            /// properties, so callers share these instances and cannot replace them.
            /// </summary>
            LayerTreeManager m_layerTree = null;
            MapRecord m_mapRecord = null;
            CommandStack m_commandStack = null;
            ProjectSettings m_projectSettings = null;
            /// <summary>
            /// The remaining fields back the notifying properties below. Set them through those
            /// properties rather than directly, or bound UI will not hear of the change.
            /// </summary>
            LTIViewerAction m_currentUIMode;
            Point m_mousePosition;
            Point m_lastRightMousePosition;
            double m_magnification;
            double m_minImageStageMag;
            double m_maxImageStageMag;
            bool m_doAutoHome;
            LTIViewerType m_activeViewer;
            BoundingBox3 m_curr2DBbox;
            bool m_isLicensed = false;
            GradientData m_gradientRange;

            /// <summary>
            /// Grid definition in native map units, read and written through the
            /// GridDefinitionInterface properties below.
            /// </summary>
            bool m_isEnabledGrid = false;
            uint m_xNumTilesGrid;
            uint m_yNumTilesGrid;
            double m_xIntervalGrid;
            double m_yIntervalGrid;
            double m_xMinGrid = 0.0;
            double m_xMaxGrid;
            double m_yMinGrid = 0.0;
            double m_yMaxGrid;
        #endregion Members


        #region Constructors
        /// <summary>
        /// Starts in pan mode at magnification 0.5 with the mouse at (-1,-1). Initialize later
        /// changes the mode to zoom in and MinMapMag to 0.0; m_minImageStageMag is left at the
        /// language default of 0 here.
        /// </summary>
        public DataModel(Dispatcher dispatcher, KVPDictionary userPreferences)
            : base(dispatcher)
        {
            m_layerTree = new LayerTreeManager(dispatcher);
            m_mapRecord = new MapRecord(dispatcher);
            m_commandStack = new CommandStack();
            m_projectSettings = new ProjectSettings(dispatcher, userPreferences);
            m_currentUIMode = LTIViewerAction.LTI_VIEWER_ACTION_PAN;
            m_magnification = 0.5;
            m_maxImageStageMag = 2;
            m_mousePosition = new Point(-1.0, -1.0);
            m_activeViewer = LTIViewerType.VIEWER_TYPE_2D;
            m_curr2DBbox = new BoundingBox3();
            m_gradientRange = new GradientData();
            m_isLicensed = false;
        }
        #endregion Constructors
        #region Methods

        #region GridDefinitionInterface Methods
        public bool isEnabledGrid
        {
            get
            {
                return m_isEnabledGrid;
            }
            set
            {
                // The name string must match the property name exactly, or WPF bindings listening
                // for this property will not refresh.
                SetComparable<bool>(ref m_isEnabledGrid, value, "isEnabledGrid");
            }
        }
        public uint xNumTilesGrid
        {
            get
            {
                return m_xNumTilesGrid;
            }
            set
            {
                SetComparable<uint>(ref m_xNumTilesGrid, value, "xNumTilesGrid");
            }
        }
        public uint yNumTilesGrid
        {
            get
            {
                return m_yNumTilesGrid;
            }
            set
            {
                SetComparable<uint>(ref m_yNumTilesGrid, value, "yNumTilesGrid");
            }
        }

        /// <summary>
        /// Fixed at Native with no setter. Equals therefore never matches a grid in pixel units,
        /// such as one built by toImageCoords.
        /// </summary>
        public UnitConversion.Unit intervalUnitGrid
        {
            get
            {
                return UnitConversion.Unit.Native;
            }
        }
        public double xIntervalGrid
        {
            get
            {
                return m_xIntervalGrid;
            }
            set
            {
                // Values are rounded to four decimals before they are stored. Writing 12.345678
                // stores 12.3457, so a read can differ from what was written, and Equals compares
                // the rounded value.
                SetComparable<double>(ref m_xIntervalGrid, Math.Round(value, 4), "xIntervalGrid");
            }
        }
        public double yIntervalGrid
        {
            get
            {
                return m_yIntervalGrid;
            }
            set
            {
                SetComparable<double>(ref m_yIntervalGrid, Math.Round(value, 4), "yIntervalGrid");
            }
        }

        public double xMinGrid
        {
            get
            {
                return m_xMinGrid;
            }
            set
            {
                SetComparable<double>(ref m_xMinGrid, Math.Round(value, 4), "xMinGrid");
            }
        }
        public double xMaxGrid
        {
            get
            {
                return m_xMaxGrid;
            }
            set
            {
                SetComparable<double>(ref m_xMaxGrid, Math.Round(value, 4), "xMaxGrid");
            }
        }
        public double yMinGrid
        {
            get
            {
                return m_yMinGrid;
            }
            set
            {
                SetComparable<double>(ref m_yMinGrid, Math.Round(value, 4), "yMinGrid");
            }
        }
        public double yMaxGrid
        {
            get
            {
                return m_yMaxGrid;
            }
            set
            {
                SetComparable<double>(ref m_yMaxGrid, Math.Round(value, 4), "yMaxGrid");
            }
        }

        /// <summary>
        /// Maps three native points through geoToImagePos at magnification 1.0: the min corner, the
        /// max corner, and the min corner moved by one interval. The interval is the absolute pixel
        /// distance between the first and third points. For example, with xMin 100 and xInterval
        /// 10, if native 100 maps to image x 0 and native 110 to image x 20, xIntervalGrid becomes
        /// 20. The enable flag and tile counts are copied unchanged.
        /// </summary>
        public GridDefinitionInterface toImageCoords(IViewer2D viewer)
        {
            GridDefinition g = new GridDefinition();

            g.intervalUnitGrid = UnitConversion.Unit.Pixels;
            g.isEnabledGrid = this.isEnabledGrid;
            g.xNumTilesGrid = this.xNumTilesGrid;
            g.yNumTilesGrid = this.yNumTilesGrid;

            LTIGeomDblPoint native = new LTIGeomDblPoint(this.xMinGrid, this.yMinGrid);
            LTIGeomDblPoint native2 = new LTIGeomDblPoint(this.xMaxGrid, this.yMaxGrid);
            LTIGeomDblPoint native3 = new LTIGeomDblPoint(this.xMinGrid + this.xIntervalGrid, this.yMinGrid + this.yIntervalGrid);

            LTIGeomDblPoint image = viewer.geoToImagePos(native, 1.0);
            LTIGeomDblPoint image2 = viewer.geoToImagePos(native2, 1.0);
            LTIGeomDblPoint image3 = viewer.geoToImagePos(native3, 1.0);

            g.xMinGrid = Math.Min(image.x, image2.x);
            g.yMinGrid = image.y;
            g.xMaxGrid = image2.x;
            g.yMaxGrid = image2.y;
            g.xIntervalGrid = Math.Abs(image3.x - image.x);
            g.yIntervalGrid = Math.Abs(image3.y - image.y);

            return g;
        }
        /// <summary>
        /// Same projection as the overload above, but at the caller's magnification, so pixel
        /// intervals scale with mag.
        /// </summary>
        public GridDefinitionInterface toImageCoords(IViewer2D viewer, double mag)
        {
            GridDefinition g = new GridDefinition();

            g.intervalUnitGrid = UnitConversion.Unit.Pixels;
            g.isEnabledGrid = this.isEnabledGrid;
            g.xNumTilesGrid = this.xNumTilesGrid;
            g.yNumTilesGrid = this.yNumTilesGrid;

            LTIGeomDblPoint native = new LTIGeomDblPoint(this.xMinGrid, this.yMinGrid);
            LTIGeomDblPoint native2 = new LTIGeomDblPoint(this.xMaxGrid, this.yMaxGrid);
            LTIGeomDblPoint native3 = new LTIGeomDblPoint(this.xMinGrid + this.xIntervalGrid, this.yMinGrid + this.yIntervalGrid);

            LTIGeomDblPoint image = viewer.geoToImagePos(native, mag);
            LTIGeomDblPoint image2 = viewer.geoToImagePos(native2, mag);
            LTIGeomDblPoint image3 = viewer.geoToImagePos(native3, mag);

            g.xMinGrid = Math.Min(image.x, image2.x);
            g.yMinGrid = image.y;
            g.xMaxGrid = image2.x;
            g.yMaxGrid = image2.y;
            g.xIntervalGrid = Math.Abs(image3.x - image.x);
            g.yIntervalGrid = Math.Abs(image3.y - image.y);

            return g;
        }
        /// <summary>
        /// Corners go through geoToViewerPos as integer points and are sorted into min and max,
        /// because the viewer's axes may run opposite to native ones.
        /// </summary>
        public GridDefinitionInterface toViewerCoords(IViewer2D viewer)
        {
            GridDefinition g = new GridDefinition();

            g.intervalUnitGrid = UnitConversion.Unit.Pixels;
            g.isEnabledGrid = this.isEnabledGrid;
            g.xNumTilesGrid = this.xNumTilesGrid;
            g.yNumTilesGrid = this.yNumTilesGrid;

            LTIGeomDblPoint native = new LTIGeomDblPoint(this.xMinGrid, this.yMinGrid);
            LTIGeomDblPoint native2 = new LTIGeomDblPoint(this.xMaxGrid, this.yMaxGrid);
            LTIGeomDblPoint native3 = new LTIGeomDblPoint(this.xMinGrid + this.xIntervalGrid, this.yMinGrid + this.yIntervalGrid);

            LTIGeomIntPoint viewerPos = viewer.geoToViewerPos(native, true, true);
            LTIGeomIntPoint viewerPos2 = viewer.geoToViewerPos(native2, true, true);

            g.xMinGrid = Math.Min(viewerPos.x, viewerPos2.x);
            g.yMinGrid = Math.Min(viewerPos.y, viewerPos2.y);
            g.xMaxGrid = Math.Max(viewerPos.x, viewerPos2.x);
            g.yMaxGrid = Math.Max(viewerPos.y, viewerPos2.y);            
            
            // The interval is scaled by the ratio of the pixel span to the native span. Native x
            // 0..100 with interval 10, shown across viewer x 50..250, gives 10 * 200 / 100 = 20. A
            // zero native span divides a double by zero, which yields Infinity or NaN rather than
            // an exception.
            g.xIntervalGrid = this.xIntervalGrid * (g.xMaxGrid - g.xMinGrid) / (this.xMaxGrid - this.xMinGrid);
            g.yIntervalGrid = this.yIntervalGrid * (g.yMaxGrid - g.yMinGrid) / (this.yMaxGrid - this.yMinGrid);

            return g;
        }

        /// <summary>
        /// A null argument returns false; otherwise all ten grid fields must match exactly,
        /// including the double values, which have already been rounded by the setters.
        /// </summary>
        public bool Equals(GridDefinitionInterface other)
        {
            if (other == null)
                return false;

            return other.isEnabledGrid == this.isEnabledGrid
                && other.xNumTilesGrid == this.xNumTilesGrid
                && other.yNumTilesGrid == this.yNumTilesGrid
                && other.xIntervalGrid == this.xIntervalGrid
                && other.yIntervalGrid == this.yIntervalGrid
                && other.intervalUnitGrid == this.intervalUnitGrid
                && other.xMinGrid == this.xMinGrid
                && other.xMaxGrid == this.xMaxGrid
                && other.yMinGrid == this.yMinGrid
                && other.yMaxGrid == this.yMaxGrid;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Counter behind NewGroupName; Initialize resets it to 0.
        /// </summary>
        private int NewGroupNumber { get; set; }

        #region Histogram Properties
        /// <summary>
        /// The Description texts are display labels; the StdDev text holds a {0} format
        /// placeholder.
        /// </summary>
        public enum DynamicRangeMode
        {
            [Description("Off")]
                Off,
            [Description("Min Max")]
                MinMax,
            [Description("Std Dev ({0})")]
                StdDev,
            [Description("Manual")]
                Manual
        }

        public enum MousePositionFormat
        {
            LatLon,
            MGRS,
            Pixel,
            Native
        }
        #endregion Histogram Properties

        /// <summary>
        /// Each read of this getter advances the counter, so reads return "Group", then "Group 1",
        /// then "Group 2". Any extra read, such as one from a binding, uses up a number.
        /// </summary>
        public string NewGroupName
        {
            get {
                string retVal = "Group";

                if (NewGroupNumber > 0)
                    retVal += " " + NewGroupNumber;

                NewGroupNumber++;

                return retVal;
            }
        }
   
        public string CustomZoomCoordinates { get; set; }



        /// <summary>
        /// Initializes the members of the DataModel... this call is REQUIRED before this object can be used.
        /// </summary>
        public void Initialize()
        {
            // Children are reset first, then this model's values are reset through the property
            // setters so listeners are notified of every change.
            m_layerTree.Initialize();
            m_mapRecord.Initialize();
            m_commandStack.Initialize();
            Magnification = 0.5;
            MinMapMag = 0.0;
            MaxMapMag = 2.0;
            MousePosition = new Point(-1.0, -1.0);
            // Overrides the pan mode set in the constructor.
            CurrentUIMode = LTIViewerAction.LTI_VIEWER_ACTION_ZOOM_IN;
            // After this reset, the next NewGroupName read returns plain "Group" again.
            NewGroupNumber = 0;
            LidarCurr2DBox = new BoundingBox3();
            GradientRange = new GradientData();

        }
        #endregion Public Method

        public ProjectSettings ProjectSettings
        {
            get { return m_projectSettings; }
        }
        public LayerTreeManager LayerManager
        {
            get { return m_layerTree; }
        }

        #region gradient range methods
        /// <summary>
        /// Works on a copy and assigns a new instance, so the change goes through the GradientRange
        /// setter; changing the current object in place would bypass that setter. The copy has its
        /// static bounds grown by min and max.
        /// </summary>
        public void UpdateGradientStatically(double min, double max)
        {
            GradientData newRange = new GradientData(GradientRange);
            newRange.GrowStaticBounds(min, max);
            GradientRange = newRange;
        }
        public void UpdateGradientDynamically(double min, double max)
        {
            GradientData newRange = new GradientData(GradientRange);
            // Turns on user bounds with the given range on the copy, then publishes the copy.
            newRange.EnableUserBounds(min, max);
            GradientRange = newRange;
        }
        /// <summary>
        /// Without arguments, user bounds are switched off on a copy, which is then published the
        /// same way.
        /// </summary>
        public void UpdateGradientDynamically()
        {
            GradientData newRange = new GradientData(GradientRange);
            newRange.DisableUserBounds();
            GradientRange = newRange;
        }
        #endregion

        public CommandStack CommandStack
        {
            get { return m_commandStack; }
        }
        public MapRecord MapRecord
        {
            get { return m_mapRecord; }
        }

        public LTIViewerAction CurrentUIMode
        {
            get { return m_currentUIMode; }
            set
            {
                SetComparable<LTIViewerAction>(ref m_currentUIMode, value, "CurrentUIMode");
            }
        }

        public Point MousePosition
        {
            get { return m_mousePosition; }
            set
            {
                // SetPoint is used here instead of SetComparable; (-1,-1) is the starting value in
                // both the constructor and Initialize.
                SetPoint(ref m_mousePosition, value, "MousePosition");
            }
        }
        public Point LastRightMousePosition
        {
            get { return m_lastRightMousePosition; }
            set
            {
                SetPoint(ref m_lastRightMousePosition, value, "LastRightMousePosition");
            }
        }


        public double Magnification
        {
            get { return m_magnification; }
            set
            {
                SetComparable<double>(ref m_magnification, value, "Magnification");
            }
        }

        public double MinMapMag
        {
            get { return m_minImageStageMag; }
            set
            {
                SetComparable<double>(ref m_minImageStageMag, value, "MinMapMag");
            }
        }

        public double MaxMapMag
        {
            get { return m_maxImageStageMag; }
            set
            {
                SetComparable<double>(ref m_maxImageStageMag, value, "MaxMapMag");
            }
        }

        public bool DoAutoHome
        {
            get { return m_doAutoHome; }
            set
            {
                SetComparable<bool>(ref m_doAutoHome, value, "DoAutoHome");
            }
        }
        public LTIViewerType ActiveViewer
        {
            get { return m_activeViewer; }
            set
            {
                SetComparable<LTIViewerType>(ref m_activeViewer, value, "ActiveViewer");
            }
        }
        public bool IsLicensed
        {
            get { return m_isLicensed; }
            set
            {
                SetComparable<bool>(ref m_isLicensed, value, "IsLicensed");
            }
        }
        public GradientData GradientRange
        {
            get { return m_gradientRange; }
            set
            {
                SetComparable<GradientData>(ref m_gradientRange, value, "GradientRange");
            }
        }


        /// <summary>
        /// Current 2D bounding box used by the lidar view, reset to an empty BoundingBox3 by
        /// Initialize.
        /// </summary>
        public BoundingBox3 LidarCurr2DBox 
        {
            get { return m_curr2DBbox; }
            set
            {
                SetComparable<BoundingBox3>(ref m_curr2DBbox, value, "LidarCurr2DBox");
            }
        }


        #region Save
        /// <summary>
        /// This method is used to write a script file to save all the
        /// settings of the current viewing session.  It creates a script
        /// of the same type of command sequences that would occur if a user performed
        /// the same actions that generated the current state.  The script should be
        /// as resilient as possible.
        /// </summary>
        /// <param name="path">file path where new script should be written</param>
        /// <returns>
        /// Returns a string describing the reason the script was not successfully created.
        /// Null means success.
        /// </returns>
        public string Save(string path, bool persistProjectSettings, IViewer viewerNexus)
        {
            FileStream fileStream = null;
            TextWriter writer = null;

            try
            {
                // FileMode.Create replaces an existing file or makes a new one. An open failure
                // returns "Could not write to file: " plus the path, a newline and the exception
                // message, instead of throwing.
                fileStream = File.Open(path, FileMode.Create);
                writer = new StreamWriter(fileStream);
            }
            catch (Exception e)
            {
                string result = "Could not write to file: " + path + Environment.NewLine;
                result += e.Message;
                return result;
            }

            // Sections are written in a fixed order: header, optional project settings, map and
            // gradient and layers, basemap, footer.
            ScriptSupport.WriteScriptHeader(writer);

            if (persistProjectSettings)
                m_projectSettings.Save(writer);

            // The map geometry, gradient and layer list are written only when at least one layer
            // exists.
            if (m_layerTree.NumLayers > 0) // We have to have a valid map
            {
                m_mapRecord.Save(writer);
                GradientRange.Save(writer);
                m_layerTree.Save(writer);
            }

            // The basemap is written whether or not any layers exist.
            m_layerTree.WriteBasemap(writer);

            ScriptSupport.WriteScriptFooter(writer);
           
            // The writer is flushed before the stream is closed so that text buffered in the
            // StreamWriter reaches the file.
            writer.Flush();
            fileStream.Close();

            return null; // means success
        }
        #endregion Save        
        #endregion Methods

    }
}
