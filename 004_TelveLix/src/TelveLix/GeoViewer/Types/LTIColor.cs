namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Colour of a band. INSUFFICIENT_DATA marks a no-data sample.
	/// </summary>
	public enum LTIColor
	{
		LTI_COLOR_UNKNOWN,
		INSUFFICIENT_DATA,
		LTI_COLOR_GRAY,
		LTI_COLOR_RED,
		LTI_COLOR_GREEN,
		LTI_COLOR_BLUE,
		LTI_COLOR_ALPHA
	}
}
