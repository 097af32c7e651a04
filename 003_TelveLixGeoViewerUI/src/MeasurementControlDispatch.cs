/*
 * Routes the measurement control's requests to the objects that carry them out. UI mode changes go
 * through the command dispatch, while the current mode, the license state and the map's WKT are
 * read from the data model. Measurement mode, undo and clearing act on the overlay, and hiding
 * goes to the hosting window. The control learns of data model property changes only after Init
 * has been called.
 */
using System;
using System.ComponentModel;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Serves the measurement control from the command dispatch, the data model, the measurement
    /// overlay and the window hosting the control.
    /// </summary>
    public class MeasurementControlDispatch : IMeasurementDispatch
    {
        private CommandDispatch m_commandDispatch;
        private DataModel m_dataModel;
        private MeasurementOverlay m_overlay;
        private MeasurementWindow m_window;

        public MeasurementControlDispatch(CommandDispatch cd, DataModel dataModel, MeasurementOverlay overlay, MeasurementWindow window, LTIMultiImageStageViewer viewer)
        {
            m_commandDispatch = cd;
            m_dataModel = dataModel;
            m_overlay = overlay;
            m_window = window;
        }

        public void Init(MeasurementProperties props, Action<Object, PropertyChangedEventArgs> dataModelPropertyChanged)
        {
            // Each call adds one more subscription, so calling Init twice delivers every data
            // model change twice.
            m_dataModel.PropertyChanged += (s, e) => dataModelPropertyChanged(s, e);
        }

        public bool IsLicensed()
        {
            return m_dataModel.IsLicensed;
        }

        public WKT GetWKT()
        {
            return m_dataModel.MapRecord.WKT;
        }

        public void SetUIMode(LTIViewerAction mode)
        {
            // The mode is set through the command dispatch but read back from the data model's
            // CurrentUIMode, so GetUIMode shows only what that command stored.
            m_commandDispatch.CMD_SetUIMode(mode);
        }

        public LTIViewerAction GetUIMode()
        {
            return m_dataModel.CurrentUIMode;
        }

        public MeasurementOverlay.MeasurementMode GetMeasurementMode()
        {
            return m_overlay.UiMode;
        }

        public void SetMeasurementMode(MeasurementOverlay.MeasurementMode mode)
        {
            // Only the overlay holds the measurement mode; this object keeps no copy.
            m_overlay.UiMode = mode;
        }

        public void Hide(bool doHide)
        {
            m_window.Hide(doHide);
        }

        public void RemoveLast()
        {
            m_overlay.RemoveLast();
        }

        public void ClearOverlay()
        {
            m_overlay.Clear();
        }

        public bool OverlaySealed()
        {
            return m_overlay.Sealed;
        }
    }
}
