namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Source format of a layer. Vector and lidar sources tell their kind by the sub-format.
	/// </summary>
	public enum LTIImageFormat
	{
		TIFF = 0,
		LTI_FORMAT_TIFF = TIFF,
		LTI_FORMAT_BMP,
		LTI_FORMAT_PNG,
		LTI_FORMAT_JPEG,
		LTI_FORMAT_GIF,
		LTI_FORMAT_WMS,
		LTI_FORMAT_OSM,
		LTI_FORMAT_JPIP,
		LTI_FORMAT_IMAGE_SERVER,
		LTI_FORMAT_LIDAR,
		LTI_FORMAT_VECTOR
	}
}
