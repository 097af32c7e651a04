using System.Windows;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Asks whether a layer whose CRS does not fit the map may be shown anyway. Yes gives a true
    /// result; No or closing gives false.
    /// </summary>
    public partial class WarnReconcileCRS : Window
    {
        /// <summary>
        /// The preference that turns this question off.
        /// </summary>
        private string m_warningKey;

        public bool UseResultForAll
        {
            get { return checkBoxUseResultForAll.IsChecked == true; }
        }

        public bool NeverAgain
        {
            get { return checkBoxNeverAgain.IsChecked == true; }
        }

        /// <summary>
        /// After Yes: the question's Warn* preference, false when NeverAgain is checked.
        /// </summary>
        public KVPDictionary KvpList { get; private set; }

        public WarnReconcileCRS(CoercionFlags flags, LayerRecord layer)
        {
            InitializeComponent();

            KvpList = new KVPDictionary();
            string format;
            switch (flags)
            {
                case CoercionFlags.AutoReproject:
                    m_warningKey = "WarnCoerceCRS";
                    format = "The coordinate reference system of {0} differs from the map's.  Reproject it into the map's CRS?";
                    break;
                case CoercionFlags.AutoReinterpretFromNone:
                    m_warningKey = "WarnNoImageCRS";
                    format = "{0} has no coordinate reference system.  Show it in the map's CRS?";
                    break;
                default:
                    m_warningKey = "WarnReprojectNotPossible";
                    format = "{0} cannot be reprojected into the map's coordinate reference system.  Show it in the map's CRS anyway?";
                    break;
            }
            textBlockMessage.Text = string.Format(format, layer.FullName);
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            KvpList.AddOrReplace(m_warningKey, !NeverAgain);
            DialogResult = true;
        }
    }
}
