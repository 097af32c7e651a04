/*
 * Gives export code one interface to the viewer's data model change events, grid overlay,
 * coordinate conversions, resolution arithmetic, licensing and a remembered file name. Export code
 * can then use these without referring to the viewer class itself.
 */
using System;
using System.ComponentModel;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    public interface IExportDispatch
    {
        void onDataModelPropertyChanged( PropertyChangedEventHandler cb );
        GridOverlay GetGridOverlay();
        void setGridOverlayToMap();
        void setGridOverlayToView();
        GridDefinitionInterface GetGridDefinition();
        GridDefinitionInterface gridToImageCoords( GridDefinitionInterface grid );

        LTIGeomDblPoint imageToGeoPos( LTIGeomDblPoint pt );
        LTIGeomDblPoint geoToImagePos( LTIGeomDblPoint pt );
        LTIGeomDblBBox latLonToGeoRegion( LTIGeomDblBBox latLon );

        /// <summary>
        /// Compute the number of geounits that equals one pixel.
        /// </summary>
        /// <returns></returns>
        double GetGeoUnitsPerPixel( Int32 imageWidth, double exportWidth , Int32 imageHeight, double exportHeight);
        /// <summary>
        /// These four take an image total width or height: the first two take a resolution and
        /// return an export size, and the last two take an export size and return a resolution.
        /// </summary>
        Double widthFromResolution(int totalWidth, double resolution);
        Double heightFromResolution(int totalHeight, double resolution);
        Double resolutionFromWidth(int totalWidth, double exportWidth);
        Double resolutionfromHeight( int totalHeight, double exportHeight );
        Boolean imageAlreadyOpen( String fileName );
        Boolean IsLicensed();
        String MapUnits();
        void PersistFileName(String fileName);
        String GetPersistedFileName();
    }
}
