/*
 * Double box held as the minimum and maximum of x and y.
 */
namespace TelveLix.GeoViewer.Types
{
	public struct LTIGeomDblBBox
	{
		public double xMin;

		public double yMin;

		public double xMax;

		public double yMax;
	}
}
