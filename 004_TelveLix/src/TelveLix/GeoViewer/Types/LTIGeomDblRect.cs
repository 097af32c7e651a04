namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Upper-left and lower-right corners; two rectangles are equal when both corners are.
	/// </summary>
	public struct LTIGeomDblRect
	{
		public LTIGeomDblPoint uLeft;

		public LTIGeomDblPoint lRight;
	}
}
