/*
 * Builds small LAS files byte by byte in the temp folder and checks that the SDK opens them. The
 * SDK must report counts, bounds, format and channels, read back scaled coordinates, join two
 * readers through a mosaic and reject formats it does not handle. WriteLas records every path it
 * creates, and Dispose, which xUnit calls after each test, deletes them even when an assertion has
 * failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TelveLix.LidarSDK;
using TelveLix.LidarViewerLib;
using Xunit;

namespace GeoViewer.Tests
{
    public class LidarSdkTests : IDisposable
    {
        /// <summary>
        /// Paths written by this instance; Dispose deletes them.
        /// </summary>
        readonly List<string> files = new List<string>();

        public void Dispose()
        {
            foreach (string f in files) File.Delete(f);
        }

        // LAS 1.2 for formats below 6, else LAS 1.4 (legacy count 0); scale 0.25, offset (1000, 2000, 0).
        // A point is x, y, z (stored integers), intensity, return, returns, class byte, red.
        string WriteLas(string ext, byte format, params int[][] points)
        {
            // Formats 6 and above use the LAS 1.4 layout, a 375-byte header with 36-byte records,
            // against 227 and 26 bytes for 1.2.
            bool wide = format >= 6;
            int header = wide ? 375 : 227, recLen = wide ? 36 : 26;
            double[] offset = { 1000, 2000, 0 };
            // A random name keeps tests apart, and ext lets a test give the same bytes a non-LAS
            // extension.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + ext);
            files.Add(path);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("LASF"));
                // Fields the tests do not need are zero-filled: 20 bytes after the signature, then
                // version 1.2 or 1.4, then 68 more.
                w.Write(new byte[20]);
                w.Write((byte)1); w.Write((byte)(wide ? 4 : 2));
                w.Write(new byte[68]);
                // The header size and the offset to point data are equal because no
                // variable-length records follow, and their count is 0.
                w.Write((ushort)header); w.Write((uint)header); w.Write(0u);
                // The legacy 32-bit count stays 0 for 1.4, whose 64-bit count is written further
                // on.
                w.Write(format); w.Write((ushort)recLen); w.Write(wide ? 0u : (uint)points.Length);
                w.Write(new byte[20]);
                // Three scale factors of 0.25, followed by the three offsets.
                foreach (double d in new[] { 0.25, 0.25, 0.25 }.Concat(offset)) w.Write(d);
                for (int a = 0; a < 3; a++)
                {
                    // Max then min per axis in world units, so a stored x of 40 becomes 40 * 0.25
                    // + 1000 = 1010. DefaultIfEmpty turns an empty point list into 0, so a file
                    // without points still gets an offset-only box.
                    w.Write(points.Select(p => p[a]).DefaultIfEmpty().Max() * 0.25 + offset[a]);
                    w.Write(points.Select(p => p[a]).DefaultIfEmpty().Min() * 0.25 + offset[a]);
                }
                // For 1.4: 20 bytes are skipped, then come the 64-bit point count and 120 bytes of
                // padding that make up the 375-byte header.
                if (wide) { w.Write(new byte[20]); w.Write((ulong)points.Length); w.Write(new byte[120]); }
                foreach (int[] p in points)
                {
                    var rec = new byte[recLen];
                    for (int a = 0; a < 3; a++) BitConverter.GetBytes(p[a]).CopyTo(rec, 4 * a);
                    BitConverter.GetBytes((ushort)p[3]).CopyTo(rec, 12);
                    // The return number goes in the low bits with the number of returns above it,
                    // shifted 3 bits for 1.2 and 4 for 1.4; return 1 of 2 in 1.2 is 1 | 2 << 3 =
                    // 17.
                    rec[14] = (byte)(p[4] | p[5] << (wide ? 4 : 3));
                    // Classification is byte 15 of the 26-byte record and byte 16 of the 36-byte
                    // one.
                    rec[wide ? 16 : 15] = (byte)p[6];
                    // Red is at byte 20 of the short record and byte 30 of the long one.
                    BitConverter.GetBytes((ushort)p[7]).CopyTo(rec, wide ? 30 : 20);
                    w.Write(rec);
                }
            }
            return path;
        }

        [Fact]
        public void LasFileReadsBackThroughItsReader()
        {
            // Expected values are stored coordinates times 0.25 plus the offsets, so the first
            // point, (4, 8, 12), reads back as (1001, 2002, 3).
            string path = WriteLas("las", 2, new[] { 4, 8, 12, 100, 1, 2, 2, 65535 },
                new[] { 0, 0, 0, 0, 1, 1, 1, 0 }, new[] { 40, -8, 2, 300, 2, 2, 5, 7 });
            using (PointReader reader = LidarFileUtils.OpenFile(path))
            {
                Assert.Equal(3, reader.getNumPoints());
                // Bounds come as min and max per axis: x 0..40 gives 1000..1010, y -8..8 gives
                // 1998..2002, and z 0..12 gives 0..3.
                Assert.Equal(new[] { 1000.0, 1010, 1998, 2002, 0, 3 }, reader.getBounds());
                Assert.Equal("LAS 1.2", reader.getFileFormat());
                Assert.Contains("Red", reader.getChannelNames());
                var points = new PointData[5];
                // The second argument works as a stride: from index 0, every second point of three
                // gives points 0 and 2, so two of the five slots are filled and points[1] holds
                // the third point written.
                Assert.Equal(2u, reader.read(0, 2, points));
                Assert.Equal(new[] { 1001.0, 2002, 3, 100, 65535 }, new[] { points[0].X, points[0].Y, points[0].Z, points[0].Intensity, points[0].Red });
                // A stored z of 2 is 2 * 0.25 = 0.5.
                Assert.Equal(new[] { 1010.0, 1998, 0.5, 300, 7 }, new[] { points[1].X, points[1].Y, points[1].Z, points[1].Intensity, points[1].Red });
            }
        }

        [Fact]
        public void MosaicJoinsTheManagersSources()
        {
            // As Image3DSupport.ConstructViewablePointSource builds it from two lidar layers.
            using (PointReader a = LidarFileUtils.OpenFile(WriteLas("las", 2, new[] { 0, 0, 0, 1, 1, 1, 1, 0 }, new[] { 4, 4, 4, 2, 1, 1, 1, 0 }, new[] { 8, 8, 8, 3, 1, 1, 1, 0 })))
            using (PointReader b = LidarFileUtils.OpenFile(WriteLas("las", 7, new[] { -4, 40, 4, 4, 1, 1, 1, 0 }, new[] { 0, 0, 0, 5, 1, 1, 1, 0 })))
            using (var manager = new MyPointSourceManager())
            using (var mosaic = new MosaicFilter())
            {
                // Points of a come before those of b in the mosaic, and the read below relies on
                // that order.
                manager.Add(a);
                manager.Add(b);
                mosaic.init(manager);
                Assert.Equal(5, mosaic.getNumPoints());
                // x spans stored -4..8, so 999..1002; y reaches 40 in b, so 2010; z spans 0..8, so
                // 0..2.
                Assert.Equal(new[] { 999.0, 1002, 2000, 2010, 0, 2 }, mosaic.getBounds());
                var points = new PointData[4];
                // Starting at 1 with stride 2 over the joined intensities 1 to 5 picks 2 and 4;
                // the next index, 5, is past the end.
                Assert.Equal(2u, mosaic.read(1, 2, points));
                Assert.Equal(new[] { 2, 4 }, points.Take(2).Select(p => (int)p.Intensity));
            }
        }

        [Theory]
        [InlineData("sid", 2, "MG4")]
        [InlineData("las", 11, "LAS point format 11")]
        public void OtherPointFormatsFailNamingTheFormat(string ext, byte format, string named)
        {
            // The file has no points, so the header alone must trigger the rejection, and the
            // message must name the unsupported type.
            string path = WriteLas(ext, format);
            Assert.Contains(named, Assert.Throws<NotSupportedException>(() => LidarFileUtils.OpenFile(path)).Message);
        }
    }
}
