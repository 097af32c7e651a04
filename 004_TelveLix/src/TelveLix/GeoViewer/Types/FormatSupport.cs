/*
 * Classifies a layer's source format as vector or lidar.
 */
namespace TelveLix.GeoViewer.Types
{
	public static class FormatSupport
	{
		public static bool IsVector(LTIImageFormat format)
		{
			return format == LTIImageFormat.LTI_FORMAT_VECTOR;
		}

		public static bool IsLidar(LTIImageFormat format, LTIImageSubFormat subformat)
		{
			// A LAS sub-format counts as lidar whatever the main format is.
			return format == LTIImageFormat.LTI_FORMAT_LIDAR || subformat == LTIImageSubFormat.LTI_SUBFORMAT_LAS;
		}
	}
}
