using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Base
{
    using LTIGeoCoord = TelveLix.GeoViewer.Types.LTIGeoCoord;
    using LTIScene = TelveLix.GeoViewer.Types.LTIScene;
    using LTISceneBuffer = TelveLix.GeoViewer.Types.LTISceneBuffer;

    /// <summary>
    /// The main 2D viewer: a mosaic of tiles, one a layer, each opened through the image stage
    /// manager and placed by its geo coordinates. The map takes the geo coordinate system and pixel
    /// size set by setGeoCoord (else those of the first tile) and spans the union of the tiles.
    /// </summary>
    public class LTIMultiImageStageViewerX : LTIViewer, INotifyPropertyChanged
    {
        /// <summary>Called for each tile whose bounds meet rect; a status other than Success stops the search.</summary>
        public delegate uint SearchBounds(uint dataId, LTIGeomDblBBox bbox, LTIGeomDblBBox rect);

        /// <summary>Called for each tile whose bounds hold pt; a status other than Success stops the search.</summary>
        public delegate uint SearchPoint(uint dataId, LTIGeomDblBBox bbox, LTIGeomDblPoint pt);

        class Tile
        {
            internal uint Id;
            internal Pipeline Pipeline;
            internal double Opacity = 1, Min = double.NaN, Max = double.NaN;
            internal ushort[] BandMap;
        }

        const double MaxMag = 16;

        readonly List<Tile> m_tiles = new List<Tile>();
        LTIGeoCoord m_geo = new LTIGeoCoord(0, 0, 1, -1, 0, 0, null);
        bool m_geoSet;
        LTIPixelFillMethod m_fill;
        int m_tolerance;
        Pipeline m_mosaic;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, e);
        }

        /// <summary>Tiles are drawn at once on the calling thread, nearest neighbour, so the settings are not kept.</summary>
        public uint init(uint numThreads, ViewerNotificationCallback cb, LTIResampleMethod rm, bool bandSelectFilter)
        {
            return LT_STATUS.Success;
        }

        public LTIViewerImageStageManager ImageStageManager { get; set; }

        public bool HasContent
        {
            get { return m_tiles.Count > 0; }
        }

        #region Tiles

        /// <summary>
        /// Opens the layer through ImageStageManager.openTile and adds it to the mosaic, replacing a
        /// tile of the same id; the first tile brings the home view.
        /// </summary>
        public uint addTile(uint layerId, bool isOsm, int log2TileSize)
        {
            Pipeline pipeline = null;
            if (ImageStageManager == null)
                return LT_STATUS.BadContext;
            uint sts = ImageStageManager.openTile(layerId, ref pipeline);
            if (sts != LT_STATUS.Success)
                return sts;
            if (pipeline == null)
                return LT_STATUS.Failure;
            m_tiles.RemoveAll(t => t.Id == layerId);
            if (m_tiles.Count == 0 && !m_geoSet)
                m_geo = pipeline.GeoCoord;
            m_tiles.Add(new Tile { Id = layerId, Pipeline = pipeline });
            contentChanged();
            if (m_tiles.Count == 1)
                goToHomeView();
            return LT_STATUS.Success;
        }

        /// <summary>Drops the tile and hands its pipeline to ImageStageManager.closeTile.</summary>
        public uint removeTile(uint layerId)
        {
            Tile tile = find(layerId);
            if (tile == null)
                return LT_STATUS.Failure;
            m_tiles.Remove(tile);
            if (ImageStageManager != null)
                ImageStageManager.closeTile(layerId, tile.Pipeline);
            contentChanged();
            return LT_STATUS.Success;
        }

        /// <summary>Opens the layer again through ImageStageManager.openTile, keeping the tile's settings.</summary>
        public uint rebuildPipeline(uint id)
        {
            Tile tile = find(id);
            if (tile == null || ImageStageManager == null)
                return LT_STATUS.Failure;
            Pipeline pipeline = tile.Pipeline;
            uint sts = ImageStageManager.openTile(id, ref pipeline);
            if (sts == LT_STATUS.Success && pipeline != null)
            {
                tile.Pipeline = pipeline;
                contentChanged();
            }
            return sts;
        }

        Tile find(uint id)
        {
            return m_tiles.Find(t => t.Id == id);
        }

        public void ClearCache(uint id)
        {
            Tile tile = find(id);
            if (tile != null)
                tile.Pipeline.ClearCache();
        }

        public void BypassCache(uint id, bool bypass)
        {
            Tile tile = find(id);
            if (tile != null)
                tile.Pipeline.BypassCache(bypass);
        }

        public void SetTransparency(uint id, double opacity)
        {
            Tile tile = find(id);
            if (tile != null)
                tile.Opacity = opacity;
        }

        /// <summary>Sample values min..max are shown as 0..255.</summary>
        public void UpdateDynamicRange(uint id, double min, double max)
        {
            Tile tile = find(id);
            if (tile != null)
            {
                tile.Min = min;
                tile.Max = max;
            }
        }

        /// <summary>The bands (0-based) shown as red, green and blue; one band shows gray; null is the default.
        /// Each tile keeps its own copy, and hands out a copy.</summary>
        public void RemapBands(uint id, ushort[] map)
        {
            Tile tile = find(id);
            if (tile != null)
                tile.BandMap = (ushort[])map?.Clone();
        }

        public ushort[] GetBandMap(uint id)
        {
            Tile tile = find(id);
            return (ushort[])tile?.BandMap?.Clone();
        }

        /// <summary>With a method other than NONE, pixels within tolerance of a tile's no-data pixel are transparent.</summary>
        public void setFillMethod(LTIPixelFillMethod method, int tolerance)
        {
            m_fill = method;
            m_tolerance = tolerance;
            Redraw();
        }

        public uint findTilesInBounds(SearchBounds cb, LTIGeomDblBBox geo)
        {
            foreach (Tile tile in m_tiles.ToArray())
            {
                LTIGeomDblBBox b = bounds(tile.Pipeline);
                LTIGeomDblBBox rect = new LTIGeomDblBBox { xMin = Math.Max(b.xMin, geo.xMin), yMin = Math.Max(b.yMin, geo.yMin), xMax = Math.Min(b.xMax, geo.xMax), yMax = Math.Min(b.yMax, geo.yMax) };
                if (rect.xMin <= rect.xMax && rect.yMin <= rect.yMax)
                {
                    uint sts = cb(tile.Id, b, rect);
                    if (sts != LT_STATUS.Success)
                        return sts;
                }
            }
            return LT_STATUS.Success;
        }

        public uint findTilesUnderPoint(SearchPoint cb, LTIGeomDblPoint geo)
        {
            foreach (Tile tile in m_tiles.ToArray())
            {
                LTIGeomDblBBox b = bounds(tile.Pipeline);
                if (geo.x >= b.xMin && geo.x <= b.xMax && geo.y >= b.yMin && geo.y <= b.yMax)
                {
                    uint sts = cb(tile.Id, b, geo);
                    if (sts != LT_STATUS.Success)
                        return sts;
                }
            }
            return LT_STATUS.Success;
        }

        static LTIGeomDblBBox bounds(Pipeline pipeline)
        {
            LTIGeoCoord g = pipeline.GeoCoord;
            return box(new LTIGeomDblPoint(g.m_xUL, g.m_yUL), new LTIGeomDblPoint(g.m_xUL + pipeline.Width * g.m_xRes, g.m_yUL + pipeline.Height * g.m_yRes));
        }

        /// <summary>Lays the map over the union of the tiles, tells the observers and redraws.</summary>
        void contentChanged()
        {
            double xRes = m_geo.m_xRes, yRes = m_geo.m_yRes;
            if (m_tiles.Count == 0)
            {
                m_map = m_geo;
                m_mapWidth = m_mapHeight = 0;
            }
            else
            {
                LTIGeomDblBBox[] all = m_tiles.Select(t => bounds(t.Pipeline)).ToArray();
                LTIGeomDblBBox b = new LTIGeomDblBBox { xMin = all.Min(a => a.xMin), yMin = all.Min(a => a.yMin), xMax = all.Max(a => a.xMax), yMax = all.Max(a => a.yMax) };
                m_map = new LTIGeoCoord(xRes > 0 ? b.xMin : b.xMax, yRes > 0 ? b.yMin : b.yMax, xRes, yRes, m_geo.m_xRot, m_geo.m_yRot, m_geo.m_wkt);
                m_mapWidth = Math.Ceiling((b.xMax - b.xMin) / Math.Abs(xRes));
                m_mapHeight = Math.Ceiling((b.yMax - b.yMin) / Math.Abs(yRes));
            }
            notify(LTIObserverMask.OMASK_CONTENT);
            Redraw();
        }

        /// <summary>Tiles in ImageStageManager's z-order, enabled ones only, over the background.</summary>
        internal override byte[] render(LTIScene scene, int w, int h, uint background)
        {
            byte[] pixels = base.render(scene, w, h, background);
            LTIViewerImageStageManager manager = ImageStageManager;
            LTIGeomDblPoint ul = imageToGeo(scene.ulX, scene.ulY, scene.magnification), lr = imageToGeo(scene.ulX + scene.width, scene.ulY + scene.height, scene.magnification);
            foreach (Tile tile in m_tiles.ToArray().OrderBy(t => manager != null ? manager.getTileZOrder(t.Id) : 0))
                if (manager == null || manager.isTileEnabled(tile.Id))
                    tile.Pipeline.Draw(pixels, w, h, ul.x, ul.y, lr.x, lr.y, tile.BandMap, tile.Min, tile.Max, tile.Opacity, m_fill != LTIPixelFillMethod.LTI_FILL_METHOD_NONE, m_tolerance);
            return pixels;
        }

        /// <summary>The mosaic as a pipeline, for export and printing.</summary>
        public Pipeline GetViewerImageReader()
        {
            return m_mosaic ?? (m_mosaic = Pipeline.Mosaic(getGeoCoord, (scene, w, h) => render(scene, w, h, 0)));
        }

        /// <summary>Red, green and blue samples of the scene (image positions at its magnification).</summary>
        public LTISceneBuffer decodeScene(LTIScene scene)
        {
            int w = (int)Math.Ceiling(scene.width), h = (int)Math.Ceiling(scene.height);
            return Pipeline.NewSceneBuffer(render(scene, w, h, 0), w, h);
        }

        public unsafe uint decodePixels(LTIScene scene, LTISceneBuffer buffer)
        {
            TelveLix.LTISceneBuffer* imp = buffer.getImp();
            if (imp == null)
                return LT_STATUS.Failure;
            Pipeline.WriteSamples(render(scene, imp->width, imp->height, 0), imp);
            return LT_STATUS.Success;
        }

        #endregion

        #region Map and scene

        /// <summary>Sets the map's coordinate system and pixel size; its corner follows the tiles.</summary>
        public virtual uint setGeoCoord(LTIGeoCoord geoCoord)
        {
            m_geo = geoCoord;
            m_geoSet = true;
            contentChanged();
            return LT_STATUS.Success;
        }

        public LTIGeoCoord getGeoCoord()
        {
            return m_map;
        }

        public uint getImageWidth()
        {
            return (uint)m_mapWidth;
        }

        public uint getImageHeight()
        {
            return (uint)m_mapHeight;
        }

        public double getMaxMag()
        {
            return MaxMag;
        }

        /// <summary>The magnification at which the map spans 32 pixels, at most 1.</summary>
        public double getMinMag()
        {
            return Math.Min(1.0, 32.0 / Math.Max(1.0, Math.Max(m_mapWidth, m_mapHeight)));
        }

        internal override double clampMag(double mag)
        {
            return Math.Max(getMinMag(), Math.Min(MaxMag, mag));
        }

        public LTIGeomDblBBox GeoView
        {
            get { return box(viewerToGeoPos(new LTIGeomIntPoint(0, 0)), viewerToGeoPos(new LTIGeomIntPoint(m_width, m_height))); }
        }

        public LTIGeomDblBBox getImageGeoBounds()
        {
            return box(imageToGeo(0, 0, 1), imageToGeo(m_mapWidth, m_mapHeight, 1));
        }

        static LTIGeomDblBBox box(LTIGeomDblPoint a, LTIGeomDblPoint b)
        {
            return new LTIGeomDblBBox { xMin = Math.Min(a.x, b.x), yMin = Math.Min(a.y, b.y), xMax = Math.Max(a.x, b.x), yMax = Math.Max(a.y, b.y) };
        }

        /// <summary>center is a fraction of the map's width and height, e.g. (0.5, 0.5) its middle.</summary>
        public void setScene(LTIGeomDblPoint center, double mag)
        {
            moveScene(imageToGeo(center.x * m_mapWidth, center.y * m_mapHeight, 1), mag);
        }

        public void setGeoScene(LTIGeomDblPoint center, double mag)
        {
            moveScene(center, mag);
        }

        /// <summary>The whole map, centred and as large as the viewer holds it.</summary>
        public void goToHomeView()
        {
            double mag = m_mapWidth > 0 && m_width > 0 && m_height > 0 ? Math.Min(m_width / m_mapWidth, m_height / m_mapHeight) : m_mag;
            moveScene(imageToGeo(m_mapWidth / 2, m_mapHeight / 2, 1), mag);
        }

        public LTIGeomDblPoint geoToImagePos(LTIGeomDblPoint geoPos, double mag = 1)
        {
            return geoToImage(geoPos, mag);
        }

        public LTIGeomDblPoint geoToImagePos(double x, double y, double mag = 1)
        {
            return geoToImage(new LTIGeomDblPoint(x, y), mag);
        }

        public LTIGeomDblPoint imageToGeoPos(LTIGeomIntPoint imagePos, double mag)
        {
            return imageToGeo(imagePos.x, imagePos.y, mag);
        }

        /// <summary>xfloor and yfloor round down, else up.</summary>
        public LTIGeomIntPoint geoToViewerPos(LTIGeomDblPoint geoPos, bool xfloor, bool yfloor)
        {
            LTIGeomDblPoint image = geoToImage(geoPos, m_mag);
            LTIScene scene = getScene();
            double x = image.x - scene.ulX, y = image.y - scene.ulY;
            return new LTIGeomIntPoint((int)(xfloor ? Math.Floor(x) : Math.Ceiling(x)), (int)(yfloor ? Math.Floor(y) : Math.Ceiling(y)));
        }

        /// <summary>Image position at the current magnification.</summary>
        public LTIGeomIntPoint imageToViewerPos(LTIGeomIntPoint imagePos)
        {
            LTIScene scene = getScene();
            return new LTIGeomIntPoint((int)Math.Floor(imagePos.x - scene.ulX), (int)Math.Floor(imagePos.y - scene.ulY));
        }

        public LTIGeomIntPoint viewerToImagePos(LTIGeomIntPoint viewerPos)
        {
            LTIScene scene = getScene();
            return new LTIGeomIntPoint((int)Math.Floor(scene.ulX + viewerPos.x), (int)Math.Floor(scene.ulY + viewerPos.y));
        }

        #endregion

        public override void Dispose()
        {
            m_tiles.Clear();
            base.Dispose();
        }
    }
}
