/*
 * Checks the viewer's base types with xUnit. The tests cover a scene written to unmanaged memory
 * and read back through internal members reached by reflection, and coordinate system definitions
 * built from EPSG codes or WKT text. They also cover reprojection between geographic, Web
 * Mercator, UTM and MGRS coordinates, the status exception's message, gradient copies compared and
 * saved as a script line, and setting names parsed at start-up. Tests build their own objects and
 * check them against fixed, worked numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.UI;
using Xunit;

namespace GeoViewer.Tests
{
    public class BaseTypesTests
    {
        /// <summary>
        /// A complete geographic WKT whose root AUTHORITY is EPSG 4326; the spheroid and datum
        /// carry codes of their own.
        /// </summary>
        const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563,AUTHORITY[\"EPSG\",\"7030\"]],"
            + "AUTHORITY[\"EPSG\",\"6326\"]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433],AUTHORITY[\"EPSG\",\"4326\"]]";
        /// <summary>
        /// Cut off after an opened DATUM bracket, so the brackets never balance.
        /// </summary>
        const string Malformed = "GEOGCS[\"broken\",DATUM[";

        [Fact]
        public void SceneReadBackFromTheEngineKeepsItsFields()
        {
            // As the engine passes scenes: written by op_Implicit, read by LTIScene(TelveLix.LTIScene*); both are internal.
            Type native = typeof(LTIScene).Assembly.GetType("TelveLix.LTIScene").MakePointerType();
            // This memory is written by the internal conversion and read by the internal
            // constructor, and it is freed in finally even when an invoke or assertion fails.
            IntPtr memory = Marshal.AllocHGlobal(64);
            try
            {
                // Reflection takes an IntPtr for a pointer argument.
                typeof(LTIScene).GetMethod("op_Implicit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new LTIScene(10, 20, 300, 400, 0.5), new object[] { memory });
                // The constructor is picked by its one parameter, the pointer type built above.
                var back = (LTIScene)typeof(LTIScene).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { native }, null).Invoke(new object[] { memory });
                // The expected array is double[], so the five fields compare as doubles in this
                // order.
                Assert.Equal(new[] { 10, 20, 300, 400, 0.5 }, new[] { back.ulX, back.ulY, back.width, back.height, back.magnification });
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }

        [Theory]
        [InlineData(4326, "WGS 84")]
        [InlineData(3857, "WGS 84 / Pseudo-Mercator")]
        [InlineData(32633, "WGS 84 / UTM zone 33N")]
        public void WktFromEpsgCodeKnowsItsCodeAndName(int epsg, string name)
        {
            // As ChooseCRSDialog and WmsCapabilities build them.
            var wkt = new WKT(epsg);
            Assert.False(wkt.IsNone());
            Assert.True(wkt.Validate());
            Assert.Equal(epsg, wkt.EPSG);
            Assert.Equal(name, wkt.CRSName);
        }

        [Theory]
        [InlineData(Wgs84, 4326, "WGS 84")]
        // No root AUTHORITY: the datum's own code is not the system's.
        [InlineData("GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137,298.257223563],AUTHORITY[\"EPSG\",\"6326\"]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.0174532925199433]]", 0, "GCS_WGS_1984")]
        public void WktFromTextTakesTheRootAuthority(string text, int epsg, string name)
        {
            var wkt = new WKT(text);
            Assert.Equal(epsg, wkt.EPSG);
            Assert.Equal(name, wkt.CRSName);
            // Pretty printing must put at least the DATUM clause on a new line, indented four
            // spaces.
            Assert.Contains("\n    DATUM[", wkt.ToPrettyString());
        }

        [Fact]
        public void ReprojectPointFromGeographicToWebMercatorAndBack()
        {
            var geographic = new WKT(4326);
            var mercator = new WKT(3857);
            var p = new LTIGeomDblPoint(10, 45);
            WKT.ReprojectPoint(ref p, geographic, mercator);
            // Web Mercator with R = 6378137 m: x = R × 10 × π/180 = 1113194.908, and y = R ×
            // ln(tan(45° + 45°/2)) = R × 0.881374 = 5621521.486.
            Assert.Equal(1113194.908, p.x, 3);
            Assert.Equal(5621521.486, p.y, 3);
            WKT.ReprojectPoint(ref p, mercator, geographic);
            Assert.Equal(10, p.x, 9);
            Assert.Equal(45, p.y, 9);
            // A UTM zone picked by its code: its central meridian lands on the false easting.
            var q = new LTIGeomDblPoint(15, 0);
            WKT.ReprojectPoint(ref q, geographic, new WKT(32633));
            // Zone 33 is centred on −183 + 6 × 33 = 15°E, which maps to the 500000 m false
            // easting; in a northern zone the equator has northing 0.
            Assert.Equal(500000, q.x, 3);
            Assert.Equal(0, q.y, 3);
        }

        [Fact]
        public void OpenStreetMapSettingGoesToLatLong()
        {
            // The CRS that ToggleOpenStreetMapHandler reads from the Basemaps setting; the map moves into it.
            string text = XElement.Parse(appConfig.Default.Basemaps).Descendants("WKT").First().Value;
            // The input is the Web Mercator point worked out above, so these assertions hold only
            // if the basemap CRS maps like EPSG 3857.
            var reprojector = new LTIReprojectPointToMGRS(text);
            reprojector.reproject(1113194.908, 5621521.486, out double lat, out double lon, out _);
            Assert.Equal(45, lat, 6);
            Assert.Equal(10, lon, 6);
        }

        [Fact]
        public void MgrsOfAKnownPointAndBack()
        {
            // The status bar's default reprojector is geographic: x is longitude, y latitude.
            var reprojector = new LTIReprojectPointToMGRS();
            reprojector.reproject(0, 0, out double lat, out double lon, out string mgrs);
            // Zone 31 spans 0°E to 6°E and band N spans 0° to 8°N. Longitude 0 lies 3° west of the
            // central meridian, an easting near 166021 m; its 100 km digit gives column A and
            // northing 0 gives row A, leaving 66021 and 00000.
            Assert.Equal("31NAA6602100000", mgrs);

            Assert.Equal(LT_STATUS.Success, reprojector.reprojectBack("31N AA 66021 00000", ref lat, ref lon));
            Assert.Equal(0, lat, 5);
            Assert.Equal(0, lon, 5);

            // Southern hemisphere, even zone: the row letters are shifted and repeat every 2000 km.
            reprojector.reproject(151.2153, -33.8568, out lat, out lon, out mgrs);
            // Zone floor((151.2153 + 180) / 6) + 1 = 56, and −33.8568 lies in band H, which runs
            // from 40°S to 32°S.
            Assert.StartsWith("56H", mgrs);
            Assert.Equal(LT_STATUS.Success, reprojector.reprojectBack(mgrs, ref lat, ref lon));
            Assert.Equal(-33.8568, lat, 4);
            Assert.Equal(151.2153, lon, 4);
        }

        [Fact]
        public void MapReprojectorGoesBetweenMapUnitsAndLatLong()
        {
            var reprojector = new LTIReprojectPointToMGRS(new WKT(3857).ToString());
            double x = 10, y = 45;
            // Longitude and latitude held in x and y become map metres in place: x = 10 ×
            // 111319.4908 = 1113194.908.
            reprojector.reprojectBack(ref x, ref y);
            Assert.Equal(1113194.908, x, 3);
            reprojector.reproject(x, y, out double lat, out double lon, out _);
            Assert.Equal(45, lat, 9);
            Assert.Equal(10, lon, 9);
            Assert.Equal(1.0, reprojector.ToMeters);
            // Measured along the equator: one degree of longitude on WGS 84.
            Assert.Equal(111319.491, reprojector.distance(new LTIGeomDblPoint(0, 0), new LTIGeomDblPoint(111319.491, 0)), 2);
            // This reprojector works in degrees, so one unit of x on the equator is R × π/180 =
            // 111319.491 m, the same as in the map case.
            Assert.Equal(111319.491, new LTIReprojectPointToMGRS().distance(new LTIGeomDblPoint(0, 0), new LTIGeomDblPoint(1, 0)), 2);
            reprojector.Dispose();
        }

        [Fact]
        public void StatusExceptionNamesTheStatus()
        {
            var e = new StatusException(LT_STATUS.Cancelled);
            Assert.Equal(LT_STATUS.Cancelled, e.Status);
            Assert.Contains("Cancelled", e.Message);
            // A number that is no named status still gives a message, which names it Unknown.
            Assert.Contains("Unknown", new StatusException(42u).Message);
        }

        [Theory]
        [InlineData(1234)]
        [InlineData(32661)]
        public void UnknownEpsgCodeGivesNone(int epsg)
        {
            var wkt = new WKT(epsg);
            // An unknown code gives the empty definition, with code 0 and no name, rather than
            // throwing.
            Assert.True(wkt.IsNone());
            Assert.Equal(0, wkt.EPSG);
            Assert.Null(wkt.CRSName);
        }

        [Fact]
        public void MalformedWktIsKeptButNeitherValidatesNorReprojects()
        {
            var wkt = new WKT(Malformed);
            Assert.False(wkt.IsNone());
            Assert.False(wkt.Validate());
            Assert.Equal(0, wkt.EPSG);
            var p = new LTIGeomDblPoint(1, 2);
            Assert.ThrowsAny<Exception>(() => WKT.ReprojectPoint(ref p, wkt, new WKT(4326)));
            Assert.ThrowsAny<Exception>(() => new LTIReprojectPointToMGRS(Malformed));
        }

        [Theory]
        [InlineData("31NAA660210000")]    // odd number of digits
        [InlineData("61NAA6602100000")]   // no zone 61
        public void MalformedMgrsTextFails(string text)
        {
            double lat = 0, lon = 0;
            // Bad text is reported through the returned status, not by an exception.
            Assert.Equal(LT_STATUS.Failure, new LTIReprojectPointToMGRS().reprojectBack(text, ref lat, ref lon));
        }

        [Fact]
        public void GradientChangesAreSeenAndSavedAsAScriptLine()
        {
            // As DataModel updates it: a new copy per change, compared before listeners are told.
            var before = new GradientData();
            before.GrowStaticBounds(5, 10);
            var after = new GradientData(before);
            Assert.Equal(0, before.CompareTo(after));
            after.EnableUserBounds(-1.5, 2);
            Assert.NotEqual(0, before.CompareTo(after));
            Assert.Equal(-1.5, after.Min);
            // Disabling keeps the user values: Min falls back to the static 5, yet the copy still
            // differs from the original. Its saved line also keeps −1.5 and 2 with the flag false.
            after.DisableUserBounds();
            Assert.Equal(5, after.Min);
            Assert.NotEqual(0, before.CompareTo(after));

            var writer = new StringWriter();
            after.Save(writer);
            Assert.Equal("cd.CMD_SetGradientUserMinMax(false, -1.5, 2);", writer.ToString().Trim());
        }

        [Fact]
        public void SettingsDefaultsParse()
        {
            // Start-up parses these names from UserPreferences; a missing one throws in MainWindow.
            Assert.Equal(LTIPixelFillMethod.LTI_FILL_METHOD_CHANGE_ALPHA, Enum.Parse(typeof(LTIPixelFillMethod), "LTI_PIXELFILL_FUZZY"));
            Assert.Equal(VectorPenStyle.Solid2, VectorPenStyleHelper.Parse("Solid2"));
            Assert.Equal(VectorPenStyle.Solid2, VectorPenStyleHelper.Parse("VectorPenStyle.Solid2"));
            Assert.Equal("Solid2", VectorPenStyleHelper.ToString(VectorPenStyle.Solid2));
        }
    }
}
