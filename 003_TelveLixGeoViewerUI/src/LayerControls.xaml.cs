using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Modeless window with the transparency, dynamic range, no-data and band selection controls
    /// of the selected layers. Closing hides it, so the command handler can show it again.
    /// </summary>
    public partial class LayerControls : Window
    {
        private DataModel m_dataModel;
        private LTIMultiImageStageViewer m_viewer;

        public LayerControls(MainWindow main, DataModel dataModel, CommandDispatch commandDispatch)
        {
            m_dataModel = dataModel;
            m_viewer = main.Viewer2D;
            Owner = main;
            InitializeComponent();

            LayerControlsDispatch dispatch = new LayerControlsDispatch(commandDispatch, dataModel, m_viewer);
            bindDynamicRangeControls();
            dynamicRangeControls.Init(dispatch);
            noDataControl.Init(dispatch);
            bandSelectControl.Init(dispatch);
            dispatch.setLayerChangedHandler(layers => initTransparency());
            dispatch.LayersChanged();
        }

        /// <summary>
        /// The transparency control reads the selection only in Init, and needs one layer at
        /// least.
        /// </summary>
        private void initTransparency()
        {
            transparencyControls.IsEnabled = m_dataModel.LayerManager.SelectedLayerList.Count > 0;
            if (transparencyControls.IsEnabled)
            {
                transparencyControls.Init(m_viewer);
            }
        }

        /// <summary>
        /// The dynamic range view names its mode list and range fields but binds none of them;
        /// they are bound to the control here. The modes show their descriptions.
        /// </summary>
        private void bindDynamicRangeControls()
        {
            dynamicRangeControls.DataContext = dynamicRangeControls;
            dynamicRangeControls.SetBinding(IsEnabledProperty, "IsSelectionValid");
            dynamicRangeControls.DR_DropDown.ItemsSource = Enum.GetValues(typeof(DataModel.DynamicRangeMode))
                .Cast<DataModel.DynamicRangeMode>()
                .Select(m => new
                {
                    Description = String.Format(((DescriptionAttribute)typeof(DataModel.DynamicRangeMode).GetField(m.ToString())
                        .GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description, m_dataModel.ProjectSettings.DynamicRangeNumStdDev),
                    value = m
                })
                .ToList();
            dynamicRangeControls.DR_DropDown.SetBinding(Selector.SelectedValueProperty, "SelectedMode");
            dynamicRangeControls.MinTextBox.SetBinding(TextBox.TextProperty, "Range.CurMin");
            dynamicRangeControls.MaxTextBox.SetBinding(TextBox.TextProperty, "Range.CurMax");
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }
    }
}
