// Stands in for the native lidar library's point sources: a LAS file reader that reads the
// header and the points for real, and the mosaic that joins the sources of a PointSourceManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static TelveLix.LidarSDK.LidarDSDKPINVOKE;

namespace TelveLix.LidarSDK {

/// <summary>
/// A source with no points until a subclass fills it. Bounds are minX, maxX, minY, maxY, minZ,
/// maxZ.
/// </summary>
class NativeSource {
  internal long Count;
  internal double[] Bounds = { double.PositiveInfinity, double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity };
  internal double[] Scale = new double[3], Offset = new double[3];
  internal string Format = "";
  internal string[] Channels = new string[0];

  /// <summary>
  /// Fills points from index at with the points first, first + step ... and returns how many.
  /// </summary>
  internal virtual int Read(long first, uint step, PointData[] points, int at) {
    return 0;
  }
}

/// <summary>
/// LAS 1.0 to 1.4, point formats 0 to 10; the file is opened again for each read.
/// </summary>
class LasSource : NativeSource {
  // Byte position of red in a record of each point format, 0 where it has no RGB.
  static readonly int[] rgbAt = { 0, 0, 20, 28, 0, 28, 0, 30, 30, 0, 30 };
  string path;
  uint pointsAt;
  ushort recordLength;
  byte format;

  internal void Open(string path) {
    using (var r = new BinaryReader(File.OpenRead(path))) {
      if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "LASF")
        throw new InvalidDataException(path + " is not a LAS file");
      r.BaseStream.Position = 6;
      ushort encoding = r.ReadUInt16();
      r.BaseStream.Position = 24;
      byte major = r.ReadByte(), minor = r.ReadByte();
      r.BaseStream.Position = 96;
      pointsAt = r.ReadUInt32();
      r.ReadUInt32();
      format = r.ReadByte();
      recordLength = r.ReadUInt16();
      Count = r.ReadUInt32();
      // Compressors mark their point format with the high bits.
      if (format >= 64)
        NativeLibrary.Unsupported("LAZ (compressed LAS) file " + path);
      if (format >= rgbAt.Length)
        NativeLibrary.Unsupported("LAS point format " + format + " of " + path);
      r.BaseStream.Position = 131;
      for (int i = 0; i < 3; i++) Scale[i] = r.ReadDouble();
      for (int i = 0; i < 3; i++) Offset[i] = r.ReadDouble();
      for (int i = 0; i < 6; i++) Bounds[i ^ 1] = r.ReadDouble();
      if (minor >= 4) {
        r.BaseStream.Position = 247;
        Count = (long)r.ReadUInt64();
      }
      Format = "LAS " + major + "." + minor;
      var channels = new List<string> { CHANNEL_NAME_X_get(), CHANNEL_NAME_Y_get(), CHANNEL_NAME_Z_get(), CHANNEL_NAME_Intensity_get(), CHANNEL_NAME_ReturnNum_get(), CHANNEL_NAME_NumReturns_get(), CHANNEL_NAME_ScanDir_get(), CHANNEL_NAME_EdgeFlightLine_get(), CHANNEL_NAME_ClassId_get(), CHANNEL_NAME_ClassFlags_get(), CHANNEL_NAME_ScanAngle_get(), CHANNEL_NAME_UserData_get(), CHANNEL_NAME_SourceId_get() };
      if (format >= 6) channels.Add(CHANNEL_NAME_ScannerChannel_get());
      if (format != 0 && format != 2) channels.Add((encoding & 1) != 0 ? CHANNEL_NAME_GPSTime_Adjusted_get() : CHANNEL_NAME_GPSTime_Week_get());
      if (rgbAt[format] > 0) channels.AddRange(new[] { CHANNEL_NAME_Red_get(), CHANNEL_NAME_Green_get(), CHANNEL_NAME_Blue_get() });
      if (format == 8 || format == 10) channels.Add(CHANNEL_NAME_NearInfrared_get());
      Channels = channels.ToArray();
      this.path = path;
    }
  }

  internal override int Read(long first, uint step, PointData[] points, int at) {
    int n = 0;
    byte[] rec = new byte[recordLength];
    using (var f = File.OpenRead(path)) {
      for (long i = first; i < Count && at + n < points.Length; i += step) {
        f.Position = pointsAt + i * recordLength;
        if (f.Read(rec, 0, rec.Length) < rec.Length)
          throw new EndOfStreamException(path + " ends before its point " + i);
        points[at + n++] = Decode(rec);
      }
    }
    return n;
  }

  PointData Decode(byte[] rec) {
    // Formats 6 to 10 give the return numbers 4 bits each and the class a whole byte.
    bool wide = format >= 6;
    var p = new PointData {
      X = BitConverter.ToInt32(rec, 0) * Scale[0] + Offset[0],
      Y = BitConverter.ToInt32(rec, 4) * Scale[1] + Offset[1],
      Z = BitConverter.ToInt32(rec, 8) * Scale[2] + Offset[2],
      Intensity = BitConverter.ToUInt16(rec, 12),
      ReturnNum = (byte)(rec[14] & (wide ? 15 : 7)),
      NumReturns = (byte)(wide ? rec[14] >> 4 : (rec[14] >> 3) & 7),
      ClassId = wide ? rec[16] : (byte)(rec[15] & 31)
    };
    int c = rgbAt[format];
    if (c > 0) {
      p.Red = BitConverter.ToUInt16(rec, c);
      p.Green = BitConverter.ToUInt16(rec, c + 2);
      p.Blue = BitConverter.ToUInt16(rec, c + 4);
    }
    return p;
  }
}

/// <summary>
/// The points of all the manager's sources in turn. Scale and offset are the first source's, the
/// channels those that every source has.
/// </summary>
class MosaicSource : NativeSource {
  readonly List<NativeSource> sources = new List<NativeSource>();

  internal void Init(NativeManager manager) {
    sources.Clear();
    for (uint i = 0; i < manager.NumSources; i++)
      sources.Add(NativeLibrary.Get<NativeSource>(manager.CreatePointSource(i)));
    Count = sources.Sum(s => s.Count);
    for (int i = 0; i < 6; i++)
      Bounds[i] = i % 2 == 0 ? sources.Min(s => s.Bounds[i]) : sources.Max(s => s.Bounds[i]);
    Scale = sources[0].Scale;
    Offset = sources[0].Offset;
    Format = "Mosaic";
    Channels = sources.Select(s => s.Channels).Aggregate((a, b) => a.Intersect(b).ToArray());
  }

  internal override int Read(long first, uint step, PointData[] points, int at) {
    int n = 0;
    long start = 0;
    foreach (NativeSource s in sources) {
      long local = first - start;
      if (local < s.Count && at + n < points.Length) {
        int k = s.Read(local, step, points, at + n);
        n += k;
        first += k * step;
      }
      start += s.Count;
    }
    return n;
  }
}

}
