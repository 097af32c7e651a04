/*
 * Drives the 3D point viewer end to end on a tiny LAS file: a reader inside a source manager, a
 * mosaic over it, and a viewable source that loads in the background and then frames the data with
 * its camera. The other tests check the colour gradient lookup, which display settings mark a
 * reload as needed, and the camera's home view, unprojection and zoom limit. The LAS writer uses
 * scale 1 and offset 0, so stored integers equal world coordinates and the expected numbers can be
 * read directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SlimDX;
using TelveLix.LidarSDK;
using TelveLix.LidarViewerLib;
using Xunit;

namespace GeoViewer.Tests
{
    public class LidarViewerTests
    {
        // LAS 1.2, point format 2, scale 1, offset 0; a point is x, y, z, red.
        static void WriteLas(string path, params int[][] pts)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // Signature, 20 zero bytes, version 1.2, then 68 zero bytes.
                w.Write(Encoding.ASCII.GetBytes("LASF")); w.Write(new byte[20]); w.Write((byte)1); w.Write((byte)2); w.Write(new byte[68]);
                // Header and point offset both 227 with no variable-length records, then format 2,
                // 26-byte records and the point count.
                w.Write((ushort)227); w.Write(227u); w.Write(0u); w.Write((byte)2); w.Write((ushort)26); w.Write((uint)pts.Length); w.Write(new byte[20]);
                foreach (double d in new double[] { 1, 1, 1, 0, 0, 0 }) w.Write(d);
                // Max then min per axis; pts must not be empty, since Max and Min throw on an
                // empty sequence.
                for (int a = 0; a < 3; a++) { w.Write((double)pts.Max(p => p[a])); w.Write((double)pts.Min(p => p[a])); }
                // Each 26-byte record: x, y, z, then 8 zero bytes for intensity through point
                // source id, the red value, and 4 zero bytes covering green and blue.
                foreach (int[] p in pts) { w.Write(p[0]); w.Write(p[1]); w.Write(p[2]); w.Write(new byte[8]); w.Write((ushort)p[3]); w.Write(0); }
            }
        }

        // As Image3DSupport: the layers' readers in a MyPointSourceManager, a mosaic over it, a
        // ViewablePointSource over that, then DoRead with fresh DisplayProperties and DoHome.
        [Theory]
        [InlineData(500000u, false, 3)]
        [InlineData(2u, false, 2)] // every second point
        [InlineData(500000u, true, 2)] // only points inside the 2D scene box
        public async Task LidarLayerLoadsInto3DView(uint maxPoints, bool sceneBox, int expected)
        {
            string path = Path.GetTempFileName();
            try
            {
                // Only the first point has red, which the expected first colour depends on, so
                // that point must survive in every case.
                WriteLas(path, new[] { 0, 0, 0, 65535 }, new[] { 10, 20, 4, 0 }, new[] { 6, 8, 2, 0 });
                var reader = new LASPointReader();
                reader.init(path);
                var manager = new MyPointSourceManager();
                manager.Add(reader);
                var mosaic = new MosaicFilter();
                mosaic.init(manager);
                var source = new ViewablePointSource(mosaic, "mosaic");
                // The box keeps (0, 0) and (6, 8) but not (10, 20), so two points remain and the
                // highest z falls from 4 to 2.
                if (sceneBox) source.ViewportBoundingBox = new BoundingBox3(0, 0, 7, 9);
                var settings = new DisplayProperties { MaxNumPointsToRead = maxPoints };

                // Set by the NewData handler once the source reports Loaded; the test waits for it
                // up to ten seconds.
                var loaded = new ManualResetEventSlim();
                source.NewData += (s, e) => { if (source.Status == PointSourceStatus.Loaded) loaded.Set(); };
                await Task.Run(() => source.ReadInBackground(settings));
                Assert.True(loaded.Wait(10000));

                // The read is expected to set HasRGB on the settings it was given, because the
                // file carries red.
                Assert.True(settings.HasRGB);
                Assert.Equal(expected, source.Points.Count);
                Assert.Equal(0xFFFF0000u, source.Points[0].Color);
                // z reaches 4 only when the (10, 20, 4) point is kept; both two-point cases keep
                // (0, 0, 0) and (6, 8, 2).
                Assert.Equal(expected == 3 ? 4 : 2, source.DataBoundingBox.Max.Z);
                Assert.True(source.Actions.DoHome());
                // The target is the centre of the whole file's box (x 0..10, y 0..20, z 0..4) in
                // every case, even when fewer points were loaded.
                Assert.Equal(new Vector3(5, 10, 2), source.CameraTarget);
                // a wheel step forward moves the camera closer
                float radius = source.Camera.Radius;
                // 120 is one wheel notch forward.
                Assert.True(source.Actions.DoMouseWheel(120));
                Assert.True(source.Camera.Radius < radius);
                mosaic.Dispose();
                reader.Dispose();
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(-5, 0, 10, 0xFF000000u)] // below the range: first entry
        [InlineData(5, 0, 10, 0xFF808080u)]
        [InlineData(10, 0, 10, 0xFFFFFFFFu)] // the top maps one past the end: last entry
        [InlineData(5, 10, 0, 0u)] // inverted range
        public void GradientLookupMapsHeightOntoTable(double z, double min, double max, uint expected)
        {
            // The expected values fit table 0 running from black to white: 5 within 0..10 is half
            // way and gives 0x80 per channel, the top value is clamped to the last entry, and an
            // inverted range gives 0.
            Assert.Equal(expected, ColorGradientTableManager.Manager.GetTable(0).LookupColor(z, min, max));
        }

        [Fact]
        public void DisplayPropertiesFlagReloadOnlyForReadSettings()
        {
            var p = new DisplayProperties();
            var names = new List<string>();
            p.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            // A render-only setting raises its own change but does not set NeedsReload.
            p.RenderChunkSize = 10;
            p.MaxNumPointsToRead = 500000; // unchanged: nothing happens
            Assert.False(p.NeedsReload);
            // The first read setting that really changes raises its own change followed by
            // NeedsReload.
            p.MaxNumPointsToRead = 1000;
            // NeedsReload is already true, so only ThresholdOperator's change is raised.
            p.ThresholdOperator = ">";
            Assert.True(p.NeedsReload);
            Assert.Equal(new[] { "RenderChunkSize", "MaxNumPointsToRead", "NeedsReload", "ThresholdOperator" }, names);
        }

        [Fact]
        public void CameraHomeViewFramesBoxAndPicksItsCentre()
        {
            var camera = new Camera();
            // A data box of 100 by 50 by 10, whose centre is (50, 25, 5).
            camera.UpdateBoundingBox(new BoundingBox3(new Point3(0, 0, 0), new Point3(100, 50, 10)));
            camera.SetViewportDims(200, 100);
            camera.SetHomeView();

            Vector3 hit = Vector3.Zero;
            // After SetHomeView, the viewport centre (100, 50 of a 200 by 100 viewport) should
            // unproject to the box centre.
            camera.UnprojectToSelectionPlane(new Vector3(100, 50, 0), ref hit);
            Assert.Equal(50, hit.X, 2);
            Assert.Equal(25, hit.Y, 2);
            Assert.Equal(5, hit.Z, 2);

            Vector3 min, max;
            camera.GetVisibleDataBounds(out min, out max);
            // The home view must show at least the whole x and y extent of the box.
            Assert.True(min.X <= 0 && max.X >= 100 && min.Y <= 0 && max.Y >= 50);

            // dragging the whole viewport height zooms to the minimum radius, not past it
            camera.ZoomBy(new Vector3(0, 100, 0));
            // The radius stops at its minimum of 1.
            Assert.Equal(1, camera.Radius);
        }
    }
}
