/*
 * A width and height pair in integers, set together by the constructor.
 */
namespace TelveLix.GeoViewer.Types
{
	public struct LTIGeomIntDim
	{
		public int width;

		public int height;

		public LTIGeomIntDim(int w, int h)
		{
			width = w;
			height = h;
		}
	}
}
