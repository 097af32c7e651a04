namespace TelveLix.GeoViewer.Library
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using TelveLix.GeoViewer.Base;
    using TelveLix.GeoViewer.Types;
    using TelveLix.LidarViewerLib;

    /// <summary>
    /// Opens the layers of the layer tree as the 2D viewer's tiles, one pipeline a layer kept by
    /// the layer's id, and brings each layer's CRS into line with the map's.
    /// </summary>
    public class LTILayerTreeImageStageManager : LTIViewerImageStageManager
    {
        private readonly Dictionary<uint, Tuple<LayerRecord, Pipeline>> m_tiles = new Dictionary<uint, Tuple<LayerRecord, Pipeline>>();
        private ViewerNexus m_nexus;

        public LTILayerTreeImageStageManager(DataModel dataModel)
        {
            DataModel = dataModel;
        }

        public DataModel DataModel { get; private set; }

        /// <summary>
        /// Milliseconds a download may take; the engine stand-in keeps its own fixed timeout.
        /// </summary>
        public int DownloaderTimeout { get; set; }

        /// <summary>
        /// The first layer of a map sets the viewer's geo coordinates through the nexus.
        /// </summary>
        public void init(ViewerNexus nexus)
        {
            m_nexus = nexus;
        }

        /// <summary>
        /// Returns the layer's pipeline, opening it the first time: the layer's image properties,
        /// histograms, dynamic range and metadata are filled, its CRS reconciled with the map's and
        /// its no-data pixel put on the pipeline.
        /// Throws CoercionException when a needed coercion is not in autoFlags, and the engine's
        /// StatusException when the source cannot be opened.
        /// </summary>
        public uint GetOrMakeTile(LayerRecord layer, CoercionFlags autoFlags, out Pipeline p)
        {
            p = GetImageReader(layer);
            if (p != null)
                return LT_STATUS.Success;

            p = open(layer);
            layer.SourceFormat = p.Format;
            layer.SourceSubFormat = p.Format == LTIImageFormat.LTI_FORMAT_LIDAR
                ? LTIImageSubFormat.LTI_SUBFORMAT_LAS : LTIImageSubFormat.LTI_SUBFORMAT_NOT_APPLICABLE;
            // A new project keeps the basemap, whose CRS is then the map's.
            LayerRecord basemap = DataModel.LayerManager.BaseLayer;
            Pipeline basemapReader = basemap != null && basemap != layer ? GetImageReader(basemap) : null;
            if (DataModel.MapRecord.WKT == null && basemapReader != null)
                setMap(basemap, basemapReader.GeoCoord);
            reconcile(layer, p, autoFlags);

            LTIGeoCoord g = p.GeoCoord;
            layer.Image = new ImageProps(p.DataType, p.NumBands, p.ColorSpace, p.Width, p.Height, p.BitsPerSample,
                g.m_xUL, g.m_yUL, g.m_xRes, g.m_yRes, g.m_wkt, p.NoDataPixel, null, p.IsReprojected, p.HasAlphaBand,
                p.NominalSizeWithAlpha, p.NominalSizeWithoutAlpha, null, p.PhysicalSize);
            HistogramList histograms = new HistogramList();
            histograms.AddRange(p.Histograms);
            layer.Image.Histograms = histograms;
            if (!layer.DynamicRange.initialized)
                layer.InitializeDynamicRange(histograms);
            if (DataModel.MapRecord.WKT == null)
                setMap(layer, g);

            if (!layer.MetadataAdded)
            {
                if (layer.LidarProps != null)
                    layer.AddMetadata(new LidarPropertiesMetadata(layer.LidarProps));
                layer.AddMetadata(new ImagePropertiesMetadata(layer.Image, layer.SourceFormat, layer.SourceSubFormat));
                layer.AddMetadata(new GeographicPropertiesMetadata(layer.Image));
                layer.MetadataAdded = true;
            }
            if (layer.IsLidar)
                DataModel.UpdateGradientStatically(layer.LidarProps.MinZ, layer.LidarProps.MaxZ);

            lock (m_tiles)
                m_tiles[layer.LayerId] = Tuple.Create(layer, p);
            SetNoDataPixel(layer);
            return LT_STATUS.Success;
        }

        /// <summary>
        /// Opens the source of each kind of layer record; .las, .laz and .sid files are point clouds
        /// read through the lidar SDK, .shp files vectors, other files rasters.
        /// </summary>
        private static Pipeline open(LayerRecord layer)
        {
            if (layer is FileLayerRecord)
            {
                FileLayerRecord file = (FileLayerRecord)layer;
                string ext = Path.GetExtension(file.FullName).ToLowerInvariant();
                if (ext == ".shp")
                    return Pipeline.OpenVector(file.FullName);
                if (ext != ".las" && ext != ".laz" && ext != ".sid")
                    return Pipeline.OpenFile(file.FullName, file.ReadWorldFiles);

                if (file.PointReader == null)
                    file.PointReader = LidarFileUtils.OpenFile(file.FullName);
                LidarSDK.PointReader r = file.PointReader;
                double[] b = r.getBounds(), scale = r.getScale(), offset = r.getOffset();
                file.LidarProps = new LidarProps(r.getFileFormat(), r.getNumPoints(), b[0], b[1], b[2], b[3], b[4], b[5],
                    scale[0], scale[1], scale[2], offset[0], offset[1], offset[2], string.Join(", ", r.getChannelNames()));
                return Pipeline.OpenLidar(r);
            }
            if (layer is WMSLayerRecord)
            {
                WMSLayerRecord wms = (WMSLayerRecord)layer;
                BoundingBox b = wms.BoundingBox;
                return Pipeline.OpenWMS(wms.GetPartialWmsGetMapUrl(), b.minx, b.miny, b.maxx, b.maxy, wms.SRS, wms.LayerId, wms.ErrorCallback);
            }
            if (layer is OSMLayerRecord)
            {
                OSMLayerRecord osm = (OSMLayerRecord)layer;
                return Pipeline.OpenOSM(osm.Server, osm.Log2TileSize, osm.MaxLevel, osm.WKT, osm.LayerId, osm.ErrorCallback);
            }
            if (layer is JPIPLayerRecord)
            {
                JPIPLayerRecord jpip = (JPIPLayerRecord)layer;
                return Pipeline.OpenJPIP(jpip.Server, jpip.Port, jpip.LayerName);
            }
            if (layer is ExpressServerLayerRecord)
            {
                ExpressServerLayerRecord server = (ExpressServerLayerRecord)layer;
                return Pipeline.OpenImageServer(server.Server, server.Catalog, server.ImageName, server.IsSpatialIndex);
            }
            throw new GeoViewerException(string.Format("Layer '{0}' has no imagery", layer.Name));
        }

        private static void need(CoercionFlags autoFlags, CoercionFlags flag)
        {
            if ((autoFlags & flag) == 0)
                throw new CoercionException(flag);
        }

        /// <summary>
        /// A source without a CRS takes the layer's AutoCRS, else with MissingCRS the default CRS of
        /// the project settings. The first layer sets the map's CRS; the basemap keeps its own, as
        /// the map follows it. Otherwise a source without a CRS takes the map's
        /// (AutoReinterpretFromNone) or stays without one in a map without one (MissingWKT or
        /// AutoAllowCRSToBeNone); a source with a CRS loses it in a map without one
        /// (AutoReinterpretToNone, else CannotReproject), is reprojected into the map's
        /// (AutoReproject) or, when that is not possible, takes the map's (ReprojectionNotPossible,
        /// OverrideWrongCRS for lidar).
        /// </summary>
        private void reconcile(LayerRecord layer, Pipeline p, CoercionFlags autoFlags)
        {
            LTIGeoCoord g = p.GeoCoord;
            WKT map = DataModel.MapRecord.WKT;
            string wkt = g.m_wkt;
            if (string.IsNullOrEmpty(wkt) && layer.AutoCRS != null)
                wkt = layer.AutoCRS.ToString();
            else if (string.IsNullOrEmpty(wkt) && (autoFlags & CoercionFlags.MissingCRS) != 0)
            {
                ProjectSettings settings = DataModel.ProjectSettings;
                WKT assigned = settings.Reconciliation == ProjectSettings.CRSReconciliation.AssignWGS84 ? new WKT(4326)
                    : settings.Reconciliation == ProjectSettings.CRSReconciliation.AssignWebMercator ? new WKT(3857) : settings.DefaultCRS;
                wkt = assigned == null ? null : assigned.ToString();
            }

            if (string.IsNullOrEmpty(wkt))
            {
                if (map != null && !map.IsNone())
                {
                    need(autoFlags, CoercionFlags.AutoReinterpretFromNone);
                    wkt = map.ToString();
                }
                else if (layer.AutoCRS == null && (autoFlags & CoercionFlags.AutoAllowCRSToBeNone) == 0)
                    need(autoFlags, CoercionFlags.MissingWKT);
            }
            else if (map != null && !layer.IsBaseLayer)
            {
                if (map.IsNone())
                {
                    if ((autoFlags & CoercionFlags.AutoReinterpretToNone) == 0)
                        throw new CoercionException(CoercionFlags.CannotReproject);
                    wkt = null;
                }
                else if (!WKT.Equals(new WKT(wkt), map))
                {
                    p.GeoCoord = new LTIGeoCoord(g.m_xUL, g.m_yUL, g.m_xRes, g.m_yRes, g.m_xRot, g.m_yRot, wkt);
                    if (!layer.IsLidar && p.IsOKToReproject(map) != null)
                    {
                        need(autoFlags, CoercionFlags.AutoReproject);
                        p.Reproject(map);
                        return;
                    }
                    need(autoFlags, layer.IsLidar ? CoercionFlags.OverrideWrongCRS : CoercionFlags.ReprojectionNotPossible);
                    wkt = map.ToString();
                }
            }
            p.GeoCoord = new LTIGeoCoord(g.m_xUL, g.m_yUL, g.m_xRes, g.m_yRes, g.m_xRot, g.m_yRot, wkt);
        }

        /// <summary>
        /// The map takes the first layer's CRS and pixel size; the basemap's check in CommandDispatch
        /// compares the two WKT objects, so the map keeps the layer's.
        /// </summary>
        private void setMap(LayerRecord layer, LTIGeoCoord g)
        {
            MapRecord map = DataModel.MapRecord;
            map.ulx = g.m_xUL;
            map.uly = g.m_yUL;
            map.xres = g.m_xRes;
            map.yres = g.m_yRes;
            map.xrot = g.m_xRot;
            map.yrot = g.m_yRot;
            map.WKT = layer.Image.WKT;
            if (m_nexus != null)
                m_nexus.Viewer2D.setGeoCoord(g);
        }

        public Pipeline GetImageReader(LayerRecord layer)
        {
            Tuple<LayerRecord, Pipeline> tile;
            lock (m_tiles)
                return m_tiles.TryGetValue(layer.LayerId, out tile) ? tile.Item2 : null;
        }

        /// <summary>
        /// The layer's own no-data pixel, or the image's when the layer has none.
        /// </summary>
        public void SetNoDataPixel(LayerRecord layer)
        {
            Pipeline p = GetImageReader(layer);
            if (p != null)
                p.NoDataPixel = layer.NoDataPixelOverride ?? layer.Image.OriginalNoDataPixel;
        }

        public override uint openTile(uint id, ref Pipeline p)
        {
            Tuple<LayerRecord, Pipeline> tile;
            lock (m_tiles)
                if (!m_tiles.TryGetValue(id, out tile))
                    return LT_STATUS.Failure;
            p = tile.Item2;
            return LT_STATUS.Success;
        }

        /// <summary>
        /// Forgets the layer's pipeline, so the next GetOrMakeTile opens the layer again.
        /// </summary>
        public void purgeTile(uint id)
        {
            lock (m_tiles)
                m_tiles.Remove(id);
        }

        public uint[] getTileIds()
        {
            lock (m_tiles)
                return m_tiles.Keys.ToArray();
        }

        public int getNumImageTiles()
        {
            lock (m_tiles)
                return m_tiles.Count;
        }

        /// <summary>
        /// A tile is drawn while its layer is checked in the tree.
        /// </summary>
        public override bool isTileEnabled(uint id)
        {
            Tuple<LayerRecord, Pipeline> tile;
            lock (m_tiles)
                return m_tiles.TryGetValue(id, out tile) && tile.Item1.Enabled;
        }

        /// <summary>
        /// The tree's z-order: the basemap at the bottom, the top of the tree on top.
        /// </summary>
        public override int getTileZOrder(uint id)
        {
            return DataModel.LayerManager.GetZOrderOfLayer(id);
        }

        public override void Dispose()
        {
            lock (m_tiles)
                m_tiles.Clear();
        }
    }
}
