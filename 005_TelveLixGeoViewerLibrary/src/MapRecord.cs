using System;
using TelveLix.GeoViewer.Base;
using System.IO;
using System.Globalization;


namespace TelveLix.GeoViewer.Library
{
    /// <summary>
    /// Class encapsulating the concept of an image mosaic in RAW SPACE.
    /// </summary>
    public class MapRecord : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// The well known text info for the image concept
        /// </summary>
        private WKT m_wkt;
        /// <summary>
        /// The X upper left corner of the image in WKT
        /// </summary>
        private double m_ulx;

        /// <summary>
        /// The Y upper left corner of the image in WKT
        /// </summary>
        private double m_uly;

        /// <summary>
        ///The X resolution of the image in WKT
        /// </summary>
        private double m_xres;

        /// <summary>
        /// The Y resolution of the image in WKT
        /// </summary>
        private double m_yres;

        /// <summary>
        /// The X rotation of the image in WKT
        /// </summary>
        private double m_xrot;

        /// <summary>
        /// The Y rotation of the image in WKT
        /// </summary>
        private double m_yrot;
        /// <summary>
        /// Raises an "IsBusy" notification when it changes. Nothing in this class sets it except to
        /// false at construction.
        /// </summary>
        private bool m_busy = false;

        #region Components

        /// <summary>
        /// The upper left coordinate in WKT
        /// </summary>
        public double ulx
        {
            get
            {
                return m_ulx;
            }
            set
            {
                SetComparable<double>(ref m_ulx, value, "ulx");
            }
        }
        /// <summary>
        /// Upper left coordinate in WKT
        /// </summary>
        public double uly
        {
            get
            {
                return m_uly;
            }
            set
            {
                SetComparable<double>(ref m_uly, value, "uly");
            }
        }
        /// <summary>
        /// The X resolution of a pixel in WKT
        /// </summary>
        public double xres
        {
            get
            {
                return m_xres;
            }
            set
            {
                SetComparable<double>(ref m_xres, value, "xres");
            }
        }
        /// <summary>
        /// The Y resolution of a pixel in WKT
        /// </summary>
        public double yres
        {
            get
            {
                return m_yres;
            }
            set
            {
                SetComparable<double>(ref m_yres, value, "yres");
            }
        }
        /// <summary>
        /// The X rotation in WKT
        /// </summary>
        public double xrot
        {
            get
            {
                return m_xrot;
            }
            set
            {
                SetComparable<double>(ref m_xrot, value, "xrot");
            }
        }
        /// <summary>
        /// The Y rotation in WKT
        /// </summary>
        public double yrot
        {
            get
            {
                return m_yrot;
            }
            set
            {
                SetComparable<double>(ref m_yrot, value, "yrot");
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_busy;
            }
            set
            {
                SetComparable<bool>(ref m_busy, value, "IsBusy");
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// The WKT object for the image
        /// </summary>
        public WKT WKT
        {
            get
            {
                return m_wkt;
            }
            set
            {
                // The extra null checks make sure a change between null and non-null always
                // notifies, whatever WKT.Equals returns for null.
                if (!WKT.Equals(m_wkt, value) || (m_wkt == null && value != null) || (m_wkt != null && value == null))
                {
                    m_wkt = value;
                    Notify("WKT");
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        ///  create a new MapRecord
        /// </summary>
        /// <param name="dispatcher">the WPF UI thread dispatch for notifications</param>
        public MapRecord(System.Windows.Threading.Dispatcher dispatcher)
            : base(dispatcher)
        {
            Initialize();
            IsBusy = false;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Called after an image is selected for the gui.  It clears the map's WKT.
        /// </summary>
        public void Initialize()
        {
            WKT = null;
        }

        /// <summary>
        /// This function writes out to a script file the coordinate association of the UI mosaic rectangle with
        /// the image.  This is done so that the image can be properly rendered at the correct location on the image stage.
        /// </summary>
        /// <param name="writer">handle to the script file</param>
        public void Save(TextWriter writer)
        {
            // Numbers use the invariant culture so the script parses the same in every locale. A
            // missing or "none" WKT is written as a bare null literal; otherwise it is quoted with
            // inner quotes escaped.
            writer.WriteLine( @"         cd.CMD_SetMapGeoCoord({0}, {1}, {2}, {3}, {4}, {5}, {6}{7}{6});"
                                     , ulx.ToString(NumberFormatInfo.InvariantInfo)
                                     , uly.ToString(NumberFormatInfo.InvariantInfo)
                                     , xres.ToString(NumberFormatInfo.InvariantInfo)
                                     , yres.ToString(NumberFormatInfo.InvariantInfo)
                                     , xrot.ToString(NumberFormatInfo.InvariantInfo)
                                     , yrot.ToString(NumberFormatInfo.InvariantInfo)
                                     , WKT != null && !WKT.IsNone() ? "\"" : ""
                                     , WKT != null && !WKT.IsNone() ? WKT.ToString().Replace("\"", "\\\"") : "null");
           
        }
        #endregion
    }


}
