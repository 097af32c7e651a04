/*
 * A width and height pair in double precision, set together by the constructor.
 */
namespace TelveLix.GeoViewer.Types
{
	public struct LTIGeomDblDim
	{
		public double width;

		public double height;

		public LTIGeomDblDim(double w, double h)
		{
			width = w;
			height = h;
		}
	}
}
