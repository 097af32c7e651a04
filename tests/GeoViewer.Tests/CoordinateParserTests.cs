using TelveLix.GeoViewer.UI;
using Xunit;

namespace GeoViewer.Tests
{
    // The geo search box (MainWindow.GeoSearch_Search) tries parseLatLon first.
    public class CoordinateParserTests
    {
        [Theory]
        [InlineData("45.5 -122.25", 45.5, -122.25)]
        [InlineData("45.5S 122.25W", -45.5, -122.25)]
        // Longitude first (E/W then N/S): each sign stays with its own number.
        [InlineData("-10E 20S", -20.0, -10.0)]
        [InlineData("10E -20N", -20.0, 10.0)]
        public void LatLonSignsFollowTheirNumbers(string text, double lat, double lon)
        {
            CoordinateParser.latLonParseRes res = new CoordinateParser(text).parseLatLon();
            Assert.Equal(lat, res.latitude);
            Assert.Equal(lon, res.longitude);
        }

        // Native map coordinates must fall through to parseNative.
        [Fact]
        public void MoreThanThreeDegreeDigitsIsNotLatLon()
        {
            Assert.Null(new CoordinateParser("500000 4500000").parseLatLon());
        }
    }
}
