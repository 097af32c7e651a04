/*
 * Ties the multi-image viewer to the application data model. The constructor subscribes to
 * data-model, project-settings and layer-tree events. Layer additions and removals become addTile
 * and removeTile calls. Setting changes are pushed into each lidar layer's image reader before
 * caches are cleared and the view is redrawn. An MGRS reprojector is built from the current
 * geo-coordinate WKT when a layer is added, rebuilt when the coordinate system changes, and
 * disposed when no image layers remain. The IViewer2D members forward to the base viewer, and a
 * nested callback turns decode and download notifications into the map record's busy flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using TelveLix.LidarViewerLib;
using TelveLix.TreeControl;

namespace TelveLix.GeoViewer.Library
{
  public class LTIMultiImageStageViewer : LTIMultiImageStageViewerX, IViewer2D
  {
    #region Properties

    /// <summary>
    /// Source of settings and layers; its events drive every handler below.
    /// </summary>
    DataModel m_dataModel;
    /// <summary>
    /// Null until a layer has been added, whenever construction from the WKT throws, after the last
    /// image layer is removed, and after Initialize.
    /// </summary>
    LTIReprojectPointToMGRS m_mgrs;
    ViewerNotificationCallback m_notify;
    /// <summary>
    /// Scratch result of a topmost-layer search; uint.MaxValue marks that no enabled layer has been
    /// found yet.
    /// </summary>
    uint m_topmostLayerId;

    #endregion // End Properties
    #region Accessors

    /// <summary>
    /// Can be null, so callers must check it before reprojecting.
    /// </summary>
    public LTIReprojectPointToMGRS MGRSReprojector {
      get { return m_mgrs; }
    }

    #endregion // End Accessors
    #region Constructors

    public LTIMultiImageStageViewer(DataModel dataModel)
    {
      UnitConversion.Init(this);
      // Created before init is called, so that initialize can hand this same callback object to
      // init.
      m_notify = new ViewerNotificationCallback(dataModel);

      m_dataModel = dataModel;

      m_dataModel.PropertyChanged += this.OnDataModelPropertyChanged;
      m_dataModel.ProjectSettings.PropertyChanged += this.OnProjectSettingsPropertyChanged;
      m_dataModel.LayerManager.Layers.CollectionNodeAdded += this.OnLayersChanged_Added;
      m_dataModel.LayerManager.Layers.CollectionNodeRemoved += this.OnLayersChanged_Removed;
      m_dataModel.LayerManager.Layers.CheckedNodeChanged += CheckedNodeChangedHandler;
      m_dataModel.LayerManager.Layers.CollectionNodeException += CollectionNodeExceptionHandler;

      // The viewer starts in the data model's current UI mode.
      Action = m_dataModel.CurrentUIMode;
    }
    public ViewerNotificationCallback Notify {
      get { return m_notify; }
    }
    #endregion // End Constructors
    #region Event Handlers

    void OnDataModelPropertyChanged( object sender, PropertyChangedEventArgs e ) {
      switch( e.PropertyName ) {

        case "Magnification":
          // The new magnification is applied only when there is something to show: at least one
          // tile in the stage manager, or a base layer. The cast requires the stage manager to be
          // a LTILayerTreeImageStageManager.
          if( ImageStageManager != null && ( ( ( LTILayerTreeImageStageManager )ImageStageManager ).getNumImageTiles() > 0 || m_dataModel.LayerManager.BaseLayer != null ) ) {
            this.Mag = m_dataModel.Magnification;
          }
          break;

        case "GradientRange": {
            // Flush all LidarImageReader caches

            List<LayerRecord> lidarLayers = new List<LayerRecord>();
            // The range must reach every lidar reader before the flush, or re-decoded tiles would
            // still use the old range.
            m_dataModel.LayerManager.GetLidarLayers(ref lidarLayers, false);

            foreach( LayerRecord layer in lidarLayers ) {
              ( ( LTILayerTreeImageStageManager )this.ImageStageManager ).GetImageReader( layer ).SetLidarLayerColorGradientRange( m_dataModel.GradientRange );
            }
            FlushLidarLayerCaches();
            break;
          }

      }
    }

    void OnProjectSettingsPropertyChanged( object sender, PropertyChangedEventArgs e ) {
      switch( e.PropertyName ) {

        // Both settings feed the same decision, so a change to either one re-evaluates it; null is
        // assigned when the custom background is off.
        case "CustomImageBackground":
        case "ImageBackground":
          if( m_dataModel.ProjectSettings.CustomImageBackground )
            this.BackgroundColor = m_dataModel.ProjectSettings.ImageBackground;
          else
            this.BackgroundColor = null;
          break;

        case "FuzzyNoData":
          // Uses the same fill arguments as initialize, so the setting behaves the same at
          // start-up and when it changes.
          setFillMethod( m_dataModel.ProjectSettings.FuzzyNoData, 16 );
          break;

        // The gradient index is converted to int and set on each lidar reader;
        // FlushLidarLayerCaches then clears their caches and redraws once.
        case "DefaultColorGradientIndex": {
            // Flush all LidarImageReader caches

            int gradientIndex = Convert.ToInt32( m_dataModel.ProjectSettings.DefaultColorGradientIndex );

            List<LayerRecord> lidarLayers = new List<LayerRecord>();
            m_dataModel.LayerManager.GetLidarLayers( ref lidarLayers, false );

            foreach( LayerRecord layer in lidarLayers ) {
              ( ( LTILayerTreeImageStageManager )this.ImageStageManager ).GetImageReader( layer ).SetLidarLayerColorGradientTable( gradientIndex );
            }

            FlushLidarLayerCaches();
            break;
          }

        case "DefaultMaxNumberOfPointsToRender": {
            int maxPoints = Convert.ToInt32( m_dataModel.ProjectSettings.DefaultMaxNumberOfPointsToRender );

            // Set maxPoints in each reader
            List<LayerRecord> lidarLayers = new List<LayerRecord>();
            m_dataModel.LayerManager.GetLidarLayers( ref lidarLayers, false );

            foreach( LayerRecord layer in lidarLayers ) {
              ( ( LTILayerTreeImageStageManager )this.ImageStageManager ).GetImageReader( layer ).SetLidarLayerMaxNumPoints( maxPoints );
              // The cache is cleared per layer inside the loop, and a single Redraw follows once
              // every reader has the new limit.
              ClearCache( layer.LayerId );
            }

            Redraw();
            break;
          }

        // These are display-only options, so a redraw is enough.
        case "LayerShowBoundaries":
        case "LayerShowAll":
        case "LayerShowHidden":
          Redraw();
          break;
      }
    }

    /// <summary>
    /// Any check-state change redraws the whole view; tiles are not added or removed here.
    /// </summary>
    void CheckedNodeChangedHandler( object sender, CheckedNodeChangedEventArgs e ) {
      this.Redraw();
    }

    void CollectionNodeExceptionHandler( object sender, CollectionNodeExceptionThrownEventArgs e ) {
      // The message box is owned by the main window, so it appears over it.
      MessageBox.Show( Application.Current.MainWindow, e.ExceptionMessage, "Error Opening Layer" );
    }

    void OnLayersChanged_Added( object sender, CollectionNodeAddedEventArgs e ) {
      AddTile( e.Source as LayerRecord );
    }

    void OnLayersChanged_Removed( object sender, CollectionNodeRemovedEventArgs e ) {
      RemoveTile( e.Source as LayerRecord );
    }
    #endregion // End Event Handlers
    #region IViewer2D

    /// <summary>
    /// Each explicit IViewer2D member forwards to the base implementation, so calls through the
    /// interface and through the class behave the same.
    /// </summary>
    LTIGeomDblBBox IViewer2D.GeoView {
      get { return base.GeoView; }
    }
    LTIControl IViewer2D.Control {
      get {
        return base.Control;
      }
      set {
        base.Control = value;
      }
    }
    LTIViewerImageStageManager IViewer2D.ImageStageManager {
      get {
        return base.ImageStageManager;
      }
      set {
        base.ImageStageManager = value;
      }
    }
    void IViewer2D.ClearCache( uint layerId ) {
      base.ClearCache( layerId );
    }
    uint IViewer2D.getImageWidth() {
      return base.getImageWidth();
    }
    uint IViewer2D.getImageHeight() {
      return base.getImageHeight();
    }
    void IViewer2D.setScene( LTIGeomDblPoint center, double mag ) {
      base.setScene( center, mag );
    }
    LTIScene IViewer2D.getScene() {
      return base.getScene();
    }
    LTIGeoCoord IViewer2D.getGeoCoord() {
      return base.getGeoCoord();
    }
    uint IViewer2D.rebuildPipeline( uint layerId ) {
      return base.rebuildPipeline( layerId );
    }
    void IViewer2D.BypassCache( uint layerId, bool bypass ) {
      base.BypassCache( layerId, bypass );
    }
    uint IViewer2D.decodePixels( LTIScene scene, LTISceneBuffer buffer ) {
      return base.decodePixels( scene, buffer );
    }
    Pipeline IViewer2D.GetViewerImageReader() {
      return base.GetViewerImageReader();
    }
    void IViewer2D.UpdateDynamicRange( uint layerId, double minValue, double maxValue ) {
      base.UpdateDynamicRange( layerId, minValue, maxValue );
    }
    void IViewer2D.goToHomeView() {
      base.goToHomeView();
    }
    void IViewer2D.Redraw() {
      base.Redraw();
    }
    void IViewer2D.RemapBands( uint layerId, ushort[] bandMap ) {
      base.RemapBands( layerId, bandMap );
    }
    ushort[] IViewer2D.GetBandMap( uint layerId ) {
      return base.GetBandMap( layerId );
    }
    void IViewer2D.setGeoScene( LTIGeomDblPoint center, double mag ) {
      base.setGeoScene( center, mag );
    }
    double IViewer2D.Mag {
      get {
        return base.Mag;
      }
      set {
        base.Mag = value;
      }
    }
    bool IViewer2D.RenderingPaused {
      get {
        return base.RenderingPaused;
      }
      set {
        base.RenderingPaused = value;
      }
    }
    LTIViewerAction IViewer2D.Action {
      get {
        return base.Action;
      }
      set {
        base.Action = value;
      }
    }
    LTIGeomDblPoint IViewer2D.geoToImagePos( LTIGeomDblPoint geoPos, double mag ) {
      return base.geoToImagePos( geoPos, mag );
    }
    LTIGeomDblPoint IViewer2D.geoToImagePos( double x, double y, double mag ) {
      return base.geoToImagePos( x, y, mag );
    }
    LTIGeomIntPoint IViewer2D.geoToViewerPos( LTIGeomDblPoint geoPos, bool xfloor, bool yfloor ) {
      return base.geoToViewerPos( geoPos, xfloor, yfloor );
    }
    LTIGeomDblPoint IViewer2D.imageToGeoPos( LTIGeomIntPoint imagePos, double mag ) {
      return base.imageToGeoPos( imagePos, mag );
    }
    LTIGeomIntPoint IViewer2D.imageToViewerPos( LTIGeomIntPoint imagePos ) {
      return base.imageToViewerPos( imagePos );
    }
    #endregion // End IViewer2D

    public void AddTile( LayerRecord layer ) {
      // File layers are actual tiles, folder layers are not
      if( !layer.IsFolder ) {
        uint sts;

        // OSM layers pass true and their own Log2TileSize; every other file layer passes false and
        // a fixed 8 in that argument.
        if( layer.GetType() == typeof( OSMLayerRecord ) ) {
          sts = addTile( layer.LayerId, true, ( ( OSMLayerRecord )layer ).Log2TileSize );
        } else {
          sts = addTile( layer.LayerId, false, 8 );
        }

        // A non-success status throws a StatusException that names the layer's full name and the
        // status; the reprojector and magnification updates below are then skipped.
        if( sts != LT_STATUS.Success ) {
          throw new StatusException( sts, string.Format( "Error adding tile '{1}': {0}", sts, layer.FullName ) );
        }
      }

      // Folder layers also reach this point, so the reprojector is created on the first added
      // layer of any kind. A failure leaves it null, and the next add tries again.
      if( m_mgrs == null ) {
        try {
          m_mgrs = new LTIReprojectPointToMGRS( getGeoCoord().m_wkt );
        } catch( Exception ) {
          m_mgrs = null;
        }
      }

      // Lastly, update the max bounds for PAN/ZOOM
      m_dataModel.MaxMapMag = this.getMaxMag();
      // Magnification limits are refreshed after every add, because they depend on the current set
      // of tiles.
      m_dataModel.MinMapMag = this.getMinMag();
    }
    public void RemoveTile( LayerRecord layer ) {
      // Folders have no tile to remove, but purgeTile below runs for every layer.
      if( !layer.IsFolder ) {
        removeTile( layer.LayerId );
      }

      ( ( LTILayerTreeImageStageManager )ImageStageManager ).purgeTile( layer.LayerId );

      // Lidar file layers also hold an open point reader, which is closed and set to null.
      if( layer.IsLidar && layer is FileLayerRecord ) {
        FileLayerRecord f = layer as FileLayerRecord;

        LidarFileUtils.CloseFile( f.PointReader );
        f.PointReader = null;
      }

      // Once no image layers remain, the reprojector is disposed; the next AddTile builds a new
      // one from the geo coordinate current at that time.
      if( m_dataModel.LayerManager.NumImageLayers == 0 && m_mgrs != null ) {
        m_mgrs.Dispose();
        m_mgrs = null;
      }

      // Lastly, update the max bounds for PAN/ZOOM
      m_dataModel.MaxMapMag = this.getMaxMag();
      m_dataModel.MinMapMag = this.getMinMag();
    }
    public override uint setGeoCoord( LTIGeoCoord geoCoord ) {
      // The comparison uses the WKT text, so an identical coordinate system keeps the existing
      // reprojector.
      if( getGeoCoord().m_wkt != geoCoord.m_wkt ) {
        if( m_mgrs != null )
          m_mgrs.Dispose();

        try {
          m_mgrs = new LTIReprojectPointToMGRS( geoCoord.m_wkt );
        } catch( Exception ) {
          m_mgrs = null;
        }
        // Raised even when the new reprojector failed and is null, so listeners always re-read
        // MGRSReprojector.
        this.raise_PropertyChanged( this, new PropertyChangedEventArgs( "MGRSReprojector" ) );
      }

      // The reprojector is rebuilt before the base call, from the incoming WKT rather than from
      // getGeoCoord, which still returns the old value at this point.
      return base.setGeoCoord( geoCoord );
    }
    public uint initialize( uint numThreads, LTIResampleMethod resampleMethod, bool addBandSelectFilter, LTIViewerImageStageManager manager, LTIControl control ) {
      uint sts = init( numThreads, m_notify, resampleMethod, addBandSelectFilter );
      // The manager, control, fill method and background are set only on success; on failure the
      // status is returned and none of them is assigned.
      if( sts == LT_STATUS.Success ) {
        ImageStageManager = manager;
        Control = control;
        setFillMethod( m_dataModel.ProjectSettings.FuzzyNoData, 16 );

        if( m_dataModel.ProjectSettings.CustomImageBackground )
          BackgroundColor = m_dataModel.ProjectSettings.ImageBackground;
        else
          BackgroundColor = null;
      }

      return sts;
    }
    public uint findLayersInView( SearchBounds cb ) {
      // Searches only the tiles inside the current geographic view.
      return findTilesInBounds( cb, this.GeoView );
    }
    /// <summary>
    /// Called once for each tile under the point. An id that is not in the layer manager returns
    /// Failure, and disabled layers return Success without being considered.
    /// </summary>
    uint findTopmostCallback( uint dataId, LTIGeomDblBBox bbox, LTIGeomDblPoint pt ) {
      LayerRecord layer = m_dataModel.LayerManager.FindLayerById( dataId );
      if( layer == null ) return LT_STATUS.Failure;

      // Skip any disabled layers
      if( !layer.Enabled ) return LT_STATUS.Success;

      // The first enabled hit is taken as it is; later hits replace it only when their z-order
      // index is higher. Example: hits with z-order 2, then 5, then 3 leave the layer with 5.
      if( m_topmostLayerId == uint.MaxValue ) {
        m_topmostLayerId = dataId;
      } else if( this.ImageStageManager != null ) {
        int currentIndex = m_dataModel.LayerManager.GetZOrderOfLayer( dataId );
        int candidateIndex = m_dataModel.LayerManager.GetZOrderOfLayer( m_topmostLayerId );

        if( currentIndex > candidateIndex ) m_topmostLayerId = dataId;
      }

      return LT_STATUS.Success;
    }

    public uint findLayersUnderPoint( SearchPoint cb, LTIGeomDblPoint pt ) {
      return findTilesUnderPoint( cb, pt );
    }

    public LayerRecord FindTopmostLayerUnderPoint( LTIGeomIntPoint pt ) {
      // Converts the viewer pixel position to geo coordinates first.
      return this.FindTopmostLayerUnderPoint( viewerToGeoPos( pt ) );
    }

    public LayerRecord FindTopmostLayerUnderPoint( LTIGeomDblPoint pt ) {
      var id = this.FindTopmostLayerIdUnderPoint( pt );
      // uint.MaxValue means nothing was found, which gives null.
      if( id < uint.MaxValue ) {
        return m_dataModel.LayerManager.FindLayerById( id );
      } else {
        return null;
      }
    }

    public uint FindTopmostLayerIdUnderPoint( LTIGeomDblPoint pt ) {
      // Reset before each search. Because the result lives in a field, searches must not overlap.
      m_topmostLayerId = uint.MaxValue;
      findLayersUnderPoint( findTopmostCallback, pt );
      return m_topmostLayerId;
    }

    public void FlushLidarLayerCaches() {
      // Clears the cache of every lidar layer, then redraws once; the gradient handlers also end
      // with this call.
      List<LayerRecord> lidarLayers = new List<LayerRecord>();
      m_dataModel.LayerManager.GetLidarLayers( ref lidarLayers, false );

      foreach( LayerRecord layer in lidarLayers ) {
        ClearCache( layer.LayerId );
      }

      Redraw();
    }

    public LTIGeomDblBBox getSceneGeoBounds()
    {
      LTIGeomDblBBox geoBound = new LTIGeomDblBBox();
      LTIScene s = getScene();
      // Scene corners are cast to int, which drops fractions, and are converted at the scene's own
      // magnification.
      LTIGeomDblPoint ul = imageToGeoPos( new LTIGeomIntPoint( ( int )s.ulX,             ( int )s.ulY ),              s.magnification );
      LTIGeomDblPoint lr = imageToGeoPos( new LTIGeomIntPoint( ( int )( s.ulX + s.width ), ( int )( s.ulY + s.height ) ), s.magnification );
      // Min and max give a proper box whatever the relative direction of the image and geo axes.
      geoBound.xMin = Math.Min( ul.x, lr.x );
      geoBound.xMax = Math.Max( ul.x, lr.x );
      geoBound.yMin = Math.Min( ul.y, lr.y );
      geoBound.yMax = Math.Max( ul.y, lr.y );
      return geoBound;
    }

    public LTIGeomDblBBox getMapGeoBounds()
    {
      LTIGeomDblBBox geoBound = new LTIGeomDblBBox();
      // The same corner conversion as getSceneGeoBounds, but over the whole image at magnification
      // 1.
      LTIScene s = this.GetMapScene();
      LTIGeomDblPoint ul = imageToGeoPos( new LTIGeomIntPoint( ( int )s.ulX, ( int )s.ulY ), s.magnification );
      LTIGeomDblPoint lr = imageToGeoPos( new LTIGeomIntPoint( ( int )( s.ulX + s.width ), ( int )( s.ulY + s.height ) ), s.magnification );
      geoBound.xMin = Math.Min( ul.x, lr.x );
      geoBound.xMax = Math.Max( ul.x, lr.x );
      geoBound.yMin = Math.Min( ul.y, lr.y );
      geoBound.yMax = Math.Max( ul.y, lr.y );
      return geoBound;
    }

    public LTIScene GetMapScene()
    {
      // The whole image at magnification 1, with its origin at 0,0.
      return new LTIScene( 0, 0, getImageWidth(), getImageHeight(), 1 );
    }

    public LTIScene GetMapSceneForViewer()
    {
      LTIScene wholeImageScene = this.GetMapScene();
      // Scales the whole-image scene to the current zoom. Example: a 1000 x 800 image at Mag 0.5
      // gives width 500 and height 400, with the origin still at 0,0.
      wholeImageScene.magnification = this.Mag;
      wholeImageScene.ulX *= this.Mag;
      wholeImageScene.ulY *= this.Mag;
      wholeImageScene.width *= this.Mag;
      wholeImageScene.height *= this.Mag;
      return wholeImageScene;
    }

    public LTIGeomIntDim getControlSize()
    {
      return Control.getSize();
    }

    public void Initialize()
    {
      // Drops the reprojector; the next AddTile recreates it.
      if( m_mgrs != null ) {
        m_mgrs.Dispose();
        m_mgrs = null;
      }
    }

    /// <summary>
    /// Turns viewer notifications into state: the decoding and downloading flags, the last error
    /// statuses, and the map record's IsBusy.
    /// </summary>
    public class ViewerNotificationCallback : TelveLix.GeoViewer.Base.ViewerNotificationCallback
    {
      DataModel m_model;

      internal delegate void IsBusyChanger();

      public bool Decoding { get; private set; }
      public bool Downloading { get; private set; }
      public uint DecodeError { get; private set; }
      public uint DownloadError { get; private set; }

      public bool Busy {
        get { return Decoding || Downloading; }
      }

      public ViewerNotificationCallback( DataModel dataModel ) {
        m_model = dataModel;
      }

      public override void viewerDecoding( bool decoding ) {
        Decoding = decoding;
        // The update is posted to the MapRecord's dispatcher and reads Busy only when it runs, so
        // it reflects the latest flags rather than just this call's.
        m_model.MapRecord.Dispatcher.BeginInvoke( new IsBusyChanger( () => { m_model.MapRecord.IsBusy = Busy; } ), new object[0] );
      }

      public override void viewerDownloading( bool downloading ) {
        Downloading = downloading;
        m_model.MapRecord.Dispatcher.BeginInvoke( new IsBusyChanger( () => { m_model.MapRecord.IsBusy = Busy; } ), new object[0] );
      }

      public override void viewerDecodeHadError( uint sts ) {
        if( sts != LT_STATUS.Success ) {
          // Non-success statuses are traced. The stored value is overwritten either way, so a
          // later Success clears it.
          Trace.TraceError( "Error while decoding: {0}", new StatusException( sts ).Message );
        }
        DecodeError = sts;
      }

      public override void viewerDownloadingHadError( uint sts ) {
        if( sts != LT_STATUS.Success ) {
          Trace.TraceError( "Error while downloading: {0}", new StatusException( sts ).Message );
        }
        DownloadError = sts;
      }
    }

  }
}
