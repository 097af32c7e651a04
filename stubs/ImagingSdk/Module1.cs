// Stand-in for the native half of TelveLix.GeoViewer.Base (the C++ module over the imaging engine):
// the members that the assembly's managed classes call. Memory is the process heap; scenes, geo
// coordinates, pixels and scene buffers are the plain structs of NativeTypes.cs; printing goes to
// the Win32 printer API; reprojection and distances are managed (ProjNET, WGS 84).
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using TelveLix.GeoViewer.Base;

internal partial class Module1
{
    // memory (null-safe)

    internal static unsafe void* calloc(ulong count, ulong size)
    {
        // Unlike C calloc, which returns null when the allocation fails or count * size overflows,
        // this stub does not check the product for overflow, and a failed allocation throws
        // OutOfMemoryException from AllocHGlobal instead of returning null.
        byte* memory = (byte*)Marshal.AllocHGlobal((IntPtr)(long)(count * size));
        for (ulong i = 0; i < count * size; i++)
        {
            memory[i] = 0;
        }
        return memory;
    }

    internal static unsafe void* realloc(void* memory, ulong size)
    {
        // Unlike C realloc, which returns null and leaves the old block valid when it cannot grow
        // it, a failure here throws OutOfMemoryException from AllocHGlobal or ReAllocHGlobal.
        return memory == null
            ? (void*)Marshal.AllocHGlobal((IntPtr)(long)size)
            : (void*)Marshal.ReAllocHGlobal((IntPtr)memory, (IntPtr)(long)size);
    }

    internal static unsafe void free(void* memory)
    {
        if (memory != null)
        {
            Marshal.FreeHGlobal((IntPtr)memory);
        }
    }

    internal static unsafe void delete(void* memory)
    {
        free(memory);
    }

    /// <summary>Releases text made by Marshal.StringToHGlobalAnsi.</summary>
    internal static unsafe void ReleaseBuffer(sbyte* text)
    {
        free(text);
    }

    // Win32 errors

    internal static uint GetLastError()
    {
        // Unlike the Win32 GetLastError, which reads the thread's current error, this gives the
        // code saved after the last P/Invoke declared with SetLastError = true. Of the imports
        // below, only OpenPrinterA and CreateDCA are declared that way.
        return (uint)Marshal.GetLastWin32Error();
    }

    /// <summary>
    /// Only the FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM use: buffer is the
    /// address of a pointer that receives new text for the error code.
    /// </summary>
    internal static unsafe uint FormatMessageW(uint flags, void* source, uint messageId, uint languageId, char* buffer, uint size, sbyte** arguments)
    {
        // The flags, source, languageId, size and arguments are ignored here, while the Win32 call
        // acts on them. For a code with no system message, the Win32 call returns 0 and sets the
        // last error. This stub instead stores Win32Exception's generic text and returns its
        // length.
        string text = new Win32Exception((int)messageId).Message;
        *(char**)buffer = (char*)Marshal.StringToHGlobalUni(text);
        return (uint)text.Length;
    }

    [DllImport("comdlg32.dll")]
    internal static extern uint CommDlgExtendedError();

    internal enum COMMON_DLG_ERRORS : uint
    {
        CDERR_DIALOGFAILURE = 0xFFFF,
        CDERR_GENERALCODES = 0x0000,
        CDERR_STRUCTSIZE = 0x0001,
        CDERR_INITIALIZATION = 0x0002,
        CDERR_NOTEMPLATE = 0x0003,
        CDERR_NOHINSTANCE = 0x0004,
        CDERR_LOADSTRFAILURE = 0x0005,
        CDERR_FINDRESFAILURE = 0x0006,
        CDERR_LOADRESFAILURE = 0x0007,
        CDERR_LOCKRESFAILURE = 0x0008,
        CDERR_MEMALLOCFAILURE = 0x0009,
        CDERR_MEMLOCKFAILURE = 0x000A,
        CDERR_NOHOOK = 0x000B,
        CDERR_REGISTERMSGFAIL = 0x000C,
        PDERR_SETUPFAILURE = 0x1001,
        PDERR_PARSEFAILURE = 0x1002,
        PDERR_RETDEFFAILURE = 0x1003,
        PDERR_LOADDRVFAILURE = 0x1004,
        PDERR_GETDEVMODEFAIL = 0x1005,
        PDERR_INITFAILURE = 0x1006,
        PDERR_NODEVICES = 0x1007,
        PDERR_NODEFAULTPRN = 0x1008,
        PDERR_DNDMMISMATCH = 0x1009,
        PDERR_CREATEICFAILURE = 0x100A,
        PDERR_PRINTERNOTFOUND = 0x100B,
        PDERR_DEFAULTDIFFERENT = 0x100C,
    }

    // printers (winspool, gdi32)

    [DllImport("winspool.drv")]
    internal static extern unsafe int DocumentPropertiesA(void* hwnd, void* printer, sbyte* deviceName, _devicemodeA* output, _devicemodeA* input, uint mode);

    [DllImport("winspool.drv", SetLastError = true)]
    internal static extern unsafe int OpenPrinterA(sbyte* printerName, void** printer, void* defaults);

    [DllImport("winspool.drv")]
    internal static extern unsafe int ClosePrinter(void* printer);

    [DllImport("gdi32.dll", SetLastError = true)]
    internal static extern unsafe DeviceContext* CreateDCA(sbyte* driver, sbyte* device, sbyte* output, _devicemodeA* init);

    [DllImport("gdi32.dll")]
    internal static extern unsafe int DeleteDC(DeviceContext* dc);

    [DllImport("gdi32.dll")]
    internal static extern unsafe int GetDeviceCaps(DeviceContext* dc, int index);

    /// <summary>
    /// Writes the chosen orientation and paper size (when not negative) and copy count (when
    /// set) into the driver settings and marks them in dmFields.
    /// </summary>
    internal static unsafe void ApplyPrinterOptions(PrinterOptions options, _devicemodeA* devmode)
    {
        const uint DM_ORIENTATION = 0x1, DM_PAPERSIZE = 0x2, DM_COPIES = 0x100;
        if (options.orientation >= 0)
        {
            devmode->dmOrientation = options.orientation;
            devmode->dmFields |= DM_ORIENTATION;
        }
        if (options.paperSize >= 0)
        {
            devmode->dmPaperSize = options.paperSize;
            devmode->dmFields |= DM_PAPERSIZE;
        }
        if (options.numCopies.HasValue)
        {
            devmode->dmCopies = (short)options.numCopies.Value;
            devmode->dmFields |= DM_COPIES;
        }
    }

    // scene

    internal static unsafe double GetSceneMinX(TelveLix.LTIScene* scene) { return scene->ulX; }
    internal static unsafe double GetSceneMinY(TelveLix.LTIScene* scene) { return scene->ulY; }
    internal static unsafe double GetSceneMaxX(TelveLix.LTIScene* scene) { return scene->ulX + scene->width; }
    internal static unsafe double GetSceneMaxY(TelveLix.LTIScene* scene) { return scene->ulY + scene->height; }
    internal static unsafe double GetSceneScale(TelveLix.LTIScene* scene) { return scene->mag; }

    internal static unsafe void SetScene(TelveLix.LTIScene* scene, double ulX, double ulY, double width, double height, double mag)
    {
        scene->ulX = ulX;
        scene->ulY = ulY;
        scene->width = width;
        scene->height = height;
        scene->mag = mag;
    }

    // geo coordinates, in field order

    internal static unsafe double GetGeoCoordLatitude(TelveLix.LTIGeoCoord* geo) { return geo->xUL; }
    internal static unsafe double GetGeoCoordLongitude(TelveLix.LTIGeoCoord* geo) { return geo->yUL; }
    internal static unsafe double GetGeoCoordAltitude(TelveLix.LTIGeoCoord* geo) { return geo->xRes; }
    internal static unsafe double GetGeoCoordX(TelveLix.LTIGeoCoord* geo) { return geo->yRes; }
    internal static unsafe double GetGeoCoordY(TelveLix.LTIGeoCoord* geo) { return geo->xRot; }
    internal static unsafe double GetGeoCoordZ(TelveLix.LTIGeoCoord* geo) { return geo->yRot; }
    internal static unsafe sbyte* GetGeoCoordName(TelveLix.LTIGeoCoord* geo) { return geo->wkt; }

    // pixels and samples

    internal static unsafe ushort GetPixelBandCount(TelveLix.LTIPixel* pixel) { return pixel->numBands; }
    internal static unsafe TelveLix.LTISample* GetPixelSample(TelveLix.LTIPixel* pixel, ushort band) { return pixel->samples + band; }
    internal static unsafe double GetSampleDouble(TelveLix.LTISample* sample) { return sample->value; }
    internal static unsafe int GetSampleDataType(TelveLix.LTISample* sample) { return (int)sample->dataType; }
    internal static unsafe TelveLix.GeoViewer.Types.LTIColor GetSampleColor(TelveLix.LTISample* sample) { return sample->color; }

    // scene buffers

    internal static unsafe int GetSceneBufferWidth(TelveLix.LTISceneBuffer* buffer) { return buffer->width; }
    internal static unsafe int GetSceneBufferHeight(TelveLix.LTISceneBuffer* buffer) { return buffer->height; }

    /// <summary>The pixel points into the buffer's samples; it is valid while the buffer is.</summary>
    internal static unsafe TelveLix.LTIPixel GetSceneBufferPixel(TelveLix.LTISceneBuffer* buffer, int x, int y)
    {
        if (x < 0 || y < 0 || x >= buffer->width || y >= buffer->height)
        {
            throw new ArgumentOutOfRangeException();
        }
        return new TelveLix.LTIPixel { numBands = buffer->numBands, samples = buffer->samples + ((long)y * buffer->width + x) * buffer->numBands };
    }

    // MGRS reprojector

    internal static unsafe TelveLix.LTIReprojectPointToMGRS* NewMgrsReprojector(MathTransform toLatLon)
    {
        var reprojector = (TelveLix.LTIReprojectPointToMGRS*)calloc(1, (ulong)sizeof(TelveLix.LTIReprojectPointToMGRS));
        reprojector->toLatLon = GCHandle.ToIntPtr(GCHandle.Alloc(toLatLon));
        return reprojector;
    }

    internal static unsafe void DisposeMgrsReprojector(TelveLix.LTIReprojectPointToMGRS* reprojector)
    {
        GCHandle.FromIntPtr(reprojector->toLatLon).Free();
    }

    /// <summary>
    /// Geodesic distance in metres on WGS 84 (Vincenty's inverse formula). The points are in the
    /// reprojector's CRS; a null reprojector means longitude (x) and latitude (y) in degrees.
    /// </summary>
    internal static unsafe double ComputeMgrsDistance(TelveLix.LTIReprojectPointToMGRS* reprojector, double x1, double y1, double x2, double y2)
    {
        if (reprojector != null)
        {
            var toLatLon = (MathTransform)GCHandle.FromIntPtr(reprojector->toLatLon).Target;
            toLatLon.Transform(ref x1, ref y1);
            toLatLon.Transform(ref x2, ref y2);
        }
        const double a = 6378137.0, f = 1 / 298.257223563, b = a * (1 - f), rad = Math.PI / 180;
        double L = (x2 - x1) * rad;
        double U1 = Math.Atan((1 - f) * Math.Tan(y1 * rad)), U2 = Math.Atan((1 - f) * Math.Tan(y2 * rad));
        double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1), sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);
        double lambda = L, previous, sinSigma, cosSigma, sigma, cos2Alpha, cos2SigmaM;
        int iterations = 0;
        do
        {
            double sinL = Math.Sin(lambda), cosL = Math.Cos(lambda);
            sinSigma = Math.Sqrt(Math.Pow(cosU2 * sinL, 2) + Math.Pow(cosU1 * sinU2 - sinU1 * cosU2 * cosL, 2));
            if (sinSigma == 0)
            {
                return 0;
            }
            cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosL;
            sigma = Math.Atan2(sinSigma, cosSigma);
            double sinAlpha = cosU1 * cosU2 * sinL / sinSigma;
            cos2Alpha = 1 - sinAlpha * sinAlpha;
            cos2SigmaM = cos2Alpha == 0 ? 0 : cosSigma - 2 * sinU1 * sinU2 / cos2Alpha;
            double C = f / 16 * cos2Alpha * (4 + f * (4 - 3 * cos2Alpha));
            previous = lambda;
            lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (2 * cos2SigmaM * cos2SigmaM - 1)));
        } while (Math.Abs(lambda - previous) > 1e-12 && ++iterations < 200);
        double u2 = cos2Alpha * (a * a - b * b) / (b * b);
        double A = 1 + u2 / 16384 * (4096 + u2 * (-768 + u2 * (320 - 175 * u2)));
        double B = u2 / 1024 * (256 + u2 * (-128 + u2 * (74 - 47 * u2)));
        double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (2 * cos2SigmaM * cos2SigmaM - 1)
            - B / 6 * cos2SigmaM * (4 * sinSigma * sinSigma - 3) * (4 * cos2SigmaM * cos2SigmaM - 3)));
        return b * A * (sigma - deltaSigma);
    }

    // status strings: StatusException names statuses itself, so there is nothing to load

    internal static uint initializeStatusStrings() { return 0; }
    internal static uint terminateStatusStrings() { return 0; }

    // names that say nothing of their use

    /// <summary>The PROJ check: 0 = valid. Reprojection is managed (ProjNET), so it always is.</summary>
    internal static uint ClearLastStatus() { return 0; }

    /// <summary>WKT validation, 0 = the text parses as a coordinate system. Deletes nothing.</summary>
    internal static unsafe int RemoveFile(sbyte* wkt)
    {
        try
        {
            new CoordinateSystemFactory().CreateFromWkt(new string(wkt));
            return 0;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    /// <summary>WKT text equality.</summary>
    internal static unsafe bool CompareFileNames(sbyte* left, sbyte* right)
    {
        return new string(left) == new string(right);
    }
}
