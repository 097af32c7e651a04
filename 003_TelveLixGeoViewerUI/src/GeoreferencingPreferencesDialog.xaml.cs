/*
 * Shows the four georeferencing settings as check boxes and hands the choice back instead of
 * writing it: Initialize copies ProjectSettings into the boxes, and OK packs their states into
 * KvpList for the caller to apply.
 */
using System.Windows;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Edits the project's georeferencing preferences; OK fills KvpList with one bool per setting.
    /// </summary>
    public partial class GeoreferencingPreferencesDialog : Window
    {
        private DataModel m_dataModel;

        /// <summary>
        /// Null until OK is pressed, so a cancelled dialog leaves it null; its keys are the names
        /// of the matching ProjectSettings properties.
        /// </summary>
        public KVPDictionary KvpList { get; private set; }

        public GeoreferencingPreferencesDialog(DataModel dataModel)
        {
            InitializeComponent();
            m_dataModel = dataModel;
        }

        /// <summary>
        /// Loads the check boxes from the project settings.
        /// </summary>
        public void Initialize()
        {
            // The constructor does not call this, so the caller must call it before showing the
            // dialog or the boxes are not loaded from the settings.
            ProjectSettings settings = m_dataModel.ProjectSettings;
            checkBoxReadWorldFiles.IsChecked = settings.ReadWorldFiles;
            checkBoxWarnCoerceCRS.IsChecked = settings.WarnCoerceCRS;
            checkBoxWarnNoImageCRS.IsChecked = settings.WarnNoImageCRS;
            checkBoxWarnReprojectNotPossible.IsChecked = settings.WarnReprojectNotPossible;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            KvpList = new KVPDictionary();
            // IsChecked is a nullable bool; comparing with true turns both unchecked and
            // indeterminate (null) into false.
            KvpList.AddOrReplace("ReadWorldFiles", checkBoxReadWorldFiles.IsChecked == true);
            KvpList.AddOrReplace("WarnCoerceCRS", checkBoxWarnCoerceCRS.IsChecked == true);
            KvpList.AddOrReplace("WarnNoImageCRS", checkBoxWarnNoImageCRS.IsChecked == true);
            KvpList.AddOrReplace("WarnReprojectNotPossible", checkBoxWarnReprojectNotPossible.IsChecked == true);

            // In WPF this closes a window opened with ShowDialog and becomes that call's result.
            DialogResult = true;
        }
    }
}
