/*
 * Shows the measurement window's mode, units and results, and passes user actions to an
 * IMeasurementDispatch. The constructor makes Properties the binding source and fills the unit
 * lists. Init then hands Properties and a change callback to the dispatch; until Init runs there
 * is no dispatch. The callback shows the closed window again when a measurement mode is entered,
 * and follows licence changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Content of the measurement window: the mode, the units, the measured lengths and area, and
    /// the remove and clear actions. Entering a measurement mode shows the window.
    /// </summary>
    public partial class MeasurementControl : UserControl
    {
        private IMeasurementDispatch m_localDispatch;

        public MeasurementProperties Properties { get; private set; }

        public MeasurementControl()
        {
            Properties = new MeasurementProperties();
            InitializeComponent();
            DataContext = Properties;
            // Lat/long would measure in meters under another name, so it is not offered.
            comboUnits.ItemsSource = new UnitConversion.Unit[] {
                UnitConversion.Unit.Meters, UnitConversion.Unit.Kilometers, UnitConversion.Unit.Feet,
                UnitConversion.Unit.Miles, UnitConversion.Unit.Native, UnitConversion.Unit.Pixels };
            // Every area unit is offered, unlike the length units above.
            comboAreaUnits.ItemsSource = Enum.GetValues(typeof(UnitConversion.AreaUnit));
        }

        public void Init(IMeasurementDispatch dispatch)
        {
            m_localDispatch = dispatch;
            // The dispatch receives Properties to fill, and calls onDataModelPropertyChanged on
            // data model changes.
            m_localDispatch.Init(Properties, onDataModelPropertyChanged);
            // Area measurement is a Pro feature.
            radioArea.IsEnabled = m_localDispatch.IsLicensed();
        }

        private void onDataModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentUIMode")
            {
                // The window is brought back only if the user closed it and the new UI mode is a
                // measurement mode.
                if (Properties.WindowClosed && MeasurementOverlay.isMeasurementUiMode(m_localDispatch.GetUIMode()))
                {
                    m_localDispatch.Hide(false);
                }
            }
            else if (e.PropertyName == "IsLicensed")
            {
                radioArea.IsEnabled = m_localDispatch.IsLicensed();
            }
        }

        private void radioMode_Checked(object sender, RoutedEventArgs e)
        {
            // The dispatch is null until Init, so a mode checked before then is not passed on.
            if (m_localDispatch != null)
            {
                // Both radios share this handler, so only the area radio's state picks the mode;
                // any other checked radio means Distance.
                m_localDispatch.SetMeasurementMode(radioArea.IsChecked == true ? MeasurementOverlay.MeasurementMode.Area : MeasurementOverlay.MeasurementMode.Distance);
            }
        }

        private void buttonRemoveLast_Click(object sender, RoutedEventArgs e)
        {
            m_localDispatch.RemoveLast();
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            m_localDispatch.ClearOverlay();
        }
    }
}
