namespace TelveLix.GeoViewer.Library
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using TelveLix.GeoViewer.Types;

    using LTIGeomDblPoint = TelveLix.GeoViewer.Types.LTIGeomDblPoint;


    /// <summary>
    /// Represents an area of geographic space
    /// </summary>
    /// <remarks>
    /// Corresponds to the EX_GeographicBoundingBox element in the Layer element in a GetCapabilites Response
    /// </remarks>
    public class LatLonBoundingBox
    {
        private LatLonBoundingBox()
        {
        }

        /// <summary>
        /// Initializes a new instance of a LatLonBoundingBox.
        /// </summary>
        /// <param name="bb">The LatLonBoundingBox to clone.</param>
        public LatLonBoundingBox(LatLonBoundingBox bb)
        {
            m_maxx = bb.maxx;
            m_maxy = bb.maxy;
            m_minx = bb.minx;
            m_miny = bb.miny;
        }

        /// <summary>
        /// Initializes a new instance of a LatLonBoundingBox.
        /// </summary>
        /// <param name="maxx">The max x bound.</param>
        /// <param name="maxy">The max y bound.</param>
        /// <param name="minx">The min x bound.</param>
        /// <param name="miny">The min y bound.</param>
        public LatLonBoundingBox(Double maxx, Double maxy, Double minx, Double miny)
        {
            m_maxx = maxx;
            m_maxy = maxy;
            m_minx = minx;
            m_miny = miny;
        }


        /// <summary>
        /// The maximum x value of the bounding box.
        /// </summary>
        public Double maxx { get { return m_maxx; } }
        private Double m_maxx;

        /// <summary>
        /// The maximum y value of the bounding box.
        /// </summary>
        public Double maxy { get { return m_maxy; } }
        private Double m_maxy;

        /// <summary>
        /// The minimum x value of the bounding box.
        /// </summary>
        public Double minx { get { return m_minx; } }
        private Double m_minx;

        /// <summary>
        /// The minimum y value of the bounding box.
        /// </summary>
        public Double miny { get { return m_miny; } }
        private Double m_miny;
    }




    /// <summary>
    /// Represents an area of space in an arbitrary spatial reference system
    /// </summary>
    /// <remarks>
    /// Corresponds to the BoundingBox element in the Layer element in a GetCapabilites Response
    /// </remarks>
    public class BoundingBox : MarshalByRefObject
    {
        private BoundingBox()
        {
        }

        /// <summary>
        /// Initializes a new instance of a BoundingBox.
        /// </summary>
        /// <param name="bb">The BoundingBox to clone.</param>
        public BoundingBox(BoundingBox bb)
        {
            m_maxx = bb.maxx;
            m_maxy = bb.maxy;
            m_minx = bb.minx;
            m_miny = bb.miny;
            m_resx = bb.resx;
            m_resy = bb.resy;
            m_SRS = bb.SRS;
        }

        /// <summary>
        /// Initializes a new instance of a BoundingBox.
        /// </summary>
        /// <param name="maxx">The max x bound.</param>
        /// <param name="maxy">The max y bound.</param>
        /// <param name="minx">The min x bound.</param>
        /// <param name="miny">The min y bound.</param>
        /// <param name="resx">The horiztonal resolution in specified units.</param>
        /// <param name="resy">The vertical resolution in specified units.</param>
        /// <param name="SRS">The spatial reference system identifier</param>
        public BoundingBox(Double maxx, Double maxy, Double minx, Double miny, Double? resx, Double? resy, String SRS)
        {
            m_maxx = maxx;
            m_maxy = maxy;
            m_minx = minx;
            m_miny = miny;
            m_resx = resx;
            m_resy = resy;
            m_SRS = SRS;
        }

        /// <summary>
        /// The maximum x value of the bounding box.
        /// </summary>
        public Double maxx { get { return m_maxx; } }
        private Double m_maxx;

        /// <summary>
        /// The maximum y value of the bounding box.
        /// </summary>
        public Double maxy { get { return m_maxy; } }
        private Double m_maxy;

        /// <summary>
        /// The minimum x value of the bounding box.
        /// </summary>
        public Double minx { get { return m_minx; } }
        private Double m_minx;

        /// <summary>
        /// The minimum y value of the bounding box.
        /// </summary>
        public Double miny { get { return m_miny; } }
        private Double m_miny;

        /// <summary>
        /// The horiztonal resolution in specified units.
        /// </summary>
        /// <remarks>
        /// The resx and resy attributes give the horizontal and vertical distance between adjacent pixels expressed in the units specified by the CRS.
        /// These attributes are optional but are strongly recommended for values in a BoundingBox element.
        /// A CRS can be described by an authority table that is not known to the map server.
        /// In this case, the X-axis and Y-axis in such a CRS are assumed to be aligned with increasing Easting and Northing.
        /// See OGC 01-009, Understanding and Using Coordinate Systems, February 2000, for further information
        /// </remarks>
        public Double? resx { get { return m_resx; } set { m_resx = value; } }
        private Double? m_resx;

        /// <summary>
        /// The vertical resolution in specified units.
        /// </summary>
        public Double? resy { get { return m_resy; } set { m_resy = value; } }
        private Double? m_resy;

        /// <summary>
        /// The spatial reference system identifier.
        /// </summary>
        public String SRS { get { return m_SRS; } set { m_SRS = value; } }
        private String m_SRS;


    }




    /// <summary>
    /// Used to constrain the scale denominators at which a layer must be defined.
    /// </summary>
    public class ScaleHint
    {
        /// <summary>
        /// Private parameterless constructors keep these types from being created without their
        /// values.
        /// </summary>
        private ScaleHint()
        {
        }

        /// <summary>
        /// Initializes a new instance of a ScaleHint.
        /// </summary>
        /// <param name="max">The min scale denominator.</param>
        /// <param name="min">The max scale denominator.</param>
        public ScaleHint(Double max, Double min)
        {
            m_max = max;
            m_min = min;
        }

        /// <summary>
        /// The min scale denominator.
        /// </summary>
        public Double max { get { return m_max; } set { m_max = value; } }
        private Double m_max;

        /// <summary>
        /// The max scale denominator.
        /// </summary>
        public Double min { get { return m_min; } set { m_min = value; } }
        private Double m_min;
    }




    /// <summary>
    /// A collection of LayerTag objects.
    /// </summary>
    /// <remarks>
    /// A LayerTagCollection is an observable collection so anyone subscribing to the collection
    /// will be notified when objects are added or removed.
    /// </remarks>
    public class LayerTagCollection : ObservableCollection<LayerTagCollection>
    {
        /// <summary>
        /// Creates an instance of LayerTagCollection.
        /// </summary>
        public LayerTagCollection()
        {
            LayerName = String.Empty;
            LayerTitle = String.Empty;
            // Parent starts null, so a node without an assigned Parent is treated as a root;
            // setting it is up to the code building the tree.
            Parent = null;
            // Empty lists rather than null, so callers can add to them directly; the setters are
            // private, so the list instances never change.
            SRSs = new List<String>();
            LatLonBoundingBox = null;
            BoundingBoxes = new List<BoundingBox>();
            ScaleHint = null;
            Opaque = false;
        }

        /// <summary>
        /// The unique name assigned to this layer so it may be used and referred to.
        /// </summary>
        public String LayerName { get; set; }

        /// <summary>
        /// A human readable string describing this layer.
        /// </summary>
        public String LayerTitle { get; set; }

        /// <summary>
        /// A list of spatial reference systems to which this layer can be reprojected.
        /// </summary>
        public List<String> SRSs { get; private set; }

        /// <summary>
        /// A list of children layers.
        /// </summary>
        public ObservableCollection<LayerTagCollection> Children { get { return this; } }

        /// <summary>
        /// A list of ancestor layers.
        /// </summary>
        public ObservableCollection<LayerTagCollection> Parent { get; set; }

        /// <summary>
        /// A bounding box specificed in latitude and longitude.
        /// </summary>
        public LatLonBoundingBox LatLonBoundingBox { get; set; }

        /// <summary>
        /// A list of bounding boxes specified in arbitrary spatial reference systems.
        /// </summary>
        public List<BoundingBox> BoundingBoxes { get; private set; }

        /// <summary>
        /// Scale constraints for this layer.
        /// </summary>
        public ScaleHint ScaleHint { get; set; }

        /// <summary>
        /// Specifies whether or not this layer is guaranteed to cover 100% of the bounding box area
        /// specified.
        /// </summary>
        public Boolean Opaque { get; set; }
    }
}
