namespace TelveLix.GeoViewer.Types
{
	/// <summary>
	/// Status codes of the engine calls. Success is 0, so a status field that starts at 0 means
	/// success until something sets it.
	/// </summary>
	public static class LT_STATUS
	{
		public const uint Success = 0;

		public const uint Failure = 1;

		public const uint BadContext = 2;

		public const uint Cancelled = 3;
	}
}
