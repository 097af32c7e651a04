namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Line style of vector layers. The style combo boxes list one item per value in this order.
	/// </summary>
	public enum VectorPenStyle
	{
		Solid1,
		Solid2,
		Dash,
		Dot,
		LTI_VECTORPENSTYLE_JOIN_ROUND
	}
}
