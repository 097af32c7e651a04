/*
 * Forwards the print control's two coordinate conversions. Latitude/longitude boxes become map
 * regions through the command dispatch. Geographic points become image positions at a given
 * magnification through the 2D viewer.
 */
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Answers the print control's coordinate questions from the command dispatch and the 2D
    /// viewer.
    /// </summary>
    public class PrintDispatch : IPrintDispatch
    {
        private CommandDispatch m_commandDispatch;
        private LTIMultiImageStageViewer m_viewer;

        public PrintDispatch(CommandDispatch commandDispatch, LTIMultiImageStageViewer viewer)
        {
            m_commandDispatch = commandDispatch;
            m_viewer = viewer;
        }

        /// <summary>
        /// Boxes are converted by the command dispatch, not by the viewer.
        /// </summary>
        public LTIGeomDblBBox latLonToGeoRegion(LTIGeomDblBBox latLonBBox)
        {
            return m_commandDispatch.CMD_LatLonToGeoRegion(latLonBBox);
        }

        public LTIGeomDblPoint geoToImagePos(double x, double y, double mag)
        {
            // The magnification is passed to the viewer unchanged.
            return m_viewer.geoToImagePos(x, y, mag);
        }
    }
}
