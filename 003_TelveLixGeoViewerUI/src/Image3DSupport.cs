/*
 * Connects the layer tree and data model to the 3D lidar viewer. When a lidar layer's check state
 * changes, it builds a mosaic point source from the lidar file layers, gives it to the viewer,
 * places the camera, applies display settings and starts reading. Pausing blocks loads, and
 * unpausing loads to the current 2D extent. An Extent2D load sets a flag so that the first
 * reading-progress event re-aims the camera using the Z range of the points actually read.
 * Settings changes passed to On3DPropertyChanged reapply the display properties.
 */
using System.ComponentModel;
using System.Windows;
using TelveLix.GeoViewer.Library;
using TelveLix.LidarSDK;
using TelveLix.LidarViewerLib;
using TelveLix.TreeControl;
using TelveLix.SlimDXControlLib;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    public class Image3DSupport : IViewer3DActions, INotifyPropertyChanged
    {
        #region Properties

        private DataModel DataModel { get; set; }
        public LidarViewer Source { get; set; }

        #endregion //Properties

        #region Construction

        public Image3DSupport(Window mainWindow,
            DataModel dataModel,
            LidarViewer source,
            LTILayerTreeImageStageManager ism)
        {
            Source = source;
            DataModel = dataModel;
            m_ism = ism;
            m_resetZ = false;

            // m_paused starts false, so this takes the setter's plain-assignment branch and does
            // not trigger a load.
            ActionPaused = false;

            DataModel.LayerManager.Layers.CheckedNodeChanged += Layers_CheckedNodeChanged;
        }

        /// <summary>
        /// Any check-state change on a lidar layer, whether checked or unchecked, rebuilds the
        /// point source and homes the camera; non-lidar nodes are ignored.
        /// </summary>
        private void Layers_CheckedNodeChanged(object sender, CheckedNodeChangedEventArgs e)
        {
            LayerRecord source = e.Source as LayerRecord;
            if (source != null && source.IsLidar)
            {
                Action_Load(NavigationTarget.Home);
            }
        }

        #endregion //Construction

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void Notify(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Redraw()
        {
        }

        /// <summary>
        /// RedPoint and every action not listed fall back to Fly navigation.
        /// </summary>
        public void setAction(LTIViewerAction action)
        {
            NavigationMode navMode = NavigationMode.Fly;
            switch (action)
            {
                case LTIViewerAction.RotateAzimuthAndElevation:
                    navMode = NavigationMode.Rotate;
                    break;
                case LTIViewerAction.RotateZ:
                    navMode = NavigationMode.Yaw;
                    break;
                case LTIViewerAction.RotateTilt:
                    navMode = NavigationMode.Tilt;
                    break;
                case LTIViewerAction.Pan:
                    navMode = NavigationMode.Pan;
                    break;
                case LTIViewerAction.RedPoint:
                    navMode = NavigationMode.Fly;
                    break;
                case LTIViewerAction.ZoomInOut:
                    navMode = NavigationMode.Zoom;
                    break;
                case LTIViewerAction.ZOOMIN:
                    navMode = NavigationMode.ZoomIn;
                    break;
                case LTIViewerAction.ZOOMOUT:
                    navMode = NavigationMode.ZoomOut;
                    break;
                default:
                    navMode = NavigationMode.Fly;
                    break;
            }

            Source.NavigationMode = navMode;
        }

        /// <summary>
        /// Returns without doing anything while paused or when DirectX is not Ok; otherwise it
        /// always replaces the viewer's point source, even with null.
        /// </summary>
        public void Action_Load(NavigationTarget target)
        {
            if (ActionPaused)
            {
                return;
            }

            if (Source.DirectXStatus != DirectXStatus.Ok)
            {
                return;
            }

            // The old source has to be captured before it is replaced, so the Previous target can
            // synchronize the viewer against it.
            var pointSource = Source.PointSource;
            Source.PointSource = ConstructViewablePointSource();

            // added the transition vars here because of flicker with NavigationTarget.Data during ViewSave
            if (target == NavigationTarget.Previous &&
                pointSource != null)
            {
                // Only the Previous target with an existing prior source reaches this step; Home
                // and Extent2D ignore the old source.
                Source.DoSynchronize(pointSource);
                Source.DoUpdateBoundingBoxToViewableArea();
            }

            // Null when no lidar file layers remain; in that case display properties are not
            // applied and no read starts.
            if (Source.PointSource != null)
            {
                if (target == NavigationTarget.Home)
                {
                    Source.DoHome();
                }
                else if (target == NavigationTarget.Extent2D)
                {
                    // X and Y come from combining the current 2D box with the declared bounds; the
                    // Z range here is provisional and is replaced in
                    // ViewablePointSource_PropertyChanged once points are read.
                    BoundingBox3 zBox =
                        new BoundingBox3(DataModel.LidarCurr2DBox.Min.GrowMax(Source.PointSource.DeclaredBoundingBox.Min),
                            DataModel.LidarCurr2DBox.Max.GrowMin(Source.PointSource.DeclaredBoundingBox.Max));
                    Source.DoGoto(zBox.Min.ToVector3(), zBox.Max.ToVector3());
                    Source.PointSource.ViewportBoundingBox = DataModel.LidarCurr2DBox;

                    // Arms a one-shot camera re-aim for the first progress update of this load.
                    m_resetZ = true;
                }

                // Display properties are set before DoRead, so the read uses the configured
                // maximum point count.
                SetAllUIProperties();
                Source.DoRead();
            }
        }

        /// <summary>
        /// Only stores the box; the next Extent2D load, for example on unpause, uses it.
        /// </summary>
        public void Action_SetScene(BoundingBox3 bbox)
        {
            DataModel.LidarCurr2DBox = bbox;
        }

        /// <summary>
        /// Only a true-to-false change triggers a load. The flag is cleared before Action_Load,
        /// because Action_Load returns early while paused. Every other assignment just stores the
        /// value.
        /// </summary>
        public bool ActionPaused
        {
            get { return m_paused; }
            set
            {
                if (m_paused && !value)
                {
                    m_paused = false;
                    Action_Load(NavigationTarget.Extent2D);
                }
                else
                {
                    m_paused = value;
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Creates a new manager on each call and adds the PointReader of each FileLayerRecord;
        /// other lidar record types are skipped.
        /// </summary>
        private ViewablePointSource ConstructViewablePointSource()
        {
            // get the lidar layers
            var lidarLayers = new System.Collections.Generic.List<LayerRecord>();
            DataModel.LayerManager.GetLidarLayers(ref lidarLayers, true);

            m_pointSourceManager = new TelveLix.LidarViewerLib.MyPointSourceManager();
            
            foreach (LayerRecord layer in lidarLayers)
            {
                var lizardPointLayer = layer as FileLayerRecord;
                if (lizardPointLayer != null)
                {
                    PointSource lidarSource = lizardPointLayer.PointReader;
                    m_pointSourceManager.Add(lidarSource);
                }
            }

            // can happen that all removed
            if (m_pointSourceManager.getNumSources() == 0)
            {
                // With no sources, the old viewable source is detached from the progress handler
                // and both fields are cleared, so later progress events from it no longer move the
                // camera.
                m_pointSourceManager = null;

                if (m_viewablePointSource != null)
                {
                    m_viewablePointSource .PropertyChanged -=
                        ViewablePointSource_PropertyChanged;
                }

                m_viewablePointSource = null;

                return null;
            }

            // The mosaic filter merges all managed sources into one, which is wrapped as the
            // viewable source named "mosaic".
            m_mosaicFilter = new MosaicFilter();
            m_mosaicFilter.init(m_pointSourceManager);

            m_viewablePointSource =
                new ViewablePointSource(m_mosaicFilter, "mosaic");

            // This subscription is what lets an armed m_resetZ re-aim the camera once reading
            // begins.
            m_viewablePointSource.PropertyChanged +=
                        ViewablePointSource_PropertyChanged;

            return m_viewablePointSource;
        }

        private void ViewablePointSource_PropertyChanged(object sender,
                        PropertyChangedEventArgs e)
        {
            // This runs at most once per Extent2D load, because m_resetZ is cleared first. It
            // waits for progress above zero and a non-null accumulated box, so Z reflects points
            // actually read. For example, if points read so far span Z 120 to 180, the camera
            // frames that Z range with the same X/Y as before.
            if (e.PropertyName == "ProgressValue" &&
                m_resetZ &&
                m_viewablePointSource.ProgressValue > 0 &&
                Source.PointSource.AccumulativeBoundingBox != null)
            {
                m_resetZ = false;
                BoundingBox3 zBox =
                        new BoundingBox3(DataModel.LidarCurr2DBox.Min.GrowMax(Source.PointSource.DeclaredBoundingBox.Min),
                            DataModel.LidarCurr2DBox.Max.GrowMin(Source.PointSource.DeclaredBoundingBox.Max));
                zBox.Min.Z = Source.PointSource.AccumulativeBoundingBox.Min.Z;
                zBox.Max.Z = Source.PointSource.AccumulativeBoundingBox.Max.Z;
                Source.DoGoto(zBox.Min.ToVector3(), zBox.Max.ToVector3());
            }
        }

        /// <summary>
        /// Builds a fresh DisplayProperties on each call. Both bounding-box flags share
        /// DefaultShowBBox, and the gradient is always ZUserClamp, with its limits taken from
        /// GradientRange.
        /// </summary>
        private void SetAllUIProperties()
        {
            if (Source == null)
                return;

            if (Source.DirectXStatus != DirectXStatus.Ok)
                return;

            var displayProperties = new DisplayProperties();
            displayProperties.MaxNumPointsToRead = DataModel.ProjectSettings.DefaultMaxNumberOfPointsToRender;
            displayProperties.ZScale = (float)DataModel.ProjectSettings.DefaultExaggerateZ;
            displayProperties.GradientTableNumber = (int)DataModel.ProjectSettings.DefaultColorGradientIndex;
            displayProperties.ShowBBox = DataModel.ProjectSettings.DefaultShowBBox;
            displayProperties.ShowOuterBBox = DataModel.ProjectSettings.DefaultShowBBox;
            displayProperties.ShowAxes = DataModel.ProjectSettings.DefaultShowAxes;
            displayProperties.GradientMode = GradientModes.ZUserClamp;
            displayProperties.UserGradientMax = (float)DataModel.GradientRange.Max;
            displayProperties.UserGradientMin = (float)DataModel.GradientRange.Min;
            Source.DisplayProperties = displayProperties;
        }
        #endregion //Private Methods

        /// <summary>
        /// Any of these six names reapplies every display property; other names are ignored. The
        /// strings must match exactly the property names raised by the settings source.
        /// </summary>
        public void On3DPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DefaultMaxNumberOfPointsToRender":
                case "DefaultExaggerateZ":
                case "DefaultColorGradientIndex":
                case "DefaultShowAxes":
                case "DefaultShowBBox":
                case "GradientRange":
                    SetAllUIProperties();
                    break;
                default:
                    break;
            } 
        }

        #region Members

        private bool m_paused;
        private bool m_resetZ;
        private LTILayerTreeImageStageManager m_ism;
        private ViewablePointSource m_viewablePointSource;
        private MyPointSourceManager m_pointSourceManager;
        private MosaicFilter m_mosaicFilter;
        #endregion //Members
    }
}
