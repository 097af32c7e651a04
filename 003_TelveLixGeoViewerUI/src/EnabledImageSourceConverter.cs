using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;

namespace TelveLix.GeoViewer.UI
{


    /// <summary>
    /// Takes a boolean bound value and returns either the enabled, or disabled image.
    /// </summary>
    [ValueConversion( typeof( System.Boolean ), typeof( System.Windows.Media.ImageSource ) )]
    public class EnabledImageSourceConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Every source property is prefixed with this pack URI, so callers give paths relative to
        /// the Resources folder of the GeoViewer assembly.
        /// </summary>
        private const string _packPath = "pack://application:,,,/GeoViewer;component/Resources/";
        private ImageSourceConverter _converter;
        private String _enabledSource;
        private ImageSource _enabledImageSource;
        private ImageSource _disabledImageSource;
        private ImageSource _lockedImageSource;

        public EnabledImageSourceConverter()
        {
            _converter = new ImageSourceConverter();
        }

        /// <summary>
        /// URI to the image used when bound value is true. Must be set. Url is relativ to the base
        /// Resources folder.
        /// </summary>
        public String EnabledSource
        {
            get
            {
                return _enabledSource;
            }
            set
            {
                // The stored value is the full pack URI, so the getter never returns what was
                // assigned. Assigning it a second time does not rebuild the disabled or locked
                // paths once they are set.
                _enabledSource = _packPath + value;

                // Infer the disabled/locked sources
                if ( DisabledSource == null )
                    DisabledSource = value.Substring( 0, value.Length - Path.GetExtension( value ).Length ) + "_disabled" + Path.GetExtension( value );

                // The subfolder of the enabled path is kept, so "Tools/pan.png" gives
                // "Tools/pan_locked.png".
                if ( LockedSource == null )
                    LockedSource = value.Substring( 0, value.Length - Path.GetExtension( value ).Length ) + "_locked" + Path.GetExtension( value );
            }
        }

        /// <summary>
        /// URI to the image used when bound value is false. If not set, this will default to
        /// EnabledSource with "_disabled" appended. Urls are relative to the base Resources folder.
        /// </summary>
        public String DisabledSource
        {
            get;
            set;
        }

        /// <summary>
        /// URI to the image used when SourceItem is locked. If not set, this will default to
        /// EnabledSource with "_locked" appended. Urls are relative to the base Resources folder.
        /// </summary>
        public String LockedSource
        {
            get;
            set;
        }

        private ImageSource EnabledImageSource
        {
            get
            {
                // Each image is decoded once on first use and cached, so changing a source
                // property after the first conversion has no visible effect.
                if ( _enabledImageSource == null )
                    _enabledImageSource = (ImageSource)_converter.ConvertFromInvariantString( EnabledSource );

                return _enabledImageSource;
            }
        }

        private ImageSource DisabledImageSource
        {
            get
            {
                if ( _disabledImageSource == null )
                    _disabledImageSource = (ImageSource)_converter.ConvertFromInvariantString( _packPath + DisabledSource );
                return _disabledImageSource;
            }
        }

        private ImageSource LockedImageSource
        {
            get
            {
                if ( _lockedImageSource == null )
                    _lockedImageSource = (ImageSource)_converter.ConvertFromInvariantString( _packPath + LockedSource );
                return _lockedImageSource;
            }
        }

        public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
        {
            // values[0] is the lock flag and values[1] the enabled flag; both must be unboxed
            // booleans or the cast throws. A false lock flag wins over the enabled flag.
            bool locked = (bool)values[0];
            if ( !locked )
                return LockedImageSource;

            bool enabled = (bool)values[1];
            if ( !enabled )
                return DisabledImageSource;

            return EnabledImageSource;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // The single-value path passes true as the lock flag, so it only ever yields the
            // enabled or disabled image.
            object[] ar = new object[] { true, value };
            return Convert( ar, targetType, parameter, culture );
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }

}
