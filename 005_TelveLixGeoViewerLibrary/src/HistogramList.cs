using System;
using System.Linq;
using System.Collections.Generic;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
	public class HistogramList : List<ImageHistogram>
	{
		/// <summary>
		/// Return a combined histogram for all the histograms in this list.
		/// Pitfalls:
		/// - This won't work very well if the buckets are dissimilar sized
		/// - All histograms must be of the same datatype
		/// </summary>
		/// <returns></returns>
		public ImageHistogram aggregate()
		{
			return aggregate(this);
		}

		/// <summary>
		/// Combines only the histograms whose list position is in bandMap; a null or empty map
		/// means positions 0, 1 and 2.
		/// </summary>
		public ImageHistogram aggregate(UInt16[] bandMap)
		{
			if (bandMap == null || bandMap.Length == 0)
				bandMap = new UInt16[3] { 0,1,2 };

			return aggregate(this.Where((hist, idx) => bandMap.Any(bmap => bmap == idx)));
		}

		/// <summary>
		/// Throws on an empty sequence; returns null if bucket counts or data types differ.
		/// </summary>
		public static ImageHistogram aggregate(IEnumerable<ImageHistogram> histograms)
		{
			var numBuckets = histograms.First().Buckets.Length;

			if (!histograms.All(hist => hist.Buckets.Length == numBuckets))
				return null;

			var dt = histograms.First().DataType;
			if (!histograms.All(hist => hist.DataType == dt))
				return null;

			var ret = new ImageHistogram();

			var count = histograms.Sum(hist => hist.Count);
			// Mean weighted by count, e.g. counts 1 and 3 with means 2 and 6 give 5.
			var mean = histograms.Sum(hist => hist.Mean * hist.Count) / count;
			// Calculate aggregate standard deviation (population)
			// http://answers.google.com/answers/threadview/id/625150.html
			var stddev = Math.Sqrt(histograms.Sum(hist => (hist.StdDev * hist.StdDev + (hist.Mean - mean) * (hist.Mean - mean)) * hist.Count) / count);

			ret.DataType = dt;
			ret.Max = histograms.Max(hist => hist.Max);
			ret.Min = histograms.Min(hist => hist.Min);
			ret.Count = count;
			ret.Mean = mean;
			ret.StdDev = stddev;
			ret.Variance = ret.StdDev * ret.StdDev;
			ret.Buckets = new UInt32[numBuckets];

			// Adds bucket counts position by position.
			foreach (var hist in histograms)
				for (int j = 0; j < numBuckets; j++)
					ret.Buckets[j] += hist.Buckets[j];

			return ret;
		}
	}
}
