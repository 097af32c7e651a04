// Stand-in for the native imaging engine's data types that TelveLix.GeoViewer.Base wraps. They are
// internal: public types in namespace TelveLix would hide the managed types of the same names from
// the other assemblies.
using System;
using TelveLix.GeoViewer.Types;

namespace TelveLix
{
    internal struct LTIScene
    {
        public double ulX, ulY, width, height, mag;
    }

    internal unsafe struct LTIGeoCoord
    {
        public double xUL, yUL, xRes, yRes, xRot, yRot;
        /// <summary>ANSI WKT text, or null when the engine has no coordinate system.</summary>
        public sbyte* wkt;
    }

    internal struct LTISample
    {
        public double value;
        public LTIDataType dataType;
        public LTIColor color;
    }

    /// <summary>One pixel: its band samples lie side by side.</summary>
    internal unsafe struct LTIPixel
    {
        public ushort numBands;
        public LTISample* samples;
    }

    /// <summary>Pixel-interleaved samples, numBands per pixel, row by row.</summary>
    internal unsafe struct LTISceneBuffer
    {
        public int width, height;
        public ushort numBands;
        public LTISample* samples;
    }

    /// <summary>Holds a GC handle to the transform from the reprojector's CRS to WGS 84 longitude/latitude.</summary>
    internal struct LTIReprojectPointToMGRS
    {
        public IntPtr toLatLon;
    }
}

namespace TelveLix.GeoViewer.LTIThreadedViewer
{
    internal struct ViewerNotificationCallback
    {
    }
}

/// <summary>
/// Head of a DEVMODEA; the printer driver's buffer is larger (dmSize + dmDriverExtra) and the rest
/// follows these fields.
/// </summary>
internal unsafe struct _devicemodeA
{
    public fixed byte dmDeviceName[32];
    public ushort dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    public uint dmFields;
    public short dmOrientation, dmPaperSize, dmPaperLength, dmPaperWidth, dmScale, dmCopies;
}

/// <summary>Opaque device context (HDC).</summary>
internal struct DeviceContext
{
}
