/*
 * Plain record of a printer's pixel extents and dots per inch along each axis.
 */
namespace TelveLix.GeoViewer.Base
{
	public class PrinterProperties
	{
		public int numPixelsX;

		public int numPixelsY;

		public int dpiX;

		public int dpiY;
	}
}
