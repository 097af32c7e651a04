using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Lists an image server's catalogs and directories in a tree and the images of the chosen
    /// level in a list. Each level is one browse request (ExpressServerNodeObject.BrowseUrl) whose
    /// XML reply holds one element per entry, named after its ExpressServerItem, with a name
    /// attribute and, for a directory, an optional spatialIndex one.
    /// </summary>
    public partial class ExpressServerBrowser : UserControl
    {
        /// <summary>
        /// The JPIP port of the image server's host (the JPIP dialog's default).
        /// </summary>
        private const int JpipPort = 9013;

        private MruList m_mrus;

        public ExpressServerBrowser()
        {
            InitializeComponent();
            Layers = new List<ExpressServerLayerRecord>();
            Timeout = 10000;
        }

        /// <summary>
        /// Raised when the selection in the image list changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        public List<ExpressServerLayerRecord> Layers { get; private set; }

        public string ServerUrl { get; private set; }

        /// <summary>
        /// Request timeout in milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Lists only the JPEG 2000 images, the ones a JPIP server streams.
        /// </summary>
        public bool IsJpip { get; set; }

        public IList SelectedItems
        {
            get { return listImages.SelectedItems; }
        }

        public TreeViewItem SelectedTreeNode
        {
            get { return treeCatalogs.SelectedItem as TreeViewItem; }
        }

        /// <summary>
        /// The recent servers offered in the address box; a server that answers is added.
        /// </summary>
        public MruList MRUs
        {
            get { return m_mrus; }
            set
            {
                m_mrus = value;
                comboServer.ItemsSource = m_mrus == null ? null : m_mrus.MruStrings;
                if (m_mrus != null && m_mrus.MruStrings.Count > 0)
                {
                    comboServer.Text = m_mrus.MruStrings[0];
                }
            }
        }

        public static string GetCatalogName(TreeViewItem node)
        {
            return ((ExpressServerNodeObject)node.Tag).Catalog;
        }

        public static string GetImagePath(TreeViewItem node, string imageName)
        {
            string path = ((ExpressServerNodeObject)node.Tag).Path;
            return path.Length == 0 ? imageName : path + "/" + imageName;
        }

        /// <summary>
        /// Empty when no level is chosen.
        /// </summary>
        public static string GetJpipUrlWithPort(TreeViewItem node)
        {
            if (node == null)
            {
                return string.Empty;
            }
            return new UriBuilder("http", new Uri(((ExpressServerNodeObject)node.Tag).Server).Host, JpipPort).ToString();
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            string address = comboServer.Text.Trim();
            // A bare host is taken as http, as ExpressServerLayerRecord does.
            string server = address;
            if (!server.StartsWith("http://", true, null) && !server.StartsWith("https://", true, null))
            {
                server = "http://" + server;
            }
            ServerUrl = server.TrimEnd('/');
            treeCatalogs.Items.Clear();
            if (browse(new ExpressServerNodeObject(ServerUrl, string.Empty, string.Empty, false), treeCatalogs.Items) && m_mrus != null)
            {
                m_mrus.Add(address);
            }
        }

        private void treeCatalogs_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem node = SelectedTreeNode;
            if (node != null)
            {
                ExpressServerNodeObject level = (ExpressServerNodeObject)node.Tag;
                // Each visit lists the level's images again; its directories are added once.
                browse(level, level.Loaded ? null : node.Items);
                node.IsExpanded = true;
            }
        }

        private void listImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        /// <summary>
        /// Lists one level: catalogs and directories go into children (when given), images into
        /// the image list. Tells the user and returns false when the server cannot be read.
        /// </summary>
        private bool browse(ExpressServerNodeObject level, ItemCollection children)
        {
            listImages.Items.Clear();
            XDocument reply;
            Cursor = Cursors.Wait;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(level.BrowseUrl);
                request.UserAgent = "TelveLix_GeoViewer/3.0";
                request.Timeout = Timeout;
                request.Credentials = CredentialCache.DefaultCredentials;
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    reply = XDocument.Load(stream);
                }
            }
            catch (Exception ex)
            {
                Messenger.Error(Window.GetWindow(this), Properties.Resources.STR_GEO_EXPRESS_VIEW, Properties.Resources.STR_EXPRESSSERVER_COULDNT_QUERY, ex.Message);
                return false;
            }
            finally
            {
                Cursor = null;
            }

            foreach (XElement entry in reply.Root.Elements())
            {
                ExpressServerItem kind;
                Enum.TryParse(entry.Name.LocalName, true, out kind);
                string name = (string)entry.Attribute("name");
                if ((kind == ExpressServerItem.Catalog || kind == ExpressServerItem.Directory) && children != null)
                {
                    bool isCatalog = kind == ExpressServerItem.Catalog;
                    ExpressServerNodeObject child = new ExpressServerNodeObject(level.Server,
                        isCatalog ? name : level.Catalog,
                        isCatalog ? string.Empty : (level.Path.Length == 0 ? name : level.Path + "/" + name),
                        (bool?)entry.Attribute("spatialIndex") == true);
                    children.Add(new TreeViewItem() { Header = name, Tag = child });
                }
                // Images belong to catalogs, never to the server's top level.
                else if (kind == ExpressServerItem.Image && level.Catalog.Length > 0 && (!IsJpip || IsJpeg2000(name)))
                {
                    listImages.Items.Add(new ListBoxItem() { Content = name });
                }
            }
            level.Loaded = true;
            return true;
        }

        private static bool IsJpeg2000(string name)
        {
            string extension = Path.GetExtension(name).ToLowerInvariant();
            return extension == ".jp2" || extension == ".jpx" || extension == ".j2k";
        }
    }
}
