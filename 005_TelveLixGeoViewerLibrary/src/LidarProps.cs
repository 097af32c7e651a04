/*
 * Plain data holder for point-cloud file properties: format name, point count, per-axis bounds,
 * scale and offset values, and channel names, all settable after construction.
 */
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
	public class LidarProps
	{
		public double MinX { get; set; }
		public double MaxX { get; set; }
		public double MinY { get; set; }
		public double MaxY { get; set; }
		public double MinZ { get; set; }
		public double MaxZ { get; set; }
		public string FileFormat { get; set; }
		public long NumPoints { get; set; }
		public double ScaleX { get; set; }
		public double ScaleY { get; set; }
		public double ScaleZ { get; set; }
		public double OffsetX { get; set; }
		public double OffsetY { get; set; }
		public double OffsetZ { get; set; }
		public string ChannelNames { get; set; }


		/// <summary>
		/// Arguments run format, count, min and max for each of X, Y and Z, then scales and offsets
		/// in X, Y, Z order. This order differs from the property declarations, so check positions
		/// when adding a field.
		/// </summary>
		public LidarProps(string fileFormat, long numPoints, double minx, double maxx, double miny, double maxy, double minz, double maxz, double scaleX, double scaleY, double scaleZ, double offsetX, double offsetY, double offsetZ, string channelNames)
		{
			FileFormat = fileFormat;
			NumPoints = numPoints;
			MinX = minx;
			MaxX = maxx;
			MinY = miny;
			MaxY = maxy;
			MinZ = minz;
			MaxZ = maxz;
			ScaleX = scaleX;
			ScaleY = scaleY;
			ScaleZ = scaleZ;
			OffsetX = offsetX;
			OffsetY = offsetY;
			OffsetZ = offsetZ;
			ChannelNames = channelNames;
		}
     }
}
