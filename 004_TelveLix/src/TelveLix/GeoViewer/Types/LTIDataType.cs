namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Sample data types; the short and the LTI_DATATYPE_ name of one type share its value.
	/// </summary>
	public enum LTIDataType
	{
		Unknown = 0,
		Byte = 1,
		LTI_DATATYPE_UINT8 = Byte,
		SignedByte = 2,
		LTI_DATATYPE_SINT8 = SignedByte,
		UInt16 = 3,
		LTI_DATATYPE_UBYTE16 = UInt16,
		SInt16 = 4,
		LTI_DATATYPE_SINT16 = SInt16,
		UInt32 = 5,
		LTI_DATATYPE_UNSIGNED_INT32 = UInt32,
		SInt32 = 6,
		LTI_DATATYPE_SINT32 = SInt32,
		Float32 = 7,
		Float64 = 8,
		LTI_DATATYPE_FCOMPLEX = 9,
		LTI_DATATYPE_DCOMPLEX = 10
	}
}
