/*
 * Turns library enum values into display text by dropping their shared name prefix; the metadata
 * classes call these overloads to print color space, sample type, format and subformat.
 */
using System.Collections.Generic;

namespace TelveLix.GeoViewer.Library {
    using TelveLix.GeoViewer.Types;

    /// <summary>
    /// Each method strips a fixed enum-name prefix. Example: LTI_COLORSPACE_RGB becomes "RGB". A
    /// name without the prefix is returned as it is.
    /// </summary>
    static internal class Converters {
        public static string MyToString( LTIColorSpace cs ) {
            string ret = cs.ToString();
            // StartsWith and Remove use the same literal, so only that exact prefix is cut; a
            // value with no enum name, which ToString prints as a number, passes through
            // unchanged.
            if( ret.StartsWith( "LTI_COLORSPACE_" ) ) ret = ret.Remove( 0, "LTI_COLORSPACE_".Length );
            return ret;
        }

        public static string MyToString( LTIDataType value ) {
            string ret = value.ToString();
            if( ret.StartsWith( "LTI_DATATYPE_" ) ) ret = ret.Remove( 0, "LTI_DATATYPE_".Length );
            return ret;
        }

        public static string MyToString( LTIImageFormat value ) {
            string ret = value.ToString();
            if( ret.StartsWith( "LTI_FORMAT_" ) ) ret = ret.Remove( 0, "LTI_FORMAT_".Length );
            return ret;
        }

        public static string MyToString( LTIImageSubFormat value ) {
            string ret = value.ToString();
            if( ret.StartsWith( "LTI_SUBFORMAT_" ) ) ret = ret.Remove( 0, "LTI_SUBFORMAT_".Length );
            return ret;
        }
    }
}
