using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TelveLix.GeoViewer.Library; // LayerRecord
using TelveLix.GeoViewer.Types;


namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Logic behind the No Data section of Layer Properties box
    /// </summary>
    public partial class NoDataControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Mirrors which radio button is checked. None is only the starting value inside
        /// getCurrentRadioChoice and is never returned.
        /// </summary>
        private enum RadioChoice
        {
            None = 0,
            Reset = 1,
            SetMax,
            SetMin,
            SetOverride
        }

        /// <summary>
        /// displayed in the text boxes when the value is not set
        /// </summary>
        public static string NotSetValue { get; private set;}

        /// <summary>
        /// displayed in the text boxes when not all layers are selected
        /// </summary>
        public static string IndeterminateValue { get; private set;}

        /// <summary>
        /// DataType of all the layers, if they are all the same, otherwise Unknown
        /// </summary>
        public LTIDataType DataType { get; private set; }

        /// <summary>
        /// Number of Bands available on all layers, if they are all the same, otherwise Null
        /// </summary>
        public int? NumBands { get; private set; }

        /// <summary>
        /// Assigned in Init. setNoData calls updateNoData through this field, so Init must run
        /// before any handler reaches setNoData.
        /// </summary>
        private NoDataDispatchInterface m_localDispatch;

        /// <summary>
        /// The list of layers to be updates with the no data values
        /// </summary>
        private List<LayerRecord> m_layers = new List<LayerRecord>();
        /// <summary>
        /// Replaced with the data type's minimum and maximum in setupControl. Until then both are
        /// "0".
        /// </summary>
        private string minValue             =  "0";
        private string maxValue             =  "0";

        /// <summary>
        /// While true, setNoData returns at once, so changes made during Init are not written back
        /// to the layers.
        /// </summary>
        private bool m_initializing;        //this is set to prevent feedback loops when initializing


        /// <summary>
        /// Constructor: Initialize action
        /// </summary>
        public NoDataControl()
        {
            // These are static but set in every constructor. Every instance writes the same two
            // strings.
            NotSetValue = "not set";
            IndeterminateValue = "multiple";

            InitializeComponent();
            // The control is its own binding source, so the XAML can bind to NotSetValue and
            // IndeterminateValue.
            DataContext = this; //so that we can bind the NotSetValue And IndeterminateValue stuff
        }

        /// <summary>
        /// sets the dispatch interface and the validation of the text boxes
        /// </summary>
        /// <param name="dispatch"></param>
        public void Init(NoDataDispatchInterface dispatch)
        {
            m_initializing = true;

            m_localDispatch = dispatch;
            // From here on, each layer selection change arrives through onSelectedLayersChanged.
            m_localDispatch.setLayerChangedHandler(onSelectedLayersChanged);

            //Set the textbox rules for validation, so only valid data can be entered
            SetTextBoxValidation(ref textBoxRedGray);
            SetTextBoxValidation(ref textBoxGreen);
            SetTextBoxValidation(ref textBoxBlue);

            m_initializing = false;
        }

        /// <summary>
        /// Event handler for when the selection in the layer control changes
        /// </summary>
        /// <param name="selectedLayers"></param>
        public void onSelectedLayersChanged(List<LayerRecord> selectedLayers)
        {
            // The list is stored, not copied. setNoData later writes NoDataPixelOverride into
            // these same LayerRecord objects.
            m_layers = selectedLayers;
            setupControl();
        }


        /// <summary>
        /// returns the initial values for the control if there the set of layers is suitable to set no data for, 
        /// populates the parameters with values reflecting the selected layers (including indeterminate values, 
        /// see below). Note that no data setting is disabled whenever an alpha band is present
        /// </summary>
        /// <param name="dataType">[out] The data type to use for the no data value; 
        /// if there are multiple different data types, false is returned</param>
        /// <param name="numBands">[out] The number of bands to be set</param>
        /// <param name="originalNoData">[out] The original no data values for each data type</param>
        /// <param name="overrideNoData">[out] The override no data values for each data type</param>
        /// <param name="isIndeterminate">[out] True if the override no data values are different for multiple layers</param>
        /// <param name="isNativeNoDataIndeterminate">[out] True if the original no data values are different for multiple layers</param>
        /// <returns>true if the no data values are capable of being set for the given set of layers, false otherwise</returns>
        private bool getInitialValues(ref LTIDataType dataType, ref int numBands, 
                                      ref LTISampleParams[] originalNoData, ref LTISampleParams[] overrideNoData, ref bool isIndeterminate, ref bool isNativeNoDataIndeterminate)
        {
            // With no selection there is nothing to edit. The caller then disables the control.
            if (m_layers == null || m_layers.Count == 0)
            {
                return false;
            }

            // Reset here so that flags from an earlier selection are never carried over.
            isIndeterminate = false;
            isNativeNoDataIndeterminate = false;

            //first (or only) layer
            if (m_layers[0].Image.HasAlphaBand)
                return false;
            if (m_layers[0].IsLidar || m_layers[0].IsVector) 
                return false;

            //set the current values for the controls
            dataType = m_layers[0].Image.DataType;
            numBands = m_layers[0].Image.NumBands;

            if (m_layers[0].NoDataPixelOverride != null && m_layers[0].NoDataPixelOverride.Length > 0)
            {
                // The array is cloned so that this local array is not the layer's own array.
                overrideNoData = (LTISampleParams[])m_layers[0].NoDataPixelOverride.Clone();
            }
           
            if (m_layers[0].Image.OriginalNoDataPixel != null && m_layers[0].Image.OriginalNoDataPixel.Length > 0)
            {
                originalNoData = (LTISampleParams[])m_layers[0].Image.OriginalNoDataPixel.Clone();
            }

            // With a single layer there is nothing to compare against.
            if (m_layers.Count == 1) //No adding bands necessary, done
            {
                return true;
            }

            // Every other layer must match the first in data type and band count. Otherwise the
            // selection cannot share one set of per band values.
            foreach (LayerRecord currentLayer in m_layers.Skip(1))
            {
                if (currentLayer.Image.HasAlphaBand)
                    return false;
                if (currentLayer.IsLidar || currentLayer.IsVector)
                    return false;

                if (currentLayer.Image.DataType != dataType || currentLayer.Image.NumBands != numBands)
                        return false;

                // Once the layers are known to differ, further comparisons are skipped.
                if (!isIndeterminate)
                {
                    // One layer with an override and another without counts as different. For
                    // example, null against [5,5,5] is indeterminate.
                    if ((currentLayer.NoDataPixelOverride == null) != (overrideNoData == null))
                    {
                            isIndeterminate = true;
                    }
                    else if (currentLayer.NoDataPixelOverride != null && !overrideNoData.SequenceEqual(currentLayer.NoDataPixelOverride))
                    {
                        isIndeterminate = true;
                    }
                }

                if (!isNativeNoDataIndeterminate)
                {
                    if ((currentLayer.Image.OriginalNoDataPixel == null) != (originalNoData == null))
                    {
                        isNativeNoDataIndeterminate = true;
                    }
                    else if (currentLayer.Image.OriginalNoDataPixel != null
                        && !originalNoData.SequenceEqual(currentLayer.Image.OriginalNoDataPixel))
                    {
                            // Arrays count as equal only when SequenceEqual finds every element
                            // equal and the lengths match.
                            isNativeNoDataIndeterminate = true;
                    }
                }
            }

             return true;
        }

        /// <summary>
        /// sets up the values for the no data control based on the current set of selected layers
        /// </summary>
        private void setupControl()
        {
            bool     isIndeterminate                   = false;
            bool     isNativeNoDataIndeterminate       = false;
            LTIDataType dataType                         = LTIDataType.Unknown;
            int      numBands                           = 0;
            LTISampleParams[] overrideNoData            = null;
            LTISampleParams[] NativeNoData              = null;

            // On failure, enableControl(false) sets DataType to Unknown. The validation rule then
            // rejects any text.
            if (getInitialValues(ref dataType, ref numBands, ref NativeNoData, ref overrideNoData, ref isIndeterminate, ref isNativeNoDataIndeterminate) == false)
            {
                enableControl(false);
                return;
            }

            DataType = dataType;
            NumBands = numBands;


            //setup our components for changing/using the max and min
            double min = Types.Utils.MinValue(dataType);
            double max = Types.Utils.MaxValue(dataType);
            minValue = min.ToString();
            maxValue = max.ToString();
            radioButtonMinValue.Content = string.Format("Set to minimum value of {0}", minValue);
            radioButtonMaxValue.Content = string.Format("Set to maximum value of {0}", maxValue);
            

            // The controls are enabled before the values are filled in, so the radio buttons can
            // be checked.
            enableControl();

            //based on the current LTISampleParams we will set the checkbox and textbox values
            initializeValues(overrideNoData, NativeNoData, min, max, isIndeterminate, isNativeNoDataIndeterminate);

            // A single band shows one Gray row. Any other band count shows the Red, Green and Blue
            // rows.
            if (NumBands == 1)
                setToGrayscale(true);
            else
                setToGrayscale(false);
        }

        /// <summary>
        /// Sets all of the controls within the NoData section to being enabled or disabled
        /// </summary>
        /// <param name="isEnabled">true to enable the controls, fale to disable them</param>
        private void enableControl(bool isEnabled = true)
        {
            controlNoData.IsEnabled = isEnabled;
            labelBand.IsEnabled = isEnabled;
            labelImageColumn.IsEnabled = isEnabled;
            labelOverrideColumn.IsEnabled = isEnabled;
            labelRedGray.IsEnabled = isEnabled;
            labelGreen.IsEnabled = isEnabled;
            labelBlue.IsEnabled = isEnabled;
            radioButtonOverride.IsEnabled = isEnabled;

            if (!isEnabled)
            {
                DataType = LTIDataType.Unknown;
                NumBands = null;
            }
        }

        /// <summary>
        /// Sets the label for band1 from "Red" to "Gray" and hides the Green and Blue rows
        /// and labels
        /// </summary>
        /// <param name="isGrayscale">true to be grayscale, false to be RGB</param>
        private void setToGrayscale(bool isGrayscale = false)
        {
            Visibility visibility;

            // Hidden, unlike Collapsed, keeps the grid layout from shifting.
            visibility = isGrayscale ? Visibility.Hidden : Visibility.Visible;

            labelRedGray.Content = isGrayscale ? "Gray" : "Red";

            // Hide or show the Green and Blue rows
            labelGreen.Visibility       = visibility;
            labelImageGreen.Visibility  = visibility;

            labelBlue.Visibility = visibility;
            labelImageBlue.Visibility = visibility;
            
            // But only change the text boxes if the reset choice is not selected
            if (radioButtonReset.IsChecked == null || !(bool) radioButtonReset.IsChecked)
            {
                textBoxGreen.Visibility = visibility;
                textBoxBlue.Visibility = visibility;
            }
        }

        /// <summary>
        /// Does the actual initializing of values to everything
        /// </summary>
        /// <param name="overrideNoData">This is the LTISample for the Overriden NoData value</param>
        /// <param name="originalNoData">This is the LTISample for the Original NoData value of the images</param>
        /// <param name="min">The minimum value of the image</param>
        /// <param name="max">The maximum value of the image</param>
        /// <param name="isIndeterminate">Indeterminate or not</param>
        /// <param name="isNativeNoDataIndeterminate">true if the Native NoData is multiple values</param>
        private void initializeValues(LTISampleParams[] overrideNoData, LTISampleParams[] originalNoData, double min, double max, bool isIndeterminate, bool isNativeNoDataIndeterminate)
        {
            bool isAllMax = true;
            bool isAllMin = true; 

            if (isNativeNoDataIndeterminate)
            {
                // The "multiple" text goes in all three labels, whatever the band count.
                labelImageRedGray.Content = labelImageGreen.Content = labelImageBlue.Content = IndeterminateValue;
            }
            else if (originalNoData == null)
            {
                labelImageRedGray.Content = labelImageGreen.Content = labelImageBlue.Content = NotSetValue;
            }
            else
            {
                // Only the first three bands have labels. Further bands are not displayed.
                for (int i = 0; i < originalNoData.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            labelImageRedGray.Content = SampleParmDataToString(originalNoData, i);
                            break;
                        case 1:
                            labelImageGreen.Content = SampleParmDataToString(originalNoData, i);
                            break;
                        case 2:
                            labelImageBlue.Content = SampleParmDataToString(originalNoData, i);
                            break;
                    }
                }
            }

            //indeterminate is set when the selected layers have different override values
            //if the image is new the overridNoData values may still be null
            if (isIndeterminate || overrideNoData == null)
            {
                bool wasInitializing = m_initializing;
                m_initializing = true;
                radioButtonReset.IsChecked = true;
                m_initializing = wasInitializing;
                textBoxRedGray.Text = textBoxGreen.Text = textBoxBlue.Text = "";
                return;
            }
            
            // The loop runs over every band. Bands past the third affect only the min and max
            // tests.
            for (int i = 0; i < overrideNoData.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        textBoxRedGray.Text = SampleParmDataToString(overrideNoData, i, true);
                        break;
                    case 1:
                        textBoxGreen.Text = SampleParmDataToString(overrideNoData, i, true);
                        break;
                    case 2:
                        textBoxBlue.Text = SampleParmDataToString(overrideNoData, i, true);
                        break;
                }
                // This is an exact double comparison. For Byte with an override of [255,255,255],
                // isAllMax is true. With [255,0,255], both flags are false and Override is chosen.
                isAllMax = isAllMax && overrideNoData[i].Value == max;
                isAllMin = isAllMin && overrideNoData[i].Value == min;
            }

            // Checking Min or Max fires its handler. The handler overwrites the text boxes with
            // minValue or maxValue and calls setNoData.
            if (isAllMax)
                radioButtonMaxValue.IsChecked = true;
            else if (isAllMin)
                radioButtonMinValue.IsChecked = true;
            else
                radioButtonOverride.IsChecked = true;
        }


        /// <summary>
        /// returns the correct formatted string for the LTISampleParam[] value passed in or an empty string
        /// if there is no sample parms, or NotSetValue
        /// </summary>
        /// <param name="samples">The LTISampleParams[] to look in</param>
        /// <param name="i">The band we are to look at</param>
        /// <param name="emptyIfInvalid">true means to return string.Empty if no valid value is found</param>
        /// <returns></returns>
        private string SampleParmDataToString(LTISampleParams[] samples, int i, bool emptyIfInvalid = false)
        {
            string returnVal = string.Empty;
            // A null or empty array gives string.Empty whatever emptyIfInvalid is. Otherwise i
            // must be below samples.Length.
            if (samples != null && samples.Length > 0)
            {
                // Unknown marks a band whose value was never set.
                if (samples[i].DataType == LTIDataType.Unknown)
                {
                    if (emptyIfInvalid)
                        return string.Empty;
                    else
                        return NotSetValue;
                }
                else
                {
                    returnVal = samples[i].Value.ToString();
                }
            }

            return returnVal;
        }

        /// <summary>
        /// This sets up the TextBox with validation rules to ensure that no invalid data
        /// is typed into it when editing it
        /// </summary>
        /// <param name="tb">The NoData textbox to set the Validation for</param>
        private void SetTextBoxValidation(ref System.Windows.Controls.TextBox tb)
        {
            // The box's Text is bound to its own Text. This lets the validation rule run on each
            // keystroke through UpdateSourceTrigger.PropertyChanged.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Text");
            binding.ElementName = tb.Name;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;

            //Create the validation rules
            NoDataBandValueRule bandValueValidator = new NoDataBandValueRule();
            bandValueValidator.OwningNoDataControl = this;

            bandValueValidator.ValidatesOnTargetUpdated = true;
            // RawProposedValue makes the rule see the typed string before any conversion.
            bandValueValidator.ValidationStep = System.Windows.Controls.ValidationStep.RawProposedValue;
            
            //add the validators to their bindings
            binding.ValidationRules.Add(bandValueValidator);

            //set the bindings to their textboxes
            tb.SetBinding(System.Windows.Controls.TextBlock.TextProperty, binding);

            // The tooltip shows the message of the current validation error, if there is one.
            System.Windows.Data.Binding newValidationBinding = new System.Windows.Data.Binding();
            newValidationBinding.RelativeSource = System.Windows.Data.RelativeSource.Self;
            newValidationBinding.Path = new System.Windows.PropertyPath(
                "(Validation.Errors).CurrentItem.ErrorContent");
            tb.SetBinding(System.Windows.Controls.ToolTipService.ToolTipProperty, newValidationBinding);
        }

        /// <summary>
        /// Sets the no data value in the layer
        /// </summary>
        private void setNoData()
        {
            // An empty layer list still reaches updateNoData. Only null returns early.
            if (m_initializing || m_layers == null)
            {
                return;
            }
            
            //create our LtiSampleParams for the no data value (needed for coloring)
            foreach (LayerRecord l in m_layers)
            {
                // Each layer gets a fresh override array built from the current radio choice.
                setNoData(l);
            }

            // send off the no data change
            m_localDispatch.updateNoData(m_layers);
        }

        /// <summary>
        /// returns the RadioChoice based on our current state of Radio buttons
        /// </summary>
        /// <returns>the RadioChoice related to the current set of radio butotns</returns>
        private RadioChoice getCurrentRadioChoice()
        {
            // If no button is checked, this falls through to SetOverride.
            RadioChoice choice = RadioChoice.None;
            if (radioButtonMinValue.IsChecked == true)
            {
                choice = RadioChoice.SetMin;
            }
            else if (radioButtonMaxValue.IsChecked == true)
            {
                choice = RadioChoice.SetMax;
            }
            else if (radioButtonReset.IsChecked == true)
            {
                choice = RadioChoice.Reset;
            }
            else // must be override
            {
                choice = RadioChoice.SetOverride;
            }

            return choice;
        }

        /// <summary>
        /// Based on the data type the string that is passed in is converted into either the Override value
        /// or the minimum/maximum value.
        /// </summary>
        /// <param name="datatype">The DataType of the ImageLayer</param>
        /// <param name="bandValue">string that is the number set in the current band's TextBox</param>
        /// <param name="choice">The RadioChoice of the state of the radio buttons</param>
        /// <returns></returns>
        private double? getNoDataValue(LTIDataType datatype, string bandValue, RadioChoice choice)
        {
            // For SetMin, each type's starting value is its minimum, which is 0 for the unsigned
            // types. Only SetMax and SetOverride replace it.
            double value;

            switch (datatype)
            {
                case LTIDataType.Unknown:
                    {
                        return null;
                    }
                case LTIDataType.Byte: // 8 bit, unsigned, range = 0..255
                    {
                        byte byteVal = 0;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                byteVal = 255;
                                break;
                            case RadioChoice.SetOverride:
                                // TryParse sets its out value to 0 on failure. For Byte, "300" or
                                // empty text gives 0.
                                byte.TryParse(bandValue, out byteVal);
                                break;
                        }
                        value = byteVal;
                        break;
                    }
                case LTIDataType.SignedByte: // 8 bit, signed, range = -128..+127 
                    {
                        sbyte sbyteVal = sbyte.MinValue;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                sbyteVal = sbyte.MaxValue;
                                break;
                            case RadioChoice.SetOverride:
                                sbyte.TryParse(bandValue, out sbyteVal);
                                break;
                        }
                        value = sbyteVal;
                        break;
                    }
                case LTIDataType.UInt16: // 16 bit, unsigned, range = 0..65535
                    {
                        ushort ushortVal = 0;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                ushortVal = ushort.MaxValue;
                                break;
                            case RadioChoice.SetOverride:
                                ushort.TryParse(bandValue, out ushortVal);
                                break;
                        }
                        value = ushortVal;
                        break;
                    }
                case LTIDataType.SInt16: // 16 bit, signed range = -32768..+32767
                    {
                        short shortVal = short.MinValue;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                shortVal = short.MaxValue;
                                break;
                            case RadioChoice.SetOverride:
                                short.TryParse(bandValue, out shortVal);
                                break;
                        }
                        value = shortVal;
                        break;
                    }
                case LTIDataType.UInt32: // 32 bit, unsigned, range = 0 2**32-1
                    {
                        uint uintVal = 0;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                uintVal = uint.MaxValue;
                                break;
                            case RadioChoice.SetOverride:
                                uint.TryParse(bandValue, out uintVal);
                                break;
                        }
                        value = uintVal;
                        break;
                    }
                case LTIDataType.SInt32: // 32 bit, signed, range = -2**31..2**31-1
                    {
                        int intVal = int.MinValue;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                intVal = int.MaxValue;
                                break;
                            case RadioChoice.SetOverride:
                                int.TryParse(bandValue, out intVal);
                                break;
                        }
                        value = intVal;
                        break;
                    }
                case LTIDataType.Float32: // 32 bit float -3.4E-38..+3.4E38
                    {
                        float floatVal = float.MinValue;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                floatVal = float.MaxValue;
                                break;
                            case RadioChoice.SetOverride:
                                float.TryParse(bandValue, out floatVal);
                                break;
                        }
                        value = floatVal;
                        break;
                    }
                case LTIDataType.Float64: // 64 bit float -1.7E-308..+1.7E308
                    {
                        double doubleVal = double.MinValue;
                        switch (choice)
                        {
                            case RadioChoice.SetMax:
                                doubleVal = double.MaxValue;
                                break;
                            case RadioChoice.SetOverride:
                                double.TryParse(bandValue, out doubleVal);
                                break;
                        }
                        // For every type the result is widened to double. Float32 values carry
                        // float precision into the double.
                        value = doubleVal;
                        break;
                    }
                default:
                    {
                        return null;
                    }
            }

            return value;
        }

        /// <summary>
        /// Sets the no data value in the incoming layer
        /// </summary>
        /// <param name="Layer">The Layer to set the no data value in</param>
        private void setNoData(LayerRecord Layer)
        {
            LTISampleParams currentNoDataPixel;
            currentNoDataPixel = new LTISampleParams();
            // Only SetOverride reads this value. For Min and Max it is passed through and ignored.
            string bandVal = "0";

            RadioChoice choice = getCurrentRadioChoice();

            // Reset drops the override so the layer falls back to the image's own no data values.
            if (choice == RadioChoice.Reset)
            {
                Layer.NoDataPixelOverride = null;
                Layer.UseImagePixelValues = true;
                return;
            }

            //create our LtiSampleParams for the no data value (needed for coloring)
            Layer.NoDataPixelOverride = new LTISampleParams[Layer.Image.NumBands];
            Layer.UseImagePixelValues = false;

            for (int i = 0; i < Layer.Image.NumBands; i++)
            {
                currentNoDataPixel.Color = LTIColor.INSUFFICIENT_DATA;
                currentNoDataPixel.DataType = Layer.Image.DataType;

                if (choice == RadioChoice.SetOverride)
                {
                    switch (i)
                    {
                        case 0:
                            bandVal = textBoxRedGray.Text;
                            break;
                        case 1:
                            bandVal = textBoxGreen.Text;
                            break;
                        case 2:
                            bandVal = textBoxBlue.Text;
                            break;
                        // Bands past the third have no text box and get 0 under Override.
                        default:
                            bandVal = "0";
                            break;
                    }
                }

                double? value = getNoDataValue(currentNoDataPixel.DataType, bandVal, choice);

                // A null result comes from an Unknown or unlisted data type. The Value of the new
                // sample is then left unassigned.
                if (value != null)
                {
                    currentNoDataPixel.Value = value.Value;
                }

                // Every band slot receives the same currentNoDataPixel variable.
                Layer.NoDataPixelOverride[i] = currentNoDataPixel;
            }
        }

        /// <summary>
        /// All three boxes show the minimum for display. setNoData derives the value from the
        /// choice, not from this text.
        /// </summary>
        private void radioButtonMinValue_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (textBoxRedGray != null)
            {
                textBoxRedGray.Text = minValue;
            }
            if (textBoxRedGray != null)
            {
                textBoxGreen.Text = minValue;
            }
            if (textBoxRedGray != null)
            {
                textBoxBlue.Text = minValue;
            }
            setNoData();
        }

        private void radioButtonMaxValue_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (textBoxRedGray != null)
            {
                textBoxRedGray.Text = maxValue;
            }
            if (textBoxRedGray != null)
            {
                textBoxGreen.Text = maxValue;
            }
            if (textBoxRedGray != null)
            {
                textBoxBlue.Text = maxValue;
            }
            setNoData();
        }

        /// <summary>
        /// Collapsed elements are left alone, so hiding or showing here never brings back an
        /// element that was collapsed elsewhere.
        /// </summary>
        private void HideIfNotCollapsed(System.Windows.UIElement element, bool? doHide)
        {
            if (element.Visibility != System.Windows.Visibility.Collapsed)
            {
                element.Visibility = doHide == true ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }
        }

        private void radioButtonReset_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hide the column
            HideIfNotCollapsed(textBoxRedGray, true);
            HideIfNotCollapsed(textBoxGreen, true);
            HideIfNotCollapsed(textBoxBlue, true);
            HideIfNotCollapsed(labelOverrideColumn, true);

            // The boxes get text while hidden. Under Reset, setNoData does not read them.
            textBoxRedGray.Text = minValue;
            textBoxGreen.Text   = minValue;
            textBoxBlue.Text    = minValue;

            setNoData();
        }

        private void radioButtonReset_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            HideIfNotCollapsed(textBoxRedGray, false);
            // A null NumBands compares as false, so only the first box is shown again.
            if (NumBands > 1)
            {
                HideIfNotCollapsed(textBoxGreen, false);
                HideIfNotCollapsed(textBoxBlue, false);
            }
            HideIfNotCollapsed(labelOverrideColumn, false);
        }

        /// <summary>
        /// This is when the no data is set off of the choices of the radioButtons
        /// </summary>
        private void radioButtonOverride_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // This handler can run before Init assigns the dispatch, so setNoData is skipped until
            // then.
            if (m_localDispatch != null)
            {
                setNoData();
            }
        }

        private void radioButtonOverride_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Typed values are applied when the box loses focus, not on each keystroke.
        /// </summary>
        private void onTextBoxLostFocus(object sender, EventArgs e)
        {
            setNoData();
        }
    }

    /// <summary>
    /// This rule accepts any text that parses as the owning control's current data type. Parsing
    /// uses the culture's default number style.
    /// </summary>
    public class NoDataBandValueRule : System.Windows.Controls.ValidationRule
    {
        public NoDataControl OwningNoDataControl { get; set; }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string text = (string)value;
            bool isValid = false;

            // A null text or a missing owner is reported as invalid, not thrown.
            if (OwningNoDataControl == null || text == null)
            {
                return new System.Windows.Controls.ValidationResult(false, "undefined validation failure");
            }
                
            // An Unknown or unlisted data type matches no case, so every value is rejected.
            switch (OwningNoDataControl.DataType)
            {
                case LTIDataType.Byte: // 8 bit, unsigned, range = 0..255
                    {
                        byte byteVal;
                        if (byte.TryParse(text, out byteVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
                case LTIDataType.SignedByte: // 8 bit, signed, range = -128..+127 
                    {
                        sbyte sbyteVal;
                        if (sbyte.TryParse(text, out sbyteVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
                case LTIDataType.UInt16: // 16 bit, unsigned, range = 0..65535
                    {
                        ushort ushortVal;
                        if (ushort.TryParse(text, out ushortVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
                case LTIDataType.SInt16: // 16 bit, signed range = -32768..+32767
                    {
                        short shortVal;
                        if (short.TryParse(text, out shortVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
                case LTIDataType.UInt32: // 32 bit, unsigned, range = 0 2**32-1
                    {
                        uint uintVal;
                        if (uint.TryParse(text, out uintVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
                case LTIDataType.SInt32: // 32 bit, signed, range = -2**31..2**31-1
                    {
                        int intVal;
                        if (int.TryParse(text, out intVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
                case LTIDataType.Float32: // 32 bit float -3.4E-38..+3.4E38
                    {
                        float floatVal;
                        if (float.TryParse(text, out floatVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
                case LTIDataType.Float64: // 64 bit float -1.7E-308..+1.7E308
                    {
                        double doubleVal;
                        if (double.TryParse(text, out doubleVal))
                        {
                            isValid = true;
                        }
                        break;
                    }
            }

            if (isValid)
            {
                return System.Windows.Controls.ValidationResult.ValidResult;
            }
            else
            {
                return new System.Windows.Controls.ValidationResult(false, "Value must be in the range of minimum to maximum (see above).");
            }
        }
    }
}
