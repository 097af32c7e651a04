/*
 * Shows a window for picking images from an express server browser and turns the picked ones into
 * layer records. The timeout, jpip flag and any MRU list given before the browser control has
 * loaded are held in fields and handed to the control in its Loaded handler. OK is enabled only
 * while items are selected. Clicking it adds one ExpressServerLayerRecord per selected item to the
 * browser's Layers, which callers read through Layers after the dialog returns true.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Interaction logic for OpenExpressServer.xaml
    /// </summary>
    public partial class OpenExpressServer : Window
    {
        public OpenExpressServer()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        public MruList MRUs
        {
            get { return browserControl.MRUs; }
            set
            {
                // Until the browser has loaded, the list is parked in m_tempMruList and applied by
                // browserControl_Loaded; after that it goes straight to the control.
                if (browserControl == null || !browserControl.IsLoaded)
                {
                    m_tempMruList = value;
                }
                else
                {
                    browserControl.MRUs = value;
                }
            }
        }

        /// <summary>
        /// Return the list of layers for the selected express servers
        /// </summary>
        public List<ExpressServerLayerRecord> Layers
        {
            get { return browserControl.Layers; }
        }

        int m_timeout;
        bool m_isJpip;
        MruList m_tempMruList;

        /// <summary>
        /// Chains to the parameterless constructor, so the window is built before these values are
        /// stored; they reach the browser only when it loads.
        /// </summary>
        public OpenExpressServer(int timeout, bool jpip = false)
            : this()
        {
            m_timeout = timeout;
            m_isJpip = jpip;
            m_tempMruList = null;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem listItem in browserControl.SelectedItems)
            {
                string imageName = listItem.Content.ToString();
                // Each selected item is resolved against the same tree node, so all new layers
                // share its catalog and spatial index flag.
                TreeViewItem treeNode = browserControl.SelectedTreeNode;
                ExpressServerLayerRecord layer =
                    new ExpressServerLayerRecord(
                        browserControl.ServerUrl,
                        ExpressServerBrowser.GetCatalogName(treeNode),
                        ExpressServerBrowser.GetImagePath(treeNode, imageName),
                        ((ExpressServerNodeObject)treeNode.Tag).IsSpatialIndex
                        );
                browserControl.Layers.Add(layer);
            }
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void browserControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (browserControl.SelectedItems.Count > 0)
            {
                buttonOK.IsEnabled = true;
                // OK is the default button only while something is selected, so Enter accepts the
                // dialog only in that state.
                buttonOK.IsDefault = true;
            }
            else
            {
                buttonOK.IsEnabled = false;
                buttonOK.IsDefault = false;
            }
        }

        private void browserControl_Loaded(object sender, RoutedEventArgs e)
        {
            browserControl.Timeout = this.m_timeout;
            browserControl.IsJpip = this.m_isJpip;
            if (m_tempMruList != null)
            {
                browserControl.MRUs = this.m_tempMruList;
            }
        }
    }
}
