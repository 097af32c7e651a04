using System;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Carried in the Tag of each catalog and directory item of the image server browser: where
    /// the level is on the server, and whether its images are already listed.
    /// </summary>
    public class ExpressServerNodeObject
    {
        public ExpressServerNodeObject(string server, string catalog, string path, bool isSpatialIndex)
        {
            Server = server;
            Catalog = catalog;
            Path = path;
            IsSpatialIndex = isSpatialIndex;
        }

        public string Server { get; private set; }

        public string Catalog { get; private set; }

        /// <summary>
        /// The directory inside the catalog, '/'-separated; empty for the catalog itself.
        /// </summary>
        public string Path { get; private set; }

        public bool IsSpatialIndex { get; private set; }

        public bool Loaded { get; set; }

        /// <summary>
        /// The listing request, in the form of the getimage request that ExpressServerLayerRecord
        /// makes; an empty catalog lists the server's catalogs.
        /// </summary>
        public string BrowseUrl
        {
            get
            {
                return String.Format("{0}/telvelix/iserv/browse?cat={1}&item={2}",
                    Server, Uri.EscapeDataString(Catalog), Uri.EscapeDataString(Path));
            }
        }
    }
}
