using System;

namespace TelveLix.Utils
{
	public class Histogram
	{
		// This class provides simple histogram capabilities. The histogram is
		// constructed with a min/max range, and a number of bins. Each call to
		// AddData updates the histogram, but the only accessor to the histogram
		// data at present is for the bin counts.
		//
		// If AddData is called with an out of range value, it throws an
		// ArgumentException.

		/********************************************************************
		// Properties
		*********************************************************************/
		public double MinValue { get; private set; }
		public double MaxValue { get; private set; }
		public int NumberOfBins { get; private set; }
		public double BinWidth { get; private set; }

		/// <summary>
		/// builds a histogram, but doesn't put any data in it!
		/// </summary>
		public Histogram( double minValue, double maxValue, int numberOfBins )
		{
			MinValue = minValue;
			MaxValue = maxValue;
			NumberOfBins = numberOfBins;
			m_bin = new int[NumberOfBins];
			// A zero bin count makes this width infinite, and a negative count throws at the array
			// allocation above.
			BinWidth = ( MaxValue - MinValue ) / NumberOfBins;
		}

		/// <summary>
		/// Returns number of samples in given bin.
		/// </summary>
		/// <returns>
		/// number of samples in given bin
		/// </returns>
		public int GetBin( int index )
		{
			return m_bin[index];
		}

		/********************************************************************
		// Binning utility functions
		********************************************************************/
		public double BinMinimum( int binNumber )
		{
			return MinValue + binNumber * BinWidth;
		}

		public double BinMaximum( int binNumber )
		{
			return MinValue + binNumber * BinWidth + BinWidth;
		}

		/********************************************************************
		// Histogram population functions
		********************************************************************/
		public void AddData( double value )
		{
			if( value < MinValue || value >= MaxValue )
				throw new ArgumentException(
					   "less than or greater than declared histogram range", "value" );
			// Bins are half-open [BinMinimum, BinMaximum), and the range check above keeps n
			// within 0..NumberOfBins-1. Example: range 0..10 with 5 bins gives width 2, so 3.9
			// floors to bin 1.
			int n = (int) Math.Floor( ( value - MinValue ) / BinWidth );
			m_bin[n]++;
		}

		public void AddData( double[] values )
		{
			if( values == null )
				throw new ArgumentNullException( "values" );
			foreach( double value in values )
				AddData( value );
		}

		/// <summary>
		/// Counts are added to the existing bins, not written over them, so call Reset first when
		/// replacing data. A uint above int.MaxValue becomes negative when cast.
		/// </summary>
		public void FromBinData( uint[] bins )
		{
			// this function operates with the equivalent interval in the source
			//   i.e. if we have 8 bins and a source of 160 bins, each bin will
			//  contain 20 source bins (if we hadn't specified the destination,
			//  we would have destination of 1/8 the number of source...
			int srcToDest = Math.Max( 1, bins.Length / NumberOfBins );
			for( int iDest = 0; iDest < Math.Min( NumberOfBins, bins.Length ); ++iDest )
			{
				// Source bins beyond NumberOfBins * srcToDest are never read. Example: 165 source
				// bins into 8 gives srcToDest 20, so the last 5 are dropped. With fewer source
				// bins than destination bins, the ratio is 1 and only the first bins.Length
				// destinations receive data.
				for( int iSrc = iDest * srcToDest; iSrc < ( 1 + iDest ) * srcToDest; ++iSrc )
					m_bin[iDest] += (int) bins[iSrc];
			}
		}

		public void Reset()
		{
			for( int n = 0; n < NumberOfBins; n++ )
			{
				m_bin[n] = 0;
			}
		}

		private int[] m_bin;

		public void Rescale( double newMax )
		{
			// A histogram with zero bins throws here, because index 0 is read before the loop.
			int oldMax = m_bin[0];
			for( int i = 1; i < NumberOfBins; ++i )
				oldMax = Math.Max( oldMax, m_bin[i] );
			// An empty histogram is left as it is, which also avoids dividing by zero.
			if( oldMax == 0 )
				return;
			// Scales every bin so that the tallest becomes newMax. Example: a peak of 40 with
			// newMax 100 gives ratio 2.5, so a bin of 3 becomes Math.Round(7.5), which is 8 under
			// banker's rounding.
			double ratio = newMax / oldMax;
			for( int i = 0; i < NumberOfBins; ++i )
				m_bin[i] = (int) Math.Round( m_bin[i]* ratio );
		}

		public void GenerateNormalDistribution( int numberOfPoints )
		{
			GenerateNormalDistribution( numberOfPoints, 0.0 );
		}

		public void GenerateNormalDistribution( int numberOfPoints, double delta )
		{
			var random = new Random();
			var data = new double[numberOfPoints];
			for( int i = 0; i < numberOfPoints; ++i )
			{
				double range = MaxValue - MinValue;
				int numSums = 5;
				double value = 0;
				for( int sum = 0; sum < numSums; ++sum )
					value += random.NextDouble() * ( range / numSums );
				data[i] = value;
				data[i] += MinValue;
				data[i] += delta;
				data[i] = Math.Max( MinValue, data[i] );
				// The cap sits one hundredth of the range below MaxValue, because AddData rejects
				// MaxValue itself. Clamping piles shifted values into the edge bins.
				data[i] = Math.Min( MaxValue - range / 100.0, data[i] );
			}
			// Any earlier contents are discarded before the generated sample is added.
			Reset();
			AddData( data );
		}
	}
}
