/*
 * Clamps a value into a range and scales it to an index in a fixed-size table that subclasses
 * fill, returning that entry with its top byte forced to all ones.
 */
using System;

namespace TelveLix.LidarViewerLib
{
	public abstract class ColorGradientTable
	{
		protected UInt32[] m_entries;
		public int NumberOfEntries { get; private set; }

		protected ColorGradientTable(int numberOfEntries)
		{
			this.NumberOfEntries = numberOfEntries;
			this.m_entries = new UInt32[this.NumberOfEntries];
		}

		public UInt32 GetEntry(UInt32 entryNum)
		{
			return this.m_entries[entryNum] | 0xFF000000;
		}

		public UInt32 LookupColor(double value, double minValue, double maxValue)
		{
			// An inverted range returns 0, not a table entry.
			if (minValue > maxValue)
				return 0;

			if (value < minValue)
				value = minValue;
			else if (value > maxValue)
				value = maxValue;

			// scale to table
			UInt32 index = (maxValue > minValue) ? (UInt32)(((value - minValue) / (maxValue - minValue)) * this.NumberOfEntries) : 0;
			// A value equal to maxValue scales to one past the end: with 256 entries it gives 256,
			// which steps back to 255.
			if (index == this.NumberOfEntries)
				--index;
			return this.GetEntry(index);
		}
	}
}
