using System.Collections.Generic;

namespace TelveLix.GeoViewer.Library {
    using TelveLix.GeoViewer.Types;

    /// <summary>
    /// Each method strips a fixed enum-name prefix. Example: LTI_COLORSPACE_RGB becomes "RGB". A
    /// value whose name is shorter than the prefix, such as an undefined numeric value, throws.
    /// </summary>
    static internal class Converters {
        public static string MyToString( LTIColorSpace cs ) {
            string ret = cs.ToString();
            ret = ret.Remove( 0, "LTI_COLORSPACE_".Length );
            return ret;
        }

        public static string MyToString( LTIDataType cs ) {
            string ret = cs.ToString();
            ret = ret.Remove( 0, "LTI_DATATYPE_".Length );
            return ret;
        }

        public static string MyToString( LTIImageFormat cs ) {
            string ret = cs.ToString();
            ret = ret.Remove( 0, "LTI_FORMAT_".Length );
            return ret;
        }

        public static string MyToString( LTIImageSubFormat cs ) {
            string ret = cs.ToString();
            ret = ret.Remove( 0, "LTI_SUBFORMAT_".Length );
            return ret;
        }
    }
}
