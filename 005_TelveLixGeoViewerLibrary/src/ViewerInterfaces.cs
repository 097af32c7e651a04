/*
 * Viewer contracts: IViewer is the top-level entry exposing a 2D viewer, a 3D action set and an
 * overview viewer, and delegating band selection, dynamic range, color ramps and lidar cache
 * flushing per layer. IViewer2D holds the 2D scene: per-tile pipeline and cache control keyed by a
 * uint tile id, layers added and removed as tiles, and conversions among geographic, image and
 * viewer positions. Image positions depend on a magnification, so geo-to-image and image-to-geo
 * calls take one explicitly. IViewer3DActions drives the 3D view around a LidarViewer source.
 */
using System;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Base;
using TelveLix.LidarViewerLib;

namespace TelveLix.GeoViewer.Library
{
  public interface IViewer
  {
    uint GoHome();

    uint GoToGeoExtent(LTIGeomDblBBox extent);

    uint PauseRendering(bool pause);

    uint SetAction(LTIViewerAction action);

    uint Redraw();

    void SelectBands(ushort[] bands, LayerRecord layer);

    /// <summary>
    /// The overload without a layer gets no layer to act on, unlike the one above.
    /// </summary>
    void SelectBands(ushort[] bands);

    ushort[] GetLayerBandMap(LayerRecord layer);

    void SetDynamicRange(LayerRecord layer);

    uint setColorRamp(LayerRecord layer);

    void FlushLidarLayerCaches();

    IViewer2D Viewer2D { get; }

    IViewer3DActions Viewer3D { get; }

    LTIOverviewViewer OverViewer { get; }
  }

  public interface IViewer2D
  {
    LTIReprojectPointToMGRS MGRSReprojector { get; }

    LTIMultiImageStageViewer.ViewerNotificationCallback Notify { get; }

    LTIGeomDblBBox GeoView { get; }

    LTIGeomDblBBox getSceneGeoBounds();

    LTIControl Control { get; set; }

    LTIViewerImageStageManager ImageStageManager { get; set; }

    void ClearCache(uint tileId);

    uint getImageWidth();

    uint getImageHeight();

    /// <summary>
    /// setScene and setGeoScene both take a center point and a magnification.
    /// </summary>
    void setScene(LTIGeomDblPoint center, double mag);

    LTIScene getScene();

    LTIGeoCoord getGeoCoord();

    uint setGeoCoord(LTIGeoCoord geoCoord);

    uint rebuildPipeline(uint tileId);

    void BypassCache(uint tileId, bool pause);

    uint decodePixels(LTIScene scene, LTISceneBuffer buffer);

    Pipeline GetViewerImageReader();

    void UpdateDynamicRange(uint tileId, double min, double max);

    void goToHomeView();

    double Mag { get; set; }

    bool RenderingPaused { get; set; }

    LTIViewerAction Action { get; set; }

    void Redraw();

    void RemapBands(uint tileId, ushort[] bandMap);

    ushort[] GetBandMap(uint tileId);

    /// <summary>
    /// The two geoToImagePos overloads differ only in taking a point or separate x and y.
    /// </summary>
    LTIGeomDblPoint geoToImagePos(
      LTIGeomDblPoint geoPos,
      double mag);

    LTIGeomDblPoint geoToImagePos(
      double geox,
      double geoy,
      double mag);

    void setGeoScene(
      LTIGeomDblPoint center,
      double mag);

    /// <summary>
    /// Viewer positions come back as integer points; the two flags choose per axis whether the
    /// result is floored.
    /// </summary>
    LTIGeomIntPoint geoToViewerPos(
      LTIGeomDblPoint geoPos,
      bool xfloor,
      bool yfloor);

    LTIGeomDblPoint imageToGeoPos(
      LTIGeomIntPoint imagePos,
      double mag);

    LTIGeomIntPoint imageToViewerPos(
      LTIGeomIntPoint imagePos);

    LTIScene GetMapScene();

    void FlushLidarLayerCaches();

    void AddTile(LayerRecord layer);

    void RemoveTile(LayerRecord layer);

    LTIGeomIntDim getControlSize();

    void Initialize();
  }

  public interface IViewer3DActions
  {

    bool ActionPaused { get; set; }

    void setAction(LTIViewerAction action);

    /// <summary>
    /// Navigation uses the shared NavigationTarget values: Home, Extent2D or Previous.
    /// </summary>
    void Action_Load(NavigationTarget target);

    void Action_SetScene(BoundingBox3 bbox);

    void Redraw();

    LidarViewer Source { get; set; }
  }
}
