/*
 * Tests the library layer: histogram aggregation over chosen bands, the script version check and
 * translation of legacy scripts, a map record saved as a script call, a pixel grid passed to image
 * coordinates, and parsing of WMS 1.1.1 capabilities. The WMS tests go through FetchCapabilities,
 * which serves one fixed document from an HttpListener on a random localhost port, so
 * GetCapabilities makes a real HTTP request. Tests that switch the thread culture to de-DE, where
 * the decimal separator is a comma, restore it in finally. Temporary files and folders are deleted
 * there too.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using Xunit;

namespace GeoViewer.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// StdDev is fixed at 1 and the type defaults to UInt16, so bands differ only in what is
        /// passed.
        /// </summary>
        static ImageHistogram Band(uint[] buckets, long count, double mean, double min, double max, LTIDataType type = LTIDataType.UInt16)
        {
            return new ImageHistogram { Buckets = buckets, Count = count, Mean = mean, StdDev = 1, Min = min, Max = max, DataType = type };
        }

        [Fact]
        public void HistogramsOfTheMappedBandsAggregate()
        {
            // As InitializeDynamicRange combines the histograms of the bands the layer shows.
            var list = new HistogramList { Band(new uint[] { 1, 0 }, 1, 2, 2, 2), Band(new uint[] { 9, 9 }, 5, 50, 40, 60), Band(new uint[] { 1, 2 }, 3, 6, 3, 9) };
            // Indices 0 and 2 pick the first and third bands; the middle band, with mean 50, must
            // leave no trace below.
            ImageHistogram agg = list.aggregate(new ushort[] { 0, 2 });
            Assert.Equal(4, agg.Count);
            // The mean is weighted by count: (1 × 2 + 3 × 6) / 4 = 5.
            Assert.Equal(5, agg.Mean);
            // the spread of the band means counts: (1 * (1 + 9) + 3 * (1 + 1)) / 4 = 4
            Assert.Equal(2, agg.StdDev);
            // Min and Max span both bands: min(2, 3) = 2 and max(2, 9) = 9.
            Assert.Equal(2, agg.Min);
            Assert.Equal(9, agg.Max);
            // Buckets add index by index: {1, 0} + {1, 2}.
            Assert.Equal(new uint[] { 2, 2 }, agg.Buckets);
        }

        [Fact]
        public void HistogramsThatDoNotMatchGiveNoAggregate()
        {
            // Bucket arrays of different lengths give null.
            Assert.Null(new HistogramList { Band(new uint[] { 1, 0 }, 1, 2, 2, 2), Band(new uint[] { 1 }, 1, 2, 2, 2) }.aggregate());
            // A different data type also gives null, even with matching buckets.
            Assert.Null(new HistogramList { Band(new uint[] { 1 }, 1, 2, 2, 2), Band(new uint[] { 1 }, 1, 2, 2, 2, LTIDataType.Float32) }.aggregate());
        }

        [Theory]
        [InlineData("// script version 3", ScriptCompatibility.Compatible)]
        [InlineData("// script version 5", ScriptCompatibility.NeedNewerClient)]
        [InlineData("// script version 2", ScriptCompatibility.Translated)]
        [InlineData("using System;", ScriptCompatibility.Translated)]
        [InlineData("// script version four", ScriptCompatibility.None)]
        [InlineData(null, ScriptCompatibility.None)]
        public void ScriptVersionDecidesHowAProjectLoads(string firstLine, ScriptCompatibility expected)
        {
            // CMD_ScriptVersionIsCompatible, asked before a project is loaded; null writes an empty file.
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, firstLine == null ? "" : firstLine + "\nnamespace N { }\n");
                // Version 3 is the current one and a higher number needs a newer client. A lower
                // version or no version comment is translated. A non-numeric version or an empty
                // file gives None.
                Assert.Equal(expected, ScriptSupport.ScriptVersionIsCompatible(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LegacyScriptIsTranslatedForTheCurrentLibrary()
        {
            // The step ExecuteScript takes for a script older than version 3; the sandbox that runs it is not in Mono.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                string legacy = Path.Combine(dir, "old.gvp");
                // The legacy script uses the old namespace, casts args[0] to CommandDispatch and
                // passes Infinity literals.
                File.WriteAllText(legacy, "using TelveLix.GeoViewerLib;\n  CommandDispatch cd = args[0] as CommandDispatch;\n"
                    + "  bool hasUserBounds = false; cd.CMD_SetGradientUserMinMax(hasUserBounds, Infinity, -Infinity);\n  cd.CMD_SetAutoHomeOnLayerAdd(true);\n");
                // The private static translator is reached through the assembly of ScriptLoader.
                // It takes the legacy file and the output folder and returns the translated file's
                // path.
                MethodInfo translate = typeof(ScriptLoader).Assembly.GetType("TelveLix.GeoViewer.Library.ScriptSupport")
                    .GetMethod("TranslateLegacyScriptFile", BindingFlags.NonPublic | BindingFlags.Static);
                string text = File.ReadAllText((string)translate.Invoke(null, new object[] { legacy, dir }));
                Assert.Contains("using TelveLix.GeoViewer.Library;", text);
                Assert.Contains("CommandDispatchShim cd = new CommandDispatchShim((CommandDispatch)args[0]);", text);
                // Both Infinity literals must be gone, while the untouched call is kept as
                // written.
                Assert.DoesNotContain("Infinity", text);
                Assert.Contains("cd.CMD_SetAutoHomeOnLayerAdd(true);", text);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MapRecordSavesItsGeoCoordAsAScriptCall()
        {
            // As DataModel.Save writes the map before the layers; numbers stay invariant in any culture.
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // de-DE would print 0.5 as 0,5, so the expected line shows the numbers are written
            // culture-invariantly.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The dispatcher is only asked when someone listens; the tests do not reference WindowsBase.
                var map = (MapRecord)Activator.CreateInstance(typeof(MapRecord), new object[] { null });
                map.ulx = 0.5;
                map.uly = 10;
                map.xres = 0.25;
                map.yres = -0.25;
                map.WKT = new WKT("LOCAL_CS[\"site\"]");
                var georeferenced = new StringWriter();
                map.Save(georeferenced);
                // The expected line has nine spaces of indent, then ulx, uly, xres, yres, two
                // zeros and the WKT as a C# string literal with its quotes escaped.
                Assert.Equal("         cd.CMD_SetMapGeoCoord(0.5, 10, 0.25, -0.25, 0, 0, \"LOCAL_CS[\\\"site\\\"]\");", georeferenced.ToString().TrimEnd());

                // A WKT made from empty text is written as the literal null.
                map.WKT = new WKT("");
                var none = new StringWriter();
                map.Save(none);
                Assert.EndsWith("0, 0, null);", none.ToString().TrimEnd());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void PixelGridPassesToImageCoordinatesUnchanged()
        {
            // Export's grid is turned into image pixels; one already in pixels is only copied.
            var grid = new GridDefinition(UnitConversion.Unit.Pixels, true, 2, 3, 100, 50, 0, 200, 0, 150);
            // Passed null; for a grid already in pixels, the result must equal the original.
            GridDefinitionInterface image = grid.toImageCoords(null);
            Assert.True(grid.Equals(image));
            // Changing the copy breaks equality, so toImageCoords returned a separate object and
            // Equals compares values.
            image.yMaxGrid = 151;
            Assert.False(grid.Equals(image));
            Assert.False(grid.Equals(null));
        }

        /// <summary>
        /// WMS 1.1.1 capabilities: a titled top layer in EPSG:4326 with a 0.1 resolution box,
        /// holding an opaque roads layer with its own EPSG:3857 box.
        /// </summary>
        const string Capabilities = "<?xml version=\"1.0\"?><WMT_MS_Capabilities version=\"1.1.1\"><Capability><Request><GetMap>"
            + "<Format>image/png</Format><Format>image/jpeg</Format></GetMap></Request>"
            + "<Layer><Title>Top</Title><SRS>EPSG:4326</SRS><LatLonBoundingBox minx=\"-10\" miny=\"-5\" maxx=\"10\" maxy=\"5\"/>"
            + "<BoundingBox SRS=\"EPSG:4326\" minx=\"-10\" miny=\"-5\" maxx=\"10\" maxy=\"5\" resx=\"0.1\" resy=\"0.1\"/>"
            + "<Layer opaque=\"1\"><Name>roads</Name><Title>Roads</Title><SRS>EPSG:3857</SRS>"
            + "<BoundingBox SRS=\"EPSG:3857\" minx=\"-1113194.9\" miny=\"-557305.3\" maxx=\"1113194.9\" maxy=\"557305.3\"/></Layer>"
            + "</Layer></Capability></WMT_MS_Capabilities>";

        static bool FetchCapabilities(string document, out WmsCapabilities caps, out string error)
        {
            // A one-request server on this machine serves the document the test wrote.
            HttpListener listener = null;
            int port = 0;
            var random = new Random();
            while (listener == null)
            {
                port = random.Next(49152, 65000);
                var candidate = new HttpListener();
                candidate.Prefixes.Add("http://localhost:" + port + "/");
                // Start throws HttpListenerException when the port cannot be taken; that candidate
                // is closed and another port is tried.
                try { candidate.Start(); listener = candidate; }
                catch (HttpListenerException) { candidate.Close(); }
            }
            try
            {
                // Answers exactly one request, whatever its path, with the document as the body.
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(document);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                caps = new WmsCapabilities();
                error = null;
                bool ok = caps.GetCapabilities("http://localhost:" + port + "/wms", ref error);
                // Waits at most ten seconds for the reply to finish; Close in finally also ends a
                // GetContext that is still waiting.
                serve.Wait(10000);
                return ok;
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void WmsCapabilitiesGiveLayersWithInheritedExtents()
        {
            // As OpenWMSDialog reads a server's layers.
            WmsCapabilities caps;
            string error;
            Assert.True(FetchCapabilities(Capabilities, out caps, out error), error);
            // The formats come back as jpeg then png, the reverse of their order in the document.
            Assert.Equal(new[] { "image/jpeg", "image/png" }, caps.GetMapFormats.ToArray());
            LayerTagCollection top = caps.Layers[0];
            Assert.Equal("Top", top.LayerTitle);
            LayerTagCollection roads = top.Children[0];
            Assert.Equal("roads", roads.LayerName);
            Assert.True(roads.Opaque);
            // The child lists its own EPSG:3857 first, then the inherited EPSG:4326.
            Assert.Equal(new[] { "EPSG:3857", "EPSG:4326" }, roads.SRSs.ToArray());
            // The child has no LatLonBoundingBox of its own, so it inherits the parent's.
            Assert.Equal(-10, roads.LatLonBoundingBox.minx);
            // Its own box, then the parent's; its resolution comes from the parent's pixel size.
            Assert.Equal(new[] { "EPSG:3857", "EPSG:4326" }, roads.BoundingBoxes.ConvertAll(b => b.SRS).ToArray());
            Assert.Equal(11134.78, roads.BoundingBoxes[0].resx.Value, 2);
            Assert.Equal(-roads.BoundingBoxes[0].resx, roads.BoundingBoxes[0].resy);
        }

        [Fact]
        public void WmsCapabilitiesReadUnderACommaDecimalCultureWithABoxInCrs84()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                WmsCapabilities caps;
                string error;
                string document = Capabilities.Replace("<SRS>EPSG:3857</SRS>",
                    "<SRS>EPSG:3857</SRS><BoundingBox SRS=\"CRS:84\" minx=\"-10\" miny=\"-5\" maxx=\"10\" maxy=\"5\"/>");
                Assert.True(FetchCapabilities(document, out caps, out error), error);
                BoundingBox roads = caps.Layers[0].Children[0].BoundingBoxes.Find(b => b.SRS == "EPSG:3857");
                // Read as −1113194.9, not misparsed through the comma culture.
                Assert.Equal(-1113194.9, roads.minx);
                Assert.Equal(11134.78, roads.resx.Value, 2);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Theory]
        [InlineData("WMT_MS_Capabilities", "WMS_Capabilities", "Wrong server version")]
        [InlineData("version=\"1.1.1\"", "version=\"1.1\"", "Wrong server version")]
        [InlineData("<Title>Top</Title>", "", "Layer missing required Title element")]
        public void WmsCapabilitiesThatCannotBeUsedAreRefused(string find, string replace, string message)
        {
            WmsCapabilities caps;
            string error;
            // Each edit makes the fetch fail: the root renamed WMS_Capabilities, version 1.1
            // instead of 1.1.1, or the top layer stripped of its title. The error text must start
            // with the given message.
            Assert.False(FetchCapabilities(Capabilities.Replace(find, replace), out caps, out error));
            Assert.StartsWith(message, error);
        }
    }
}
