/*
 * Printer access for printing: list printers, read a printer's options and properties, create its
 * DC from options, show advanced settings.
 */
namespace TelveLix.GeoViewer.Base
{
    public interface PrinterCommunicationInterface
    {
        string[] ListPrinters();

        PrinterOptions GetPrinterInfo(string printer);

        void CreatePrinterDC(PrinterOptions options);

        PrinterProperties GetPrinterProperties();

        void ShowAdvancedPropertiesDialog(PrinterOptions options);
    }
}
