namespace TelveLix.GeoViewer.UI.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("TelveLix.GeoViewer.UI.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string copyrightText {
            get {
                return ResourceManager.GetString("copyrightText", resourceCulture);
            }
        }
        
        internal static string STR_ALPHA {
            get {
                return ResourceManager.GetString("STR_ALPHA", resourceCulture);
            }
        }
        
        internal static string STR_COLORSPACE_CMYK {
            get {
                return ResourceManager.GetString("STR_COLORSPACE_CMYK", resourceCulture);
            }
        }
        
        internal static string STR_COLORSPACE_GRAYSCALE {
            get {
                return ResourceManager.GetString("STR_COLORSPACE_GRAYSCALE", resourceCulture);
            }
        }
        
        internal static string STR_COLORSPACE_MULTISPECTRAL {
            get {
                return ResourceManager.GetString("STR_COLORSPACE_MULTISPECTRAL", resourceCulture);
            }
        }
        
        internal static string STR_COLORSPACE_PALETTE {
            get {
                return ResourceManager.GetString("STR_COLORSPACE_PALETTE", resourceCulture);
            }
        }
        
        internal static string STR_COLORSPACE_RGB {
            get {
                return ResourceManager.GetString("STR_COLORSPACE_RGB", resourceCulture);
            }
        }
        
        internal static string STR_COLORSPACE_YIQ {
            get {
                return ResourceManager.GetString("STR_COLORSPACE_YIQ", resourceCulture);
            }
        }
        
        internal static string STR_CRS_UNKNOWN {
            get {
                return ResourceManager.GetString("STR_CRS_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_COMPLEX32 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_COMPLEX32", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_COMPLEX64 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_COMPLEX64", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_FLOAT32 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_FLOAT32", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_FLOAT64 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_FLOAT64", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_SINT16 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_SINT16", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_SINT32 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_SINT32", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_SINT64 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_SINT64", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_SINT8 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_SINT8", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_UINT16 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_UINT16", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_UINT32 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_UINT32", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_UINT64 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_UINT64", resourceCulture);
            }
        }
        
        internal static string STR_DATATYPE_UINT8 {
            get {
                return ResourceManager.GetString("STR_DATATYPE_UINT8", resourceCulture);
            }
        }
        
        internal static string STR_EXPRESSSERVER_COULDNT_QUERY {
            get {
                return ResourceManager.GetString("STR_EXPRESSSERVER_COULDNT_QUERY", resourceCulture);
            }
        }
        
        internal static string STR_EXPRESSSERVER_UNSUPPORTED_VERSION {
            get {
                return ResourceManager.GetString("STR_EXPRESSSERVER_UNSUPPORTED_VERSION", resourceCulture);
            }
        }
        
        internal static string STR_GEO_EXPRESS_VIEW {
            get {
                return ResourceManager.GetString("STR_GEO_EXPRESS_VIEW", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_BBB {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_BBB", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_BMP {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_BMP", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_DB {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_DB", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_DOQ {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_DOQ", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_DTED {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_DTED", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_ECW {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_ECW", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_IMG {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_IMG", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_JP2 {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_JP2", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_JPEG {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_JPEG", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_JPIP {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_JPIP", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_LAN {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_LAN", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_MRSID {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_MRSID", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_MRSID_MG2 {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_MRSID_MG2", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_MRSID_MG3 {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_MRSID_MG3", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF_BILEVEL {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF_BILEVEL", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF_JP2 {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF_JP2", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF_JPEG {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF_JPEG", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF_JPEGDS {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF_JPEGDS", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF_JPEGLS {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF_JPEGLS", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF_RAW {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF_RAW", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NITF_VQ {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NITF_VQ", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_NONE {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_NONE", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_RAST {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_RAST", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_TIFF {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_TIFF", resourceCulture);
            }
        }
        
        internal static string STR_LAYERSOURCE_FORMAT_WMS {
            get {
                return ResourceManager.GetString("STR_LAYERSOURCE_FORMAT_WMS", resourceCulture);
            }
        }
        
        internal static string STR_SCALE {
            get {
                return ResourceManager.GetString("STR_SCALE", resourceCulture);
            }
        }
        
        internal static string STR_UNKNOWN {
            get {
                return ResourceManager.GetString("STR_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string STR_WMS_COULDNT_QUERY {
            get {
                return ResourceManager.GetString("STR_WMS_COULDNT_QUERY", resourceCulture);
            }
        }
    }
}
