namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// How no-data pixels are filled; fuzzy no-data makes near matches transparent too.
	/// </summary>
	public enum LTIPixelFillMethod
	{
		LTI_FILL_METHOD_NONE = 0,
		LTI_FILL_METHOD_CHANGE_ALPHA = 1,
		LTI_PIXELFILL_FUZZY = LTI_FILL_METHOD_CHANGE_ALPHA
	}
}
