using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Library;
using TelveLix.WpfUtils;
using DataModel = TelveLix.GeoViewer.Library.DataModel;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    ///     Represents a dialog from which the user can specify a CRS.
    /// </summary>
    public partial class ChooseCRSDialog : INotifyPropertyChanged
    {
        private bool _isCustomWKT;

        private WKT _customWKT;

        private WKT _nativeWKT;

        private object m_lastpressed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChooseCRSDialog" /> class.
        /// </summary>
        /// <param name="incomingWKT">The <see cref="WKT"/> associated with the file.</param>
        /// <param name="dataModel">The <see cref="DataModel"/> associated with the <see cref="ChooseCRSDialog"/>.</param>
        /// <param name="native">if set to <c>true</c> [native].</param>
        public ChooseCRSDialog(WKT incomingWKT, DataModel dataModel, bool native = true)
        {
            // InitializeComponent must run before DataContext is set, because the bindings it
            // creates read from the DataContext.
            InitializeComponent();
            DataModel = dataModel;
            DataContext = this;
            // This flag also controls whether the Native radio button and the "Don't ask again"
            // box are visible. The check below reads the backing field, which this setter has just
            // written.
            IsInitializingMapWKT = native;
            CustomProjection = "Other";
            if (_isInitializingMapWKT)
            {
                // _nativeWKT is set here only in native mode. It may still be null, and the label
                // then reads "Unknown".
                _nativeWKT = incomingWKT;
                NativeProjection = _nativeWKT == null ? "Unknown" : "Native (" + _nativeWKT.CRSName + ")";
                NeverAgain = false;
                _isCustomWKT = false;
            }
            // With no incoming WKT, the WGS84 choice differs from the default Native value, so the
            // setter fires and WKT becomes a new EPSG 4326 instance.
            if (incomingWKT == null)
            {
                CurrentProjectionChoice = ProjectionChoice.WGS84;
                CurrentProjection = "None";
                return;
            }

            // WKT is assigned directly because assigning Native at the end matches the field's
            // default and does not run the setter. The incoming WKT also becomes the fallback for
            // the Custom choice.
            WKT = _customWKT = incomingWKT;

            CurrentProjection = incomingWKT.CRSName;
            // A known code replaces the incoming object with a fresh WKT built from the code. For
            // example, EPSG 4326 becomes new WKT(4326).
            if(incomingWKT.EPSG == 4326)
            {
                CurrentProjectionChoice = ProjectionChoice.WGS84;
                return;
            }
            if(incomingWKT.EPSG == 3857)
            {
                CurrentProjectionChoice = ProjectionChoice.WebMercator;
                return;
            }

            // This overrides _nativeWKT even when native is false, so the Native choice resolves
            // to the incoming WKT.
            _nativeWKT = incomingWKT;
            CurrentProjectionChoice = ProjectionChoice.Native;

        }

        /// <summary>
        ///     The viewer data model.
        /// </summary>
        public DataModel DataModel
        {
            get { return m_dataModel; }
            set
            {
                m_dataModel = value;
                NotifyPropertyChanged("DataModel");
            }
        }

        // bound data members
        private DataModel m_dataModel;

        private ProjectionChoice _currentProjectionChoice;

        /// <summary>
        ///     Gets or sets the type of projection
        ///     to use when rendering data.
        /// </summary>
        public ProjectionChoice CurrentProjectionChoice
        {
            set
            {
                // WKT is recomputed only when the choice actually changes, so assigning the
                // current choice again leaves WKT alone.
                if (value != _currentProjectionChoice)
                {
                    _currentProjectionChoice = value;
                    NotifyPropertyChanged("CurrentProjectionChoice");
                    if (_currentProjectionChoice == ProjectionChoice.WebMercator)
                    {
                        WKT = new WKT(3857); 
                    }
                    else if (_currentProjectionChoice == ProjectionChoice.WGS84)
                    {
                        WKT = new WKT(4326); 
                    }
                    else if ( _currentProjectionChoice == ProjectionChoice.Native )
                    {
                        // This may assign null if no native WKT was supplied.
                        WKT = _nativeWKT;
                    }
                    else if (_customWKT != null)
                    {
                        WKT = _customWKT;
                    }
                }
            }
            get { return _currentProjectionChoice; }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the user wants to see this dialog again.
        /// </summary>
        public bool NeverAgain
        {
            set
            {
                if (value != _neverAgain)
                {
                    _neverAgain = value;
                    NotifyPropertyChanged("NeverAgain");
                }
            }
            get { return _neverAgain; }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether or not we are in the middle
        ///     of initializing (uh, here's your WKT) or if we're not.. in which case
        ///     this was explicitly called by the user.
        /// </summary>
        public bool IsInitializingMapWKT
        {
            set
            {
                if (value != _isInitializingMapWKT)
                {
                    _isInitializingMapWKT = value;
                    NotifyPropertyChanged("IsInitializingMapWKT");
                }
            }
            get { return _isInitializingMapWKT; }
        }

        private bool _neverAgain;

        private bool _isInitializingMapWKT;

        private WKT _wkt;

        /// <summary>
        ///     Gets or sets a value representing the user's WKT choice.
        /// </summary>
        public WKT WKT
        {
            set
            {
                if (value != _wkt)
                {
                    _wkt = value;
                    NotifyPropertyChanged("WKT");
                }
            }
            get { return _wkt; }
        }

        private string _nativeProjection;

        /// <summary>
        ///     Gets or sets a value representing the native projection, if known.
        /// </summary>
        public string NativeProjection
        {
            set
            {
                if (value != _nativeProjection)
                {
                    _nativeProjection = value;
                    NotifyPropertyChanged("NativeProjection");
                }
            }
            get { return _nativeProjection; }
        }

        private string _customProjection;

        /// <summary>
        ///     Gets or sets a value representing the user-selected projection.
        /// </summary>
        public string CustomProjection
        {
            set
            {
                if (value != _customProjection)
                {
                    _customProjection = value;
                    NotifyPropertyChanged("CustomProjection");
                }
            }
            get { return _customProjection; }
        }

        private string _currentProjection;

        /// <summary>
        ///     Gets CurrentProjection.
        /// </summary>
        public string CurrentProjection
        {
            // Unlike the other setters, this one notifies even when the value is unchanged.
            set
            {
                _currentProjection = value;
                NotifyPropertyChanged("CurrentProjection");
            }
            get { return _currentProjection; }
        }

        /// <summary>
        ///     A flag indicating whether to apply the results for all.
        /// </summary>
        public bool UseResultForAll
        {
            // Always true, whatever the user selected.
            get { return true; }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Only the OK button yields true. Cancel gives false. Setting DialogResult closes a
            // window shown with ShowDialog.
            m_lastpressed = e.OriginalSource;
            DialogResult = m_lastpressed == button1;
        }

        private void crsPicker_Click(object sender, RoutedEventArgs e)
        {
            // Custom is selected before the picker opens, so it stays selected even if the picker
            // is cancelled. WKT then falls back to any earlier custom WKT.
            CurrentProjectionChoice = ProjectionChoice.Custom;
            var crsPicker = new CRSPicker
            {
                Owner = this,
                Style = Style,
                Background =
                    (System.Windows.Media.Brush)
                        Application.Current.MainWindow.FindResource("LightGrey")
            };

            crsPicker.Init(Path.Combine(HostEnvironment.ApplicationExecutableFolder, "srs.xml"));

            // The picker is pre-filled with the current choice. It receives free-form WKT text if
            // that is what was picked last, otherwise the EPSG code when it is positive.
            if (_isCustomWKT)
            {
                crsPicker.IsCustomWKT = true;
                crsPicker.WKT = WKT.ToString();
            }
            else if (WKT != null && WKT.EPSG > 0)
            {
                crsPicker.CRS = new CRS(WKT.EPSG + "", WKT.CRSName);
            }

            var result = crsPicker.ShowDialog();
            // ShowDialog returns bool?. Both null and false mean cancel, and nothing below runs.
            if (result != null && (bool)result)
            {
                _isCustomWKT = crsPicker.IsCustomWKT;
                if (_isCustomWKT)
                {
                    WKT = new WKT(crsPicker.WKT);
                }
                else
                {
                    // Int32.Parse throws if the picker's code is not a plain integer.
                    WKT = new WKT(Int32.Parse(crsPicker.CRS.Code));
                }
                // The label and _customWKT are kept together, so reselecting Custom later restores
                // this pick.
                CustomProjection = WKT.CRSName;
                _customWKT = WKT;
            }
        }

        // NotifyPropertyChange
        #region INotifyPropertyChanged Members

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        ///     Implements PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Used to tell which of 4 projections the user has chosen.
        /// </summary>
        public enum ProjectionChoice
        {
            /// <summary>
            /// Represents the file's native projection.
            /// </summary>
            Native,
            /// <summary>
            /// Represents the "WGS 84" projection.
            /// </summary>
            WGS84,
            /// <summary>
            /// Represents the "Web Mercator" projection.
            /// </summary>
            WebMercator,
            /// <summary>
            /// A user-chosen projection from the selection dialog.
            /// </summary>
            Custom
        }
    }
}
