/*
 * This is a WPF preferences dialog that copies a DataModel's project settings and gradient range
 * into its controls and bindable properties, lets the user edit them, and on OK gathers the edited
 * values into a key-value dictionary for the caller. The constructor makes the window its own
 * DataContext and attaches validating bindings to the minimum and maximum Z text boxes. Initialize
 * must then run before OK or Reset, because it stores the DataModel both of them use. The colour
 * commands repaint swatch rectangles, and OK later reads the colours back from them. Reset
 * restores the defaults, writes them into the project settings, and runs Initialize again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Media;
using Microsoft.Samples.CustomControls;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;
using static TelveLix.GeoViewer.Library.UnitConversion;
using TelveLix.WpfUtils;

namespace TelveLix.GeoViewer.UI
{
    public partial class UIPreferences : Window, INotifyPropertyChanged
    {
        private uint MinInputUint32 { get; set; }
        private uint MaxInputUint32 { get; set; }


        //-----------------------------------------------------------------------------
        //                      Storage of ALL thumbwheel variables
        //-----------------------------------------------------------------------------
        #region ALL THUMBWHEEL VARIABLES

        private uint m_overviewLineWidth;
        private uint m_measurementLineWidth;
        private uint m_measurementPointSize;
        public uint m_layerBoundaryLineWidth;
        private double m_exaggerateZ;
        public uint m_numberOfPointsToRender;
        /// <summary>
        /// When true, OK passes UserMinimumZ and UserMaximumZ to
        /// DataModel.UpdateGradientDynamically; when false, OK calls the overload without bounds
        /// instead.
        /// </summary>
        private bool m_hasUserBounds;
        private double m_UserMinimumZ;
        private double m_UserMaximumZ;

        // Dynamic Range Stuff

        private double m_dynamicRangeNumStdDev;

        #endregion


        /// <summary>
        /// Null until OK is clicked. It then holds setting names mapped to the edited values, for
        /// the caller to read after ShowDialog returns true.
        /// </summary>
        public KVPDictionary KvpList { get; private set; }
        /// <summary>
        /// Set to true by the HasUserBounds, UserMinimumZ and UserMaximumZ setters, and forced back
        /// to false at the end of Initialize so that loading the stored values does not count as a
        /// user change.
        /// </summary>
        public bool ProjectGradientMinMaxChanged { get; private set; }
        public string NativeUnitName { get; set; }


        //-----------------------------------------------------------------------------
        //                      Description of ALL THUMBWHEEL VARIABLES
        //-----------------------------------------------------------------------------
        #region ALL THUMBWHEEL VARIABLES

        // notify when thumbwheel changes

        public uint OverviewLineWidth
        {
            get
            {
                return m_overviewLineWidth;
            }
            // The string passed to Notify must match the property name exactly, or bindings to
            // this property will not refresh.
            set
            {
                m_overviewLineWidth = value;
                Notify("OverviewLineWidth");
            }
        }

        public uint MeasurementLineWidth
        {
            get
            {
                return m_measurementLineWidth;
            }
            set
            {
                m_measurementLineWidth = value;
                Notify("MeasurementLineWidth");
            }
        }
        public uint MeasurementPointSize
        {
            get
            {
                return m_measurementPointSize;
            }
            set
            {
                m_measurementPointSize = value;
                Notify("MeasurementPointSize");
            }
        }

        public uint LayerBoundaryLineWidth
        {
            get
            {
                return m_layerBoundaryLineWidth;
            }
            set
            {
                m_layerBoundaryLineWidth = value;
                Notify("LayerBoundaryLineWidth");
            }
        }

        public double ExaggerateZ
        {
            get
            {
                return m_exaggerateZ;
            }
            set
            {
                m_exaggerateZ = value;
                Notify("ExaggerateZ");
            }
        }

        public uint NumberOfPointsToRender
        {
            get
            {
                return m_numberOfPointsToRender;
            }
            set
            {
                m_numberOfPointsToRender = value;
                Notify("NumberOfPointsToRender");
            }
        }

        public bool HasUserBounds
        {
            get
            {
                return m_hasUserBounds;
            }
            // Toggling the checkbox re-applies both Z text box bindings, so their validation rules
            // run again under the new state and any error tooltip updates.
            set
            {
                m_hasUserBounds = value;

                // All Thumbwheels changed ... each needing a notify event.
                Notify("HasUserBounds");
                resetBinding(textBoxMinZ, TextBlock.TextProperty);
                resetBinding(textBoxMaxZ, TextBlock.TextProperty);

                ProjectGradientMinMaxChanged = true;  // Assume the user did something.  I hope.
            }
        }

        public double UserMinimumZ
        {
            get
            {
                return m_UserMinimumZ;
            }
            // Re-applying the maximum box's binding re-runs its validation rule now that the
            // minimum has changed; the UserMaximumZ setter does the same for the minimum box.
            set
            {
                m_UserMinimumZ = value;
                resetBinding(textBoxMaxZ, TextBlock.TextProperty);
                // All Thumbwheels changed ... each needing a notify event.
                Notify("UserMinimumZ");
                ProjectGradientMinMaxChanged = true;  // Assume the user did something.  I hope.
            }
        }
        public double UserMaximumZ
        {
            get
            {
                return m_UserMaximumZ;
            }
            set
            {
                m_UserMaximumZ = value;
                resetBinding(textBoxMinZ, TextBlock.TextProperty);
                // All Thumbwheels changed ... each needing a notify event.
                Notify("UserMaximumZ");
                ProjectGradientMinMaxChanged = true;  // Assume the user did something.  I hope.
            }
        }

        // helper function to re-write our bindings using the current Text (string) datatype
        private void resetBinding(FrameworkElement d, DependencyProperty p)
        {
            // Reuses the existing binding object: clearing and setting it again pushes the value
            // to the target, and with ValidatesOnTargetUpdated this re-runs its rules. The element
            // must already carry a binding on p, which BindUserMinMaxZ attaches in the constructor
            // before any setter can call this.
            var b = d.GetBindingExpression(p).ParentBindingBase;
            BindingOperations.ClearBinding(d, p);
            BindingOperations.SetBinding(d, p, b);
        }

        public double DynamicRangeNumStdDev
        {
            get
            {
                return m_dynamicRangeNumStdDev;
            }
            set
            {
                m_dynamicRangeNumStdDev = value;

                // All Thumbwheels changed ... each needing a notify event.
                Notify("DynamicRangeNumStdDev");
            }
        }

        #endregion

        private DataModel DataModel { get; set; }

        /// <summary>
        /// InitializeComponent must come first because the command bindings and the Z text box
        /// bindings refer to the named controls it creates.
        /// </summary>
        public UIPreferences()
        {           
            InitializeComponent();

            AddCommandBinding(UIPreferencesRoutedCommands.SetBackgroundColor, CMD_SetBackgroundColor);
            AddCommandBinding(UIPreferencesRoutedCommands.SetOverviewOutlineColor, CMD_SetOverviewOutlineColor);
            AddCommandBinding(UIPreferencesRoutedCommands.SetLayerOutlineColor, CMD_SetLayerOutlineColor);
            AddCommandBinding(UIPreferencesRoutedCommands.SetMeasurementOutlineColor, CMD_SetMeasurementOutlineColor);
            AddCommandBinding(UIPreferencesRoutedCommands.SetMeasurementPointColor, CMD_SetMeasurementPointColor);
            AddCommandBinding(UIPreferencesRoutedCommands.SetMeasurementHighlightColor, CMD_SetMeasurementHighlightColor);
            AddCommandBinding(UIPreferencesRoutedCommands.SetGridColor, CMD_SetGridColor);
            AddCommandBinding(UIPreferencesRoutedCommands.SetDefaultVectorColor, CMD_SetDefaultVectorColor);

            // Input limits of 1 to 100, set here alongside the other initial state.
            MinInputUint32 = 1;
            MaxInputUint32 = 100;
            ProjectGradientMinMaxChanged = false;
            // Making the window its own DataContext lets XAML bindings resolve against the
            // properties of this class.
            DataContext = this;

            // Runs after InitializeComponent so that textBoxMinZ and textBoxMaxZ exist.
            // resetBinding depends on the bindings created here.
            InitializeUserMinMaxBindings();
        }

        private void InitializeUserMinMaxBindings()
        {
            BindUserMinMaxZ(ref textBoxMinZ, false);
            BindUserMinMaxZ(ref textBoxMaxZ, true);
        }

        /// <summary>
        /// The binding's source is the text box's own Text (ElementName is the box itself), so it
        /// exists mainly to host the validation rule. With the PropertyChanged trigger and the
        /// RawProposedValue step, the rule checks the raw string on every keystroke, before any
        /// conversion, and it receives this window and the isMax flag.
        /// </summary>
        private void BindUserMinMaxZ(ref TextBox tb, bool isMax)
        {
            Binding b = new Binding("Text");
            b.ElementName = tb.Name;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            // Add the validation rule.
            ValidationRule rule = new UserMinMaxZRule
            {
                Control = this,
                IsMax = isMax,
                ValidatesOnTargetUpdated = true,
                ValidationStep = ValidationStep.RawProposedValue
            };
            b.ValidationRules.Add(rule);

            // Apply the binding.
            tb.SetBinding(TextBlock.TextProperty, b);

            // Bind the Tooltip to Validation.Errors[0].ErrorContent
            Binding errorBinding = new Binding();
            // Validation.Errors.CurrentItem is null when there are no errors, so the tooltip
            // clears instead of failing the way an indexed [0] would on an empty collection.
            errorBinding.RelativeSource = RelativeSource.Self;
            errorBinding.Path = new PropertyPath("(Validation.Errors).CurrentItem.ErrorContent");
            tb.SetBinding(ToolTipProperty, errorBinding);
        }

        // Simple Command Binder
        //
        private void AddCommandBinding(ICommand command, ExecutedRoutedEventHandler handler)
        {
            // Bindings are added to the window, so a command raised by any child control bubbles
            // up to the handler here.
            CommandBinding click = new CommandBinding(command, handler);

            this.CommandBindings.Add(click);
        }


        //-------------------------------------------------------------------
        #region The commands that will change the colors of the various widgets
        //
        public void CMD_SetBackgroundColor(object sender, ExecutedRoutedEventArgs e)
        {
            // Each colour command hands its swatch rectangle to the shared picker; buttonOK_Click
            // later reads the chosen colour back from that swatch's Fill.
            PickNewRectangleColor(ref rectangleBackgroundCustom);
        }

        public void CMD_SetOverviewOutlineColor(object sender, ExecutedRoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleOverviewColor);
        }

        public void CMD_SetLayerOutlineColor(object sender, ExecutedRoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleBoundryOutlineColor);
        }

        public void CMD_SetMeasurementOutlineColor(object sender, ExecutedRoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleMeasurementLineColor);
        }

        public void CMD_SetMeasurementPointColor(object sender, ExecutedRoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleMeasurementPointColor);
        }

        public void CMD_SetMeasurementHighlightColor(object sender, ExecutedRoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleMeasurementHighlightColor);
        }

        public void CMD_SetGridColor(object sender, ExecutedRoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleGridColor);
        }

        public void CMD_SetDefaultVectorColor(object sender, ExecutedRoutedEventArgs e)
        {
            PickNewRectangleColor(ref rectangleDefaultVectorColor);
        }

        //
        #endregion
        //-------------------------------------------------------------------

        // Simple Color Picker Dialog
        //
        private void PickNewRectangleColor(ref Rectangle rect)
        {
            // The cast requires the rectangle's Fill to be a SolidColorBrush, which Initialize
            // assigns to every swatch. The Fill is replaced only when the dialog returns true;
            // Cancel or closing it leaves the swatch unchanged.
            ColorPickerDialog cpd = new ColorPickerDialog();
            SolidColorBrush b = (SolidColorBrush)rect.Fill;

            cpd.StartingColor = b.Color;
            cpd.Owner = this;
            cpd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            bool? result = cpd.ShowDialog();
            if (result != null && (bool)result)
            {
                rect.Fill = new SolidColorBrush(cpd.SelectedColor);
            }

        }

        /// <summary>
        /// Called after construction and again by buttonReset_Click. It stores the DataModel that
        /// OK and Reset use, then pushes every setting into a control or a notifying property.
        /// </summary>
        public void Initialize(DataModel dataModel)
        {
            // For minZ, maxZ, needs to be hooked in here
            DataModel = dataModel;
                    
            //-------------------------------------------------------------------
            // Page 1

            // These set the panels to display the current settings

            // Panel-> Display
            //
            checkBoxShowStatus.IsChecked = dataModel.ProjectSettings.ShowStatusBar;

            checkBoxCRS.IsChecked = dataModel.ProjectSettings.ShowCRS;
            checkBoxLatLong.IsChecked = dataModel.ProjectSettings.ShowLatLong;
            // Only the radio button for the stored format is set to true; on OK, only the decimal
            // button's state is saved, so unchecked means DMS.
            if (dataModel.ProjectSettings.FormatLatLongAsDecimal)
            {
                radioButtonLatLongDecimal.IsChecked = true;
            }
            else
            {
                radioButtonLatLongDMS.IsChecked = true;
            }
            checkBoxMGRS.IsChecked = dataModel.ProjectSettings.ShowMGRS;
            checkBoxNative.IsChecked = dataModel.ProjectSettings.ShowNative;
            checkBoxPixels.IsChecked = dataModel.ProjectSettings.ShowPixels;


            if (dataModel.ProjectSettings.CustomImageBackground)
            {
                radioButtonBackgroundCustom.IsChecked = true;
            }
            else
            {
                radioButtonBackgroundImage.IsChecked = true;
            }

            rectangleBackgroundCustom.Fill = new SolidColorBrush(dataModel.ProjectSettings.ImageBackground);


            // The box is checked only for CHANGE_ALPHA. OK writes NONE whenever it is unchecked,
            // so any other stored fill method comes back as NONE after OK.
            checkBoxFuzzyNoData.IsChecked = dataModel.ProjectSettings.FuzzyNoData == LTIPixelFillMethod.LTI_FILL_METHOD_CHANGE_ALPHA;

            // Panel-> Units
            //
            this.comboBoxScaleUnits.SelectedValuePath = "Content";
            // Items are matched by their Content text against the enum name, and OK turns the
            // selected Content back into a value with Enum.Parse. Item text must therefore equal
            // the PrintUnit member names exactly.
            this.comboBoxScaleUnits.SelectedValue = dataModel.ProjectSettings.ScaleUnits.ToString();


            // Overview

            OverviewLineWidth = dataModel.ProjectSettings.OverviewLineWidth;
            // Colors
            rectangleOverviewColor.Fill = new SolidColorBrush(dataModel.ProjectSettings.OverviewOutline);

            //-------------------------------------------------------------------
            // Page 2

            // These set the panels to display the current settings

            // Measurement

            // Thumbwheel
            MeasurementLineWidth = dataModel.ProjectSettings.MeasurementLineWidth;
            // Colors
            rectangleMeasurementLineColor.Fill = new SolidColorBrush(dataModel.ProjectSettings.MeasurementLine);

            // Thumbwheel
            MeasurementPointSize = dataModel.ProjectSettings.MeasurementPointSize;
            // Colors
            rectangleMeasurementPointColor.Fill = new SolidColorBrush(dataModel.ProjectSettings.MeasurementPoint);
            rectangleMeasurementHighlightColor.Fill = new SolidColorBrush(dataModel.ProjectSettings.MeasurementHighlight);

            // Layer Boundary

            // Panel
            checkBoxShowLayerName.IsChecked = dataModel.ProjectSettings.LayerShowName;
            checkBoxShowLayerBoundaries.IsChecked = dataModel.ProjectSettings.LayerShowBoundaries;
            // Maps the two flags to one combo index: show-all without hidden gives 0 (visible
            // layers), show-all with hidden gives 1 (all layers), and not show-all gives 2
            // (selected layers) whatever LayerShowHidden holds. buttonOK_Click reverses this
            // mapping.
            if (dataModel.ProjectSettings.LayerShowAll)
            {
                comboBoxBoundryWhichLayers.SelectedIndex = dataModel.ProjectSettings.LayerShowHidden ? 1 : 0;
            }
            else
            {
                comboBoxBoundryWhichLayers.SelectedIndex = 2;
            }

            // Thumbwheel
            LayerBoundaryLineWidth = dataModel.ProjectSettings.LayerLineWidth;
            // Colors
            rectangleBoundryOutlineColor.Fill = new SolidColorBrush(dataModel.ProjectSettings.LayerOutline);

            // Grid
            rectangleGridColor.Fill = new SolidColorBrush(dataModel.ProjectSettings.GridColor);


            //-------------------------------------------------------------------
            // Page 3

            // These set the panels to display the current settings

            // Tips
            checkBoxShowTipsAndTricks.IsChecked = dataModel.ProjectSettings.ShowTipsAndTricks;

            // Color
            combo.SelectedIndex = (int)dataModel.ProjectSettings.DefaultVectorStyle;
            rectangleDefaultVectorColor.Fill = new SolidColorBrush(dataModel.ProjectSettings.DefaultVectorColor);

            // Thumbwheel
            NumberOfPointsToRender = dataModel.ProjectSettings.DefaultMaxNumberOfPointsToRender;
            ExaggerateZ = dataModel.ProjectSettings.DefaultExaggerateZ;

            // Fills the gradient combo and returns how many items it added. A stored index past
            // the end falls back to 0; for example, a stored 7 with 5 gradients selects index 0.
            int colorGradientCount = GradientUtils.SetComboBoxGradients(ref comboBoxColorGradient, false);
            int colorGradientIndex = (int)dataModel.ProjectSettings.DefaultColorGradientIndex;
            if (colorGradientIndex >= colorGradientCount)
                colorGradientIndex = 0;

            comboBoxColorGradient.SelectedIndex = colorGradientIndex;

            checkBoxShowAxes.IsChecked = dataModel.ProjectSettings.DefaultShowAxes;
            checkBoxShowBBox.IsChecked = dataModel.ProjectSettings.DefaultShowBBox;

            // z var set

            labelUserMinimumZ.Content = "Minimum (map default: " + dataModel.GradientRange.StaticMin + "):";
            labelUserMaximumZ.Content = "Maximum (map default: " + dataModel.GradientRange.StaticMax + "):";

            // Both bounds are assigned before HasUserBounds, and every one of these setters raises
            // ProjectGradientMinMaxChanged, which is cleared again at the end of this method.
            UserMinimumZ = dataModel.GradientRange.UserMin;
            UserMaximumZ = dataModel.GradientRange.UserMax;
            HasUserBounds = dataModel.GradientRange.HasUserBounds;

            // Dynamic Range Stuff
            // Radio buttons
            switch (dataModel.ProjectSettings.DynamicRangeMode)
            {
                // A mode not listed here leaves all three radio buttons as they were.
                case DataModel.DynamicRangeMode.Off:
                    radioDynamicRangeOff.IsChecked = true;
                    break;

                case DataModel.DynamicRangeMode.MinMax:
                    radioDynamicRangeMinMax.IsChecked = true;
                    break;

                case DataModel.DynamicRangeMode.StdDev:
                    radioDynamicRangeStdDev.IsChecked = true;
                    break;
            }

            // thumbwheels

            DynamicRangeNumStdDev = dataModel.ProjectSettings.DynamicRangeNumStdDev;


            // Must stay last, after every setter that marks the gradient as changed has run.
            ProjectGradientMinMaxChanged = false;
        }



        /// <summary>
        /// Builds a fresh KvpList on each click. Checkbox values are stored as the bool? returned
        /// by IsChecked, and colours are read from the swatch brushes.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            //
            // Set the values

            KvpList = new KVPDictionary();

            // Page 1
            // Panel -> Display
            KvpList.AddOrReplace("ShowStatusBar", checkBoxShowStatus.IsChecked);

            KvpList.AddOrReplace("ShowCRS", checkBoxCRS.IsChecked);
            KvpList.AddOrReplace("ShowLatLong", checkBoxLatLong.IsChecked);
            KvpList.AddOrReplace("FormatLatLongAsDecimal", radioButtonLatLongDecimal.IsChecked);
            KvpList.AddOrReplace("ShowMGRS", checkBoxMGRS.IsChecked);
            KvpList.AddOrReplace("ShowNative", checkBoxNative.IsChecked);
            KvpList.AddOrReplace("ShowPixels", checkBoxPixels.IsChecked);


            KvpList.AddOrReplace("CustomImageBackground", radioButtonBackgroundCustom.IsChecked);
            KvpList.AddOrReplace("ImageBackground", ((SolidColorBrush)rectangleBackgroundCustom.Fill).Color);


            // Casting SelectedItem to ComboBoxItem requires the units combo to hold ComboBoxItem
            // elements, whose Content is the enum name.
            KvpList.AddOrReplace("ScaleUnits", Enum.Parse(typeof(PrintUnit), ((ComboBoxItem)comboBoxScaleUnits.SelectedItem).Content.ToString()));
            KvpList.AddOrReplace("FuzzyNoData", (checkBoxFuzzyNoData.IsChecked == true) 
                ? LTIPixelFillMethod.LTI_FILL_METHOD_CHANGE_ALPHA 
                : LTIPixelFillMethod.LTI_FILL_METHOD_NONE);

            // Page 1
            // Panel -> Overview

            KvpList.AddOrReplace("OverviewLineWidth", OverviewLineWidth);
            KvpList.AddOrReplace("OverviewOutline", ((SolidColorBrush)rectangleOverviewColor.Fill).Color);

            // Page 2
            // Layer Boundaries
            KvpList.AddOrReplace("LayerShowName", checkBoxShowLayerName.IsChecked);
            KvpList.AddOrReplace("LayerShowBoundaries", checkBoxShowLayerBoundaries.IsChecked);
            switch (comboBoxBoundryWhichLayers.SelectedIndex)
            {
                // Cases 0 and 1 share code and differ only in LayerShowHidden, which is true for
                // index 1. Case 2 clears both flags. Any other index, including -1 when nothing is
                // selected, throws.
                case 0:
                // visible layers only
                case 1:
                    // all layers
                    KvpList.AddOrReplace("LayerShowAll", true);
                    KvpList.AddOrReplace("LayerShowHidden", comboBoxBoundryWhichLayers.SelectedIndex == 1 ? true : false);
                    break;

                case 2:
                    // selected layers only
                    KvpList.AddOrReplace("LayerShowAll", false);
                    KvpList.AddOrReplace("LayerShowHidden", false);
                    break;

                default:
                    throw new GeoViewerException("Unrecognized layer hilighting scope");
            }

            // Thumbwheel
            KvpList.AddOrReplace("LayerLineWidth", LayerBoundaryLineWidth);
            // Colors
            KvpList.AddOrReplace("LayerOutline", ((SolidColorBrush)rectangleBoundryOutlineColor.Fill).Color);




            // Page 3
            // Measurement

            // Thumbwheel
            KvpList.AddOrReplace("MeasurementLineWidth", MeasurementLineWidth);
            // Colors
            KvpList.AddOrReplace("MeasurementLine", ((SolidColorBrush)rectangleMeasurementLineColor.Fill).Color);

            // Thumbwheel
            KvpList.AddOrReplace("MeasurementPointSize", MeasurementPointSize);
            // Colors
            KvpList.AddOrReplace("MeasurementPoint", ((SolidColorBrush)rectangleMeasurementPointColor.Fill).Color);
            KvpList.AddOrReplace("MeasurementHighlight", ((SolidColorBrush)rectangleMeasurementHighlightColor.Fill).Color);


            KvpList.AddOrReplace("GridColor", ((SolidColorBrush)rectangleGridColor.Fill).Color);

            // Page 4
            // Tips
            KvpList.AddOrReplace("ShowTipsAndTricks", checkBoxShowTipsAndTricks.IsChecked);

            // Color
            KvpList.AddOrReplace("DefaultVectorStyle", (VectorPenStyle)combo.SelectedIndex);
            KvpList.AddOrReplace("DefaultVectorColor", ((SolidColorBrush)rectangleDefaultVectorColor.Fill).Color);

            // Thumbwheel
            KvpList.AddOrReplace("DefaultExaggerateZ", ExaggerateZ);
            KvpList.AddOrReplace("DefaultMaxNumberOfPointsToRender", NumberOfPointsToRender);

            // An index of -1 (no gradient selected) is stored as 0 and not cast to uint.
            KvpList.AddOrReplace("DefaultColorGradientIndex", comboBoxColorGradient.SelectedIndex >= 0 ? (uint)comboBoxColorGradient.SelectedIndex : (uint)0);


            KvpList.AddOrReplace("DefaultShowAxes", checkBoxShowAxes.IsChecked);
            KvpList.AddOrReplace("DefaultShowBBox", checkBoxShowBBox.IsChecked);

            // Unlike the other settings, the gradient bounds are applied to the DataModel right
            // away rather than placed in KvpList.
            if (HasUserBounds)
            {
                this.DataModel.UpdateGradientDynamically(UserMinimumZ, UserMaximumZ);
            }
            else
            {
                this.DataModel.UpdateGradientDynamically();  // clear out any user bounds
            }

            // Dynamic Stuff

            // Radio buttons
            if (radioDynamicRangeOff.IsChecked == true)
            {
                KvpList.AddOrReplace("DynamicRangeMode", DataModel.DynamicRangeMode.Off);
            }
            else if (radioDynamicRangeMinMax.IsChecked == true)
            {
                KvpList.AddOrReplace("DynamicRangeMode", DataModel.DynamicRangeMode.MinMax);
            }
            else
            {
                KvpList.AddOrReplace("DynamicRangeMode", DataModel.DynamicRangeMode.StdDev);
                KvpList.AddOrReplace("DynamicRangeNumStdDev", DynamicRangeNumStdDev);
            }
            // Setting DialogResult closes the dialog and makes ShowDialog return true to the
            // caller.
            this.DialogResult = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when handlers are attached; WPF bindings subscribe once the window
        /// is its own DataContext.
        /// </summary>
        protected virtual void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// After confirmation, resets and reloads the stored user preferences, applies them to the
        /// project settings, saves them, and runs Initialize to repopulate the controls. The
        /// project settings change at this point, even if the dialog is then cancelled.
        /// </summary>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxShowAgain messageBoxAgain = new MessageBoxShowAgain
            {
                CancelText = "Cancel",
                OkText = "Restore",
                Title = "Restore Defaults",
                Message = "Do you want to restore all defaults?",
                HideShowAgain = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            var result = messageBoxAgain.ShowDialog();
            // ShowDialog returns null or false when the box is dismissed; only an explicit true
            // restores the defaults.
            if (result.HasValue && result.Value)
            {
                UserPreferences.Default.Reset();
                UserPreferences.Default.Reload();
                var kvpList = new KVPDictionary(UserPreferences.Default.TypedKvpCollection);
                this.DataModel.ProjectSettings.SetProjectSettings(kvpList);
                UserPreferences.Default.Save();
                // Initialize reads GradientRange again, which the reset does not touch, and clears
                // ProjectGradientMinMaxChanged.
                this.Initialize(this.DataModel);
            }
        }
    }
}
