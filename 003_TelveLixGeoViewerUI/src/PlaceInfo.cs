using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// One place of a geocoding reply (a JSON array of these). The member names are the reply's
    /// keys; boundingbox holds south, north, west and east latitude/longitude as text.
    /// </summary>
    [DataContract]
    public class PlaceInfo
    {
        [DataMember]
        public string lat;

        [DataMember]
        public string lon;

        [DataMember]
        public List<string> boundingbox;
    }
}
