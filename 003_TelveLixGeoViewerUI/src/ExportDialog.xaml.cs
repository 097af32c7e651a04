using System;
using System.Windows;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Window hosting the export control; its OK button sets the dialog result.
    /// </summary>
    public partial class ExportDialog : Window
    {
        private DataModel m_dataModel;

        public ExportDialog(bool multispectral, DataModel dataModel, MainWindow main, PrintExportTarget target, CommandDispatch commandDispatch)
        {
            m_dataModel = dataModel;
            InitializeComponent();
            exportControl.Init(multispectral, new ExportDispatch(commandDispatch, dataModel, main, target), target);
        }

        public ExportControl GetControl()
        {
            return exportControl;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The command handler takes the grid down after an export; a cancel takes it down here.
            if (DialogResult != true)
            {
                m_dataModel.isEnabledGrid = false;
            }
        }
    }
}
