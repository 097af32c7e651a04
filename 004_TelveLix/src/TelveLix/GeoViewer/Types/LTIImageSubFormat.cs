/*
 * Refines a source format; LAS counts as lidar in FormatSupport.IsLidar.
 */
namespace TelveLix.GeoViewer.Types
{
	public enum LTIImageSubFormat
	{
		LTI_SUBFORMAT_NOT_APPLICABLE,
		LTI_SUBFORMAT_LAS,
		LTI_SUBFORMAT_SHAPEFILE
	}
}
