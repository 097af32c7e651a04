/*
 * Static helpers turn a pointer position in the viewer into status text: image pixel coordinates,
 * a hex pixel colour, native coordinates, latitude/longitude and MGRS. Init stores the data model,
 * 3D actions, viewer and inspector overlay in static fields that every helper reads, so it must
 * run before any of them. The geographic helpers convert with viewerToGeoPos and then pass the
 * result through the viewer's MGRSReprojector. In the 3D viewer they use the camera target instead
 * of the pointer. pointToLatitude and pointToLongitude split the text built by pointToLatLonStatus
 * instead of reprojecting again.
 */
using TelveLix.GeoViewer.Library;
using System.Windows;
using System.Windows.Media.Media3D;
using TelveLix.GeoViewer.Types;
using System;

namespace TelveLix.GeoViewer.UI
{
    public static class ConversionUtils
    {
        private static DataModel m_dataModel;

        private static IViewer3DActions m_act3d;

        private static LTIMultiImageStageViewer m_viewer;

        private static InspectorOverlay m_inspectorOverlay;

        /// <summary>
        /// StatusOverlay calls this from its constructor. A second call replaces all four
        /// references for every caller.
        /// </summary>
        public static void Init(DataModel dm, IViewer3DActions act3d, LTIMultiImageStageViewer v, InspectorOverlay io)
        {
            m_dataModel = dm;
            m_act3d = act3d;
            m_viewer = v;
            m_inspectorOverlay = io;
        }

        /// <summary>
        /// Convert a viewer point into an image x or y coordinate.
        /// </summary>
        /// <param name="p">Position of mouse pointer in viewer.</param>
        /// <param name="parameter">Either "x" or "y" to determine the axis.</param>
        /// <returns></returns>
        public static Int32 pointToImgCoord(System.Windows.Point p, object parameter)
        {
            string param = (string)parameter;
            // Any parameter other than "x" or "y" yields 0 without touching the viewer.
            if (param == "x")
            {
                var final = m_viewer.viewerToImagePos(new LTIGeomIntPoint(p));
                return final.x;
            }
            else if (param == "y")
            {
                var final = m_viewer.viewerToImagePos(new LTIGeomIntPoint(p));
                return final.y;
            }
            return 0;
        }

        public static string pointToRGB(System.Windows.Point p)
        {
            string output = "#";
            var imgCoord = m_viewer.viewerToImagePos(new LTIGeomIntPoint(p));
            // Builds a 1x1 scene at the image position and current magnification so only one pixel
            // is decoded.
            var scene = new LTIScene(imgCoord.x, imgCoord.y, 1, 1, m_viewer.Mag);
            // Positions outside the image size scaled by Mag return an empty string before any
            // decoding happens.
            if (imgCoord.x < 0 || imgCoord.y < 0 || imgCoord.x >= (m_viewer.getImageWidth() * m_viewer.Mag) || imgCoord.y >= (m_viewer.getImageHeight() * m_viewer.Mag))
            {
                return "";
            }
            LTISceneBuffer decoded = m_viewer.decodeScene(scene);
            LTISampleParams[] samples = decoded.extractPixel(0, 0);
            for (int i = 0; i < samples.Length; ++i)
            {
                // Each sample is cut to an int and written as at least two hex digits. For
                // example, samples 255, 128 and 0 give "#FF8000".
                output += ((int)samples[i].Value).ToString("X2");
            }
            // Without samples the result is empty instead of a bare "#".
            if (samples.Length == 0)
            {
                output = "";
            }
            return output;
        }

        public static string pointToLatitude(Point p)
        {
            string ret = "";
            string status = pointToLatLonStatus(p);
            // From "Lat/Long: 12.5, -3.25", the text after ": " up to the first comma gives
            // "12.5". The DMS form splits the same way because its only comma also sits between
            // latitude and longitude.
            int index = status.IndexOf(": ");
            if (index > -1 )
            {
                string convstr = status.Substring(index + 2);
                int latLonDivider = convstr.IndexOf(",");
                if (latLonDivider > -1)
                {
                    ret = convstr.Substring(0, latLonDivider);
                }
            }
            return ret;
        }

        public static string pointToLongitude(Point p)
        {
            string ret = "";
            string status = pointToLatLonStatus(p);
            int index = status.IndexOf(": ");
            if (index > -1)
            {
                string convstr = status.Substring(index + 2);
                int latLonDivider = convstr.IndexOf(",");
                if (latLonDivider > -1)
                {
                    // Skips the comma and the space after it. In the example above this leaves
                    // "-3.25".
                    ret = convstr.Substring(latLonDivider + 2);
                }
            }
            return ret;
        }

        /// <summary>
        /// Takes the inspector point, converts it to image space, replaces one axis with i and
        /// converts back. Editing X this way keeps the inspector's current Y, and a parameter that
        /// is neither "x" nor "y" just round-trips the point.
        /// </summary>
        public static Point imgCoordToViewerPoint(int i, object parameter)
        {
            string param = (string)parameter;
            Point ret = m_inspectorOverlay.InspectorPoint;
            LTIGeomIntPoint p = m_viewer.viewerToImagePos(new LTIGeomIntPoint(ret));
            if (param == "x")
            {
                p.x = i;
            }
            else if (param == "y")
            {
                p.y = i;
            }
            LTIGeomIntPoint final = m_viewer.imageToViewerPos(p);
            ret.X = final.x;
            ret.Y = final.y;
            return ret;
        }

        public static string pointToPixelStatus(Point p)
        {
            if (m_viewer.HasContent)
            {
                LTIGeomIntPoint ipnt = m_viewer.viewerToImagePos(new LTIGeomIntPoint(p));

                return string.Format(
                    "Pixels: {0}, {1}",
                    ipnt.x,
                    ipnt.y);
            }

            // Without content the label is shown with no numbers.
            return "Pixels:";
        }

        public static string TwoDimPointToNativeStatus(Point p)
        { 
            if (m_viewer.HasContent)
            {
                LTIGeomDblPoint dblP = m_viewer.viewerToGeoPos(
                        new LTIGeomIntPoint(p));

                // Native order is x then y, with the "Native" label as in the other outputs.
                return string.Format("Native: {0:0.#####}, {1:0.#####}", dblP.x, dblP.y);
            }
            return "";
        }

        public static string ThreeDimPointToNativeStatus()
        {
            // The pointer is ignored here. The camera target is shown with three decimals per
            // axis.
            return string.Format("Native: {0:0.###}, {1:0.###}, {2:0.###}",
                m_act3d.Source.PointSource.CameraTarget.X,
                m_act3d.Source.PointSource.CameraTarget.Y,
                m_act3d.Source.PointSource.CameraTarget.Z);
        }

        public static string pointToNativeStatus(Point p)
        {
            // Any viewer type other than 2D or 3D gets the bare label.
            switch (m_dataModel.ActiveViewer)
            {
                case LTIViewerType.LTI_VIEWER_2D:
                    return TwoDimPointToNativeStatus(p);
                case LTIViewerType.LTI_VIEWER_3D:
                    return ThreeDimPointToNativeStatus();
                default:
                    return "Native:";
            }
        }

        public static string pointToLatLonStatus(Point p)
        {
            LTIGeomDblPoint dblP = m_viewer.viewerToGeoPos(new LTIGeomIntPoint(p));
            double latitude = 0.0;
            double longitude = 0.0;
            string mgrsString = null;

            // Without a reprojector only the bare label is returned, even though viewerToGeoPos
            // has already run.
            if (m_viewer.MGRSReprojector == null) {
                return "Lat/Long:";
            }

            if (m_dataModel.ActiveViewer == LTIViewerType.LTI_VIEWER_3D)
            {
                // Overide DblPoint and use camera target instead of current
                // mouse position.
                dblP.x = m_act3d.Source.PointSource.CameraTarget.X;
                dblP.y = m_act3d.Source.PointSource.CameraTarget.Y;
            }

            // The MGRS text produced here is not used. pointToMGRSStatus reprojects on its own.
            m_viewer.MGRSReprojector.reproject(dblP.x, dblP.y,
                    out latitude, out longitude, out mgrsString);
            if (m_dataModel.ProjectSettings.FormatLatLongAsDecimal)
            {
                return string.Format("Lat/Long: {0:0.######}, {1:0.######}", latitude, longitude);
            }
            else
            {
                // The degrees/minutes/seconds branch splits latitude and longitude separately. The
                // hemisphere letters carry the sign, since DegreesToDMS drops it.
                int degrees = 0;
                int longdegrees = 0;
                int minutes = 0;
                int longminutes = 0;
                double seconds = 0.0;
                double longseconds = 0.0;
                DegreesToDMS(latitude, out degrees, out minutes, out seconds);
                DegreesToDMS(longitude, out longdegrees, out longminutes, out longseconds);
                // Argument {8} is the degree sign. A value of exactly 0 gets S or W because the
                // tests are strictly greater than zero. For example, -33.5 latitude prints as 33°
                // 30' 0" S.
                return string.Format("Lat/Long: {0}{8} {1}' {2:0.##}\" {3}, {4}{8} {5}' {6:0.##}\" {7}",
                        degrees, minutes, seconds, latitude > 0.0 ? 'N' : 'S',
                        longdegrees, longminutes, longseconds,
                        longitude > 0.0 ? 'E' : 'W', '°');
            }
        }
        /// <summary>
        /// Works on the absolute value. For 12.7525, D is 12, the remainder 0.7525*60 = 45.15 gives
        /// M 45, and 0.15*60 gives S of about 9.
        /// </summary>
        public static void DegreesToDMS(double degin, out int D, out int M, out double S)
        {
            degin = Math.Abs(degin);
            D = (int)degin;
            degin = (degin - D) * 60;
            M = (int)degin;
            S = (degin - M) * 60;
        }

        public static string pointToMGRSStatus(Point p)
        {
            LTIGeomDblPoint dblP = m_viewer.viewerToGeoPos(new LTIGeomIntPoint(p));
            double lat = 0.0;
            double lon = 0.0;
            string mgrsString = null;

            if (m_dataModel.ActiveViewer == LTIViewerType.LTI_VIEWER_3D)
            {
                // Overide DblPoint and use camera target instead of current
                // mouse position.
                dblP.x = m_act3d.Source.PointSource.CameraTarget.X;
                dblP.y = m_act3d.Source.PointSource.CameraTarget.Y;
            }

            // Without a reprojector mgrsString stays null, which string.Format prints as empty,
            // giving "MGRS: ".
            if (m_viewer.MGRSReprojector != null)
            {
                m_viewer.MGRSReprojector.reproject(dblP.x, dblP.y, out lat, out lon, out mgrsString);
            }
            return string.Format("MGRS: {0}", mgrsString);
        }
    }
}
