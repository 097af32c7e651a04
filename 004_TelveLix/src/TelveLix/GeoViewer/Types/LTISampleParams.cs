/*
 * Describes one band of a pixel as a color, a data type and a value held as a double. Arrays of
 * these hold one entry per band. They are built either from a native pixel, using its band count
 * and per-band sample getters, or filled uniformly for a given band count.
 */
using TelveLix;

namespace TelveLix.GeoViewer.Types
{
	public struct LTISampleParams
	{
		public LTIColor Color;

		public LTIDataType DataType;

		public double Value;

		public LTISampleParams(LTIColor color, LTIDataType datatype, double value)
		{
			Color = color;
			DataType = datatype;
			Value = value;
		}

		/// <summary>
		/// Clone on an array of structs copies every element, so editing the copy leaves the source
		/// unchanged; null in gives null out.
		/// </summary>
		public static LTISampleParams[] Copy(LTISampleParams[] value)
		{
			if (value != null)
			{
				return (LTISampleParams[])value.Clone();
			}
			return null;
		}

		/// <summary>
		/// Expects a non-null pixel; CreateFromPixel is the entry point that checks for null.
		/// </summary>
		internal unsafe static LTISampleParams[] create(TelveLix.LTIPixel* pixel)
		{
			ushort band = 0;
			TelveLix.LTISample* sample = null;
			LTISampleParams[] samples = new LTISampleParams[(int)global::Module1.GetPixelBandCount(pixel)];
			// The band count is read again on each pass, and each band index doubles as the slot
			// in the result array.
			for (band = 0; band < global::Module1.GetPixelBandCount(pixel); band = (ushort)(band + 1))
			{
				sample = global::Module1.GetPixelSample(pixel, band);
				double value = global::Module1.GetSampleDouble(sample);
				LTIDataType dataType = (LTIDataType)global::Module1.GetSampleDataType(sample);
				LTIColor color = global::Module1.GetSampleColor(sample);
				LTISampleParams entry = default(LTISampleParams);
				entry.Color = color;
				entry.DataType = dataType;
				entry.Value = value;
				samples[band] = entry;
			}
			return samples;
		}

		internal unsafe static LTISampleParams[] CreateFromPixel(TelveLix.LTIPixel* pixel)
		{
			if (pixel != null)
			{
				return create(pixel);
			}
			return null;
		}

		/// <summary>
		/// Every band gets LTI_COLOR_UNKNOWN with the same type and value; numBands 0 gives an
		/// empty array.
		/// </summary>
		public static LTISampleParams[] create(ushort numBands, LTIDataType datatype, double value)
		{
			ushort band = 0;
			LTISampleParams[] samples = new LTISampleParams[(int)numBands];
			for (band = 0; band < numBands; band = (ushort)(band + 1))
			{
				LTISampleParams entry = default(LTISampleParams);
				entry.Color = LTIColor.LTI_COLOR_UNKNOWN;
				entry.DataType = datatype;
				entry.Value = value;
				samples[band] = entry;
			}
			return samples;
		}

		/// <summary>
		/// Only the three signed types get their minimum, for example SINT16 gives -32768; every
		/// other type gets 0.0.
		/// </summary>
		public void SetValueToMin()
		{
			switch (DataType)
			{
			case LTIDataType.LTI_DATATYPE_SINT8:
				Value = sbyte.MinValue;
				break;
			case LTIDataType.LTI_DATATYPE_SINT16:
				Value = short.MinValue;
				break;
			case LTIDataType.LTI_DATATYPE_SINT32:
				Value = int.MinValue;
				break;
			default:
				Value = 0.0;
				break;
			}
		}
	}
}
