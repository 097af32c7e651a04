using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;
using TelveLix.LidarSDK;
using TelveLix.LidarViewerLib;
using Xunit;

namespace GeoViewer.Tests
{
    // The viewer classes (LTIViewer, LTIMultiImageStageViewerX, LTIOverviewViewerX, LTIControl) hold
    // WPF types and cannot load under Mono; what loads is the pipeline's lidar, reprojection and
    // failure paths.
    public class BaseViewerTests : IDisposable
    {
        readonly List<string> files = new List<string>();

        public void Dispose()
        {
            foreach (string f in files) File.Delete(f);
        }

        // LAS 1.2, point format 0, scale 0.25, no offset; a point is x, y, z as stored integers.
        string WriteLas(params int[][] points)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".las");
            files.Add(path);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("LASF"));
                w.Write(new byte[20]);
                w.Write((byte)1); w.Write((byte)2);
                w.Write(new byte[68]);
                w.Write((ushort)227); w.Write(227u); w.Write(0u);
                w.Write((byte)0); w.Write((ushort)20); w.Write((uint)points.Length);
                w.Write(new byte[20]);
                foreach (double d in new[] { 0.25, 0.25, 0.25, 0, 0, 0 }) w.Write(d);
                for (int a = 0; a < 3; a++)
                {
                    w.Write(points.Max(p => p[a]) * 0.25);
                    w.Write(points.Min(p => p[a]) * 0.25);
                }
                foreach (int[] p in points)
                {
                    var rec = new byte[20];
                    for (int a = 0; a < 3; a++) BitConverter.GetBytes(p[a]).CopyTo(rec, 4 * a);
                    w.Write(rec);
                }
            }
            return path;
        }

        static double[] Means(Pipeline p)
        {
            return p.Histograms.Select(h => h.Mean).ToArray();
        }

        [Fact]
        public void LidarLayerOpensThroughItsReaderAndDrawsTheHighestPointOfEachPixel()
        {
            // 10 x 12.5 units with 5 points: 5-unit pixels, 3 x 3 of them. The upper-left pixel gets
            // a low then a high point, the lower-right one a high then a low point: both show red.
            string path = WriteLas(new[] { 0, 50, 0 }, new[] { 1, 49, 8 }, new[] { 40, 0, 8 }, new[] { 40, 1, 0 }, new[] { 40, 50, 4 });
            using (PointReader reader = LidarFileUtils.OpenFile(path))
            {
                Pipeline p = Pipeline.OpenLidar(reader);
                LTIGeoCoord g = p.GeoCoord;
                Assert.Equal(new[] { 3, 3 }, new[] { p.Width, p.Height });
                Assert.Equal(new[] { 0, 12.5, 5, -5 }, new[] { g.m_xUL, g.m_yUL, g.m_xRes, g.m_yRes });
                Assert.Null(g.m_wkt);
                // Blue (low) to red (high) through green: red, red and the green middle height.
                Assert.Equal(3, p.Histograms[0].Count);
                Assert.Equal(new[] { 170, 85, 0.0 }, Means(p));
            }
        }

        [Fact]
        public void LidarLayerDrawsAtMostItsMaxPointsInTheChosenGradientAndRange()
        {
            string path = WriteLas(new[] { 0, 0, 0 }, new[] { 40, 0, 4 }, new[] { 0, 40, 8 }, new[] { 40, 40, 12 });
            using (PointReader reader = LidarFileUtils.OpenFile(path))
            {
                Pipeline p = Pipeline.OpenLidar(reader);
                var range = new GradientData();
                range.EnableUserBounds(0, 1);
                p.SetLidarLayerColorGradientRange(range);
                p.SetLidarLayerColorGradientTable(1);
                p.SetLidarLayerMaxNumPoints(2);
                // Every second point: heights 0 and 2, black and (past the range's top) white.
                Assert.Equal(2, p.Histograms[0].Count);
                Assert.Equal(new[] { 127.5, 127.5, 127.5 }, Means(p));
            }
        }

        [Fact]
        public void TileReprojectsByItsCornersOnlyWhenItHasACoordinateSystem()
        {
            string path = WriteLas(new[] { 0, 0, 0 }, new[] { 40, 40, 0 });
            using (PointReader reader = LidarFileUtils.OpenFile(path))
            {
                Pipeline p = Pipeline.OpenLidar(reader);
                Assert.Null(p.IsOKToReproject(new WKT(4326)));
                Assert.Equal(LT_STATUS.Failure, p.Reproject(new WKT(4326)));

                // Reinterpreted on the central meridian (15 E) of UTM zone 33N, at the equator.
                p.GeoCoord = new LTIGeoCoord(500000, 0, 1000, -1000, 0, 0, new WKT(32633).ToString());
                Assert.Equal(LT_STATUS.Success, p.Reproject(new WKT(4326)));
                LTIGeoCoord g = p.GeoCoord;
                Assert.True(p.IsReprojected);
                Assert.Equal(new WKT(4326).ToString(), g.m_wkt);
                Assert.Equal(15.0, g.m_xUL, 6);
                Assert.Equal(0.0, g.m_yUL, 6);
                Assert.InRange(g.m_xRes, 0.0089, 0.0091);
                Assert.InRange(g.m_yRes, -0.0091, -0.0089);
            }
        }

        [Theory]
        [InlineData("jpip", "JPIP")]
        [InlineData("server", "image server")]
        [InlineData("vector", "SHP")]
        public void StreamsAndVectorFilesFailNamingTheirFormat(string kind, string format)
        {
            var e = Assert.Throws<StatusException>(() =>
                kind == "jpip" ? Pipeline.OpenJPIP("example.com", 8080, "ortho")
                : kind == "server" ? Pipeline.OpenImageServer("http://example.com", "catalog", "ortho.sid", false)
                : Pipeline.OpenVector("roads.shp"));
            Assert.Equal(LT_STATUS.Failure, e.Status);
            Assert.Contains(format, e.Message);
        }
    }
}
