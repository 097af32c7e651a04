/*
 * Integer rectangle held by its upper-left and lower-right corner points.
 */
namespace TelveLix.GeoViewer.Types
{
	public struct LTIGeomIntRect
	{
		public LTIGeomIntPoint uLeft;

		public LTIGeomIntPoint lRight;
	}
}
