namespace TelveLix.GeoViewer.Library
{
   using System;
   using TelveLix.GeoViewer.Types;

   /// <summary>
   ///  Defines a standard geo grid overlay.
   /// </summary>
   ///
   /// <remarks>
   /// GridDefinition holds a set of values sufficient to define a geo grid
   /// for overlay on top of a standard TelveLix image view.  It can be used
   /// to hold the state of a grid overlay for display.  No actual overlay is
   /// created in here.
   ///
   /// No validation happens at set time.
   ///
   /// </remarks>
   public class GridDefinition : GridDefinitionInterface, IEquatable<GridDefinitionInterface>
   {
      #region Constructors (2) 

      /// <summary>
      /// Initializes a new instance of the <see cref="GridDefinition"/> class.
      /// </summary>
      public GridDefinition()
      {
         this.intervalUnitGrid = UnitConversion.Unit.Native;
         this.isEnabledGrid = false;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="GridDefinition"/> class.
      /// </summary>
      /// <param name="style"></param>
      /// <param name="enabled"></param>
      /// <param name="xcells"></param>
      /// <param name="ycells"></param>
      /// <param name="xinterval"></param>
      /// <param name="yinterval"></param>
      /// <param name="xmin"></param>
      /// <param name="xmax"></param>
      /// <param name="ymin"></param>
      /// <param name="ymax"></param>
      public GridDefinition(UnitConversion.Unit style,
            bool enabled,
            uint xcells,
            uint ycells,
            double xinterval,
            double yinterval,
            double xmin,
            double xmax,
            double ymin,
            double ymax)
      {
         this.intervalUnitGrid = style;
         this.isEnabledGrid = enabled;
         this.xNumTilesGrid = xcells;
         this.yNumTilesGrid = ycells;
         this.xIntervalGrid = xinterval;
         this.yIntervalGrid = yinterval;
         this.xMinGrid = xmin;
         this.xMaxGrid = xmax;
         this.yMinGrid = ymin;
         this.yMaxGrid = ymax;
      }
      #endregion Constructors 

      #region Properties (10) 


     /// <summary>
      /// True/False Grid is enabled.
      /// </summary>
      public bool isEnabledGrid { get; set; }

      /// <summary>
      /// X number of tiles in grid.
      /// </summary>
      public uint xNumTilesGrid { get; set; }

      /// <summary>
      /// Y number of tiles in grid.
      /// </summary>
      public uint yNumTilesGrid { get; set; }

      /// <summary>
      /// Display unit of measure of the xIntervalGrid and yIntervalGrid.
      /// </summary>
      public UnitConversion.Unit intervalUnitGrid { get; set; }

      /// <summary>
      /// Tile X dimension in choosen display units.
      /// </summary>
      public double xIntervalGrid { get; set; }

      /// <summary>
      /// Tile Y dimension in choosen display units.
      /// </summary>
      public double yIntervalGrid { get; set; }

      /// <summary>
      /// X Minimum dimension in choosen display units.
      /// </summary>
      public double xMinGrid { get; set; }

      /// <summary>
      /// X Maximum dimension in choosen display units.
      /// </summary>
      public double xMaxGrid { get; set; }

      /// <summary>
      /// Y Minimum dimension in choosen display units.
      /// </summary>
      public double yMinGrid { get; set; }

      /// <summary>
      /// Y Maximum dimension in choosen display units.
      /// </summary>
      public double yMaxGrid { get; set; }


      #endregion Properties 

      #region Methods (3) 

      // Public Methods (3) 

      /// <summary>
      /// Clonage of GridDefinitionInterface with coordinates in images unit
      /// </summary>
      /// <param name="viewer">GeoViewer</param>
      /// <returns>A GridDefinitionInterface with coordinates in images unit</returns>
      public GridDefinitionInterface toImageCoords(IViewer2D viewer)
      {
         // The result is always in pixel units, whatever unit this grid uses; the tile counts and
         // enabled flag are copied unchanged.
         GridDefinition ret = new GridDefinition( );
         //
         // Convert the world & interval coordinates to image coordinates
         //
         ret.intervalUnitGrid = UnitConversion.Unit.Pixels;
         ret.isEnabledGrid = this.isEnabledGrid;
         ret.xNumTilesGrid = this.xNumTilesGrid;
         ret.yNumTilesGrid = this.yNumTilesGrid;


         // Any unit other than Pixels is treated as world coordinates and sent through the
         // viewer's geo-to-image mapping at scale 1.0; Pixels values are taken to be image
         // coordinates already.
         if (this.intervalUnitGrid != UnitConversion.Unit.Pixels)
         {
            LTIGeomDblPoint WorldLowerLeft = new LTIGeomDblPoint(
               this.xMinGrid,
               this.yMinGrid);

            LTIGeomDblPoint WorldUpperRight = new LTIGeomDblPoint(
               this.xMaxGrid,
               this.yMaxGrid);

            // The interval is turned into a second world point one tile up and right of the
            // lower-left corner, so that the tile size can be measured as a distance after
            // projection rather than projecting a length directly.
            LTIGeomDblPoint WorldInterval = new LTIGeomDblPoint(
               this.xMinGrid + this.xIntervalGrid,
               this.yMinGrid + this.yIntervalGrid);

            LTIGeomDblPoint ImageLowerLeft = viewer.geoToImagePos(WorldLowerLeft, 1.0);
            LTIGeomDblPoint ImageUpperRight = viewer.geoToImagePos(WorldUpperRight, 1.0);
            LTIGeomDblPoint ImageInterval = viewer.geoToImagePos(WorldInterval, 1.0);

            ret.xMinGrid = ImageLowerLeft.x;
            ret.yMinGrid = ImageLowerLeft.y;
            ret.xMaxGrid = ImageUpperRight.x;
            ret.yMaxGrid = ImageUpperRight.y;

            // Abs keeps the interval positive when the image axis runs opposite to the world axis
            // (image y usually grows downward). Example: lower-left maps to y 400 and the interval
            // point to y 350, so the interval is 50 pixels.
            ret.xIntervalGrid = Math.Abs(ImageInterval.x - ImageLowerLeft.x);
            ret.yIntervalGrid = Math.Abs(ImageInterval.y - ImageLowerLeft.y);
         }
         else
         {
            //////Otherwise just pass through the data values

            ret.xMinGrid = this.xMinGrid;
            ret.yMinGrid = this.yMinGrid;
            ret.xMaxGrid = this.xMaxGrid;
            ret.yMaxGrid = this.yMaxGrid;
            ret.xIntervalGrid = this.xIntervalGrid;
            ret.yIntervalGrid = this.yIntervalGrid;
         }

         return ret;
      } //end convert



      /// <summary>
      /// Clonage of GridDefinitionInterface with coordinates in viewer pixel unit
      /// </summary>
      /// <param name="viewer">GeoViewer</param>
      /// <returns>A GridDefinitionInterface with coordinates in viewer pixel unit</returns>
      public GridDefinitionInterface toViewerCoords(IViewer2D viewer) {
         GridDefinition ret = new GridDefinition( );
         //
         // Convert the world & interval coordinates to viewer coordinates
         //
         ret.intervalUnitGrid = UnitConversion.Unit.Pixels;
         ret.isEnabledGrid = this.isEnabledGrid;
         ret.xNumTilesGrid = this.xNumTilesGrid;
         ret.yNumTilesGrid = this.yNumTilesGrid;


         if (this.intervalUnitGrid != UnitConversion.Unit.Pixels)
         {
            LTIGeomDblPoint WorldLowerLeft = new LTIGeomDblPoint(
               this.xMinGrid,
               this.yMinGrid);

            LTIGeomDblPoint WorldUpperRight = new LTIGeomDblPoint(
               this.xMaxGrid,
               this.yMaxGrid);

            LTIGeomDblPoint WorldInterval = new LTIGeomDblPoint(
               this.xMinGrid + this.xIntervalGrid,
               this.yMinGrid + this.yIntervalGrid);

            // Viewer positions are integers, so sub-pixel parts are lost before scaling; a tile
            // narrower than one viewer pixel can come out as an interval of zero.
            LTIGeomIntPoint PaneLowerLeft = viewer.geoToViewerPos(WorldLowerLeft, true, true);
            LTIGeomIntPoint PaneUpperRight = viewer.geoToViewerPos(WorldUpperRight, true, true);
            LTIGeomIntPoint PaneInterval = viewer.geoToViewerPos(WorldInterval, true, true);


            // Each viewer position is multiplied by viewer.Mag. Example: a pane x of 120 at Mag
            // 2.0 gives 240.
            ret.xMinGrid = PaneLowerLeft.x * viewer.Mag;
            ret.yMinGrid = PaneLowerLeft.y * viewer.Mag;
            ret.xMaxGrid = PaneUpperRight.x * viewer.Mag;
            ret.yMaxGrid = PaneUpperRight.y * viewer.Mag;

            ret.xIntervalGrid = Math.Abs(PaneInterval.x - PaneLowerLeft.x ) * viewer.Mag;
            ret.yIntervalGrid = Math.Abs(PaneInterval.y - PaneLowerLeft.y) * viewer.Mag;
         }
         else
         {
            // Pixel-unit values are truncated toward zero by the int casts, so 10.9 becomes 10
            // before it is mapped to the viewer.
            LTIGeomIntPoint imageLowerLeft = new LTIGeomIntPoint(
               (int)this.xMinGrid,
               (int)this.yMinGrid);

            LTIGeomIntPoint imageUpperRight = new LTIGeomIntPoint(
               (int)this.xMaxGrid,
               (int)this.yMaxGrid);

            LTIGeomIntPoint imageInterval = new LTIGeomIntPoint(
               (int)(this.xMinGrid + this.xIntervalGrid),
               (int)(this.yMinGrid + this.yIntervalGrid));


            // Convert imagecoords to pane, then to parent
            LTIGeomIntPoint paneLowerLeft = viewer.imageToViewerPos(imageLowerLeft);
            LTIGeomIntPoint paneUpperRight = viewer.imageToViewerPos(imageUpperRight);

            LTIGeomIntPoint paneInterval = viewer.imageToViewerPos(imageInterval);

            ret.xMinGrid = paneLowerLeft.x * viewer.Mag;
            ret.yMinGrid = paneLowerLeft.y * viewer.Mag;
            ret.xMaxGrid = paneUpperRight.x * viewer.Mag;
            ret.yMaxGrid = paneUpperRight.y * viewer.Mag;

            // The interval is measured from the mapped lower-left corner, just as in the
            // world-unit branch, so both branches give the tile size in the same scaled viewer
            // pixels.
            ret.xIntervalGrid = Math.Abs(paneInterval.x - paneLowerLeft.x) * viewer.Mag;
            ret.yIntervalGrid = Math.Abs(paneInterval.y - paneLowerLeft.y ) * viewer.Mag;
         }

         return ret;
      }


      /// <summary>
      /// Compares all grid values with those of another grid definition.</summary>
      /// <param name="other"></param>
      /// <returns></returns>
      public bool Equals(GridDefinitionInterface other)
      {
         // Doubles are compared exactly, so grids that differ only by rounding are not equal. A
         // null argument gives false instead of an exception.
         if (other == null) return false;

         return (
            other.isEnabledGrid == this.isEnabledGrid &&
            other.xNumTilesGrid == this.xNumTilesGrid &&
            other.yNumTilesGrid == this.yNumTilesGrid &&
            other.xIntervalGrid == this.xIntervalGrid &&
            other.yIntervalGrid == this.yIntervalGrid &&
            other.intervalUnitGrid == this.intervalUnitGrid &&
            other.xMinGrid == this.xMinGrid &&
            other.xMaxGrid == this.xMaxGrid &&
            other.yMinGrid == this.yMinGrid &&
            other.yMaxGrid == this.yMaxGrid
            );
      }
      #endregion
   }
}
