/*
 * Gives print code two conversions: a lat/lon box to a geo region, and a geo point to an image
 * position, which also takes a mag value.
 */
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    public interface IPrintDispatch
    {
        LTIGeomDblBBox latLonToGeoRegion( LTIGeomDblBBox latLonBBox );
        LTIGeomDblPoint geoToImagePos( double x, double y, double mag );
    }

}
