/*
 * Supplies factors that convert length, print and area units into meters, inches and square
 * meters, and maps each linear unit to its area unit and back. Fixed units return constants. The
 * Native members take their factor from the MGRS reprojector of the viewer registered by Init,
 * which is static state shared by every caller. When no viewer or reprojector is registered,
 * Native falls back to one meter per unit.
 */
namespace TelveLix.GeoViewer.Library
{
    public static class UnitConversion
    {
        /// <summary>
        /// This is null until Init is called. Every Native conversion reads it on each call, so a
        /// later Init changes the results of later conversions.
        /// </summary>
        private static LTIMultiImageStageViewer m_viewer;

        public static void Init(LTIMultiImageStageViewer viewer)
        {
            m_viewer = viewer;
        }

        /// <summary>
        /// Returns the meters in one unit. Meters, Pixels and LatLong have no case of their own and
        /// get the default 1.0.
        /// </summary>
        public static double getMetersPerUnit(UnitConversion.Unit u)
        {
            switch (u)
            {
                case UnitConversion.Unit.Feet:
                    return 0.3048;
                case UnitConversion.Unit.Miles:
                    return 1609.344;
                case UnitConversion.Unit.Kilometers:
                    return 1000.0;
                case UnitConversion.Unit.Native:
                    if (m_viewer != null && m_viewer.MGRSReprojector != null)
                    {
                        return m_viewer.MGRSReprojector.ToMeters;
                    }
                    return 1.0;
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// Print-unit variant. Meters has no case and gets the default 1.0, and Native works as in
        /// the Unit overload.
        /// </summary>
        public static double getMetersPerUnit(UnitConversion.PrintUnit u)
        {
            switch (u)
            {
                case UnitConversion.PrintUnit.Inches:
                    return 0.0254;
                case UnitConversion.PrintUnit.Feet:
                    return 0.3048;
                case UnitConversion.PrintUnit.Yards:
                    return 0.9144;
                case UnitConversion.PrintUnit.Centimeters:
                    return 0.01;
                case UnitConversion.PrintUnit.Native:
                    if (m_viewer != null && m_viewer.MGRSReprojector != null)
                    {
                        return m_viewer.MGRSReprojector.ToMeters;
                    }
                    return 1.0;
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// Native converts through meters. With a reprojector reporting 0.3048 meters per unit, the
        /// result is 0.3048 × 39.3701 ≈ 12.0 inches. Pixels and LatLong return 1.0.
        /// </summary>
        public static double getInchesPerUnit(UnitConversion.Unit u)
        {
            switch (u)
            {
                case UnitConversion.Unit.Feet:
                    return 12.0;
                case UnitConversion.Unit.Miles:
                    return 63360.0;
                case UnitConversion.Unit.Meters:
                    return 39.3701;
                case UnitConversion.Unit.Kilometers:
                    return 39370.1;
                case UnitConversion.Unit.Native:
                    if (m_viewer != null && m_viewer.MGRSReprojector != null)
                    {
                        return m_viewer.MGRSReprojector.ToMeters * 39.3701;
                    }
                    return 39.3701;
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// Inches has no case and gets the default 1.0. Centimeters uses 0.3937 inches.
        /// </summary>
        public static double getInchesPerUnit(UnitConversion.PrintUnit u)
        {
            switch (u)
            {
                case UnitConversion.PrintUnit.Feet:
                    return 12.0;
                case UnitConversion.PrintUnit.Yards:
                    return 36.0;
                case UnitConversion.PrintUnit.Centimeters:
                    return 0.3937;
                case UnitConversion.PrintUnit.Meters:
                    return 39.3701;
                case UnitConversion.PrintUnit.Native:
                    if (m_viewer != null && m_viewer.MGRSReprojector != null)
                    {
                        return m_viewer.MGRSReprojector.ToMeters * 39.3701;
                    }
                    return 39.3701;
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// SqNative squares the linear native factor, so 0.3048 meters per unit gives about 0.0929
        /// square meters. SqMeters and SqPixels return the default 1.0.
        /// </summary>
        public static double getSqMetersPerUnit(UnitConversion.AreaUnit u)
        {
            double metersPerUnit;
            switch (u)
            {
                case UnitConversion.AreaUnit.SqKilometers:
                    return 1000000.0;
                case UnitConversion.AreaUnit.SqFeet:
                    return 0.09290304;
                case UnitConversion.AreaUnit.SqMiles:
                    return 2589975.2356;
                case UnitConversion.AreaUnit.SqNative:
                    if (m_viewer != null && m_viewer.MGRSReprojector != null)
                    {
                        metersPerUnit = m_viewer.MGRSReprojector.ToMeters;
                        return metersPerUnit * metersPerUnit;
                    }
                    return 1.0;
                case UnitConversion.AreaUnit.Acres:
                    return 4046.86;
                case UnitConversion.AreaUnit.Hectares:
                    return 10000.0;
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// LatLong has no area unit of its own and maps to SqNative, as does any value not listed.
        /// </summary>
        public static UnitConversion.AreaUnit getAreaUnit(UnitConversion.Unit u)
        {
            switch (u)
            {
                case UnitConversion.Unit.Meters:
                    return UnitConversion.AreaUnit.SqMeters;
                case UnitConversion.Unit.Kilometers:
                    return UnitConversion.AreaUnit.SqKilometers;
                case UnitConversion.Unit.Feet:
                    return UnitConversion.AreaUnit.SqFeet;
                case UnitConversion.Unit.Miles:
                    return UnitConversion.AreaUnit.SqMiles;
                case UnitConversion.Unit.Native:
                    return UnitConversion.AreaUnit.SqNative;
                case UnitConversion.Unit.Pixels:
                    return UnitConversion.AreaUnit.SqPixels;
                case UnitConversion.Unit.LatLong:
                    return UnitConversion.AreaUnit.SqNative;
                default:
                    return UnitConversion.AreaUnit.SqNative;
            }
        }

        /// <summary>
        /// Acres maps to Feet and Hectares to Meters, so passing the result back through
        /// getAreaUnit gives SqFeet or SqMeters, not the area unit you started with.
        /// </summary>
        public static UnitConversion.Unit getLinearUnit(UnitConversion.AreaUnit u)
        {
            switch (u)
            {
                case UnitConversion.AreaUnit.SqMeters:
                    return UnitConversion.Unit.Meters;
                case UnitConversion.AreaUnit.SqKilometers:
                    return UnitConversion.Unit.Kilometers;
                case UnitConversion.AreaUnit.SqFeet:
                    return UnitConversion.Unit.Feet;
                case UnitConversion.AreaUnit.SqMiles:
                    return UnitConversion.Unit.Miles;
                case UnitConversion.AreaUnit.SqNative:
                    return UnitConversion.Unit.Native;
                case UnitConversion.AreaUnit.Acres:
                    return UnitConversion.Unit.Feet;
                case UnitConversion.AreaUnit.Hectares:
                    return UnitConversion.Unit.Meters;
                case UnitConversion.AreaUnit.SqPixels:
                    return UnitConversion.Unit.Pixels;
                default:
                    return UnitConversion.Unit.Native;
            }
        }

        /// <summary>
        /// The explicit numbers fix each member's integer value regardless of declaration order.
        /// </summary>
        public enum AreaUnit
        {
            SqMeters = 0,
            SqKilometers = 1,
            Hectares = 2,
            SqFeet = 3,
            SqMiles = 4,
            Acres = 5,
            SqNative = 6,
            SqPixels = 7
        }

        public enum PrintUnit
        {
            Inches = 0,
            Feet = 1,
            Yards = 2,
            Centimeters = 3,
            Meters = 4,
            Native = 5
        }

        public enum Unit
        {
            Meters = 0,
            Kilometers = 1,
            Feet = 2,
            Miles = 3,
            Native = 4,
            Pixels = 5,
            LatLong = 6
        }
    }
}
