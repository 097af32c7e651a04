/*
 * Two resample methods, valued 0 and 1 in declaration order.
 */
namespace TelveLix.GeoViewer.Types
{
	public enum LTIResampleMethod
	{
		CLTIFast,
		CLTILinear
	}
}
