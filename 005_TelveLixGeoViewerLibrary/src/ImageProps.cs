/*
 * Holds the raster properties of an image: most are fixed at construction, and a few can be set
 * afterwards. The constructor derives the band counts from the alpha flag. The two metadata
 * lookups reduce the per-band dynamic-range arrays to one bound over a chosen set of bands.
 * Replacing Histograms raises ImagePropertyChanged so listeners can react.
 */
using System;
using System.ComponentModel;
using System.Linq;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
	public class ImageProps
	{
		public ImageProps(LTIDataType dt, int numBands, LTIColorSpace cs, int width, int height, int bps, double x, double y, double xres, double yres,
			string wkt,
			LTISampleParams[] noDataPixel, LTISampleParams[] backgroundPixel,
			bool reprojected,
			bool hasAlphaBand,
			long nominalSizeWithAlpha, long nominalSizeWithoutAlpha,
			double[] pbcr, long physicalSize)
		{
			DataType = dt;
			NumBands = numBands;
			ColorSpace = cs;
			Width = width;
			Height = height;
			BitsPerSample = bps;

			UpperLeftX = x;
			UpperLeftY = y;
			XRes = xres;
			YRes = yres;

			WKT = new WKT(wkt);

			OriginalNoDataPixel = noDataPixel;
			OriginalBackgroundPixel = backgroundPixel;
			IsReprojected = reprojected;
			HasAlphaBand = hasAlphaBand;
			// Alpha counts as one band. Four bands with alpha give three non-alpha bands and four
			// output bands. One band without alpha gives one non-alpha band, three output bands
			// and gray band selection.
			NumNonAlphaBands = HasAlphaBand ? NumBands - 1 : NumBands;
			NumOutputBands = HasAlphaBand ? 4 : 3;
			GuiBandSelectGray = NumNonAlphaBands < 3;

			NominalSizeWithAlpha = nominalSizeWithAlpha;
			NominalSizeWithoutAlpha = nominalSizeWithoutAlpha;

			PerBandCR = pbcr;
			PhysicalSize = physicalSize;

			// Both dynamic-range arrays start null, so getMetadataMin and getMetadataMax return
			// null until a caller assigns them.
			DynamicRangeMetadataMin = null;
			DynamicRangeMetadataMax = null;
		}

		public double UpperLeftX { get; private set; }
		public double UpperLeftY { get; private set; }
		public double XRes { get; private set; }
		public double YRes { get; private set; }
		public LTIDataType DataType { get; private set; }
		public int NumBands { get; private set; }
		public int NumNonAlphaBands { get; private set; }

		public int NumOutputBands { get; set; }
		public LTIColorSpace ColorSpace { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int BitsPerSample { get; private set; }
		public WKT WKT { get; private set; }

		public LTISampleParams[] OriginalNoDataPixel { get; private set; }
		public LTISampleParams[] OriginalBackgroundPixel { get; private set; }

		public bool IsReprojected { get; private set; }
		public bool HasAlphaBand { get; private set; }
		public bool GuiBandSelectGray { get; set; }

		public long NominalSizeWithAlpha { get; set; }
		public long NominalSizeWithoutAlpha { get; set; }

		public Double[] PerBandCR { get; private set; }
		public long PhysicalSize { get; set; }

		public Double?[] DynamicRangeMetadataMin { get; set; }
		public Double?[] DynamicRangeMetadataMax { get; set; }

		public HistogramList Histograms
		{
			get { return m_histograms; }
			// The event fires on every assignment, even when the same list is assigned again.
			set
			{
				m_histograms = value;
				NotifyPropertyChanged("Histograms");
			}
		}
		HistogramList m_histograms;

		/// <summary>
		/// Keeps only entries whose index appears in bandMap (default 0, 1, 2), skips null entries
		/// and returns the smallest. For {5, null, 2, 1} with the default map it compares 5 and 2
		/// and returns 2. It returns null if no entry is left.
		/// </summary>
		public Double? getMetadataMin(UInt16[] bandMap)
		{
			if (DynamicRangeMetadataMin == null)
				return null;

			if (bandMap == null || bandMap.Length == 0)
				bandMap = new UInt16[3] { 0,1,2 };

			Double? ret = null;

			foreach (var mdmin in DynamicRangeMetadataMin
			         .Where((val, idx) => bandMap.Any(bmap => bmap == idx))
			         .Where(mdmin => mdmin.HasValue))
				if (!ret.HasValue || (mdmin.Value < ret.Value))
					ret = mdmin;

			return ret;
		}
		/// <summary>
		/// Mirror of getMetadataMin that returns the largest selected non-null value; band indices
		/// beyond the array's length are never matched.
		/// </summary>
		public Double? getMetadataMax(UInt16[] bandMap)
		{
			if (DynamicRangeMetadataMax == null)
				return null;

            if (bandMap == null || bandMap.Length == 0)
                bandMap = new UInt16[3] { 0, 1, 2 };

			Double? ret = null;

			foreach (var mdmax in DynamicRangeMetadataMax
			         .Where((val, idx) => bandMap.Any(bmap => bmap == idx))
			         .Where(mdmax => mdmax.HasValue))
				if (!ret.HasValue || (mdmax.Value > ret.Value))
					ret = mdmax;

			return ret;
		}

		#region Property Changed Notification
		public event PropertyChangedEventHandler ImagePropertyChanged;
		private void NotifyPropertyChanged(string p)
		{
			if (ImagePropertyChanged != null)
				ImagePropertyChanged(this, new PropertyChangedEventArgs(p));
		}
		#endregion
	}
}
