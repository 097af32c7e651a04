/*
 * Window wrapping the print control. The constructor passes all its arguments to the control's
 * Init, and Options and SelectedExtent read and write straight through to the control.
 */
using System.Windows;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Window hosting the print control; its OK button sets the dialog result.
    /// </summary>
    public partial class PrintDialog : Window
    {
        public PrintDialog(bool multispectral, IPrintDispatch dispatch, PrinterCommunicationInterface pcomm, PrintExportTarget target, LTIGeomIntDim? sceneDimensions)
        {
            InitializeComponent();
            // Runs after InitializeComponent, because printControl exists only once the markup is
            // loaded.
            printControl.Init(multispectral, dispatch, pcomm, target, sceneDimensions);
        }

        public PrintOptions Options
        {
            get { return printControl.Options; }
        }

        public Extent SelectedExtent
        {
            get { return printControl.SelectedExtent; }
            set { printControl.SelectedExtent = value; }
        }
    }
}
