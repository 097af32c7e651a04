/*
 * Keeps the overview viewer in step with the data model. The constructor subscribes to
 * project-settings and data-model change events. initialize runs init, then attaches the main
 * viewer, the control and the background color. The handlers keep the background in sync and
 * redraw when gradient settings change.
 */
using System.ComponentModel;
using TelveLix.GeoViewer.Base;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
    public class LTIOverviewViewer : LTIOverviewViewerX
    {
        private IDataModel m_dataModel;

        #region Constructors

        public LTIOverviewViewer( IDataModel dataModel )
        {
            m_dataModel = dataModel;
            m_dataModel.ProjectSettings.PropertyChanged += this.OnProjectSettingsPropertyChanged;
            m_dataModel.PropertyChanged += OnDataModelPropertyChanged;
        }
        #endregion // End Constructors

        #region Methods

        public uint initialize(LTIResampleMethod resampleMethod, LTIViewer viewer, LTIControl control)
        {
            // The viewer, control and background are assigned only when init succeeds; on failure
            // the status is returned and nothing else is set.
            uint sts = init(resampleMethod);
            if (sts == LT_STATUS.Success)
            {
                Viewer = viewer;
                Control = control;

                if (m_dataModel.ProjectSettings.CustomImageBackground)
                    BackgroundColor = m_dataModel.ProjectSettings.ImageBackground;
                else
                    BackgroundColor = null;
            }

            return sts;
        }

        private void OnProjectSettingsPropertyChanged( object sender, PropertyChangedEventArgs e ) {
          switch( e.PropertyName ) {

            case "CustomImageBackground":
            case "ImageBackground":
              // A null background color is assigned when the custom background is switched off.
              if( m_dataModel.ProjectSettings.CustomImageBackground ) {
                this.BackgroundColor = m_dataModel.ProjectSettings.ImageBackground;
              } else {
                this.BackgroundColor = null;
              }
              break;

            // A gradient change only needs a redraw here; no per-layer reader state is touched.
            case "DefaultColorGradientIndex":
              this.Redraw();
              break;

          }
        }

        private void OnDataModelPropertyChanged( object sender, PropertyChangedEventArgs e ) {
          switch( e.PropertyName ) {

            case "GradientRange":
              this.Redraw();
              break;
          }
        }

        #endregion // End Methods
    }
}
