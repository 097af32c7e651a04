using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Answers the export control from the command dispatch, the data model (which is also the
    /// grid definition) and the main window's 2D viewer and grid overlay. Image positions are at
    /// magnification 1.
    /// </summary>
    public class ExportDispatch : IExportDispatch
    {
        // Kept for the life of the program, so the next export offers the last file again.
        private static String s_persistedFileName = String.Empty;

        private CommandDispatch m_commandDispatch;
        private DataModel m_dataModel;
        private MainWindow m_main;
        private PrintExportTarget m_target;

        public ExportDispatch(CommandDispatch commandDispatch, DataModel dataModel, MainWindow main, PrintExportTarget target)
        {
            m_commandDispatch = commandDispatch;
            m_dataModel = dataModel;
            m_main = main;
            m_target = target;
        }

        public void onDataModelPropertyChanged(PropertyChangedEventHandler cb)
        {
            m_dataModel.PropertyChanged += cb;
        }

        public GridOverlay GetGridOverlay()
        {
            return m_main.GridOverlay;
        }

        public void setGridOverlayToMap()
        {
            m_main.GridOverlay.Scene = m_commandDispatch.GetMapScene();
        }

        public void setGridOverlayToView()
        {
            m_main.GridOverlay.Scene = m_commandDispatch.GetViewScene();
        }

        public GridDefinitionInterface GetGridDefinition()
        {
            return m_dataModel;
        }

        public GridDefinitionInterface gridToImageCoords(GridDefinitionInterface grid)
        {
            return grid.toImageCoords(m_main.Viewer2D);
        }

        public LTIGeomDblPoint imageToGeoPos(LTIGeomDblPoint pt)
        {
            return m_main.Viewer2D.imageToGeoPos(new LTIGeomIntPoint((int)pt.x, (int)pt.y), 1);
        }

        public LTIGeomDblPoint geoToImagePos(LTIGeomDblPoint pt)
        {
            return m_main.Viewer2D.geoToImagePos(pt, 1);
        }

        public LTIGeomDblBBox latLonToGeoRegion(LTIGeomDblBBox latLon)
        {
            return m_commandDispatch.CMD_LatLonToGeoRegion(latLon);
        }

        /// <summary>
        /// The export fits the scene into the requested size, so the coarser of the two axes
        /// decides.
        /// </summary>
        public double GetGeoUnitsPerPixel(Int32 imageWidth, double exportWidth, Int32 imageHeight, double exportHeight)
        {
            return Math.Max(resolutionFromWidth(imageWidth, exportWidth), resolutionfromHeight(imageHeight, exportHeight));
        }

        // totalWidth and totalHeight are map pixels at magnification 1 (for the Map target, pixels
        // of CMD_GetMapDimensions); a resolution is in map units per exported pixel.
        public Double widthFromResolution(int totalWidth, double resolution)
        {
            return totalWidth * MapResolutionX() / resolution;
        }

        public Double heightFromResolution(int totalHeight, double resolution)
        {
            return totalHeight * MapResolutionY() / resolution;
        }

        public Double resolutionFromWidth(int totalWidth, double exportWidth)
        {
            return totalWidth * MapResolutionX() / exportWidth;
        }

        public Double resolutionfromHeight(int totalHeight, double exportHeight)
        {
            return totalHeight * MapResolutionY() / exportHeight;
        }

        public Boolean imageAlreadyOpen(String fileName)
        {
            String fullName = Path.GetFullPath(fileName);
            return m_dataModel.LayerManager.ZOrderedImageLayers.Any(l => l is FileLayerRecord
                && String.Equals(Path.GetFullPath(l.FullName), fullName, StringComparison.OrdinalIgnoreCase));
        }

        public Boolean IsLicensed()
        {
            return m_dataModel.IsLicensed;
        }

        /// <summary>
        /// The name of the map's linear unit: the last UNIT of its WKT (a projected CRS names its
        /// angular unit first), or pixels when the map has no CRS.
        /// </summary>
        public String MapUnits()
        {
            WKT wkt = m_dataModel.MapRecord.WKT;
            if (wkt == null || wkt.IsNone())
            {
                return "pixels";
            }
            MatchCollection units = Regex.Matches(wkt.ToString(), "UNIT\\[\"([^\"]+)\"");
            return units.Count > 0 ? units[units.Count - 1].Groups[1].Value : "map units";
        }

        public void PersistFileName(String fileName)
        {
            s_persistedFileName = fileName;
        }

        public String GetPersistedFileName()
        {
            return s_persistedFileName;
        }

        /// <summary>
        /// Map units per pixel of the native size: a map pixel, but for the Map target a pixel of
        /// CMD_GetMapDimensions, which counts the map in its finest layer's pixels.
        /// </summary>
        private double MapResolutionX()
        {
            double xRes = Math.Abs(m_main.Viewer2D.getGeoCoord().m_xRes);
            return m_target == PrintExportTarget.Map
                ? xRes * m_commandDispatch.GetMapScene().width / m_commandDispatch.CMD_GetMapDimensions().width
                : xRes;
        }

        private double MapResolutionY()
        {
            double yRes = Math.Abs(m_main.Viewer2D.getGeoCoord().m_yRes);
            return m_target == PrintExportTarget.Map
                ? yRes * m_commandDispatch.GetMapScene().height / m_commandDispatch.CMD_GetMapDimensions().height
                : yRes;
        }
    }
}
