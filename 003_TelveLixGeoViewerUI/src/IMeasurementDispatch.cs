using System;
using System.ComponentModel;
using TelveLix.GeoViewer.Library;
using static TelveLix.GeoViewer.Library.DataModel;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Base;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Dispatch interface to allow loose coupling for Measure command
    /// </summary>
    public interface IMeasurementDispatch
    {

        /// <summary>
        /// Initializes MeasurementOverlay
        /// </summary>
        /// <param name="props"></param>
        /// <param name="dataModelPropertyChanged"></param>
        void Init(MeasurementProperties props, Action<Object, PropertyChangedEventArgs> dataModelPropertyChanged );

        /// <summary>
        /// Returns whether or not measurement is available
        /// </summary>
        /// <returns></returns>
        bool IsLicensed();

        /// <summary>
        /// Returns geometry represented as WKT
        /// </summary>
        /// <returns></returns>
        WKT GetWKT();

        /// <summary>
        /// Sets Ui mode
        /// </summary>
        /// <param name="mode"></param>
        void SetUIMode(LTIViewerAction mode);
        /// <summary>
        /// Returns Ui mode
        /// </summary>
        /// <returns></returns>
        LTIViewerAction GetUIMode();

        /// <summary>
        /// Gets the current measurement mode
        /// </summary>
        /// <returns></returns>
        MeasurementOverlay.MeasurementMode GetMeasurementMode();

        /// <summary>
        /// Sets the measurement mode
        /// </summary>
        /// <param name="mode"></param>
        void SetMeasurementMode(MeasurementOverlay.MeasurementMode mode);

        /// <summary>
        /// Hides the overlay
        /// </summary>
        /// <param name="doHide"></param>
        void Hide(bool doHide);

        /// <summary>
        /// Removes the last overlay
        /// </summary>
        void RemoveLast();

        /// <summary>
        /// Clears the overlay
        /// </summary>
        void ClearOverlay();

        /// <summary>
        /// Trues if the overlay is a measuring state
        /// </summary>
        /// <returns></returns>
        bool OverlaySealed();
    }
}
