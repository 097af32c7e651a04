namespace TelveLix.GeoViewer.Base;

using System;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using TelveLix.GeoViewer.Types;

public class LTIReprojectPointToMGRS : IDisposable
{
    private protected unsafe global::TelveLix.LTIReprojectPointToMGRS* NativePointer;

    // Map CRS to WGS 84 longitude (x) and latitude (y); null when the map itself is geographic WGS 84.
    private readonly MathTransform m_toLatLon;

    private const double MetersPerDegree = 6378137.0 * Math.PI / 180;
    private const string Bands = "CDEFGHJKLMNPQRSTUVWX", Columns = "ABCDEFGHJKLMNPQRSTUVWXYZ", Rows = "ABCDEFGHJKLMNPQRSTUV";

    /// <summary>
    /// For geographic WGS 84: x is longitude and y latitude, in degrees.
    /// </summary>
    public LTIReprojectPointToMGRS()
    {
        ToMeters = MetersPerDegree;
    }

    /// <summary>
    /// Throws when the text does not parse or has no transformation to WGS 84.
    /// </summary>
    public unsafe LTIReprojectPointToMGRS(string wkt)
    {
        CoordinateSystem cs = new CoordinateSystemFactory().CreateFromWkt(wkt);
        m_toLatLon = new CoordinateTransformationFactory().CreateFromCoordinateSystems(cs, GeographicCoordinateSystem.WGS84).MathTransform;
        ToMeters = cs is ProjectedCoordinateSystem projected ? projected.LinearUnit.MetersPerUnit : MetersPerDegree;
        NativePointer = Module1.NewMgrsReprojector(m_toLatLon);
    }

    /// <summary>
    /// Metres per map unit; a degree counts as its length on the equator.
    /// </summary>
    public double ToMeters { get; }

    /// <summary>
    /// Map point to WGS 84 latitude, longitude and MGRS text (null outside 80S..84N).
    /// </summary>
    public void reproject(double x, double y, out double lat, out double lon, out string mgrs)
    {
        m_toLatLon?.Transform(ref x, ref y);
        lon = x;
        lat = y;
        mgrs = ToMgrs(lat, lon);
    }

    /// <summary>
    /// In: longitude, latitude. Out: map x, y.
    /// </summary>
    public void reprojectBack(ref double lonInXOut, ref double latInYOut)
    {
        m_toLatLon?.Inverse().Transform(ref lonInXOut, ref latInYOut);
    }

    /// <summary>
    /// MGRS text such as "31NAA6602100000" or "31N AA 66021 00000" to the latitude and longitude
    /// of its south-west corner; Failure when the text is not MGRS.
    /// </summary>
    public uint reprojectBack(string mgrs, ref double lat, ref double lon)
    {
        Match m = Regex.Match(Regex.Replace(mgrs ?? "", @"\s", "").ToUpperInvariant(), @"^(\d{1,2})([C-HJ-NP-X])([A-HJ-NP-Z])([A-HJ-NP-V])((?:\d\d){0,5})$");
        if (!m.Success)
            return LT_STATUS.Failure;
        int zone = int.Parse(m.Groups[1].Value), band = Bands.IndexOf(m.Groups[2].Value[0]);
        int column = Columns.IndexOf(m.Groups[3].Value[0]) - (zone - 1) % 3 * 8;
        if (zone < 1 || zone > 60 || column < 0 || column > 7)
            return LT_STATUS.Failure;
        string digits = m.Groups[5].Value;
        int precision = digits.Length / 2;
        double scale = Math.Pow(10, 5 - precision);
        double e = (column + 1) * 100000 + (precision > 0 ? int.Parse(digits.Substring(0, precision)) * scale : 0);
        double n = (Rows.IndexOf(m.Groups[4].Value[0]) - (zone % 2 == 0 ? 5 : 0) + 20) % 20 * 100000
            + (precision > 0 ? int.Parse(digits.Substring(precision)) * scale : 0);
        bool north = band >= Bands.IndexOf('N');
        // The row letters repeat every 2000 km: move the northing into the band.
        double bandLon = zone * 6 - 183, bandNorthing = band * 8 - 80;
        MathTransform utm = Utm(zone, north);
        utm.Transform(ref bandLon, ref bandNorthing);
        while (n < bandNorthing - 100000)
            n += 2000000;
        utm.Inverse().Transform(ref e, ref n);
        lon = e;
        lat = n;
        return LT_STATUS.Success;
    }

    private static MathTransform Utm(int zone, bool north)
    {
        return new CoordinateTransformationFactory().CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, ProjectedCoordinateSystem.WGS84_UTM(zone, north)).MathTransform;
    }

    /// <summary>
    /// MGRS text to 1 m, e.g. "31NAA6602100000" for 0N 0E.
    /// </summary>
    private static string ToMgrs(double lat, double lon)
    {
        if (!(lat >= -80 && lat <= 84 && lon >= -180 && lon <= 180))
            return null;
        int band = Math.Min((int)Math.Floor((lat + 80) / 8), Bands.Length - 1);
        int zone = (int)Math.Floor((lon + 180) / 6) % 60 + 1;
        // Norway (32V) and Svalbard (31X to 37X) have zones of other widths.
        if (Bands[band] == 'V' && lon >= 3 && lon < 12)
            zone = 32;
        if (Bands[band] == 'X' && lon >= 0 && lon < 42)
            zone = 31 + 2 * (int)Math.Floor((lon + 3) / 12);
        double e = lon, n = lat;
        Utm(zone, lat >= 0).Transform(ref e, ref n);
        int column = (int)(e / 100000), row = (int)(n / 100000);
        return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4:00000}{5:00000}", zone, Bands[band],
            Columns[(zone - 1) % 3 * 8 + column - 1], Rows[(row + (zone % 2 == 0 ? 5 : 0)) % 20],
            Math.Floor(e % 100000), Math.Floor(n % 100000));
    }

    private unsafe void DisposeNative()
    {
        var imp = NativePointer;
        if (imp != null)
        {
            // Release before freeing; reversed, the release call would touch freed memory.
            Module1.DisposeMgrsReprojector(imp);
            Module1.delete((void*)imp);
        }

        // Cleared so a second Dispose finds null and skips the native release.
        NativePointer = null;
    }

    private unsafe void FinalizeNative()
    {
        var imp = NativePointer;
        if (imp != null)
        {
            Module1.DisposeMgrsReprojector(imp);
            Module1.delete((void*)imp);
        }

        NativePointer = null;
    }

    public unsafe double distance(LTIGeomDblPoint pt1, LTIGeomDblPoint pt2)
    {
        return Module1.ComputeMgrsDistance(NativePointer, pt1.x, pt1.y, pt2.x, pt2.y);
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // True when called from the public Dispose; both branches free the same native object.
        if (disposing)
        {
            DisposeNative();
        }
        else
        {
            FinalizeNative();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
