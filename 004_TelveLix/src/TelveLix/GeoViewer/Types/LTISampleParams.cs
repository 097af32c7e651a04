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
		/// The elements are value structs, so Clone gives an independent array. Null in gives null
		/// out.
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
		/// Builds one entry per band, indexed by band number, so index n holds sample n. A pixel
		/// with zero bands yields an empty array.
		/// </summary>
		internal unsafe static LTISampleParams[] create(TelveLix.LTIPixel* pixel)
		{
			ushort num = 0;
			TelveLix.LTISample* pSample = null;
			LTISampleParams[] array = new LTISampleParams[(int)global::Module1.GetPixelBandCount(pixel)];
			for (num = 0; num < global::Module1.GetPixelBandCount(pixel); num = (ushort)(num + 1))
			{
				pSample = global::Module1.GetPixelSample(pixel, num);
				double lTIValue = global::Module1.GetSampleDouble(pSample);
				LTIDataType lTIDataType = (LTIDataType)global::Module1.GetSampleDataType(pSample);
				LTIColor lTIColor = global::Module1.GetSampleColor(pSample);
				LTISampleParams lTISampleParams = default(LTISampleParams);
				lTISampleParams.Color = lTIColor;
				lTISampleParams.DataType = lTIDataType;
				lTISampleParams.Value = lTIValue;
				array[num] = lTISampleParams;
			}
			return array;
		}

		/// <summary>
		/// A null pixel returns null instead of an array.
		/// </summary>
		internal unsafe static LTISampleParams[] CreateFromPixel(TelveLix.LTIPixel* pixel)
		{
			if (pixel != null)
			{
				return create(pixel);
			}
			return null;
		}

		/// <summary>
		/// Every band gets the same data type and value, with the colour set to unknown. numBands 0
		/// yields an empty array.
		/// </summary>
		public static LTISampleParams[] create(ushort numBands, LTIDataType datatype, double value)
		{
			ushort num = 0;
			LTISampleParams[] array = new LTISampleParams[(int)numBands];
			for (num = 0; num < numBands; num = (ushort)(num + 1))
			{
				LTISampleParams lTISampleParams = default(LTISampleParams);
				lTISampleParams.Color = LTIColor.LTI_COLOR_UNKNOWN;
				lTISampleParams.DataType = datatype;
				lTISampleParams.Value = value;
				array[num] = lTISampleParams;
			}
			return array;
		}

		/// <summary>
		/// Signed integer types get their type minimum; for example, SINT16 gives -32768. Every
		/// other type gets 0.
		/// </summary>
		public void SetValueToMin()
		{
			switch (DataType)
			{
			case LTIDataType.LTI_DATATYPE_SINT8:
				Value = -128.0;
				break;
			case LTIDataType.LTI_DATATYPE_SINT16:
				Value = -32768.0;
				break;
			case LTIDataType.LTI_DATATYPE_SINT32:
				Value = -2147483648.0;
				break;
			default:
				Value = 0.0;
				break;
			}
		}
	}
}
