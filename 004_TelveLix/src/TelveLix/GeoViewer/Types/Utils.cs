/*
 * Gives the smallest and largest value of each sample data type as a double.
 */
namespace TelveLix.GeoViewer.Types
{
	public static class Utils
	{
		/// <summary>
		/// Smallest value of the data type; complex types give the range of their parts, Unknown 0.
		/// </summary>
		public static double MinValue(LTIDataType type)
		{
			switch (type)
			{
			// The LTI_DATATYPE_ aliases share these values, so they reach the same cases.
			case LTIDataType.Byte:
			case LTIDataType.UInt16:
			case LTIDataType.UInt32:
				return 0.0;
			case LTIDataType.SignedByte:
				return sbyte.MinValue;
			case LTIDataType.SInt16:
				return short.MinValue;
			case LTIDataType.SInt32:
				return int.MinValue;
			case LTIDataType.Float32:
			case LTIDataType.LTI_DATATYPE_FCOMPLEX:
				// float.MinValue is the most negative finite float, about -3.4e38, not the
				// smallest positive one.
				return float.MinValue;
			case LTIDataType.Float64:
			case LTIDataType.LTI_DATATYPE_DCOMPLEX:
				return double.MinValue;
			default:
				return 0.0;
			}
		}

		/// <summary>
		/// Largest value of the type; complex types give the largest of their parts, and Unknown
		/// gives 0.
		/// </summary>
		public static double MaxValue(LTIDataType type)
		{
			switch (type)
			{
			case LTIDataType.Byte:
				return byte.MaxValue;
			case LTIDataType.SignedByte:
				return sbyte.MaxValue;
			case LTIDataType.UInt16:
				return ushort.MaxValue;
			case LTIDataType.SInt16:
				return short.MaxValue;
			case LTIDataType.UInt32:
				// uint.MaxValue, 4294967295, converts to a double exactly, as the other integer
				// bounds do.
				return uint.MaxValue;
			case LTIDataType.SInt32:
				return int.MaxValue;
			case LTIDataType.Float32:
			case LTIDataType.LTI_DATATYPE_FCOMPLEX:
				return float.MaxValue;
			case LTIDataType.Float64:
			case LTIDataType.LTI_DATATYPE_DCOMPLEX:
				return double.MaxValue;
			default:
				return 0.0;
			}
		}
	}
}
