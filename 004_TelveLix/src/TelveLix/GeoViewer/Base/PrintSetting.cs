/*
 * Pairs a numeric setting id with a display name, which ToString returns.
 */
namespace TelveLix.GeoViewer.Base
{
	public class PrintSetting
	{
		public short settingId;

		public string settingName;

		public override string ToString()
		{
			return settingName;
		}
	}
}
