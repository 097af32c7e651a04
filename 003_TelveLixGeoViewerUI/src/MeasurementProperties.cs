/*
 * Holds the measurement window's state as bindable properties. Each setter stores its value and
 * raises PropertyChanged with the property's name, so bound views refresh. Choosing a length unit
 * also drives the area unit. The factor getters ask UnitConversion again on every read instead of
 * caching a value.
 */
using System;
using System.ComponentModel;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// What the measurement window shows and the units the overlay measures in. Each factor is
    /// meters (or square meters) per unit; Native follows the map's CRS.
    /// </summary>
    public class MeasurementProperties : INotifyPropertyChanged
    {
        // The window starts hidden.
        private bool m_windowClosed = true;
        /// <summary>
        /// The defaults are meters and square meters; the area default is set directly, not through
        /// the DisplayUnits setter.
        /// </summary>
        private UnitConversion.Unit m_displayUnits = UnitConversion.Unit.Meters;
        private UnitConversion.AreaUnit m_displayAreaUnits = UnitConversion.AreaUnit.SqMeters;
        /// <summary>
        /// Empty strings, not null, so bound text shows nothing before the first measurement.
        /// </summary>
        private string m_lineSegments = string.Empty;
        private string m_segmentsTotal = string.Empty;
        private string m_polygonArea = string.Empty;
        private bool m_hasOnePoint;
        private bool m_hasOneLine;

        public bool WindowClosed
        {
            get { return m_windowClosed; }
            set { m_windowClosed = value; NotifyPropertyChanged("WindowClosed"); }
        }

        /// <summary>
        /// Choosing a length unit also chooses its area unit.
        /// </summary>
        public UnitConversion.Unit DisplayUnits
        {
            get { return m_displayUnits; }
            set
            {
                // DisplayUnits is raised before the area unit changes, so a listener reacting to
                // it still sees the old DisplayAreaUnits.
                m_displayUnits = value;
                NotifyPropertyChanged("DisplayUnits");
                // Goes through the property setter so DisplayAreaUnits raises its own
                // notification; setting DisplayAreaUnits directly afterwards overrides this
                // pairing.
                DisplayAreaUnits = UnitConversion.getAreaUnit(value);
            }
        }

        public double DisplayUnitFactor
        {
            // Computed on each read and never raised itself; listeners learn of a change only
            // through DisplayUnits.
            get { return UnitConversion.getMetersPerUnit(m_displayUnits); }
        }

        public double SourceUnitFactor
        {
            // Always asks for Unit.Native, so it follows the map's CRS and never DisplayUnits.
            get { return UnitConversion.getMetersPerUnit(UnitConversion.Unit.Native); }
        }

        public UnitConversion.AreaUnit DisplayAreaUnits
        {
            get { return m_displayAreaUnits; }
            set { m_displayAreaUnits = value; NotifyPropertyChanged("DisplayAreaUnits"); }
        }

        public double DisplayAreaUnitFactor
        {
            // Like DisplayUnitFactor, it has no notification of its own; a change shows through
            // DisplayAreaUnits.
            get { return UnitConversion.getSqMetersPerUnit(m_displayAreaUnits); }
        }

        public string LineSegments
        {
            get { return m_lineSegments; }
            set { m_lineSegments = value; NotifyPropertyChanged("LineSegments"); }
        }

        public string SegmentsTotal
        {
            get { return m_segmentsTotal; }
            set { m_segmentsTotal = value; NotifyPropertyChanged("SegmentsTotal"); }
        }

        public string PolygonArea
        {
            get { return m_polygonArea; }
            set { m_polygonArea = value; NotifyPropertyChanged("PolygonArea"); }
        }

        public bool HasOnePoint
        {
            get { return m_hasOnePoint; }
            set { m_hasOnePoint = value; NotifyPropertyChanged("HasOnePoint"); }
        }

        public bool HasOneLine
        {
            get { return m_hasOneLine; }
            set { m_hasOneLine = value; NotifyPropertyChanged("HasOneLine"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String p)
        {
            // The null check lets setters run when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
    }
}
