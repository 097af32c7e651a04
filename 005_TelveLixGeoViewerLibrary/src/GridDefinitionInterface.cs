/*
 * Declarations for a grid overlay: a grid type enum (geographic units or pixels) and an equatable
 * interface with an on/off flag, tile counts, x and y intervals with a unit, and a min/max extent,
 * convertible between image and viewer coordinates through an IViewer2D.
 */
using System;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
  #region Public Interfaces

  public enum GridType
  {
    GeoUnits,
    Pixels
  }

  public interface GridDefinitionInterface : IEquatable<GridDefinitionInterface>
  {
    bool isEnabledGrid { get; set; }

    uint xNumTilesGrid { get; set; }

    uint yNumTilesGrid { get; set; }

    double xIntervalGrid { get; set; }

    double yIntervalGrid { get; set; }

    UnitConversion.Unit intervalUnitGrid { get; }

    double xMinGrid { get; set; }

    double xMaxGrid { get; set; }

    double yMinGrid { get; set; }

    double yMaxGrid { get; set; }

    /// <summary>
    /// Both conversions take the viewer whose coordinate mapping is used and return the grid as a
    /// GridDefinitionInterface.
    /// </summary>
    GridDefinitionInterface toImageCoords(IViewer2D viewer);

    GridDefinitionInterface toViewerCoords(IViewer2D viewer);
  }

  #endregion // Public Interfaces
}
