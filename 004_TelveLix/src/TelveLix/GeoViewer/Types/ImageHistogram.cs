namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Histogram of one band: bucket counts over the band's range and its statistics.
	/// </summary>
	public class ImageHistogram
	{
		public uint[] Buckets { get; set; }

		public long Count { get; set; }

		public LTIDataType DataType { get; set; }

		public double Min { get; set; }

		public double Max { get; set; }

		public double Mean { get; set; }

		public double StdDev { get; set; }

		public double Variance { get; set; }
	}
}
