/*
 * Hosts the measurement dialog for a MeasurementOverlay and ties its visibility to the
 * application's UI mode. Closing is turned into hiding, which leaves measurement modes and clears
 * the overlay, while showing it again enters distance mode if needed and resets an empty overlay.
 */
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using System.Windows;

namespace TelveLix.GeoViewer.UI {
    public partial class MeasurementWindow : Window {

        private CommandDispatch m_cd;
        private DataModel m_dataModel;
        private MeasurementOverlay m_overlay;
        public MeasurementWindow(CommandDispatch cd, DataModel dataModel, MeasurementOverlay overlay, LTIMultiImageStageViewer viewer) {
            m_cd = cd;
            m_dataModel = dataModel;
            m_overlay = overlay;
            // The overlay is put into Distance mode before the control is built and initialized.
            m_overlay.UiMode = MeasurementOverlay.MeasurementMode.Distance;
            InitializeComponent();
            measurementControl.Init(new MeasurementControlDispatch(cd, dataModel, overlay, this, viewer));
        }

        public void Hide(bool doHide) {
            Visibility = (doHide == true ? Visibility.Hidden : Visibility.Visible);
            measurementControl.Properties.WindowClosed = doHide;

            if(doHide) {
                // Leaves any measurement mode for full zoom before the overlay is cleared.
                if(MeasurementOverlay.isMeasurementUiMode(m_dataModel.CurrentUIMode))
                    m_cd.CMD_SetUIMode(LTIViewerAction.ZoomFull);
                m_overlay.Clear();
            } else {
                if(!MeasurementOverlay.isMeasurementUiMode(m_dataModel.CurrentUIMode))
                    m_cd.CMD_SetUIMode(LTIViewerAction.MeasurementDistance);
                // An empty overlay is reset so a new measurement can start, which may add the
                // first hover point depending on the UI mode.
                if(m_overlay.Points.Count == 0)
                    m_overlay.Clear();
            }
        }

        public MeasurementControl getControl() {
            return measurementControl;
        }

        private void Measurement_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The window is never really closed; hiding it keeps it and its control reusable.
            e.Cancel = true;
            Hide(true);
        }

        private void Measurement_Loaded(object sender, RoutedEventArgs e) {
            // Places the window 20 pixels in from the owner's right edge and 100 pixels below its
            // top.
            this.Left = this.Owner.Left + this.Owner.Width - this.Width - 20;
            this.Top = this.Owner.Top + 100;
        }
    }
}
