/*
 * Holds a printer name, its orientation and paper-size choices, a copy limit, and selected values
 * that start as -1, -1 and null.
 */
namespace TelveLix.GeoViewer.Base
{
	public class PrinterOptions
	{
		public string printerName;

		public PrintSetting[] orientations;

		public PrintSetting[] paperSizes;

		public int maxNumCopies;

		public int? numCopies;

		public short orientation;

		public short paperSize;

		public PrinterOptions()
		{
			orientation = -1;
			paperSize = -1;
			numCopies = null;
		}
	}
}
